using UnityEngine;

namespace MobileGameDemo
{
	public class GuidePressArea : MonoBehaviour 
	{
		public GameObject PressArea1;
		public GameObject PressArea2;
		public UITexture BackTexture;

		public void Reset(float height, float wight)
		{
			if(null != PressArea1)
			{
				UIWidget widget1 = PressArea1.GetComponent<UIWidget>();
				float size1X = PressArea1.transform.localPosition.x + wight / 2 + widget1.width / 2f;
				float size1Y = PressArea1.transform.localPosition.y - height / 2 + widget1.height / 2f;
				float xx1 = size1X / wight;
				float yy1 = size1Y / height;
				float xxx1 = widget1.width / wight;
				float yyy1 = widget1.height / height;

				BackTexture.material.SetVector("_EmptyFiled1", new Vector4(xx1 - xxx1, xx1, 1 + yy1 - yyy1, 1 + yy1));
			}
			else
			{
				BackTexture.material.SetVector("_EmptyFiled1", new Vector4(0,0,0,0));
			}
			
			
			if(null != PressArea2)
			{
				UIWidget widget2 = PressArea2.GetComponent<UIWidget>();
				float size2X = PressArea2.transform.localPosition.x + wight / 2 + widget2.width / 2f;
				float size2Y = PressArea2.transform.localPosition.y - height / 2 + widget2.height / 2f;
				float xx2 = size2X / wight;
				float yy2 = size2Y / height;
				float xxx2 = widget2.width / wight;
				float yyy2 = widget2.height / height;
				
				BackTexture.material.SetVector("_EmptyFiled2", new Vector4(xx2 - xxx2, xx2, 1 + yy2 - yyy2, 1 + yy2));
			}
			else
			{
				BackTexture.material.SetVector("_EmptyFiled2", new Vector4(0,0,0,0));
			}

			BackTexture.enabled = false;
			BackTexture.enabled = true;
			BackTexture.material.shader = Shader.Find("Unlit/Transparent Colored Guide");
		}

		public void Test()
		{
			this.BackTexture.material.shader = Shader.Find("Unlit/Transparent Colored Guide");
		}
	}
}
