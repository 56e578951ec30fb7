/*
 * Mirrors the inspector fields into the RenderSettings fog, in edit mode too. Start copies the
 * current scene fog into the fields, and Update writes back only the values that changed since
 * they were last applied.
 */
using UnityEngine;

namespace MobileGameDemo
{
	[ExecuteInEditMode]
	public class Fog : MonoBehaviour 
	{
		[SerializeField]
		public float FogStart;
		[SerializeField]
		public float FogEnd;
		private float mOldFogStart;
		private float mOldFogEnd;
		[SerializeField]
		public Color FogColor = Color.gray;
		private Color mOldFogColor = Color.gray;

		void Start () 
		{
			mOldFogStart = FogStart = RenderSettings.fogStartDistance;
			mOldFogEnd = FogEnd = RenderSettings.fogEndDistance;
			mOldFogColor = FogColor = RenderSettings.fogColor;
		}

		void Update()
		{
			if(mOldFogStart != FogStart)
			{
				RenderSettings.fogStartDistance = mOldFogStart = FogStart;
			}
			if(mOldFogEnd != FogEnd)
			{
				RenderSettings.fogEndDistance = mOldFogEnd = FogEnd;
			}
			if(mOldFogColor != FogColor)
			{
				RenderSettings.fogColor = mOldFogColor = FogColor;

				if(null != Camera.main)
				{
					// Keeps the main camera's background the same colour as the fog.
					Camera.main.backgroundColor = RenderSettings.fogColor;
				}
			}
		}
	}
}
