/*
 * Draws a flickering lightning arc between two points with a 33-vertex LineRenderer. Initialise
 * creates any missing end points, adds and sets up the renderer, and builds an arc when both ends
 * were assigned; otherwise the renderer stays disabled until MakeVisible turns it on. Each frame,
 * Update refreshes the end vertices, then either rebuilds the whole arc by midpoint displacement
 * or nudges the existing vertices, and copies them to the renderer. Vertices are stored as offsets
 * from this object's position, and vertices 0 and 32 must be set before any build.
 */
using System;
using UnityEngine;

[AddComponentMenu("Scripts/ZenraVik/Effects/ElectricArc")]
public class ElectricArc : MonoBehaviour
{
	public Transform source;
	public Transform destination;
	public Material material;
	public AudioSource driver;
	
	LineRenderer theLine;
	Vector3[] arrayOfVertices;
	/// <summary>
	/// 33 vertices give 32 segments, a power of two, so halving the step in BuildArc visits every
	/// interior vertex exactly once.
	/// </summary>
	const int NUM_VERTS = 33;
	
	public float arcWidthStart = 0.0088f;
	public float arcWidthEnd = 0.0018f;
	
	/// <summary>
	/// externalPoints is true only when both source and destination were assigned before
	/// Initialise; it decides whether Update follows those transforms and whether SetPositions has
	/// any effect.
	/// </summary>
	private bool initialised = false, externalPoints;
	/// <summary>
	/// Makes the next Update rebuild the arc from scratch instead of only perturbing it.
	/// </summary>
	private bool dirtyFlag = true;
	
	public LineRenderer GetLineRenderer()
	{
		return theLine;
	}
	
	private void BuildArc()
	{
		int numSegments = NUM_VERTS - 1;
		
		// With step 32, vertex 16 is placed between 0 and 32; with step 16, vertices 8 and 24; and
		// so on until step 2 fills every odd vertex.
		int step = numSegments;
		do
		{
			int offset = step / 2;
			for (int i = offset; i < numSegments; i += step)
			{
				int src = i - offset;
				int dst = i + offset;
				
                Vector3 p0 = arrayOfVertices[src];
                Vector3 p1 = arrayOfVertices[dst];
                Vector3 dir = (arrayOfVertices[dst] - arrayOfVertices[src]).normalized;
                // The offset is perpendicular to the span within the XY plane, and a random factor
                // of -0.5 to 0.5 times half the span moves a midpoint at most a quarter of the
                // span length sideways.
                Vector3 right = Vector3.Cross(dir, new Vector3(0,0,1));
                float distance = (arrayOfVertices[dst] - arrayOfVertices[src]).magnitude / 2f;

                arrayOfVertices[i] = (p0+p1) / 2f + right * (distance * (-0.5f + UnityEngine.Random.value));
			}
			
			step = step / 2;
		} while (step > 1);
		dirtyFlag = false;
	}
	
	private void PeturbArc()
	{
		int numSegments = NUM_VERTS - 1;
		
		int step = numSegments;
		do
		{
			int offset = step / 2;
			for (int i = offset; i < numSegments; i += step)
			{
				int src = i - offset;
				int dst = i + offset;
				
				// The jitter radius is one sixty-fourth of the span, so a 2-unit span moves its
				// midpoint at most about 0.031 per call, and offsets build up until the next
				// rebuild.
				float factor = (arrayOfVertices[dst] - arrayOfVertices[src]).magnitude / 64f;
                arrayOfVertices[i] += UnityEngine.Random.insideUnitSphere * factor;
			}
			
			step = step / 2;
		} while (step > 1);
	}
	
	public void SetPositions(Vector3 src, Vector3 dst)
	{
		// Only arcs whose end points this component created itself accept positions here.
		if (externalPoints == false)
		{
			source.position = src;
			destination.position = dst;
			
			arrayOfVertices[0] = src;
			arrayOfVertices[NUM_VERTS - 1] = dst;
		}
	}
	
	public void UpdateFromPlayer(Vector3 src, Vector3 dst)
	{
		if (source != null && destination != null)
		{
			// Ends are stored as offsets from this object's position and copied straight into the
			// end vertices.
			source.position = src - transform.position;
			destination.position = dst - transform.position;

			arrayOfVertices[0] = source.position;
			arrayOfVertices[NUM_VERTS - 1] = destination.position;
		}
	}

	private bool Initialise()
	{
		if (initialised == false)
		{
			dirtyFlag = true;
			externalPoints = true;
			
			if (source == null)
			{
				externalPoints = false;
				source = new GameObject().transform;
				source.name = "Arc source point";
				source.transform.parent = this.transform;
			}
			
			if (destination == null)
			{	
				externalPoints = false;
				destination = new GameObject().transform;
				destination.name = "Arc destination point";
				destination.transform.parent = this.transform;
			}
			
			if (driver == null)
			{
				// Without an assigned driver, the ribbon track is preferred over the main track
				// when the scene has a GameTrack.
				GameTrack track = GameTrack.Get();
				if (track != null)
				{
					if (track.theRibbonTrack)
					{
						driver = track.theRibbonTrack;
					}
					else
					{
						driver = track.theMainTrack;
					}
				}
			}
			
			arrayOfVertices = new Vector3[NUM_VERTS];

			LineRenderer lineRender = this.gameObject.AddComponent<LineRenderer>() as LineRenderer;
			theLine = lineRender;
			lineRender.material = material;
			lineRender.positionCount = NUM_VERTS;
			for (int i = 0; i < NUM_VERTS; ++i)
			{
				lineRender.SetPosition(i, Vector3.zero);
			}
			lineRender.startColor = Color.white;
			lineRender.endColor = Color.white;
			lineRender.startWidth = arcWidthStart;
			lineRender.endWidth = arcWidthEnd;
			lineRender.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			lineRender.receiveShadows = false;
			
			if (externalPoints == true)
			{
				arrayOfVertices[0] = source.position - transform.position;
				arrayOfVertices[NUM_VERTS - 1] = destination.position - transform.position;

				BuildArc();
			}
			else
			{
				// Created end points have no position to draw from yet, so the line starts hidden.
				LineRenderer disableMe = this.GetComponent<LineRenderer>() as LineRenderer;
				disableMe.enabled = false;
			}
			
			initialised = true;
		}
		// Returns true after the first call; the guard makes repeat calls do nothing, so the
		// LineRenderer is added only once.
		return initialised;
	}
	
	// Use this for initialization
	void Start()
	{
		Initialise();
	}
	
	public void SetDirtyFlag()
	{
		dirtyFlag = true;
	}
	
	public void MakeVisible(bool makeVisible)
	{
		LineRenderer lineRender = this.GetComponent<LineRenderer>() as LineRenderer;
		lineRender.enabled = makeVisible;
	}
	
	void Update()
	{
		if (initialised == false)
		{
			if (Initialise() == false)
			{
				return;
			}
		}
		
		LineRenderer lineRender = this.GetComponent<LineRenderer>() as LineRenderer;
		// Skipped while the line is hidden or while deltaTime is zero, so a paused arc holds its
		// shape.
		if (lineRender.enabled != false && Time.deltaTime > 0)
		{		
			if (externalPoints == true)
			{
				arrayOfVertices[0] = source.position - transform.position;
				arrayOfVertices[NUM_VERTS - 1] = destination.position - transform.position;
			}
			
			// Range(0, 10) returns 0 to 9, so apart from a dirty flag, about one frame in five
			// (values 8 and 9) rebuilds the arc.
			if (dirtyFlag || UnityEngine.Random.Range(0, 10) > 7)
			{
				BuildArc();
			}
			else
			{
				PeturbArc();
			}
			
			for (int i = 0; i < NUM_VERTS; ++i)
			{
				// Adds this object's position back onto the stored offsets.
				lineRender.SetPosition(i, arrayOfVertices[i] + lineRender.transform.position);
			}
		}
	}
}
