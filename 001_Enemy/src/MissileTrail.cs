using UnityEngine;

/// <summary>
/// The visible trail of one player missile: a line along an arc from the ship's hardpoint to the
/// target, whose head reaches the target just as the explosion is due. Target creates one per shot,
/// parents it to itself and destroys it on impact.
/// </summary>
public class MissileTrail : MonoBehaviour
{
	public int hardpointIndex = 0;

	private const int trailPoints = 10;						// Points along the arc drawn by the LineRenderer

	private LineRenderer theTrail;
	private Vector3 launchPosition;
	private Vector3 victimPosition;
	private bool victimHasBeenSet = false;					// Until a victim is given, the missile heads for its parent
	private Transform launchPoint = null;					// Once set, these transforms are followed every frame
	private Transform impactPoint = null;
	private float arcAmount;
	private float trailWidth;
	private float flightTimeS;
	private float timerS = 0.0f;
	private bool hidden = false;

	// Utility routine to make the trail on its own object, the caller parents it to the target
	public static MissileTrail Create(int hardpoint, Vector3 from, int timeToExplosionMS)
	{
		var trailObject = new GameObject();
		trailObject.name = "MissileTrail";
		trailObject.transform.position = from;
		var trail = trailObject.AddComponent<MissileTrail>();
		ZenraVik.PlayerSettings playerSettings = Settings.Get().playerOne;

		trail.hardpointIndex = hardpoint;
		trail.launchPosition = trail.victimPosition = from;
		trail.arcAmount = playerSettings.missileArcAmount;
		trail.trailWidth = playerSettings.missileTrailWidth;
		// The flight time is never zero, so the progress fraction below stays finite.
		trail.flightTimeS = Mathf.Max(0.001f, timeToExplosionMS / 1000.0f);

		// The line is made here rather than in Start, so it is complete in the frame of launch
		LineRenderer line = trail.theTrail = trailObject.AddComponent<LineRenderer>();
		line.material = playerSettings.missileTrailMaterial;
		line.positionCount = trailPoints;
		for(int i = 0; i < trailPoints; ++i)
		{
			line.SetPosition(i, from);
		}
		line.startColor = line.endColor = Color.white;
		// Thin at the launch end, full width at the missile's head
		line.startWidth = 0.0f;
		line.endWidth = trail.trailWidth;
		line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		line.receiveShadows = false;

		return trail;
	}

	public void OverrideMissileArc(float newArcParam)
	{
		arcAmount = newArcParam;
	}

	public void OverrideMissileTrailWidth(float newTrailWidth)
	{
		trailWidth = newTrailWidth;
	}

	public void SetPositions_UseHardpoint(Vector3 launch, Vector3 victim)
	{
		launchPosition = launch;
		victimPosition = victim;
		victimHasBeenSet = true;
	}

	// At impact the missile has arrived; from here the trail follows both transforms
	public void SetImpactAndLaunchPoints_UseHardpoint(Transform impact, Transform launch)
	{
		impactPoint = impact;
		launchPoint = launch;
		timerS = flightTimeS;
	}

	// A hidden missile is no longer drawn and stops moving
	public void Hide()
	{
		hidden = true;
		theTrail.enabled = false;
	}

	void Update()
	{
		if (hidden)
		{
			return;
		}

		if (launchPoint != null)
		{
			launchPosition = launchPoint.position;
		}

		if (impactPoint != null)
		{
			victimPosition = impactPoint.position;
		}
		else if (!victimHasBeenSet && (transform.parent != null))
		{
			victimPosition = transform.parent.position;
		}

		timerS = Mathf.Min(timerS + Time.deltaTime, flightTimeS);
		float progress = timerS / flightTimeS;

		// The arc bulges sideways by arcAmount of half the launch-to-victim distance, on the side
		// the victim lies, as the enemy missiles do; a negative amount bends it the other way.
		Vector3 diff = victimPosition - launchPosition;
		float direction = Mathf.Sign(diff.x);
		Vector3 sideAdjust = Vector3.Cross(diff.normalized, Vector3.up) * direction * arcAmount * diff.magnitude * 0.5f;
		Vector3 arcMid = (launchPosition + victimPosition) * 0.5f - sideAdjust;

		// The line runs from the launch point to the missile's head, which is progress of the way
		// along the quadratic curve through the bulge.
		for(int i = 0; i < trailPoints; ++i)
		{
			float t = progress * i / (trailPoints - 1);
			float s = 1.0f - t;
			theTrail.SetPosition(i, (s * s) * launchPosition + (2.0f * s * t) * arcMid + (t * t) * victimPosition);
		}

		theTrail.startWidth = 0.0f;
		theTrail.endWidth = trailWidth;
	}
}
