/*
 * Calls mHandle once after lifeTime unscaled seconds, then clears it; time accumulates only while
 * a handle is set, and mTimeDelta is never reset.
 */
using UnityEngine;

namespace MobileGameDemo
{
    public class LifeTimeCount : MonoBehaviour
    {
        public float lifeTime = 2;
        public delegate void VoidDelegate();

        public VoidDelegate mHandle;
        float mTimeDelta = 0;

        void Update()
        {
            if (mHandle != null)
            {
                mTimeDelta += Time.unscaledDeltaTime;

                if (mTimeDelta > lifeTime)
                {
                    mHandle();
                    mHandle = null;
                }
            }
        }
    }
}
