/*
 * Draws the player ship's trail as a spline-smoothed LineRenderer fed from a fixed array of past
 * positions, with the newest sample at index 0 and all others shifted down each frame. Initialise
 * finds the player-one PlayerMovement when none is assigned, then creates the child object, line,
 * spline and buffer, and Update keeps retrying it until it succeeds. Drawing only starts once the
 * array is full. From then on, the widths depend on how the ship faces relative to the main
 * camera, and the control points are pushed sideways away from the camera's view of the ship's
 * back axis.
 */
using UnityEngine;

public class PlayerTrail : MonoBehaviour {

	[Tooltip("The object containing the playerMovement script that's driving the player's ship.")]
	public PlayerMovement thePlayer;
	[Tooltip("The material to apply to the rendered trail.")]
	public Material trailMaterial;
	[Tooltip("Tells the system that this trail should render relative to the current camera, and not in world space")]
	public bool relativeToCamera = false;

	int activePoints = 0;

	[Tooltip("The number of physical points recorded from the ship's past positions and used as control points for the curve.")]
	public int trailPoints = 10;
	[Tooltip("Number of points used when building the curve, more points = smoother trail, but more expensive to calculate.")]
	public int curvePoints = 60;
	[Tooltip("The general width of the trail, this value will increase or decrease the width of the resultant trail.")]
	public float widthOfTrail = 1.0f;
	/// <summary>
	/// The setter caps the value at 2 but sets no lower bound; Initialise stores half of
	/// widthOfTrail here, e.g. 0.5 for the default 1.
	/// </summary>
	float activeWidth = 1.0f;
	public float ActiveWidth {
		get{ return activeWidth; }
		set{ activeWidth = Mathf.Min (2.0f, value); }
	}
	[Tooltip("The trail increases width according to speed, this value limits this expansion to a fixed width.")]
	public float maxWidth = 3.0f;

	Vector3[] points;
	MF_Spline thePath;
	LineRenderer theTrail;
	GameObject trailGameObject = null;
	bool initialised;

	/// <summary>
	/// Returns null until Initialise has created the LineRenderer.
	/// </summary>
	public Renderer GetRenderer()
	{
		return theTrail;
	}

	bool Initialise()
	{
		if(thePlayer == null)
		{
			thePlayer = PlayerMovement.FindPlayerMovement(PlayerNumber.playerOne);
		}

		if(thePlayer == null)
		{
			Debug.LogError("This component REQUIRES the playerMovement field be set up!");
			// Returns false with nothing created, so Update calls Initialise again next frame and
			// this error is logged every frame until a player is found.
			return initialised;
		}

		if(trailGameObject == null)
		{
			trailGameObject = new GameObject();
			trailGameObject.transform.parent = transform;
			trailGameObject.name = "PlayerTrail";
		}

		if(theTrail == null)
		{
			theTrail = trailGameObject.AddComponent<LineRenderer>();
			theTrail.material = trailMaterial;

			theTrail.positionCount = curvePoints;
			int verts;
			for(verts=0; verts < curvePoints; verts++)
			{
				theTrail.SetPosition(verts,Vector3.zero);
			}

			// Goes through the property so the cap of 2 applies.
			ActiveWidth = widthOfTrail * 0.5f;

			theTrail.endColor = theTrail.startColor = Color.white;
			theTrail.startWidth = 0;
			theTrail.endWidth = activeWidth;

			theTrail.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			theTrail.receiveShadows = false;
		}

		if (thePath == null)
		{
			thePath = gameObject.AddComponent<MF_Spline>();
			thePath.CreateFromScratch(trailPoints, false);
		}

		if(points == null)
		{
			points = new Vector3[trailPoints];
		}
		
		if(thePath != null)
		{
			activePoints = 0;
			initialised = true;
		}
		
		return initialised;
	}

	void Start () {
		Initialise ();
	}

	void Update () {
		if(!initialised && !Initialise())
		{
			return;
		}

		Vector3 thisPosition = transform.position;
		Vector3 offset = Vector3.zero;
		if(relativeToCamera)
		{
			offset = Camera.main.transform.position;
			thisPosition-=offset;
		}

		// Copies from the end toward the front so each slot is read before it is overwritten; the
		// sample at trailPoints-1 is dropped.
		for(int i = trailPoints-2; i >= 0; --i)
		{
			points[i+1] = points[i];
		}
		// The newest sample sits 0.1 units behind the ship along its local back direction.
		points[0] = thisPosition + thePlayer.transform.rotation * Vector3.back * 0.1f;

		activePoints = Mathf.Min(trailPoints,activePoints+1);

		Vector3 playerFacing = thePlayer.transform.forward;
		Vector3 worldFacing = Camera.main.transform.forward;

		// Cosine of the angle between ship and camera facing: 1 when both face the same way, 0
		// when perpendicular, negative when the ship faces the camera.
		float pitchDiff = Vector3.Dot(playerFacing,worldFacing);

		if(activePoints == trailPoints)
		{
			if(pitchDiff >= 0)
			{
				// Control point 0 is the newest sample, so startWidth is at the ship; e.g.
				// activeWidth 0.5 and pitchDiff 0.8 give 0.02 there and 0.4 at the oldest end.
				theTrail.startWidth = activeWidth * 0.04f;
				theTrail.endWidth = activeWidth * pitchDiff;
			}
			else
			{
				theTrail.startWidth = activeWidth * 0.1f;
				theTrail.endWidth =  0;
			}

			float bright = 1.0f;
			Color start = new Color(bright,bright,bright,bright);
			Color end = new Color(0,0,0,0);
			theTrail.startColor = start;
			theTrail.endColor = end;

			// Assign the points to the spline
			for(int i=0; i < trailPoints; ++i)
			{
				// Camera position in the ship's local space; projecting it onto the local back
				// axis gives the nearest axis point, and directionToPoint runs from the camera to
				// that point with distanceFromPoint as its length.
				Vector3 cameraPositionInLocalSpace = Quaternion.Inverse(thePlayer.transform.rotation) * (Camera.main.transform.position - thePlayer.transform.position);
				Vector3 nearestPointToCamera = Vector3.back;
				Vector3 behindPoint = nearestPointToCamera * Vector3.Dot(cameraPositionInLocalSpace,nearestPointToCamera);
				Vector3 directionToPoint = behindPoint - cameraPositionInLocalSpace;
				float distanceFromPoint = directionToPoint.magnitude;



				directionToPoint.Normalize();
				// Normalized, rotated by the camera's rotation and scaled to 6 units.
				directionToPoint = Camera.main.transform.rotation  * directionToPoint;
				directionToPoint *= 6.0f;

				// No sideways push when the camera is more than 6 units from the back axis or the
				// ship faces the camera.
				if(distanceFromPoint > 6 || pitchDiff < 0 )
				{
					directionToPoint*=0;
				}

				// The push grows with the index: none at the newest sample, 9/10 of it (5.4 units)
				// at the oldest of 10.
				Vector3 offsetPoint = points[i] + offset + directionToPoint * (float)i / trailPoints;

				thePath.SetControlPoint(i, offsetPoint);
			}

			// Run the spline and map to the LineRenderer
			for(int i = 0; i < curvePoints; ++i)
			{
				// Same 0-to-1 sampling as the control points, but curvePoints is not capped here,
				// so the default 60 vertices are used.
				theTrail.SetPosition(i,thePath.GetPosition((float)i / (curvePoints-1)));
			}
		}
	}
}
