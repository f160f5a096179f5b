/*
 * Builds a shield mesh as a child of the skinned mesh with the most triangle indices in this
 * hierarchy, then animates its tint alpha, scale and position. PulseShield starts a short flash.
 * ShieldLoss starts an expanding fade, which is followed by a pulse if shield level remains, or by
 * scaling the shield to zero if none does. The loss animation only advances on frames with no
 * pulse running.
 */
using UnityEngine;

public class ShieldEffect : MonoBehaviour {

	public Mesh theSourceMesh;
	public Material shieldMaterial;
	MeshRenderer theRenderer;
	GameObject shieldObject;

	float pulseTimer = 0.0f;
	float lossTimer = 0.0f;
	/// <summary>
	/// Changed only by ShieldLoss, to one below the level passed in and never below 0.
	/// </summary>
	int shieldLevel = 1;
	bool justLostShield = false;

	public float meshScale = 1.0f;

	Vector3 meshCentreOriginal;
	Color shieldColourOriginal;

	public void PulseShield()
	{
		pulseTimer = 1.0f;
	}

	public void ShieldLoss(int lastLevel)
	{
		lossTimer = 1.0f;
		shieldLevel = Mathf.Max(0,lastLevel-1);
		justLostShield = true;
	}

	// Use this for initialization
	void Start () {
		justLostShield = false;
		SkinnedMeshRenderer[] childMeshRenderers = GetComponentsInChildren<SkinnedMeshRenderer>();
		int longestMesh = 0;
		Mesh targetMesh = null;
		Transform targetTransform = null;
		foreach(SkinnedMeshRenderer renderer in childMeshRenderers)
		{
			// triangles.Length counts indices, three per triangle; the largest mesh only decides
			// which transform becomes the parent.
			if(renderer.sharedMesh.triangles.Length > longestMesh)
			{
				longestMesh = renderer.sharedMesh.triangles.Length;
				targetMesh = renderer.sharedMesh;
				targetTransform = renderer.transform;
			}
		}

		// The mesh shown is a copy of theSourceMesh; the shield object is created only if some
		// skinned renderer was found.
		targetMesh = Instantiate(theSourceMesh);

		// Create an object for the new mesh
		if(targetMesh != null && targetTransform != null)
		{
			shieldObject = new GameObject();
			shieldObject.name = "Shield mesh";
			shieldObject.transform.parent = targetTransform;
			shieldObject.transform.rotation = targetTransform.rotation;
			shieldObject.transform.localPosition = Vector3.zero;
			shieldObject.transform.localScale = Vector3.one * meshScale;
			MeshFilter clonedFilter = (MeshFilter)shieldObject.AddComponent(typeof (MeshFilter));
			clonedFilter.mesh = Instantiate(targetMesh);
			meshCentreOriginal = clonedFilter.mesh.bounds.center;

			theRenderer = shieldObject.AddComponent(typeof (MeshRenderer)) as MeshRenderer;
			theRenderer.material = shieldMaterial;
			Color tint = theRenderer.material.GetColor("_TintColor");
			shieldColourOriginal = tint;
			// pulseTimer starts at 0 and sin(0) is 0, so the shield is invisible until a pulse.
			tint.a = Mathf.Clamp01(Mathf.Sin(pulseTimer * Mathf.PI));
			theRenderer.material.SetColor("_TintColor", tint);
		}
	}

	// Update is called once per frame
	void Update () {

		// Handle pulsing (bright effect that quickly fades away after field is restored)
		if(pulseTimer > 0.0f)
		{
			// The pulse lasts 0.5 s: alpha sin(timer·π) rises from 0 to 1 at the midpoint and
			// back, and the scale peaks at meshScale, e.g. 1.2.
			pulseTimer -= Time.deltaTime * 2.0f;
			Color newShieldColour = shieldColourOriginal;
			newShieldColour.a = Mathf.Clamp01(Mathf.Sin(pulseTimer * Mathf.PI));
			theRenderer.material.SetColor("_TintColor", newShieldColour);
			float targetlocalScale = 1.0f + newShieldColour.a * (meshScale - 1.0f);
			shieldObject.transform.localScale = Vector3.one * targetlocalScale;
			// Shifts by half the scale change times the mesh's bounds centre, plus 6 units on
			// local z.
			shieldObject.transform.localPosition = meshCentreOriginal * (0.5f * (1.0f-targetlocalScale)) + new Vector3(0.0f,0.0f,6.0f);
		}
		else
		{
			pulseTimer = 0.0f;

			// Handle the loss effect (inside shield appears briefly due to loss of shield, then disappears after player returns to combat)
			if(lossTimer > 0.0f)
			{
				// The loss lasts 0.25 s: scale grows from 1 to 4, the z offset grows with it, and
				// every tint channel, alpha included, fades with the timer.
				lossTimer -= Time.deltaTime * 4.0f;
				float targetlocalScale = 4.0f - 3.0f * lossTimer;
				Color newShieldColour = shieldColourOriginal * (lossTimer);

				shieldObject.transform.localScale = Vector3.one * targetlocalScale;
				shieldObject.transform.localPosition = meshCentreOriginal * (0.5f * (1.0f-targetlocalScale)) + new Vector3(0.0f,0.0f,6.0f * targetlocalScale);
				theRenderer.material.SetColor("_TintColor", newShieldColour);
			}
			else
			{
				// justLostShield makes this run once per loss: the scale is reset and a pulse
				// follows if shield remains.
				if(shieldLevel > 0 && justLostShield)
				{
					justLostShield = false;
					shieldObject.transform.localScale = Vector3.one;
					PulseShield();
				}
				lossTimer = 0.0f;
				// With no shield left, the zero scale is reapplied every frame no pulse is
				// running.
				if(shieldLevel < 1)
				{
					shieldObject.transform.localScale = Vector3.zero;
				}
			}
		}
	}
}
