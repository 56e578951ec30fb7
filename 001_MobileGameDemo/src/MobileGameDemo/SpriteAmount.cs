/*
 * Grows a UISprite's fill amount step by step from a pending total, as a looping gauge, and keeps
 * FuwenTrans sized and placed along the fill edge. Each step, every mGrowTime unscaled seconds,
 * spends up to mGrowValue of mTotalValue. On reaching full, the part past full goes back into the
 * pending total, and the sprite is held at 0.9999 for one step, which the next step reads as
 * empty. mValueUpdateHandle reports each step, mValueFinishHandel each wrap, and mValueZero fires
 * every frame while nothing is pending.
 */
using UnityEngine;

namespace MobileGameDemo
{
    public class SpriteAmount : MonoBehaviour
    {
        public delegate void FloatHandel(float sliderValue, float totalValue);
        public delegate void VoidHandel();
        public delegate void FinshHnadel();
        public SpriteAmount.FloatHandel mValueUpdateHandle;
        public SpriteAmount.VoidHandel mValueFinishHandel;
        public SpriteAmount.FinshHnadel mValueZero;

        public UISprite mUISprite;
        public Transform FuwenTrans;

        public float mGrowTime = 0.01f;
        public float mGrowValue = 0.1f;
        public bool mLastZeroValueInTopNeedReset = true;
        public float mTotalValue = 0;
        private float mDeltaTime = 0;

        private bool mDelay = false;
        private float mDelayValue = 0;

        private bool isFill = false;
        void Start()
        {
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
                    if (null != mUISprite)
                    {
                        // 0.9999 is written only after reaching full, so reading it back means the
                        // bar starts again from 0.
                        sliderValue = mUISprite.fillAmount == 0.9999f ? mUISprite.fillAmount - 0.9999f : mUISprite.fillAmount;
                    }

                    sliderValue += (mTotalValue > mGrowValue ? mGrowValue : mTotalValue);
                    if (null != mValueUpdateHandle)
                        mValueUpdateHandle(sliderValue, mTotalValue);

                    mTotalValue -= mGrowValue;

                    // isFill is set even when the finish is skipped, so a bar that ends exactly at
                    // full is shown as 0.9999.
                    if (sliderValue >= 0.999f)
                    {
                        isFill = true;
                        bool callFinsh = true;
                        if (mTotalValue <= 0.001f && !mLastZeroValueInTopNeedReset)
                        {
                            callFinsh = false;
                        }

                        if (true == callFinsh)
                        {
                            sliderValue -= 1.0f;
                            // Example: fill 0.95, total 0.3 and step 0.1. The step gives 1.05 and
                            // the total drops to 0.2. The 0.05 past full returns to the total,
                            // making 0.25, and the sprite shows 0.9999. The next step then starts
                            // at 0.
                            mTotalValue = System.Math.Max(mTotalValue, 0.0f) + sliderValue;
                            if (null != mValueFinishHandel)
                                mValueFinishHandel();
                        }
                    }

                    if (null != mUISprite)
                    {
                        if (isFill)
                        {
                            mUISprite.fillAmount = 0.9999f;
                            isFill = false;
                        }
                        else
                        {
                            mUISprite.fillAmount = sliderValue;


                            if (null != mUISprite)
                            {
                                // FuwenTrans is hidden near full (0.95 and above) and near empty
                                // (0.03 and below), and shown in between.
                                if (mUISprite.fillAmount >= 0.95f)
                                {
                                    if (FuwenTrans.transform.gameObject.activeSelf)
                                    {
                                        FuwenTrans.transform.gameObject.SetActive(false);
                                    }
                                }
                                else if (mUISprite.fillAmount <= 0.03f)
                                {
                                    if (FuwenTrans.transform.gameObject.activeSelf)
                                    {
                                        FuwenTrans.transform.gameObject.SetActive(false);
                                    }
                                }
                                else
                                {
                                    if (!FuwenTrans.transform.gameObject.activeSelf)
                                    {
                                        FuwenTrans.transform.gameObject.SetActive(true);
                                    }
                                }
                                // c is the fill's distance from half, |fill − 0.5|, ranging from 0
                                // to 0.5.
                                float c = (float)(mUISprite.fillAmount > 0.5 ? 0.5 - (1f - mUISprite.fillAmount) : 0.5 - mUISprite.fillAmount);
                                // The width is twice the half-chord of a circle of radius 165 at
                                // offset 330c, and the height shrinks linearly. At fill 0.5 the
                                // scale is (330, 270); at c = 0.5 it is (0, about 41.3).
                                FuwenTrans.transform.localScale = new Vector3((float)System.Math.Sqrt((float)System.Math.Pow(165, 2) - (float)System.Math.Pow(330f * c, 2)) * 2, 270 - 457.4468f * c, 0);

                                if (mUISprite.fillAmount >= 0.3)
                                {
                                    FuwenTrans.transform.localPosition = new Vector3(0f, 170f * mUISprite.fillAmount, 0);
                                }
                                else
                                {
                                    // Below 0.3 the object sits a further 4 + 20·(0.2 − fill)
                                    // lower. At fill 0.1 that gives y = 17 − 6 = 11.
                                    FuwenTrans.transform.localPosition = new Vector3(0f, 170f * mUISprite.fillAmount - (4f - -20f * (0.2f - mUISprite.fillAmount)), 0);
                                }
                            }
                        }

                        
                    }

                    if (mTotalValue <= 0.001f)
                        mTotalValue = 0.0f;

                    mDeltaTime = 0.0f;
                }
            }
            else
            {
                // This runs on every frame with nothing pending, not once.
                if (null != mValueZero)
                {
                    mValueZero();
                }
            }
        }

        public void AddValue(float value)
        {
            mTotalValue += value;
        }

        public void Reset()
        {
            mTotalValue = 0.0f;
            mDeltaTime = 0.0f;
        }
    }
}
