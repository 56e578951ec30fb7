/*
 * Animates a UISlider value, or a UISprite fill amount when no slider is set, toward a pending
 * total in small timed steps instead of jumping. Callers queue amounts with AddValue. Every
 * mGrowTime seconds of unscaled time, Update spends up to mGrowValue of mTotalValue, wraps the bar
 * back to the start when it passes full, and raises mValueFinishHandel on each wrap.
 * mValueUpdateHandle reports every step, and mFinsh fires once when the pending total runs out
 * after an AddValue.
 */
using UnityEngine;

namespace MobileGameDemo
{
    public class AutoGrowSlider : MonoBehaviour
    {
        public delegate void FloatHandel(float sliderValue, float totalValue);
        public delegate void VoidHandel();
        public delegate void PlayFinsh();
        public AutoGrowSlider.FloatHandel mValueUpdateHandle;
        public AutoGrowSlider.VoidHandel mValueFinishHandel;
        public AutoGrowSlider.PlayFinsh mFinsh;
        public UISlider mUISlider;
        public UISprite mUISprite;

        public float mGrowTime = 0.01f;
        public float mGrowValue = 0.1f;
        public bool mLastZeroValueInTopNeedReset = true;
        public float mTotalValue = 0;
        private float mDeltaTime = 0;

        private bool mDelay = false;
        private float mDelayValue = 0;
        private bool mGrowing = false;
        void Start()
        {
            // Starting the timer at mGrowTime lets the first step happen on the first frame with a
            // positive total, instead of after a full wait.
            mDeltaTime = mGrowTime;
            mDelay = false;
        }



        void Update()
        {
            if (mTotalValue > 0)
            {
                mDeltaTime += Time.unscaledDeltaTime;
                if (mDeltaTime > mGrowTime)
                {
                    float sliderValue = 0.0f;
                    if (null != mUISlider)
                    {
                        sliderValue = mUISlider.value;
                    }
                    else if (null != mUISprite)
                    {
                        sliderValue = mUISprite.fillAmount;
                    }

                    // Adds the smaller of the step and what is left, so the last step adds only
                    // the remainder. Example: value 0.95, total 0.3 and step 0.1 give 1.05 here
                    // and leave 0.2 below.
                    sliderValue += (mTotalValue > mGrowValue ? mGrowValue : mTotalValue);
                    if (null != mValueUpdateHandle)
                        mValueUpdateHandle(sliderValue, mTotalValue);

                    mTotalValue -= mGrowValue;

                    // At full the bar wraps, so in the example 1.05 becomes 0.05. If the total is
                    // used up and mLastZeroValueInTopNeedReset is false, the bar stays full and no
                    // finish is raised.
                    if (sliderValue >= 0.999f)
                    {
                        bool callFinsh = true;
                        if (mTotalValue <= 0.001f && !mLastZeroValueInTopNeedReset)
                        {
                            callFinsh = false;
                        }

                        if (true == callFinsh)
                        {
                            sliderValue -= 1.0f;
                            if (null != mValueFinishHandel)
                                mValueFinishHandel();
                        }
                    }

                    if (null != mUISlider)
                    {
                        mUISlider.value = sliderValue;
                    }
                    else if (null != mUISprite)
                    {
                        mUISprite.fillAmount = sliderValue;
                    }

                    // Subtracting a whole step drives the total below zero when less than a step
                    // was left. This clamps that, and any tiny remainder, to zero so the growth
                    // ends.
                    if (mTotalValue <= 0.001f)
                        mTotalValue = 0.0f;

                    mDeltaTime = 0.0f;
                }
            }
            else
            {
                if (mDelay)
                {
                    if (null != mUISlider)
                    {
                        mUISlider.value = mDelayValue;
                        if (null != mValueUpdateHandle)
                            mValueUpdateHandle(mUISlider.value, mTotalValue);
                    }
                    else if (null != mUISprite)
                    {
                        mUISprite.fillAmount = mDelayValue;
                        if (null != mValueUpdateHandle)
                            mValueUpdateHandle(mUISprite.fillAmount, mTotalValue);
                    }
                    mDelayValue = 0.0f;
                    mDelay = false;
                }

                // mGrowing is set only by AddValue, so mFinsh fires on the one frame after growth
                // ends rather than on every idle frame.
                if (null != mFinsh && mGrowing)
                    mFinsh();
                mGrowing = false;
            }
        }

        public void AddValue(float value)
        {
            mTotalValue += value;
            mGrowing = true;
        }

        /// <summary>
        /// mGrowing is left as it is, so the next Update still raises mFinsh if growth was under
        /// way. Zeroing the timer makes the next step wait a full mGrowTime.
        /// </summary>
        public void Reset()
        {
            mTotalValue = 0.0f;
            mDeltaTime = 0.0f;
        }

        public bool isOver()
        {
            return mTotalValue > 0 ? false : true;
        }
    }
}
