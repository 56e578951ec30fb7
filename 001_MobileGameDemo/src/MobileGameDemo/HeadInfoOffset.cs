/*
 * Draws an editor gizmo icon above the character at the CharacterController height plus
 * headInfoOffset, scaled by local y scale, plus 0.3.
 */
using UnityEngine;

namespace MobileGameDemo
{
	[ExecuteInEditMode]
	public class HeadInfoOffset : MonoBehaviour 
	{
		public float headInfoOffset = 0f;//头顶血条偏移量

		void OnDrawGizmos () 
		{
			Gizmos.DrawIcon(new Vector3(transform.position.x,transform.position.y + (GetComponent<CharacterController>().height + headInfoOffset) * transform.localScale.y + 0.3f,transform.position.z), "HeadEditorGizmos.png", true);
		}
	}
}
