using UnityEngine;

[AddComponentMenu("Scripts/ZenraVik/Effects/LaserBeam")]
public class LaserBeam : MonoBehaviour
{
	public Transform source;						// Transform specifying source of the Laser
	public Vector3 targetPosition;					// Position vector specifying target of the Laser
	public Material material;                                      //  Material (additive Tinted, BriSun and Autoburn)

	private LineRenderer theLine;                                   // The LineRenderer object
	private Transform initialImpactPoint;					// The intial target (destination) for the laser
	private Transform impactPoint;							// The target (destination) point for the laser
	private bool targetHasBeenSet = false;					// Has a target been set explicitly?
	private float timer;									// Timer...
	private bool initialised = false;

	public void SetImpactPoint( Transform impact )
	{
		impactPoint = impact;
		targetHasBeenSet = true;
	}

	public void SetLaserTarget( Vector3 target )
	{
		targetHasBeenSet = true;
		targetPosition = target;
	}

	// Utility routine to make the beam and attach it to the object
	public static LaserBeam Create(Transform sourceTransform, Transform initialImpactPoint )
	{
		var objectBeam = new GameObject();
		objectBeam.name = "Laser";
		var beam = objectBeam.AddComponent<LaserBeam>();
		beam.source = sourceTransform;
		Settings settings = Settings.Get();
		beam.material = settings.playerOne.laserMaterial;
		beam.initialImpactPoint = initialImpactPoint;

		return beam;
	}

	bool Initialise()
	{
		// Any target set before Start is discarded here, so until impactPoint or SetLaserTarget is
		// used the beam follows initialImpactPoint.
		targetHasBeenSet = false;

		if (source != null)
		{
			if (theLine == null)
			{
				ZenraVik.PlayerSettings notePrefabs = Settings.Get().playerOne;

				// Create new LineRenderer
				theLine = gameObject.AddComponent<LineRenderer>();
				
				theLine.material = material;
				
				theLine.positionCount = 2;
				theLine.SetPosition( 0, Vector3.zero);
				theLine.SetPosition( 1, Vector3.zero);
				
				theLine.startColor = Color.white;
				theLine.endColor = Color.white;
				
				theLine.startWidth = notePrefabs.laserWidth;
				theLine.endWidth = notePrefabs.laserWidth;

				theLine.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
				theLine.receiveShadows = false;
			}
			
			initialised = true;
			
			timer = 1.0f;
			// Guarantees removal after one second even if the width fade in Update does not
			// finish.
			Destroy(gameObject, 1.0f);
		}

		return initialised;
	}

	// Use this for initialization
	void Start()
	{
		Initialise();
	}

	// Update is called once per frame
	void Update()
	{
		// Check that the source still exists, if suddenly deleted...
		if (source == null)
		{
			initialised = false;
			return;
		}

		PlayerMovement player = PlayerMovement.FindPlayerMovement(PlayerNumber.playerOne);
		Vector3 playerForwardVector = player.transform.forward;
		Vector3 cameraForwardVector = Camera.main.transform.forward;
		float dotProduct = Vector3.Dot(playerForwardVector, cameraForwardVector);

		// Distance along Z is signed by how closely the player and camera face the same way; a
		// beam more than 10 units behind is destroyed at once.
		float dist = (targetPosition.z - source.position.z) * dotProduct;

		if (dist > -10)
		{
			if (!initialised && !Initialise())
			{
				return;
			}

			if (impactPoint)				// If we have a target (and it's not null)
			{
				targetPosition = impactPoint.position;
			}
			else
			{
				if (!targetHasBeenSet)
				{
					targetPosition = initialImpactPoint.position;
				}
			}
			
			timer -= Time.deltaTime;
			// timer runs from 1 down to 0, so the width falls off steeply; at timer 0.5 the factor
			// is about 0.18. Below zero Pow gives NaN, so the destroy check may not fire and the
			// one-second Destroy ends the beam.
			float lerpedTimer = Mathf.Pow (timer, 2.5f);
			
			theLine.SetPosition( 0, source.position );
			theLine.SetPosition( 1, targetPosition );
			
			float beamWidth = (Settings.Get().playerOne.laserWidth) * lerpedTimer;
			// These writes go to theLine.material, which Unity gives to this renderer alone, so
			// other beams using the shared material are left untouched.
			theLine.material.SetFloat("_InvFade", 3);
			theLine.material.SetFloat("_EmissionGain", Mathf.SmoothStep(0.0f, 1.0f, lerpedTimer));
			theLine.endWidth = theLine.startWidth = beamWidth;

			if (lerpedTimer <= 0.0f)
			{
				Destroy(gameObject);
			}
		}
		else
		{
			Destroy(gameObject);
		}
	}
}
