/*
 * Drives the Animator on the scene object named "EnviromentNode" from a trigger volume. When a
 * collider tagged "EnviromentPlayer" enters or leaves, it swaps in the enter or exit controller,
 * either at once or after a delay counted down in Update. Components on the same GameObject
 * register in a shared static table, and once the expected number have started, one is picked at
 * random to stay enabled; playing an exit animation rerolls that pick. enterPlayed ensures an exit
 * animation plays only after its enter animation did.
 */
using UnityEngine;
using System.Collections.Generic;

namespace MobileGameDemo
{
	public class EnviromentTrigger : MonoBehaviour 
	{
		public bool triggerOnlyOneTime = true;
		/// <summary>
		/// Number of components expected on this GameObject; the random pick happens when exactly
		/// this many have registered.
		/// </summary>
		public int count = 1;
		public float EnterDelayTime;
		public RuntimeAnimatorController EnterAnimatorController;
        public float ExitDelayTime;
		public RuntimeAnimatorController ExitAnimatorController;

		private Animator mAnimator;
		private GameObject mEnviromentNode;

		bool onTriggerEnterd = false;
		float onTriggerEnterdTime = 0f;
		bool onTriggerExited = false;
		float onTriggerExitedTime = 0f;
		bool enterOnce = false;
		bool exitOnce = false;

		float mCurEnterDelayTime = 0f;
		float mCurExitDelayTime = 0f;

        bool enterPlayed = false; //进入时是否有动作播放 针对出口了eviromentplayer但没进入的情况

		bool playLastFrame = false;

		/// <summary>
		/// Keyed by GameObject, so all components on one object share a list; destroying any of
		/// them removes the whole entry.
		/// </summary>
		static Dictionary<GameObject, List<EnviromentTrigger>> mEnviromentTriggers = new Dictionary<GameObject, List<EnviromentTrigger>>();
		// Use this for initialization
		void Start () 
		{
			mEnviromentNode = GameObject.Find("EnviromentNode");
			if(null == mEnviromentNode)
			{
				Debug.LogError("Not have EnviromentNode!!!!");
				return;
			}
			mAnimator = mEnviromentNode.GetComponent<Animator>();
			if(null == mAnimator)
			{
				mAnimator = mEnviromentNode.AddComponent<Animator>();
			}

			mCurEnterDelayTime = EnterDelayTime;
			mCurExitDelayTime = ExitDelayTime;

			List<EnviromentTrigger> triggers = null;
			if(!mEnviromentTriggers.TryGetValue(gameObject, out triggers))
			{
				triggers = new List<EnviromentTrigger>();
				mEnviromentTriggers.Add(gameObject, triggers);
			}
			triggers.Add(this);
			if(triggers.Count > count)
			{
				Debug.LogError("Count Error!!!");
			}
			// Selection runs from the Start that brings the list to exactly count.
			if(triggers.Count == count)
			{
				SelectTrigger();
			}
		}

		void SelectTrigger()
		{
			List<EnviromentTrigger> triggers;
			if(mEnviromentTriggers.TryGetValue(gameObject, out triggers))
			{
				// The int overload excludes the upper bound, so randCount is 0..count-1; e.g.
				// count 3 picks index 0, 1 or 2 and disables the rest.
				int randCount = Random.Range(0, count);
				for(int i = 0; i < triggers.Count; i++)
				{
					if(i == randCount)
					{
						triggers[i].enabled = true;
					}
					else
					{
						triggers[i].enabled = false;
					}
				}
			}
		}

		void OnDestroy () 
		{
			mEnviromentTriggers.Remove(gameObject);
		}

		// Update is called once per frame
		void Update () 
		{
			// When both an enter and an exit are pending, the one recorded later wins and the
			// other is dropped; e.g. enter at 5.0 s and exit at 5.4 s gives -0.4, so the pending
			// enter is cancelled.
			if(onTriggerEnterd && onTriggerExited)
			{
				float deltaTime = onTriggerEnterdTime - onTriggerExitedTime;
                if( deltaTime > 0 )
                {
                    onTriggerExited = false;
                    mCurExitDelayTime = ExitDelayTime;
                }
                else
                {
                    onTriggerEnterd = false;
                    mCurEnterDelayTime = EnterDelayTime;
                }
			}

			if(onTriggerEnterd)
			{
                // If the enter animation has already played, the pending enter is dropped instead
                // of replaying it.
                if( enterPlayed )
                {
                    onTriggerEnterd = false;
                    mCurEnterDelayTime = EnterDelayTime;
                }
				else if(mCurEnterDelayTime > 0)
				{
					mCurEnterDelayTime -= Time.unscaledDeltaTime;
				}
				else
				{
					onTriggerEnterd = false;
					mCurEnterDelayTime = EnterDelayTime;

					ResetAnimatorController(EnterAnimatorController, false, playLastFrame);
					enterPlayed = true;
				}
			}

			if(onTriggerExited)
			{
				if(mCurExitDelayTime > 0)
				{
					mCurExitDelayTime -= Time.unscaledDeltaTime;
				}
				else
				{
					onTriggerExited = false;
					mCurExitDelayTime = ExitDelayTime;

					// The exit controller only replaces an enter animation that actually played;
					// the flag is cleared either way.
					if( enterPlayed )
					{
						ResetAnimatorController(ExitAnimatorController, true);
					}

                    enterPlayed = false;
				}
			}
		}

		void OnTriggerEnter (Collider collider) 
		{
			if(!enterOnce && collider.CompareTag ("EnviromentPlayer")) 
			{
				if(null != EnterAnimatorController)
				{
                    if (EnterDelayTime == 0)
					{
                        enterPlayed = true;
						ResetAnimatorController(EnterAnimatorController, false);
					}
					else
					{
						onTriggerEnterd = true;
						onTriggerEnterdTime = Time.realtimeSinceStartup;
						mCurEnterDelayTime = EnterDelayTime;
					}

					enterOnce = triggerOnlyOneTime;
				}
			}
		}

		public void ForceTrigger(bool lastFrame = false)
		{
			// Stored so that a delayed enter, when it fires in Update, also jumps to the last
			// frame.
			playLastFrame = lastFrame;
			if(!enterOnce)
			{
				if(null != EnterAnimatorController)
				{
                    if (EnterDelayTime == 0.0f)
					{
                        enterPlayed = true;
						ResetAnimatorController(EnterAnimatorController, false, playLastFrame);
					}
					else
					{
						onTriggerEnterd = true;
						onTriggerEnterdTime = Time.realtimeSinceStartup;
						mCurEnterDelayTime = EnterDelayTime;
					}

					enterOnce = triggerOnlyOneTime;
				}
			}
		}


		void OnTriggerExit (Collider collider) 
		{
			if(!exitOnce && collider.CompareTag ("EnviromentPlayer")) 
			{
				if(null != ExitAnimatorController)
				{
					if(ExitDelayTime == 0)
					{
                        //干掉初始的触发动作
                        if( enterPlayed )
                        {
						    ResetAnimatorController(ExitAnimatorController, true);
                        }

                        enterPlayed = false;
					}
					else
					{
						onTriggerExited = true;
						onTriggerExitedTime = Time.realtimeSinceStartup;
						mCurExitDelayTime = ExitDelayTime;
					}

					exitOnce = triggerOnlyOneTime;
				}
			}
		}

		void ResetAnimatorController(RuntimeAnimatorController controller, bool exited = false, bool lastFrame = false)
		{
			Debug.Log(controller.name);
			mAnimator.runtimeAnimatorController = controller;
			if(lastFrame)
			{
				// Normalized time 1 on layer 0 starts the default state at its end, showing the
				// final pose.
				mAnimator.Play(0, 0, 1);
			}
			else
			{
				mAnimator.Play(0);
			}

			if(exited)
			{
				SelectTrigger();
			}
		}
	}
}
