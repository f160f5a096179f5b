/*
 * Draws a jagged, flickering arc between two points with a 33-vertex LineRenderer added to this
 * object. Initialise runs from Start or the first Update: it creates any missing endpoint
 * transforms, picks an audio track from GameTrack and builds the renderer. Each frame, Update
 * refreshes the endpoints and then either rebuilds the arc by midpoint displacement or jitters the
 * current one, before copying the vertices out. Vertices are kept relative to this transform and
 * are offset to world space only when copied.
 */
using UnityEngine;

// Draw line using a LineRenderer between two game objects
[AddComponentMenu("Scripts/ZenraVik/Effects/EntourageLink")]
public class EntourageLink : MonoBehaviour
{
	public Transform source;                                        // Transform specifying source of line
	public Transform destination;                                   // Transform specifying destination of line

	public Material material;						            	// Line material (Additive)

	public float arcWidthStart = 0.0088f;							// Arc start width
	public float arcWidthEnd = 0.0018f;                             // Arc end width

	[Tooltip("0.0 would be no wibble, values > 1.0 would look mental!")]
	public float howWibbly = 0.5f;

	public AudioSource driver;

	private LineRenderer theLine;                                   // The LineRenderer itself
	private Vector3[] arrayOfVertices;                              // Array of vertices for the arc
	/// <summary>
	/// Must be a power of two plus one (33 = 32 + 1) so the halving passes in BuildArc and
	/// PeturbArc reach every interior vertex; other counts leave some vertices unset.
	/// </summary>
	private const int NUM_VERTS = 33;								// Maximum number of verts
	private bool initialised = false;                               // Calls to true by Initialise()...
	private bool externalPoints = false;							// Is one of the points set by our designer?
	private bool dirtyFlag = true;									// Scene changed flag

	public LineRenderer GetLineRenderer()
	{
		return theLine;
	}
	
	// Subdivide the vertices a few times, add a some collared randomness to simulate
	// an arc between the two points
	void BuildArc()
	{
		int last = NUM_VERTS - 1;
		int divisions = last;
		do
		{
			// With 33 vertices the passes use half = 16, 8, 4, 2, 1: the first sets vertex 16 from
			// 0 and 32, the next sets 8 and 24, and the last fills every odd index.
			int half = divisions >> 1;
			for (int i = half; i < last; i += divisions)
			{
				int a = i - half;
				int b = i + half;
				Vector3 alpha = arrayOfVertices[a];
				Vector3 beta = arrayOfVertices[b];

				Vector3 direction;
				// Crossing the segment direction with the z axis gives a perpendicular in the XY
				// plane, so the arc only bends sideways within that plane.
				direction = Vector3.Cross(((beta - alpha).normalized), new Vector3(0, 0, 1));

				float magnitude = howWibbly * ((arrayOfVertices[b] - arrayOfVertices[a]).magnitude / 2);

				// The offset spans plus or minus a quarter of the segment length times howWibbly:
				// endpoints 2 apart with howWibbly 0.5 give magnitude 0.5 and an offset in [-0.25,
				// 0.25].
				arrayOfVertices[i] = ((beta + alpha) / 2) + (direction * magnitude * (-0.5f + Random.value));
			}
			divisions = divisions >> 1;

		} while (divisions > 1);

		dirtyFlag = false;
	}

	// Change a tad every frame
	void PeturbArc()
	{
		int last = NUM_VERTS - 1;
		int divisions = last;
		do
		{
			int half = divisions >> 1;
			for (int i = half; i < last; i += divisions)
			{
				int a = i - half;
				int b = i + half;

				// This is a far smaller jitter than BuildArc uses (length / 64 rather than / 2),
				// in any direction. Because it adds to the existing position, offsets accumulate
				// frame to frame until the next rebuild.
				float magnitude = howWibbly * ((arrayOfVertices[b] - arrayOfVertices[a]).magnitude / 64);

				arrayOfVertices[i] = arrayOfVertices[i] + (Random.insideUnitSphere * magnitude);
			}
			divisions = divisions >> 1;

		} while (divisions > 1);
	}

	public void SetPositions( Vector3 src, Vector3 dst )
	{
		if (!externalPoints) {
			source.position  = src;
			destination.position  = dst;

			arrayOfVertices[0] = src;
			arrayOfVertices[NUM_VERTS-1] = dst;
		}
	}

	public void UpdateFromPlayer( Vector3 src, Vector3 dst )
	{
		if (source != null && destination != null) {
			source.position = (src - transform.position);
			destination.position = (dst - transform.position);

			arrayOfVertices[0] = source.position;
			arrayOfVertices[NUM_VERTS-1] = destination.position;
		}
	}

	bool Initialise()
	{
		if (!initialised)
		{
			dirtyFlag = true;								// Always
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

			// Create new LineRenderer
			theLine = gameObject.AddComponent<LineRenderer>();

			theLine.material = material;

			theLine.positionCount = NUM_VERTS;
			for ( int i = 0; i < NUM_VERTS; i++ )
			{
				theLine.SetPosition( i, Vector3.zero );
			}

			theLine.startColor = Color.white;
			theLine.endColor = Color.white;
			
			theLine.startWidth = arcWidthStart;
			theLine.endWidth = arcWidthEnd;

			theLine.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			theLine.receiveShadows = false;

			if (externalPoints) {
				arrayOfVertices[0] = source.position - transform.position;
				arrayOfVertices[NUM_VERTS-1] = destination.position - transform.position;

				BuildArc( );
			} else {
				// With generated endpoints the line starts hidden until MakeVisible(true) is
				// called.
				var oldLine = GetComponent<LineRenderer>();
				oldLine.enabled = false;
			}

			initialised = true;
		}
		return initialised;
	}

	void Start ()
	{
		Initialise ();
	}

	public void SetDirtyFlag()
	{
		dirtyFlag = true;
	}

	public void MakeVisible( bool makeVisible )
	{
		var oldLine = GetComponent<LineRenderer>();
		oldLine.enabled = makeVisible;	
	}

	// Update is called once per frame
	void Update ()
	{
		if (!initialised && !Initialise ())
		{
			return;
		}

		var oldLine = GetComponent<LineRenderer>();
		if (oldLine.enabled && Time.deltaTime > 0)
		{
			if (externalPoints)
			{
				arrayOfVertices[0] = source.position - transform.position;
				arrayOfVertices[NUM_VERTS-1] = destination.position - transform.position;
			}

			// Random.Range(0, 10) yields 0 to 9, so values 8 and 9 force a full rebuild about one
			// frame in five even when nothing is dirty.
			if (dirtyFlag || Random.Range (0, 10) > 7) {
				BuildArc ();
			} else {
				PeturbArc ();
			}

			for (int i = 0; i < NUM_VERTS; i++) {
				theLine.SetPosition (i, arrayOfVertices[i] + theLine.transform.position );
			}
		}
	}
}
