/*
 * Keeps only the most recent full-screen UI visible by setting panel alpha. Enabling one sets
 * every UIPanel under every registered node to 0 and its own panels to 1. Disabling one hides it
 * and shows the most recently enabled node that is still active. Two static lists are shared by
 * all instances: every awakened node, and a stack of enabled nodes. All of this is skipped unless
 * mUse is on.
 */
using System.Collections.Generic;
using UnityEngine;

//设置全屏ui 产生时 关闭其他所有背景类上的panel 只保留自己
namespace MobileGameDemo
{
    public class FullScreenUIControl : MonoBehaviour
    {
        /// <summary>
        /// Checked in every callback; nodes that awoke while it was off are never registered.
        /// </summary>
        public static bool mUse = false;

        public FullScreenUIControl()
        {

        }

        private static List<GameObject> mAllBackNode = new List<GameObject>();
        private static List<GameObject> mAllNeedActive = new List<GameObject>();

        private static void SetAllPanelState(GameObject parent, float value)
        {
            var allPanels = parent.GetComponentsInChildren<UIPanel>(true);
            foreach( var panel in allPanels )
            {
                panel.alpha = value;
            }
        }

        private static void DisableAll()
        {
            if( false == mUse )
            {
                return;
            }

            int count = mAllBackNode.Count;
            for( int i = 0; i < count; i++ )
            {
                SetAllPanelState(mAllBackNode[i], 0);
            }
        }

        void Awake()
        {
            if( false == mUse )
            {
                return;
            }
            mAllBackNode.Add(gameObject);
        }

        void OnEnable()
        {
            if( false == mUse )
            {
                return;
            }

            DisableAll();
            SetAllPanelState(gameObject, 1);
            mAllNeedActive.Add(gameObject);
        }

        void OnDestroy()
        {
            if( false == mUse )
            {
                return;
            }
            mAllBackNode.Remove(gameObject);
        }

        void OnDisable()
        {
            if( false == mUse )
            {
                return;
            }

            SetAllPanelState(gameObject, 0);
            mAllNeedActive.Remove(gameObject);
            // Restores the top of the stack; e.g. with A then B enabled, disabling B shows A
            // again.
            if( mAllNeedActive.Count > 0 )
            {
                SetAllPanelState(mAllNeedActive[mAllNeedActive.Count - 1], 1);
            }
        }
    }
}
