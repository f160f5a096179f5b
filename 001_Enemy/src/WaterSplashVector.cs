using UnityEngine;

/// <summary>
/// Places spray where the sea surface crosses the segment from pointA to pointB, and emits only
/// while the sea level lies between the two ends.
/// </summary>
public class WaterSplashVector : MonoBehaviour 
{
	public Object waterSprayPrefab;
	public Transform pointA;
	public Transform pointB;

	private Vector3 lowPoint;
	private Vector3 highPoint;
	private Vector3 velocity;
	private Vector3 lastFramesPosition;
	private GameObject waterSprayInstance;
	private ParticleSystem theParticleSystem;
	private float originalEmissionRate;
	private float originalStartSpeed;
	private Ocean theOcean;
	private float seaLevel;
	private ParticleSystem.MainModule mainModule;
	private ParticleSystem.EmissionModule emissionModule;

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
				mainModule = theParticleSystem.main;
				emissionModule = theParticleSystem.emission;
			}
		}
	}

	void Start()
	{
		originalEmissionRate = emissionModule.rateOverTimeMultiplier;
		originalStartSpeed = mainModule.startSpeedMultiplier;
		emissionModule.rateOverTimeMultiplier = 0.0f;
	}
	
	// Update is called once per frame
	void Update () 
	{
		// What are the bottom and top points of the line?
		if (pointA.position.y > pointB.position.y)
		{
			// The ends are ordered by height so the fraction below runs from 0 at the low end to 1
			// at the high end.
			highPoint = pointA.position;
			lowPoint = pointB.position;
		}
		else
		{
			highPoint = pointB.position;
			lowPoint = pointA.position;
		}

		Vector3 position = transform.position;
		seaLevel = theOcean.transform.position.y;
		// Velocity comes from this transform, not from the two end points.
		velocity = position - lastFramesPosition;
		// Is it inside the two extents?
		if ( ( seaLevel >= lowPoint.y ) && ( seaLevel <= highPoint.y ) )
		{
			// Point the particles back the way we came
			Vector3 splashDir = -velocity.normalized + 
				new Vector3(0, 0.15f, 0);
			Quaternion particleRotation = Quaternion.LookRotation(splashDir);
			waterSprayInstance.transform.rotation = particleRotation;
			// Find out how far the sea level is along the line between the two extents
			float fraction = (seaLevel - lowPoint.y) / (highPoint.y - lowPoint.y);
			// Use the fraction to lerp between the extents to find the position to place the particle system.
			Vector3 particlePosition = Vector3.Lerp(lowPoint, highPoint, fraction);			
			// Example: low at y 0, high at y 2 and sea at 0.5 give a fraction of 0.25, a quarter
			// of the way along the segment.
			waterSprayInstance.transform.position = particlePosition;
			// Scale the emission rate by our speed
			float speed = velocity.magnitude * originalEmissionRate;
			// Same per-frame scaling as WaterSplashPoint: speed times the original rate, capped at
			// the original rate and original start speed.
			emissionModule.rateOverTimeMultiplier = Mathf.Min(speed, originalEmissionRate);
			mainModule.startSpeedMultiplier = Mathf.Min(speed, originalStartSpeed);
		}
		else
		{
			// Turn the emission rate to zero
			emissionModule.rateOverTimeMultiplier = 0.0f;
		}

		// Keep track of where we were to find out our velocity.
		lastFramesPosition = position;
	}
}
