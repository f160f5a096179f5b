/*
 * Temporarily replaces every material on an object's mesh and skinned mesh renderers with one
 * flash material. It puts back the saved materials when the countdown in Update runs out or when
 * the component is disabled. FlashObject adds the component the first time it is used on an object
 * and records that object's renderers and material arrays at that moment, so later calls reuse
 * that snapshot.
 */
using UnityEngine;

public class FlashModel : MonoBehaviour
{
	public class FlashRenderer
	{
		public Renderer theRenderer;
		public Material[] originalMaterials;
	}
	float flashTimer;
	FlashRenderer[] flashRenderers;
	
	/// <summary>
	/// Calling this again while a flash is running resets the countdown to the new duration instead
	/// of adding to it.
	/// </summary>
	public static void FlashObject(GameObject objectToFlash, float duration, Material flashMaterial)
	{
		FlashModel flashModel = objectToFlash.GetComponent<FlashModel>();
		
		if (flashModel == null)
		{
			flashModel = objectToFlash.AddComponent<FlashModel>();

			Renderer[] renderers = objectToFlash.GetComponentsInChildren<Renderer>();
			flashModel.flashRenderers = new FlashRenderer[renderers.Length];
			for(int i=0; i<flashModel.flashRenderers.Length; i++)
			{
				flashModel.flashRenderers[i] = new FlashRenderer();
				flashModel.flashRenderers[i].theRenderer = renderers[i];
				// The array copy is taken before any flash happens, so restoring never brings back
				// flash materials.
				flashModel.flashRenderers[i].originalMaterials = (Material[])renderers[i].materials.Clone();
			}
		}
		
		if (flashModel != null)
		{
			flashModel.Flash(flashMaterial, duration);
		}
	}
	
	void RestoreOriginalMaterial()
	{
		if (flashRenderers != null && flashRenderers.Length > 0)
		{
			for(int i=0; i<flashRenderers.Length; i++)
			{
				if (flashRenderers[i].theRenderer != null)
				{
					flashRenderers[i].theRenderer.materials = flashRenderers[i].originalMaterials;
				}
			}
		}
	}

	public void OnDisable()
	{
		RestoreOriginalMaterial();
	}
	
	void Flash(Material material, float duration)
	{
		// When the countdown reaches zero, Update restores the original materials.
		flashTimer = duration;

		if (flashRenderers != null && flashRenderers.Length > 0)
		{
			for(int i=0; i<flashRenderers.Length; i++)
			{
				if (flashRenderers[i].theRenderer != null)
				{
					MeshRenderer meshRenderer = flashRenderers[i].theRenderer as MeshRenderer;
					SkinnedMeshRenderer skinnedRenderer = flashRenderers[i].theRenderer as SkinnedMeshRenderer;
					
					if (skinnedRenderer != null || meshRenderer != null)
					{
						// There is one entry per material slot, so a renderer with 3 submeshes
						// gets the flash material in all 3 slots.
						Material[] flashMaterials = new Material[flashRenderers[i].theRenderer.materials.Length];

						for(int m=0; m<flashMaterials.Length; m++)
						{
							flashMaterials[m] = material;
						}
						
						flashRenderers[i].theRenderer.materials = flashMaterials;
					}
				}
			}
		}
	}

	public void Update()
	{
		if (flashTimer > 0.0f)
		{
			flashTimer -= Time.deltaTime;
			
			if (flashTimer <= 0.0f)
			{
				flashTimer = 0.0f;
				
				RestoreOriginalMaterial();
			}
		}
	}
}
