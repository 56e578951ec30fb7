/*
 * Enables or disables each listed Behaviour once its own delay has passed, counting unscaled
 * seconds from the namespace's Time wrapper since Start or the last Reset.
 */
using UnityEngine;


namespace MobileGameDemo
{
	public class ActiveOtherComponet : MonoBehaviour 
	{
		public Behaviour[] NeedActiveBehaviours;
		public bool[] mActived;
		public float[] DelayTime;
		float mDeltaTime;
		
		// Use this for initialization
		void Start () 
		{
			mDeltaTime = 0;
		}
		
		// Update is called once per frame
		public void Update () 
		{
			mDeltaTime += Time.unscaledDeltaTime;

			int count = NeedActiveBehaviours.Length;
			// The three arrays are paired by index; if any length differs, nothing is applied at
			// all.
			if(count == mActived.Length && count == DelayTime.Length)
			{
				for(int i = 0; i < count; i++)
				{
					if(DelayTime[i] < mDeltaTime && null != NeedActiveBehaviours[i])
					{
						NeedActiveBehaviours[i].enabled = mActived[i];
					}
				}
			}
		}

		public void Reset()
		{
			mDeltaTime = 0;
		}
	}
}
