/*
 * Spawns a copy of Resource under Parent and destroys it after a lifetime. It is triggered on
 * enable, on an NGUI OnClick message, or, when set to Custom, only by calling Play. Play clears
 * the previous copy first, so each component has at most one alive.
 */
using UnityEngine;

namespace MobileGameDemo
{
    public class UIEffect : MonoBehaviour
    {
        public enum Trigger
        {
            Custom,
            OnClick,
            OnEnable,
        }

        public GameObject Parent;
        public GameObject Resource;
        public Trigger mTrigger;
        public float Duration = 1.0f;

        private float mLifeTime;
        private GameObject mEffect;
        private float mTimeDelta;
        void Start()
        {
            EffectScript script = Resource.GetComponent<EffectScript>();
            if (null == script)
            {
                mLifeTime = Duration;
            }
            else
            {
                // The lifetime is the smaller of Duration and the prefab's EffectScript lifeTime;
                // for example, 1.0 and 0.5 give 0.5.
                mLifeTime = (script.lifeTime > Duration ? Duration : script.lifeTime);
            }
        }

        void OnEnable()
        {
            if (Trigger.OnEnable == mTrigger)
            {
                Play();
            }
        }

        void Update()
        {
            if (null != mEffect)
            {
                // Unscaled time is used, so the effect still expires while Time.timeScale is 0.
                mTimeDelta += Time.unscaledDeltaTime;
                if (mTimeDelta > mLifeTime)
                {
                    Reset();
                }
            }
        }

        void OnDestroy()
        {
            Reset();
        }

        void OnClick()
        {
            if (Trigger.OnClick == mTrigger)
            {
                Play();
            }
        }

        void Reset()
        {
            if (null != mEffect)
            {
                GameObject.DestroyImmediate(mEffect);
                mEffect = null;
            }
            mTimeDelta = 0.0f;
        }

        public void Play()
        {
            Reset();
            mEffect = Object.Instantiate(Resource) as GameObject;
            // The copy is attached to Parent and reset to its origin at unit scale, whatever the
            // prefab's own transform.
            mEffect.transform.parent = Parent.gameObject.transform;
            mEffect.transform.localPosition = new Vector3(0, 0, 0);
            mEffect.transform.localScale    = new Vector3(1, 1, 1);
        }
    }
}
