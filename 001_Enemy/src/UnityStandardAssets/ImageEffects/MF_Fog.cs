/*
 * Camera image effect that redraws each frame through a material built from theShader. It passes
 * the scene's fog colour and the four slider values (start, end, maximum and power) to the shader
 * as parameters.
 */
using System;
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	[ExecuteInEditMode]
	[RequireComponent (typeof(Camera))]
	[AddComponentMenu ("Image Effects/Fog/ZenraVik Fog")]
	public class MF_Fog : PostEffectsBase
	{
		public Shader theShader;
		private Material theMaterial;
		[Range (0.0f, 1.0f)]
		public float fogEnd = 1.0f;
		[Range (0.0f, 1.0f)]
		public float fogStart = 0.0f;
		[Range (0.01f, 2.0f)]
		public float fogPower = 0.5f;
		[Range (0.0f, 1.0f)]
		public float fogMaximum = 0.5f;

		public override bool CheckResources ()
		{
			CheckSupport (true); // Requires depth
			
			theMaterial = CheckShaderAndCreateMaterial (theShader, theMaterial);
			if (!isSupported)
				ReportAutoDisable ();
			return isSupported;
		}
		
		void OnRenderImage (RenderTexture source, RenderTexture destination)
		{
			if (CheckResources () == false)
			{
				// If the shader or depth support is unavailable, the frame is copied through
				// unchanged so the camera still outputs an image.
				Graphics.Blit (source, destination);
				return;
			}
			
			theMaterial.SetColor ("_FogColor", RenderSettings.fogColor);
			theMaterial.SetFloat ("_FogStart", fogStart);
			theMaterial.SetFloat ("_FogEnd", fogEnd);
			theMaterial.SetFloat ("_FogMaximum", fogMaximum);
			theMaterial.SetFloat ("_FogPower", fogPower);
			
			Graphics.Blit (source, destination, theMaterial);
		}
	}
}
