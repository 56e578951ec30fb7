/*
 * Holds, on a GameObject, a one-argument callback that other code can invoke.
 */
using UnityEngine;

namespace MobileGameDemo
{
	/// <summary>
	/// 角色身上的信息 MachineRadioTrigger到达指定进度时调用mTriggerDelegate
	/// </summary>
	public class MachineInfo : MonoBehaviour
	{
		public delegate void TriggerDelegate(object param);
		public TriggerDelegate mTriggerDelegate;
	}
}
