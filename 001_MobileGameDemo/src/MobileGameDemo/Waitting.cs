/*
 * Steps a UISprite through sprites named by numbers each physics tick, counting up to 60 and back
 * down to 1. The atlas therefore needs sprites named "1" to "60".
 */
using UnityEngine;

namespace MobileGameDemo
{
    public class Waitting : MonoBehaviour
    {
        private UISprite mUISprite;
        private float mWaitTime;
        public float WaitTime
        {
            get { return mWaitTime; }
        }

        int index = 1;
        bool mForward = true;
        public void Start()
        {
            mWaitTime = 0.0f;
            mUISprite = GetComponent<UISprite>();
        }

        public void FixedUpdate()
        {
            if (mForward)
                index++;
            else
                index--;

            if (index == 1)
            {
                mForward = true;
            }
            else if (index == 60)
            {
                mForward = false;
            }
            mUISprite.spriteName = index.ToString();
        }
    }
}
