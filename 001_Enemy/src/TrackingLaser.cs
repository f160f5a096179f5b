using UnityEngine;

/// Maintains a view from an <see cref="AIController"/> for a target object and fires a laser towards the target. 
[AddComponentMenu("Scripts/ZenraVik/Effects/TrackingLaser")]
public class TrackingLaser : MonoBehaviour
{
	public Transform targetTransform;
	public Vector3 sourcePosition;
	private Material material;
	private float laserWidth = 0.015f;
	private float lockStrength;
	private LineRenderer theLine;
	private bool initialised;

	/// <summary>
	/// The source is used as a world position in Update, and lock strength widens the target end of
	/// the line.
	/// </summary>
	public void SetSourceAndLockStrength(Vector3 source, float lockStrengthIN)
	{
		sourcePosition = source;
		lockStrength = lockStrengthIN;
	}

	/// Creates a new Laser owned by gameObject and makes it target the tracking target provided.
	public static TrackingLaser Create(Transform target)
	{
		GameObject go = new GameObject();
		go.name = "Laser";

		TrackingLaser laser = go.AddComponent<TrackingLaser>();
		laser.targetTransform = target;

		return laser;
	}

	/// <summary>
	/// Returns false while there is no target. The LineRenderer is added only once, and the 0.015
	/// default width is replaced only when Settings.Get returns settings.
	/// </summary>
	private bool Initialise()
	{
		if (targetTransform != null)
		{
			// Don't add else statement here as cached objects need to detect deleted objects
			if (theLine == null)
			{
				Settings theSettings = Settings.Get();
				if (theSettings != null)
				{
					material = theSettings.enemySettings.trackingLaserMaterial;
					laserWidth = theSettings.enemySettings.laserScannerWidth;
				}

				theLine = gameObject.AddComponent<LineRenderer>();
				theLine.material = material;
				theLine.positionCount = 2;
				theLine.SetPosition(0, Vector3.zero);
				theLine.SetPosition(1, Vector3.zero);
				Color color = Color.white;
				theLine.endColor = Color.white;
				theLine.startColor = color;
				float width = laserWidth;
				theLine.endWidth = theLine.startWidth = width;
				theLine.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
				theLine.receiveShadows = false;

			}

			initialised = true;
		}

		return initialised;
	}

	// Use this for initialization 
	void Start()
	{
		Initialise();
	}

	/// Main loop updates the line.
	void Update()
	{
		// Losing the target makes every later frame retry initialisation and skip updating the
		// line until a target is set again.
		if (targetTransform == null)
		{
			initialised = false;
		}

		// If we've been removed or are new and waiting to initialize
		if (!initialised)
		{
			// Attempt to initialise and if not, don't proceed
			if (!Initialise())
				return;
		}

		theLine.SetPosition(0, sourcePosition);
		theLine.SetPosition(1, targetTransform.position);
		theLine.startWidth = laserWidth;
		// The end width grows with lock strength: at 0 it equals laserWidth, and at 1 it is nine
		// times wider (0.015 becomes 0.135).
		theLine.endWidth = laserWidth * (1.0f + lockStrength * 8);
	}
}
