using UnityEngine;

namespace MobileGameDemo
{
    public class LifeTimeCount : MonoBehaviour
    {
        public float lifeTime = 2;
        public delegate void VoidDelegate();

        public VoidDelegate mHandle;
        float mTimeDelat = 0;

        void Update()
        {
            if (mHandle != null)
            {
                mTimeDelat += Time.unscaledDeltaTime;

                if (mTimeDelat > lifeTime)
                {
                    mHandle();
                    mHandle = null;
                }
            }
        }
    }
}
