/*
 * Plays one clip through NGUITools once delay unscaled seconds have passed since Start, then
 * disables itself so it plays only once.
 */
using UnityEngine;

namespace MobileGameDemo
{
	public class DelayPlaySound : MonoBehaviour 
	{
		public AudioClip audioClip;
		public float delay;
        [Range(0, 1)]
        public float volume = 1;
        [Range(0, 1)]
        public float pitch = 1;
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
			// A delay of zero or less plays on the first Update.
			if(mDeltaTime >= delay)
			{
				NGUITools.PlaySound(audioClip, volume, pitch);
				enabled = false;
			}
		}
	}
}
