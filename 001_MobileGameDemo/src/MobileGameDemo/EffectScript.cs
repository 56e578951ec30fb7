using UnityEngine;

namespace MobileGameDemo
{
	/// <summary>
	/// Only carries a lifetime in seconds, 2 by default, and has no behaviour.
	/// </summary>
	public class EffectScript : MonoBehaviour 
	{
		public float lifeTime = 2f;
		// Use this for initialization
		void Start () 
		{
		
		}
	}
}
