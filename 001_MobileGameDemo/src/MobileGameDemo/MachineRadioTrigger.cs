/*
 * Calls the MachineInfo trigger delegate once for each TriggerRadio threshold as the state's
 * normalized time passes it. Entering the state rearms every threshold and fires those at or below
 * 0. Update checks the current progress, and exit fires any threshold still pending. Nothing runs
 * without a MachineInfo on the animator's object.
 */
using UnityEngine;
using System.Collections.Generic;

namespace MobileGameDemo
{
	/// <summary>
	/// 角色播放到指定进度的时候触发相应的奖励动画
	/// </summary>
	public class MachineRadioTrigger : StateMachineBehaviour
	{
		public float[] TriggerRadio;
		MachineInfo mMachineInfo;
		List<bool> mTriggered = new List<bool>();

		public bool CheckMachineInfo(Animator animator)
		{
			if(null == mMachineInfo)
			{
				mMachineInfo = animator.GetComponent<MachineInfo>();
			}

			return null != mMachineInfo;
		}

		override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) 
		{
			if(!CheckMachineInfo(animator))
			{
				return;
			}

			// Flags are sized from TriggerRadio only on the first entry; later changes to its
			// length are not picked up.
			if(mTriggered.Count == 0)
			{
				for(int i = 0; i < TriggerRadio.Length; i++)
				{
					mTriggered.Add(false);
				}
			}

			for(int i = 0; i < mTriggered.Count; i++)
			{
				mTriggered[i] = false;
			}
			Trigger(animator, 0);
		}

		override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) 
		{
			if(!CheckMachineInfo(animator))
			{
				return;
			}

			Trigger(animator, stateInfo.normalizedTime);
		}

		override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) 
		{
			if(!CheckMachineInfo(animator))
			{
				return;
			}

			Trigger(animator, 1);
		}

		void Trigger(Animator animator, float value)
		{
			for(int i = 0; i < mTriggered.Count; i++)
			{
				if(value >= TriggerRadio[i] && !mTriggered[i])
				{
					mTriggered[i] = true;
					if(null != mMachineInfo.mTriggerDelegate)
					{
						mMachineInfo.mTriggerDelegate(null);
					}
				}
			}
		}
	}
}
