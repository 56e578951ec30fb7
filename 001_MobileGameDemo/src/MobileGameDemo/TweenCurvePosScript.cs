/*
 * Moves this object's local position from `from` to `to` over lastTime seconds of scaled time. One
 * axis moves linearly and the other is eased by a power curve. At the end it snaps to `to`, calls
 * onFinished and disables itself, and enabling the component again restarts the tween.
 */
using UnityEngine;

namespace MobileGameDemo
{
    public class TweenCurvePosScript : MonoBehaviour
    {
        public float lastTime = 1.0f;
        public float pow = 2.0f;
        public bool isY = true;
        public Vector3 from = Vector3.zero;
        public Vector3 to = Vector3.zero;
        private Vector3 curPos = Vector3.zero;
        private float curTime=0.0f;
        private bool finished = false;
        private GameObject gameObj=null;
        public delegate void OnFinished();
        public OnFinished onFinished;


        void Start()
        {
            curPos = from;
            gameObj = gameObject;
        }

        public void OnEnable()
        {
            // gameObj is null until Start, so the first enable is skipped and Start sets the start
            // point instead. Restart likewise needs Start to have run.
            if (null != gameObj)
                Restart();
        }

        public void Restart()
        {
            finished = false;
            curPos = from;
            gameObj.transform.localPosition = curPos;
            curTime = 0.0f;
        }

        void Update()
        {
            if (!finished)
            {
                curTime += Time.deltaTime;
                // With lastTime of 0 or less, the first Update goes straight to the end.
                if (curTime < lastTime)
                {
                    if (isY == true)
                    {
                        curPos.x = Mathf.Lerp(from.x, to.x, curTime / lastTime);
                        // Example: with pow 2 at half time, y has moved a quarter of the way while
                        // x is halfway.
                        curPos.y = Mathf.Lerp(from.y, to.y, Mathf.Pow(curTime / lastTime, pow));
                    }
                    else
                    {
                        curPos.x = Mathf.Lerp(from.x, to.x, Mathf.Pow(curTime / lastTime, pow));
                        curPos.y = Mathf.Lerp(from.y, to.y, curTime / lastTime);
                    }
                }
                else
                {
                    // The snap also sets z, which the tween leaves at from.z.
                    curPos = to;
                    finished = true;
                    if (null != onFinished)
                        onFinished();
                    this.enabled = false;
                }
                gameObj.transform.localPosition = curPos;
            }
        }
    }
}
