/*
 * Fills an NGUI label or sprite on this object from a string table when play starts. If
 * mIsUILabelStrTableEnable is set and KeyUint is nonzero, Awake looks up the key through the
 * static getStr delegate using its default config name. The value setter then writes the result as
 * label text, as an input's default text, or as a sprite name. Outside play mode it does nothing,
 * even though it runs in the editor.
 */
using UnityEngine;

namespace MobileGameDemo
{
    [ExecuteInEditMode]  // run regardless of whether the game is running(in the editor)
    public class UILabelStrTable : MonoBehaviour
    {
        public delegate string   getStrDel(uint tabelUint,
            string cfgName = "UIPrefab.txt");

        /// <summary>
        /// This must be assigned before any enabled instance wakes with a nonzero key.
        /// </summary>
        public static getStrDel getStr;
        public static bool mIsUILabelStrTableEnable = false;
        
        public int KeyUint;
     
        uint OldUint;
        bool mStarted;
     
        void Awake()
        {
            if (!Application.isPlaying)
            {
                return;
            }

            mStarted = true;
            OnStrTableLocalize();
      
        }
     
        void OnEnable()
        {
            if (!Application.isPlaying)
            {
                return;
            }

            if (mStarted && !Application.isPlaying)
            {
                OnStrTableLocalize();
            }
        }
        
        public string value
        {
            set
            {
                // A null or empty result leaves the widget unchanged.
                if (!string.IsNullOrEmpty(value))
                {
                    UIWidget widget = GetComponent<UIWidget>();
                    UILabel lbl = widget as UILabel;
                    UISprite sp = widget as UISprite;

                    if (lbl != null)
                    {
                        if (Application.isPlaying && lbl.TextSetOnce)
                        {
                            //已经设置过一次Label的Text后再改变Text赋值，则不做处理
                            return;
                        }
                        // If this is an input field, also set the default text
                        UIInput input = NGUITools.FindInParents<UIInput>(lbl.gameObject);

                        if (input != null && input.label == lbl)
                        {
                            input.defaultText = value;
                        }
                        else
                        {
                            lbl.text = value;
                        }
                    }
                    else if (sp != null)
                    {
                        // If the sprite is being used by a button, update its default sprite as well
                        UIButton btn = NGUITools.FindInParents<UIButton>(sp.gameObject);

                        if (btn != null && btn.tweenTarget == sp.gameObject)
                        {
                            btn.normalSprite = value;
                        }

                        sp.spriteName = value;
                        // The string is used as a sprite name, and the widget is resized to that
                        // sprite's pixel size.
                        sp.MakePixelPerfect();
                    }
                }
            }
        }

        public void OnStrTableLocalize()
        {
          
            if(mIsUILabelStrTableEnable && KeyUint!=0)
            {
                // A negative KeyUint wraps when cast; for example, −1 becomes 4294967295.
                OldUint = (uint)KeyUint;
                this.value = getStr((uint)KeyUint);
            }
        }
    }
}
