/*
 * Cuts up to two see-through holes in a guide overlay. Reset turns each press area's widget
 * rectangle into fractions of the given width and height and passes them to the overlay material
 * as a Vector4, with zeros when an area is unset.
 */
using UnityEngine;

namespace MobileGameDemo
{
	public class GuidePressArea : MonoBehaviour 
	{
		public GameObject PressArea1;
		public GameObject PressArea2;
		public UITexture BackTexture;

		public void Reset(float height, float width)
		{
			if(null != PressArea1)
			{
				UIWidget widget1 = PressArea1.GetComponent<UIWidget>();
				// Converts a centre-origin position to a right edge fraction; e.g. width 1000, x
				// 100 and a widget 200 wide give (100+500+100)/1000 = 0.7 right and 0.5 left.
				float size1X = PressArea1.transform.localPosition.x + width / 2 + widget1.width / 2f;
				float size1Y = PressArea1.transform.localPosition.y - height / 2 + widget1.height / 2f;
				float right1 = size1X / width;
				// The y edge is measured down from the top, so it comes out negative, and 1 +
				// turns it into a fraction from the bottom.
				float top1 = size1Y / height;
				float width1 = widget1.width / width;
				float height1 = widget1.height / height;

				BackTexture.material.SetVector("_EmptyFiled1", new Vector4(right1 - width1, right1, 1 + top1 - height1, 1 + top1));
			}
			else
			{
				BackTexture.material.SetVector("_EmptyFiled1", new Vector4(0,0,0,0));
			}
			
			
			if(null != PressArea2)
			{
				UIWidget widget2 = PressArea2.GetComponent<UIWidget>();
				float size2X = PressArea2.transform.localPosition.x + width / 2 + widget2.width / 2f;
				float size2Y = PressArea2.transform.localPosition.y - height / 2 + widget2.height / 2f;
				float right2 = size2X / width;
				float top2 = size2Y / height;
				float width2 = widget2.width / width;
				float height2 = widget2.height / height;
				
				BackTexture.material.SetVector("_EmptyFiled2", new Vector4(right2 - width2, right2, 1 + top2 - height2, 1 + top2));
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
