// Stand-in for the standard image effects' UnityStandardAssets.ImageEffects base classes (PostEffectsBase, GlobalFog): support checks and settings kept; nothing is drawn.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class PostEffectsBase : MonoBehaviour
	{
		protected bool isSupported = true;

		public virtual bool CheckResources()
		{
			return isSupported;
		}

		protected bool CheckSupport(bool needDepth)
		{
			return isSupported = true;
		}

		// Keeps the given material if it already uses the shader, otherwise makes one; no shader means no material and the effect turns itself off.
		protected Material CheckShaderAndCreateMaterial(Shader s, Material m2Create)
		{
			if (s == null)
			{
				Debug.Log("Missing shader in " + ToString());
				enabled = false;
				return null;
			}
			if (m2Create != null && m2Create.shader == s)
				return m2Create;
			return new Material(s);
		}

		protected void ReportAutoDisable()
		{
			Debug.LogWarning("The image effect " + ToString() + " has been disabled as it's not supported on the current platform.");
		}
	}

	public class GlobalFog : PostEffectsBase
	{
		public float startDistance;
		public float heightDensity;
	}
}
