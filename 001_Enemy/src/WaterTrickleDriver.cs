using UnityEngine;

/// <summary>
/// After being submerged, emits a trickle that fades as the fill level drains from 1 to 0. The fill
/// level starts at 0, so nothing emits before the first submersion.
/// </summary>
public class WaterTrickleDriver : MonoBehaviour 
{
	[Tooltip("Select the prefabbed particle system that will be driven by this point.")]
	public Object waterSprayPrefab;
	[Tooltip("Draining rate, how fast the water drains out.")]
	public float drainRate = 1.0f;

	private GameObject waterSprayInstance;
	private ParticleSystem theParticleSystem;
	private float originalEmissionRate;
	private Ocean theOcean;
	private float seaLevel;
	private float fillLevel;
	ParticleSystem.EmissionModule emission;

	void Awake()
	{
		// Grab the ocean from the scene hierarchy.
		theOcean = Object.FindObjectOfType<Ocean>();

		if (waterSprayPrefab != null)
		{
			waterSprayInstance = Instantiate(waterSprayPrefab) as GameObject;
			theParticleSystem = waterSprayInstance.GetComponent<ParticleSystem>();
			if (theParticleSystem != null)
			{
				emission = theParticleSystem.emission;
			}
		}
	}

	void Start()
	{
		originalEmissionRate = emission.rateOverTimeMultiplier;
		emission.rateOverTimeMultiplier = 0.0f;
	}
	

	// Update is called once per frame.
	void Update () 
	{
		// Calculate the requisite emission rate according to the fill level.
		float emissionRate = 0.0f;
		seaLevel = theOcean.transform.position.y;
		// While under water the fill refills to full and nothing is emitted.
		if ( transform.position.y < seaLevel)
		{
			fillLevel = 1.0f;
		}
		else
		{
			// Decrement the fill level according to the drain rate.
			if ( fillLevel > 0.0f )
				fillLevel = Mathf.Max(0.0f, fillLevel - Time.deltaTime * drainRate);

			// Set the position of the particle system to our 
			// current location.
			waterSprayInstance.transform.position = transform.position;
			// With a drain rate of 1 the fill empties in one second. A fill of 0.25 smoothsteps to
			// about 0.156 of the original rate.
			emissionRate = originalEmissionRate * Mathf.SmoothStep(0.0f, 1.0f, fillLevel);
		}

		emission.rateOverTimeMultiplier = emissionRate;
	}
}
