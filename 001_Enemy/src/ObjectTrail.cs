/*
 * Draws a smoothed trail behind this object by recording its position every frame into a ring
 * buffer, feeding those samples to an MF_Spline as control points, and sampling the spline into a
 * LineRenderer on a child object. Initialise lazily builds the child object, line, spline and
 * buffer, and Update keeps retrying it until it succeeds. The trail's width follows how far the
 * object moved since the previous frame, up to a cap. With relativeToCamera, samples are stored
 * minus the main camera position and the current camera position is added back when the control
 * points are set.
 */
using UnityEngine;

public class ObjectTrail : MonoBehaviour {
	[Tooltip("The material to apply to the rendered trail.")]
	public Material trailMaterial;
	[Tooltip("Tells the system that this trail should render relative to the current camera, and not in world space")]
	public bool relativeToCamera = false;

	/// <summary>
	/// activePoints counts how many buffer slots hold recorded positions, capped at trailPoints;
	/// currentPoint is the slot the next sample is written to.
	/// </summary>
	int activePoints = 0;
	int currentPoint = 0;

	[Tooltip("The number of physical points recorded from the ship's past positions and used as control points for the curve.")]
	public int trailPoints = 10;
	[Tooltip("Number of points used when building the curve, more points = smoother trail, but more expensive to calculate.")]
	public int curvePoints = 10;
	[Tooltip("The general width of the trail, this value will increase or decrease the width of the resultant trail.")]
	public float width = 1.0f;
	[Tooltip("The trail increases width according to speed, this value limits this expansion to a fixed width.")]
	public float maxWidth = 3.0f;

	Vector3[] points;
	MF_Spline thePath;
	LineRenderer theTrail;
	GameObject trailGameObject = null;
	bool initialised;

	public void Hide()
	{
		Show(false);
	}

	public void Show()
	{
		Show(true);
	}

	public void Show(bool show)
	{
		if (theTrail != null)
		{
			theTrail.enabled = show;
		}
	}

	/// <summary>
	/// Collapses every line vertex and every stored sample onto one position and resets both
	/// counters, so Update rebuilds the trail from empty; it does nothing until Initialise has
	/// created the LineRenderer.
	/// </summary>
	public void Clear(Vector3 holdingPosition)
	{
		if(theTrail != null)
		{
			for(int i = 0; i < curvePoints; ++i)
			{
				theTrail.SetPosition(i,holdingPosition);
			}

			for(int i = 0; i < trailPoints; ++i)
			{
				points[i] = holdingPosition;
			}

			activePoints = 0;
			currentPoint = 0;
		}
	}

	bool Initialise()
	{
		// Capped before it is used as the line's vertex count, so an Inspector value of 60 becomes
		// 10.
		curvePoints = Mathf.Min(curvePoints,10);

		if(trailGameObject == null)
		{
			trailGameObject = new GameObject();
			trailGameObject.transform.parent = transform;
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

			theTrail.endColor = theTrail.startColor = Color.white;
			theTrail.startWidth = 0;
			// Only a starting width; once more than three samples exist, Update overrides it every
			// frame.
			theTrail.endWidth = Settings.Get().playerOne.missileTrailWidth;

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
			currentPoint = 0;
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

		points[currentPoint++] = thisPosition;
		// Wraps the write index, e.g. with 10 points writing slot 9 leaves currentPoint at 10,
		// which becomes 0.
		currentPoint %= trailPoints;

		activePoints = Mathf.Min(trailPoints,activePoints+1);

		if(activePoints > 3)
		{
			// Slot of the oldest recorded sample: with 10 points, 4 active and currentPoint 4 this
			// gives 0; with a full buffer and currentPoint 3 it gives 3, the next slot to be
			// overwritten.
			int firstPoint = (trailPoints + (currentPoint-activePoints)) % trailPoints;
			
			// currentPoint-1 holds this frame's sample, so currentPoint-2 is last frame's and
			// offsetDelta is the distance moved in one frame.
			Vector3 offsetDelta = thisPosition-points[(trailPoints+(currentPoint-2)) % trailPoints];
			float myFloat = (float)offsetDelta.magnitude;
			theTrail.startWidth = 0.0f;
			// Example: maxWidth 3 caps at 0.15, so moving 0.05 with width 1 gives 0.1, while
			// moving 0.1 gives 0.2 and is capped to 0.15.
			theTrail.endWidth = Mathf.Min(maxWidth * 0.05f, myFloat * 2.0f * width);
			float bright = 1.0f;
			Color start = new Color(bright,bright,bright,bright);
			Color end = new Color(bright,bright,bright,0);
			theTrail.startColor = start;
			theTrail.endColor = end;

			// Assign the points to the spline
			for(int i=0; i < trailPoints; ++i)
			{
				// Spreads the active samples across all control points by integer division, oldest
				// first: with 10 points and 4 active, i*3/9 picks sample offsets
				// 0,0,0,1,1,1,2,2,2,3.
				thePath.SetControlPoint(i, points[(firstPoint + (i * (activePoints-1)) / (trailPoints-1)) % trailPoints] + offset);
			}

			// Run the spline and map to the LineRenderer
			for(int i = 0; i < curvePoints; ++i)
			{
				// Samples the spline at evenly spaced parameters from 0 to 1, e.g. 0, 1/9 … 1 for
				// ten vertices, so the line starts at the oldest sample.
				theTrail.SetPosition(i,thePath.GetPosition((float)i / (curvePoints-1)));
			}
		}
	}
}
