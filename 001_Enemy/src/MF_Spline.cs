using UnityEngine;

/// <summary>
/// Catmull-Rom spline over an array padded with one extra control point at each end, so every
/// segment has four neighbours to sample.
/// </summary>
public class MF_Spline : MonoBehaviour {
	private struct ControlPoint {
		public Vector3 position;
		public Vector3 up;
	};
	public	CurvySpline	curvySource;
	
	int	segments;
	bool	initialised;
	bool	closedLoop;
	public bool useUpVectors;

	public bool	IsInitialised
	{
		get { return initialised; }
	}
	bool Initialise()
	{
		// any logic for building stuff that can't/shouldn't be done in Start();
		initialised = true;

		return initialised;
	}

	ControlPoint[]	controlPoints;
	
	public	int	ControlPointCount
	{
		// The two padding entries are not user points; three points give an array of 5 and a count
		// of 3.
		get { return controlPoints.Length - 2; }
	}
	
	// Use this for initialization
	public void CreateFromScratch (int numPoints, bool isClosed = false)
	{
		closedLoop = isClosed;
		
		// Fewer than 3 points leaves controlPoints unset, so every later call on this spline will
		// throw.
		if (numPoints < 3)
		{
			Debug.LogError(name + ":  Number of points for spline must be at least 3 ");
			return;
		}
		// Slot 0 and the last slot are padding; user point i lives at index i + 1.
		controlPoints = new ControlPoint[numPoints + 2];
		
		// number of segments in our spline model
		segments = numPoints - 1;
	}
	
	public void SetControlPoint(int index, Vector3 point)
	{
		SetControlPoint(index, point, Vector3.up);
	}
	
	public void SetControlPoint(int index, Vector3 point, Vector3 up)
	{
		// eh, just don't pass an the wrong index, that aint my problem you dick
		controlPoints[1 + index].position = point;
		controlPoints[1 + index].up = up;
		
		// Because of the given framework, we need to make sure additional points are made for:
		// - A "min" point that is duplicated for 2nd and penultimate index, or just the 2nd in a closed shape
		// - A "max" point that is duplicated for last and 2nd last index, or just the final in a closed shape

		if (closedLoop)
		{
			if (index == 0)			
			{
				controlPoints[controlPoints.Length-1].position = point;
				controlPoints[controlPoints.Length-1].up = up;
			}
			else if (index == segments)			
			{
				controlPoints[0].position = point;
				controlPoints[0].up = up;
			}
		}
		else
		{
			if (index == 0)			
			{
				controlPoints[0].position = point;
				controlPoints[0].up = up;
			}
			else if (index == segments)			
			{
				controlPoints[controlPoints.Length-1].position = point;
				controlPoints[controlPoints.Length-1].up = up;
			}
		}
	}
	public void BuildFromCurvy (CurvySpline source)
	{
		// Checked here as well as in CreateFromScratch so no control points are written into an
		// array that was never created.
		if (source.ControlPointCount < 3)
		{
			Debug.LogError("Curvy spline " + source.name + " has less than 3 control points, this is not a valid spline!");
			return;
		}
		CreateFromScratch(source.ControlPointCount, source.IsClosed);
		for (int i = 0; i < source.ControlPointCount; ++i)
		{
			SetControlPoint(i, source.ControlPoints[i].Position, source.ControlPoints[i].Transform.up);
		}
		curvySource = source;		
	}
	public void Reset()
	{
		tfStart = 0.0f;
	}
	/// <summary>
	/// Starting bound for GetNearestPointTF, kept between calls so each search resumes from the
	/// last answer; Reset sets it back to 0.
	/// </summary>
	float tfStart;
	
	/// <summary>
	/// Halves the interval [tfStart, 1] towards whichever end is nearer the point, for at most 10
	/// passes or until within 0.1 units (squared distance 0.01). This assumes the nearest point
	/// lies ahead of the previous result.
	/// </summary>
	public float GetNearestPointTF(Vector3 point)
	{
		// binary search:
		
		const float accuracy = 0.01f;
		
		float d = accuracy + 1;
		float tfEnd = 1.0f;
		float tfCenter = 0.0f;
		
		Vector3 posStart, posEnd, posCenter;
		
		int it = 0;
		do
		{
			tfCenter = (tfStart + tfEnd) * 0.5f;
			posStart = GetPosition(tfStart);
			posEnd = GetPosition(tfEnd);
			
			posCenter = GetPosition(tfCenter);
			
			if ((point - posStart).sqrMagnitude < (point - posEnd).sqrMagnitude)
				tfEnd = tfCenter;
			else
				tfStart = tfCenter;

			d = (posCenter - point).sqrMagnitude;
			
		} while (++it < 10 && d > accuracy);
		// when close enough, break and return this t
		this.tfStart = tfCenter;
		return tfCenter;
	}
	// works out the cumbersome mechanicals of catmull rom maths
	public void GetParameters(float tf, ref float t_out, ref int i0_out, ref int i1_out, ref int i2_out, ref int i3_out)
	{
		// Manage it, first of all
		int availableSegments = segments;
		
		// Closed loops wrap tf, so 1.25 becomes 0.25; open splines clamp it to [0, 1].
		if (closedLoop)
		{
			availableSegments++;
			
			tf = Mathf.Repeat(tf, 1.0f);
		}
		else
		{
			tf = Mathf.Clamp01(tf);
		}
		
		// convert Time into point indices and my favourite special t
		t_out = tf * availableSegments;
		
		// Determine our index set based on t
		i0_out = Mathf.FloorToInt(t_out);
		
		// Calculate our internal t
		t_out = t_out - Mathf.Floor(t_out);
		
		//	nudge the search points around a bit if we're can't do full 4 vectors
		//	Games: please clamp this to the nearest segment:
		if (i0_out + 3 >= controlPoints.Length && !closedLoop)
		{
			i0_out = i0_out - 1;
			t_out = 1;
		}
		
		// SAFETY FIRST
		i0_out = i0_out % controlPoints.Length;
		i1_out = (i0_out + 1) % controlPoints.Length;
		i2_out = (i0_out + 2) % controlPoints.Length;
		i3_out = closedLoop ? (i0_out + 2) % (controlPoints.Length - 2) + 1 : (i0_out + 3) % controlPoints.Length;

	}
	
	public Vector3 GetUp(float t, int i0, int i1)
	{
		// Without up vectors, world up is used, so a tangent pointing straight up or down gives a
		// degenerate frame.
		if (useUpVectors)
			return Vector3.Lerp(controlPoints[i0].up, controlPoints[i1].up, t);
		else
			return Vector3.up;
	}

	public Vector3 GetTangent(float t, int i0, int i1, int i2, int i3)
	{		
		Vector3	p0 = controlPoints[i0].position;
		Vector3	p1 = controlPoints[i1].position;
		Vector3	p2 = controlPoints[i2].position;
		Vector3	p3 = controlPoints[i3].position;

		// Tangent is the derivative of position against t:
		// T = [1, 2t, 3t^2] * M * [p0, p1, p2, p3]^T		(if we omit the 0.5 for performance since we're normalising at the end)
		
		return (	(		-	p0 					 +		p2)		+
					(	  4*p0 -  10*p1 +  8 * p2 -  2*p3) * t		+
					(	 -3*p0 +  9*p1 -  9 * p2 +  3*p3) * (t * t)).normalized;
	}

	public Vector3 GetTangent(float tf)
	{
		float	t = 0.0f;
		int		i0 = 0;
		int		i1 = 0;
		int		i2 = 0;
		int		i3 = 0;
		
		GetParameters(tf, ref t, ref i0, ref i1, ref i2, ref i3);

		return GetTangent(t, i0, i1, i2, i3);
	}
	
	public Vector3 GetNormal(float tf)
	{
		float	t = 0.0f;
		int		i0 = 0;
		int		i1 = 0;
		int		i2 = 0;
		int		i3 = 0;
		
		GetParameters(tf, ref t, ref i0, ref i1, ref i2, ref i3);
		
		Vector3 normal = Vector3.zero;
		
		Vector3	t0 = GetTangent(t, i0, i1, i2, i3);
		//	So, to get the normal, we had that with the chosen up vector to get a right, then cross right against the tangent to get up again (shazam)...
		//	I'll admit, this isn't true to the name of this method, but this calculation is done for orienting the thing whereever it is along the spline...
		Vector3 t1 = Vector3.Cross(t0, GetUp(t, i0, i1));
		normal = Vector3.Cross(t1, t0);
		
		
		return normal;
	}

	public Vector3	GetPosition(float tf)
	{
		float	t = 0.0f;
		int		i0 = 0;
		int		i1 = 0;
		int		i2 = 0;
		int		i3 = 0;
		
		GetParameters(tf, ref t, ref i0, ref i1, ref i2, ref i3);
		
		Vector3	p0 = controlPoints[i0].position;
		Vector3	p1 = controlPoints[i1].position;
		Vector3	p2 = controlPoints[i2].position;
		Vector3	p3 = controlPoints[i3].position;

		// Position is the product of a vector of x^3:
		// SMASH! [t^3, t^2, t, 1] * M * [p0, p1, p2, p3]^T

		return  0.5f * ( 2*p1 + (-p0 + p2) * t + (2*p0 - 5*p1 + 4*p2 - p3) * (t*t) + (-p0 + 3*p1 - 3*p2 + p3) * (t*t*t));
	}

	public Quaternion	GetOrientation(float tf)
	{
		float	t = 0.0f;
		int		i0 = 0;
		int		i1 = 0;
		int		i2 = 0;
		int		i3 = 0;
		
		GetParameters(tf, ref t, ref i0, ref i1, ref i2, ref i3);

		Quaternion	_orientation;
		Vector3	_up;
		Vector3	_forward = GetTangent(t, i0, i1, i2, i3);
		// A normalised tangent is either about length 1 or zero (when neighbouring points
		// coincide), and zero would make LookRotation invalid.
		if (_forward.sqrMagnitude < 0.5f)
			return Quaternion.identity;

		Vector3	temp = Vector3.Cross(_forward, GetUp(t, i0, i1));
		_up = Vector3.Cross(temp, _forward);

		_orientation = Quaternion.LookRotation(_forward, _up);
		return	_orientation;
	}

	/// <summary>
	/// Samples the segment once and works out position and tangent inline, instead of calling
	/// GetPosition and GetOrientation, which would each run GetParameters.
	/// </summary>
	public void	GetPositionAndOrientation(float tf, ref Vector3 position_out, ref Quaternion rotation_out)
	{
		float	t = 0.0f;
		int		i0 = 0;
		int		i1 = 0;
		int		i2 = 0;
		int		i3 = 0;

		GetParameters(tf, ref t, ref i0, ref i1, ref i2, ref i3);

		//	***
		//	Position:
		//
		Vector3	p0 = controlPoints[i0].position;
		Vector3	p1 = controlPoints[i1].position;
		Vector3	p2 = controlPoints[i2].position;
		Vector3	p3 = controlPoints[i3].position;

		// Position is the product of a vector of x^3:
		// SMASH! [t^3, t^2, t, 1] * M * [p0, p1, p2, p3]^T

		position_out =  0.5f * ( 2*p1 + (-p0 + p2) * t + (2*p0 - 5*p1 + 4*p2 - p3) * (t*t) + (-p0 + 3*p1 - 3*p2 + p3) * (t*t*t));

		//	***
		//	Rotation:
		//
		
		// The forward vector of Untiy is 'Z', so align the tangent (which is traveling trajectory when following our catmull spline) with forwards
		Vector3	_forward = -p0 + p2 + (4*p0 - 10*p1 + 8 * p2 -  2*p3) * t + (-3*p0 + 9*p1 -  9 * p2 +  3*p3) * (t * t);			//	GetTangent()
		_forward.Normalize();
		if (_forward.sqrMagnitude < 0.5f)
		{
			rotation_out = Quaternion.identity;
		}
		else
		{
			Vector3	temp = Vector3.Cross(_forward, GetUp(t, i0, i1));
			Vector3	_up = Vector3.Cross(temp, _forward);

			rotation_out = Quaternion.LookRotation(_forward, _up);
		}
	}

	/// <summary>
	/// Debug visuals comparing this spline against the Curvy source at tf 0.5. This needs
	/// curvySource to be set.
	/// </summary>
	void CreateDisplay()
	{
		// some test visuals
		for (float t = 0.0f; t <= 1.0f; t += 0.001f)
		{
			GameObject	go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
			go.name = "TheSpline";
			go.transform.parent = transform;
			go.transform.localPosition = GetPosition(t);
			go.transform.localScale = Vector3.one * 0.03f;
		}

		// curvy
		float	tfTestPos = 0.5f;
		
		// Curvy
		GameObject	goCurvy = GameObject.CreatePrimitive(PrimitiveType.Cube);
		goCurvy.name = "CURVY";
		goCurvy.transform.parent = transform;
		goCurvy.transform.localPosition =  curvySource.Interpolate(tfTestPos);
		goCurvy.transform.localScale = Vector3.one * 0.1f;

		// Spline
		GameObject	goSpline = GameObject.CreatePrimitive(PrimitiveType.Cube);
		goSpline.name = "MF_Spline";
		goSpline.transform.parent = transform;
		goSpline.transform.localPosition = GetPosition(tfTestPos);
		goSpline.transform.localScale = Vector3.one * 0.1f;
		
		// Tangent
		Vector3	tangent = GetTangent(tfTestPos);
		for (float s = 0.0f; s < 1.0f; s += 0.1f)
		{
			GameObject	goTangent = GameObject.CreatePrimitive(PrimitiveType.Cube);
			goTangent.name = "Tangent";
			goTangent.transform.parent = transform;
			goTangent.transform.localPosition = GetPosition(tfTestPos) + tangent * s;
			goTangent.transform.localScale = Vector3.one * 0.04f;
		}

		Vector3	normal = GetNormal(tfTestPos);
		for (float s = 0.0f; s < 1.0f; s += 0.1f)
		{
			GameObject	goNormal = GameObject.CreatePrimitive(PrimitiveType.Sphere);
			goNormal.name = "Normal";
			goNormal.transform.parent = transform;
			goNormal.transform.localPosition = GetPosition(tfTestPos) + normal * s;
			goNormal.transform.localScale = Vector3.one * 0.04f;
		}


		// orientation test

		GameObject	goOrient = GameObject.CreatePrimitive(PrimitiveType.Capsule);
		goOrient.name = "Normal";
		goOrient.transform.parent = transform;
		goOrient.transform.localPosition = GetPosition(tfTestPos);
		goOrient.transform.localScale = Vector3.one;
		goOrient.transform.localScale = Vector3.one * 0.1f;
		goOrient.transform.localRotation = GetOrientation(tfTestPos);
	}	
	
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {

		if (!initialised && !Initialise())
			return;
	}
}
