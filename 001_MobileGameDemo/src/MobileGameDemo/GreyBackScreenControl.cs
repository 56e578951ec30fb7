/*
 * Keeps only the topmost open screen's back sprite visible when screens stack. Static lists are
 * shared by every instance. mAllBackSprite holds each registered sprite from Awake until
 * OnDestroy, mAllNeedActive is the stack of open screens in enable order, and the blur and grey
 * lists track which open screens asked for those effects. OnEnable hides all sprites and shows its
 * own, and OnDisable removes its entry and re-shows the new top. Example: opening A then B shows
 * only B, and closing B shows A again.
 */
using UnityEngine;
using System.Collections.Generic;

namespace MobileGameDemo
{
    public class GreyBackScreenControl : MonoBehaviour
    {
        public delegate void VoidDelegate(bool openAudio, bool closeAudio);
        public static VoidDelegate mOnEnableHandle = null;
        public static VoidDelegate mOnDisableHandle = null;

        private static List<UIWidget> mAllBackSprite = new List<UIWidget>();
        private static List<UIWidget> mAllNeedActive = new List<UIWidget>();
        private static List<UIWidget> mAllNeedActiveUsedBackBlur = new List<UIWidget>();
        private static List<UIWidget> mAllNeedActiveUsedGrayEffect = new List<UIWidget>();
        /// <summary>
        /// Holds the grey flag of the topmost open blurred screen and is recomputed on each enable
        /// and disable.
        /// </summary>
        public static bool GrayEffect = false;
        public bool mUseBackBlurEffect = false;
        public bool mGrayEffect = false;
        public UIWidget mSpecifiedBackSprite = null;
        public BoxCollider mFullScreenKillEvent = null;
        public static int AllNeedActiveCount()
        {
            return mAllNeedActive.Count;
        }

        public bool mOpenAudio;
        public bool mCloseAudio;
        public static int AllNeedActiveUsedBackBlurCount()
        {
            return mAllNeedActiveUsedBackBlur.Count;
        }

        private static void DisableAll()
        {
            for (int i = 0; i < mAllBackSprite.Count; ++i)
                mAllBackSprite[i].enabled = false;
        }

        void Awake()
        {
            if (null != mSpecifiedBackSprite)
                mAllBackSprite.Add(mSpecifiedBackSprite);
        }

        void OnEnable()
        {
            if (null != mSpecifiedBackSprite)
            {
                DisableAll();
                mSpecifiedBackSprite.enabled = true;
                mAllNeedActive.Add(mSpecifiedBackSprite);
                if (mUseBackBlurEffect)
                {
                    GrayEffect = mGrayEffect;
                    mAllNeedActiveUsedBackBlur.Add(mSpecifiedBackSprite);
                    if (mGrayEffect)
                        mAllNeedActiveUsedGrayEffect.Add(mSpecifiedBackSprite);
                }
            }

            // The handlers run on every enable and disable, even when no back sprite is set.
            if (null != mOnEnableHandle)
            {
                mOnEnableHandle(mOpenAudio, mCloseAudio);
            }
        }

        void OnDestroy()
        {
            if (null != mSpecifiedBackSprite)
                mAllBackSprite.Remove(mSpecifiedBackSprite);
        }

        void OnDisable()
        {
            if (null != mSpecifiedBackSprite)
            {
                //current
                mSpecifiedBackSprite.enabled = false;
                // List.Remove drops only the first match, so the remaining stack keeps its order.
                mAllNeedActive.Remove(mSpecifiedBackSprite);
                mAllNeedActiveUsedBackBlur.Remove(mSpecifiedBackSprite);
                mAllNeedActiveUsedGrayEffect.Remove(mSpecifiedBackSprite);
                //the top blurred screen left keeps its grey effect
                GrayEffect = mAllNeedActiveUsedBackBlur.Count > 0 && mAllNeedActiveUsedGrayEffect.Contains(mAllNeedActiveUsedBackBlur[mAllNeedActiveUsedBackBlur.Count - 1]);

                //try enable last
                if (mAllNeedActive.Count > 0)
                {
                    // Only the new top is re-enabled; the others stay hidden from when they were
                    // covered.
                    mAllNeedActive[mAllNeedActive.Count - 1].enabled = true;
                }
            }

            if (null != mOnDisableHandle)
            {
                mOnDisableHandle(mOpenAudio, mCloseAudio);
            }
        }
    }
}
