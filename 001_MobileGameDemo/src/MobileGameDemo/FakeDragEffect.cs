/*
 * Fakes drag and drop by moving DragObject with the pointer, from a press on one region to a hover
 * over another. The state is static, so only one drag is active across all instances, and
 * CurDragEffect names the instance that began it. A release while dragging only flags a failure,
 * which that instance's Update reports later. A hover that arrives first can therefore still turn
 * the drag into a success.
 */
using UnityEngine;

namespace MobileGameDemo
{
    public class FakeDragEffect : MonoBehaviour
    {
        public delegate void VoidDelegate(GameObject container, GameObject dragObject);
        public VoidDelegate BeginDragHandle;
        public VoidDelegate DragingHandle;
        public VoidDelegate DragFailHandle;
        public VoidDelegate EndDragHandle;

        public GameObject DragObject;
        private static GameObject CurContainer;
        private static FakeDragEffect CurDragEffect;

        private static bool DragActive;
        private static bool NeedDragFail;


        void Start()
        {

        }

        void Update()
        {
            // Only the instance that began the drag handles the failure, and clearing the flag
            // makes that happen once.
            if (NeedDragFail && CurDragEffect == this)
            {
                if (null != DragFailHandle)
                    DragFailHandle(CurContainer, DragObject);
                DragActive = false;
                DragObject.SetActive(false);
                NeedDragFail = false;
            }
        }

        void RegionOnPress(GameObject go, bool state)
        {
            if (!DragActive && state)
            {
                //begin drag
                if (null != BeginDragHandle)
                    BeginDragHandle(go, DragObject);

                Vector3 pos;
                // Maps the pointer pixel to centered local coordinates. The screen center gives 0,
                // the right edge gives 640 * 1.7777 / 2 ≈ 568.9 in x, and the top edge gives 320
                // in y.
                pos.x = (Input.mousePosition.x - Screen.width / 2.0f) / (Screen.width / 2.0f) * 640.0f * 1.7777f / 2.0f;
                pos.y = (Input.mousePosition.y - Screen.height / 2.0f) / (Screen.height / 2.0f) * 640.0f / 2.0f;
                pos.z = 1.0f;
                DragObject.gameObject.transform.localPosition = pos;
                DragActive = true;
                CurContainer = go;
                CurDragEffect = this;
            }

            if (DragActive && !state)
            {
                //drag fail
                NeedDragFail = true;
            }
        }

        void RegionOnDrag(GameObject go, Vector2 delta)
        {
            if (null != DragingHandle)
                DragingHandle(go, DragObject);
            //update pos
            if (null != DragObject)
            {
                Vector3 pos;
                pos.x = (Input.mousePosition.x- Screen.width / 2.0f) / (Screen.width / 2.0f) * 640.0f * 1.7777f / 2.0f;
                pos.y = (Input.mousePosition.y - Screen.height / 2.0f) / (Screen.height / 2.0f) * 640.0f / 2.0f;
                pos.z = 1.0f;
                DragObject.gameObject.transform.localPosition = pos;
            }
        }

        void RegionOnHover(GameObject go, bool state)
        {
            // The success handler and DragObject used here are this instance's, the one being
            // hovered, while CurContainer still holds the region where the press began.
            if (DragActive && state)
            {
                //drag suc
                if (null != EndDragHandle)
                    EndDragHandle(go, DragObject);
                DragObject.SetActive(false);
                DragActive = false;
                NeedDragFail = false;
            }
        }
    }
}
