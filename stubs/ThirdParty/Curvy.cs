// Stand-in for the Curvy spline library: CurvySpline is a component whose control points are its child objects carrying CurvySplineSegment; the curve is a Catmull-Rom through their world positions, tf 0..1 spread evenly over the segments, length found by sampling.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum CurvyOrientation
{
	None,
	ControlPoints
}

public class CurvySplineSegment : MonoBehaviour
{
	public Transform Transform { get { return transform; } }

	public Vector3 Position
	{
		get { return transform.position; }
		set { transform.position = value; }
	}
}

public class CurvySpline : MonoBehaviour
{
	const int k_SamplesPerSegment = 16;

	public bool IsClosed;
	public CurvyOrientation Orientation = CurvyOrientation.ControlPoints;
	List<CurvySplineSegment> points;

	public bool IsInitialized { get { return true; } }

	public List<CurvySplineSegment> ControlPoints
	{
		get
		{
			if (points == null)
			{
				Refresh();
			}
			return points;
		}
	}

	public int ControlPointCount { get { return ControlPoints.Count; } }

	int SegmentCount { get { int n = ControlPointCount; return n < 2 ? 0 : (IsClosed ? n : n - 1); } }

	// Gathers the control points again from the child objects, in child order.
	public void Refresh()
	{
		points = new List<CurvySplineSegment>();
		for (int i = 0; i < transform.childCount; i++)
		{
			CurvySplineSegment cp = transform.GetChild(i).GetComponent<CurvySplineSegment>();
			if (cp != null)
			{
				points.Add(cp);
			}
		}
	}

	// Adds a control point at the end: one step forward of the last point, or at the spline's own position when there is none.
	public CurvySplineSegment Add()
	{
		int n = ControlPointCount;
		return Add(n == 0 ? transform.position : points[n - 1].Position + Vector3.forward);
	}

	public CurvySplineSegment Add(Vector3 position)
	{
		GameObject go = new GameObject("CP" + ControlPointCount.ToString("D4"));
		go.transform.parent = transform;
		CurvySplineSegment cp = go.AddComponent<CurvySplineSegment>();
		cp.Position = position;
		points.Add(cp);
		return cp;
	}

	// Splits tf into a segment index and the fraction inside it.
	int Locate(float tf, out float t)
	{
		int segs = SegmentCount;
		float f = Mathf.Clamp01(tf) * segs;
		int i = Mathf.Min((int)f, segs - 1);
		t = f - i;
		return i;
	}

	Vector3 Point(int i)
	{
		int n = ControlPointCount;
		if (IsClosed)
		{
			return points[((i % n) + n) % n].Position;
		}
		if (i < 0)
		{
			return 2f * points[0].Position - points[Mathf.Min(1, n - 1)].Position;
		}
		if (i >= n)
		{
			return 2f * points[n - 1].Position - points[Mathf.Max(0, n - 2)].Position;
		}
		return points[i].Position;
	}

	public Vector3 Interpolate(float tf)
	{
		int n = ControlPointCount;
		if (n < 2)
		{
			return n == 1 ? points[0].Position : transform.position;
		}
		float t;
		int i = Locate(tf, out t);
		Vector3 p0 = Point(i - 1), p1 = Point(i), p2 = Point(i + 1), p3 = Point(i + 2);
		float t2 = t * t, t3 = t2 * t;
		return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
	}

	// Unit direction of travel at tf.
	public Vector3 GetTangent(float tf)
	{
		if (ControlPointCount < 2)
		{
			return Vector3.forward;
		}
		float t;
		int i = Locate(tf, out t);
		Vector3 p0 = Point(i - 1), p1 = Point(i), p2 = Point(i + 1), p3 = Point(i + 2);
		Vector3 d = 0.5f * ((p2 - p0) + 2f * (2f * p0 - 5f * p1 + 4f * p2 - p3) * t + 3f * (3f * p1 - p0 - 3f * p2 + p3) * t * t);
		return d.sqrMagnitude > 1e-12f ? d.normalized : (Point(i + 1) - Point(i)).normalized;
	}

	// Looks along the tangent; up is blended between the segment's control points' up vectors (ControlPoints orientation) or is world up.
	public Quaternion GetOrientationFast(float tf)
	{
		Vector3 up = Vector3.up;
		if (Orientation == CurvyOrientation.ControlPoints && ControlPointCount >= 2)
		{
			float t;
			int i = Locate(tf, out t);
			up = Vector3.Lerp(points[i].Transform.up, points[(i + 1) % points.Count].Transform.up, t);
		}
		return Quaternion.LookRotation(GetTangent(tf), up);
	}

	public float Length
	{
		get
		{
			int samples = SegmentCount * k_SamplesPerSegment;
			float length = 0f;
			Vector3 prev = Interpolate(0f);
			for (int s = 1; s <= samples; s++)
			{
				Vector3 p = Interpolate(s / (float)samples);
				length += (p - prev).magnitude;
				prev = p;
			}
			return length;
		}
	}

	// The tf of the curve point nearest to p: the best of an even sampling, then narrowed around it.
	public float GetNearestPointTF(Vector3 p)
	{
		int samples = Mathf.Max(1, SegmentCount * 4);
		float best = 0f, bestD = float.MaxValue;
		for (int s = 0; s <= samples; s++)
		{
			float tf = s / (float)samples;
			float d = (Interpolate(tf) - p).sqrMagnitude;
			if (d < bestD)
			{
				bestD = d;
				best = tf;
			}
		}
		for (float step = 0.5f / samples; step > 1e-6f; step *= 0.5f)
		{
			foreach (float tf in new[] { best - step, best + step })
			{
				float c = Mathf.Clamp01(tf);
				float d = (Interpolate(c) - p).sqrMagnitude;
				if (d < bestD)
				{
					bestD = d;
					best = c;
				}
			}
		}
		return best;
	}
}

namespace FluffyUnderware.Curvy
{
	// Value tuples; equality is the struct's field-wise one, the hash is the tuple's.
	public struct Triple<T1, T2, T3>
	{
		public T1 First;
		public T2 Second;
		public T3 Third;

		public Triple(T1 first, T2 second, T3 third)
		{
			First = first;
			Second = second;
			Third = third;
		}

		public override int GetHashCode() { return Tuple.Create(First, Second, Third).GetHashCode(); }
	}

	public struct Quadruple<T1, T2, T3, T4>
	{
		public T1 First;
		public T2 Second;
		public T3 Third;
		public T4 Fourth;

		public Quadruple(T1 first, T2 second, T3 third, T4 fourth)
		{
			First = first;
			Second = second;
			Third = third;
			Fourth = fourth;
		}

		public override int GetHashCode() { return Tuple.Create(First, Second, Third, Fourth).GetHashCode(); }
	}
}
