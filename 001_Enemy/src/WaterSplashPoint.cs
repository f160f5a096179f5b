using UnityEngine;

/// <summary>
/// Emits spray at the sea surface while this point is less than sphereRadius above sea level. Any
/// height below the sea also counts. The rate is scaled by movement speed.
/// </summary>
public class WaterSplashPoint : MonoBehaviour 
{
	[Tooltip("Select the prefabbed particle system that will be driven by this point.")]
	public Object waterSprayPrefab;
	[Tooltip("Range from the sea surface over which the effect is driven.")]
	public float sphereRadius = 1.0f;

	private Vector3 velocity;
	private Vector3 lastFramesPosition;
	private GameObject waterSprayInstance;
	private ParticleSystem theParticleSystem;
	private float originalEmissionRate;
	private float originalStartSpeed;
	private Ocean theOcean;
	private float seaLevel;
	ParticleSystem.MainModule main;
	ParticleSystem.EmissionModule emission;

	void Awake()
	{
		// Grab the ocean from the scene hierarchy.
		theOcean = Object.FindObjectOfType<Ocean>();

		lastFramesPosition = transform.position;
		if (waterSprayPrefab != null)
		{
			waterSprayInstance = Instantiate(waterSprayPrefab) as GameObject;
			theParticleSystem = waterSprayInstance.GetComponent<ParticleSystem>();
			if (theParticleSystem != null)
			{
				emission = theParticleSystem.emission;
				main = theParticleSystem.main;
			}
		}
	}

	void Start()
	{
		// Keeps the inspector values as ceilings, then silences emission until the point nears the
		// sea. The modules must already have been fetched in Awake.
		originalEmissionRate = emission.rateOverTimeMultiplier;
		originalStartSpeed = theParticleSystem.main.startSpeedMultiplier;
		emission.rateOverTimeMultiplier = 0.0f;
	}

	// Update is called once per frame.
	void Update () 
	{
		Vector3 position = transform.position;
		seaLevel = theOcean.transform.position.y;
		// Velocity is displacement per frame rather than per second, so the emission it drives
		// depends on frame rate.
		velocity = position - lastFramesPosition;
		// Is it inside the sphere?
		if ( transform.position.y - seaLevel < sphereRadius)
		{
			// Point the particles back the way we came
			Vector3 splashDir = -velocity.normalized + 
				new Vector3(0, 0.15f, 0);
			// When the point has not moved, normalized gives zero and the spray points straight
			// up.
			Quaternion particleRotation = Quaternion.LookRotation(splashDir);
			waterSprayInstance.transform.rotation = particleRotation;
			// Set the position of the particle system to our 
			// current location, ignoring height
			Vector3 particlePosition = position;
			particlePosition.y = seaLevel;
			waterSprayInstance.transform.position = particlePosition;
			// Scale it's rate by our speed
			float speed = velocity.magnitude * originalEmissionRate;
			// Example: a rate of 20 and 0.02 units moved per frame give 0.4. The cap is reached at
			// one unit per frame. Start speed uses the same product, capped at its own original
			// value.
			emission.rateOverTimeMultiplier = Mathf.Min(speed, originalEmissionRate);
			main.startSpeedMultiplier = Mathf.Min(speed, originalStartSpeed);
		}
		else
		{
			emission.rateOverTimeMultiplier = 0.0f;
		}

		lastFramesPosition = position;
	}
}
