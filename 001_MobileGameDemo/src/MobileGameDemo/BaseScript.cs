/*
 * Empty MonoBehaviour base; CollisionScript derives from it.
 */
using UnityEngine;

namespace MobileGameDemo
{
	public class BaseScript : MonoBehaviour
	{
		public BaseScript()
		{

		}
	}
}
