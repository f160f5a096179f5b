/*
 * Binds four render textures to the _MainTex1 to _MainTex4 slots of its RawImage's material and
 * shows the first one as the image texture.
 */
using UnityEngine;
using UnityEngine.UI;

public class RenderSelector : MonoBehaviour
{
	private RawImage imageToChange;
	private Material material;
	
	void Start()
	{
		imageToChange = GetComponent<RawImage>();
		material = imageToChange.material;
	}
	
	public void ChangeToRenderTexture(RenderTexture rt1, RenderTexture rt2, RenderTexture rt3, RenderTexture rt4)
	{
		// Start must have cached the image first; a call with any texture missing changes nothing.
		if(rt1 != null && rt2 != null && rt3 != null && rt4 != null && imageToChange != null)
		{
			material.SetTexture("_MainTex1", rt1);
			material.SetTexture("_MainTex2", rt2);
			material.SetTexture("_MainTex3", rt3);
			material.SetTexture("_MainTex4", rt4);
			
			imageToChange.texture = rt1;
		}
	}
}
