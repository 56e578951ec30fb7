/*
 * Locks a button while waiting for a server reply. WaitSever disables the UIButton and its
 * BoxCollider and shows the button as disabled or tinted, and SeverReturn undoes this. If
 * SeverReturn is not called, Update calls it after WaitTime seconds of unscaled time, counted
 * while the button is disabled, or, with no button, while the collider is. Destroying the object
 * also restores it.
 */
using UnityEngine;

namespace MobileGameDemo
{
    public class UIWaitSeverButton : MonoBehaviour
    {
        /// <summary>
        /// Shared by all instances. Only the alpha is overwritten, so the sprite keeps its own
        /// transparency.
        /// </summary>
        static Color greyColor = new Color(0.0f, 0.0f, 0.0f, 1.0f);
        static Color brightColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        public int WaitType;

        public float WaitTime = 5.0f;
        private float clickTime = 0.0f;
        private UIButton button;
        private BoxCollider selfCollider;
        void Start()
        {
            button = gameObject.GetComponent<UIButton>();
            selfCollider = gameObject.GetComponent<BoxCollider>();
        }

        void OnDestroy()
        {
            SeverReturn();
        }

        public void WaitSever()
        {
            if (null != button)
            {
                button.enabled = false;
                // WaitType 0 uses the button's Disabled state. Any other value tints the sprite
                // with greyColor, which needs a UISprite on the button.
                if (WaitType == 0)
                {
                    button.SetState(UIButtonColor.State.Disabled, true);
                }
                else
                {
                    UISprite tmpSprite = button.gameObject.GetComponent<UISprite>();
                    greyColor.a = tmpSprite.color.a;
                    tmpSprite.color = greyColor;
                }
            }

            if (null != selfCollider)
            {
                selfCollider.enabled = false;
            }
        }

        public void SeverReturn()
        {
            // Zeroing the timer here gives each later wait the full WaitTime.
            clickTime = 0.0f;
            if (null != button)
            {
                button.enabled = true;
                if (WaitType == 0)
                {
                    button.SetState(UIButtonColor.State.Normal, true);
                }
                else
                {
                    UISprite tmpSprite = button.gameObject.GetComponent<UISprite>();
                    brightColor.a = tmpSprite.color.a; 
                    tmpSprite.color = brightColor;
                }
            }

            if (null != selfCollider)
            {
                selfCollider.enabled = true;
            }
        }

        void Update()
        {
            if (null != button && !button.enabled)
            {
                clickTime += Time.unscaledDeltaTime;
                if (clickTime >= WaitTime)
                {
                    SeverReturn();
                }
            }
            else if (null != selfCollider && !selfCollider.enabled)
            {
                clickTime += Time.unscaledDeltaTime;
                if (clickTime >= WaitTime)
                {
                    SeverReturn();
                }
            }
        }
    }

}
