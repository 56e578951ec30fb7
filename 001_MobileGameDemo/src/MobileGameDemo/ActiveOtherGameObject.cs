/*
 * Activates or deactivates each listed GameObject once its own delay has elapsed, counted in
 * unscaled seconds since Start or the last Reset. Start checks that the three parallel arrays
 * exist, have equal lengths and hold no null object. On any failure it logs an exception naming
 * the node's full hierarchy path, and Update then does nothing. Every frame, Update reapplies
 * SetActive to each entry whose delay has passed.
 */
using System;
using UnityEngine;

namespace MobileGameDemo
{
    public class ActiveOtherGameObject : MonoBehaviour
    {
        public GameObject[] NeedActiveObjects;
        public bool[] mActived;
        public float[] DelayTime;
        /// <summary>
        /// Cleared on any configuration error and never set back, so the component stays inert
        /// after that.
        /// </summary>
        private bool right = true;

        private float mDeltaTime;

        private void Start()
        {
            mDeltaTime = 0;
            if (NeedActiveObjects == null || mActived == null || DelayTime == null)
            {
                right = false;
            }
            else if ( NeedActiveObjects.Length != mActived.Length || NeedActiveObjects.Length != DelayTime.Length || mActived.Length != DelayTime.Length)
            {
                right = false;
            }

            for (int i = 0; right && i < NeedActiveObjects.Length; i++)
            {
                if (null == NeedActiveObjects[i])
                {
                    right = false;
                }
            }

            if( false == right )
            {
                string str = "";
                getParentInfo(transform, ref str);

                Debug.LogException(new Exception("1 ActiveOtherGameObject 参数错误,节点信息是: " + str));
            }
        }

        /// <summary>
        /// Recurses to the root first, so names come out root-first, each followed by the
        /// separator; e.g. Root &gt; Panel gives "Root|-|Panel|-|".
        /// </summary>
        void getParentInfo( Transform tra, ref string text )
        {
            if( null != tra.parent )
            {
                getParentInfo(tra.parent, ref text);
            }

            text += tra.gameObject.name + "|-|";
        }

        public void Update()
        {
            if (false == right)
            {
                return;
            }

            mDeltaTime += Time.unscaledDeltaTime;

            int count = NeedActiveObjects.Length;
            for (int i = 0; i < count; i++)
            {
                if (DelayTime[i] < mDeltaTime)
                {
                    // Catches an object destroyed after Start, since Unity's == reports destroyed
                    // objects as null.
                    if (null == NeedActiveObjects[i])
                    {
                        string str = "";
                        getParentInfo(transform, ref str);

                        Debug.LogException(new Exception("2 ActiveOtherGameObject 参数错误,节点信息是: " + str));

                        right = false;
                        return;
                    }

                    NeedActiveObjects[i].SetActive(mActived[i]);
                }
            }
        }

        public void Reset()
        {
            mDeltaTime = 0;
        }
    }
}
