/*
 * Provides a public method that destroys this component's whole GameObject.
 */
using UnityEngine;

namespace MobileGameDemo
{
	public class DestroySelf : MonoBehaviour {
		public void Destory()
		{
			Object.Destroy(gameObject);
		}
	}
}
