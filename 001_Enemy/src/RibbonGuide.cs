/*
 * Builds one mesh at the world origin with two submeshes, a flat ring and an animated arrow, both
 * placed at Camera.main's near clip distance along z. A single static instance is kept and reached
 * through Get. Start lays out the ring vertices first and the four arrow vertices right after
 * them, remembering where the arrow begins. Each Update advances the sprite-sheet frame, reapplies
 * the alpha-scaled colours, and rebuilds only the arrow, so angle changes from SetParameters
 * appear.
 */
using UnityEngine;

/*
	This scripted component builds the ring guide for the Target Zone.
	It also does the animated arrow
 */
public class RibbonGuide: MonoBehaviour
{
	[Tooltip("Radius (outer edge) of the ring")]
	public float ringRadius = 0.5f;
	[Tooltip("Width (thickness) of the ring (brought in from outer edge)")]
	public float ringWidth = 0.05f;
	[Tooltip("Number of segments in the mesh making up the ring geometry")]
	public int ringSegments = 48;
	[Header("Ring parameters")]
	[Tooltip("Material used to draw the ring")]
	public Material ringMaterial;
	[Tooltip("Name of the colour field in the material")]
	public string ringColourName = "_Color";
	[Range(0, 360)]
	public float angle;
	[Range(0, 1)]
	[Tooltip("Alpha of the ring mesh")]
	public float ringAlpha = 1;
	
	private int animFrame;
	private int numAnimFrames;
	
	private Mesh ribbonGuide;
	private MeshFilter ribbonGuideMeshFilter;
	private MeshRenderer ribbonGuideMeshRenderer;
	
	[Tooltip("Length of the arrow geometry")]
	public float arrowLength = 0.45f;
	[Tooltip("Width of the arrow geometry")]
	public float arrowWidth = 0.1f;
	[Header("Arrow parameters")]
	[Tooltip("Material used to draw the arrow")]
	public Material arrowMaterial;
	[Tooltip("Name of the colour field in the material")]
	public string arrowColourName = "_Color";
	[Range(0, 1)]
	[Tooltip("Alpha of the animated arrow mesh")]
	public float arrowAlpha = 1;
	
	[Header("Arrow animation parameters")]
	[Tooltip("Columns in the animation texture")]
	public int animColumns = 2;
	[Tooltip("Rows in the animation texture")]
	public int animRows = 4;
	[Tooltip("Platback rate of the animation")]
	public int animFPS = 15;
	
	private Vector3[] vertices;
	private Vector2[] UVs;
	
	private int [] ringTriangleVertices;
	private int [] arrowTriangleVertices;
	
	private int arrowBaseVertexIndex;
	
	private Color ringColour;
	private Color arrowColour;
	
	static private RibbonGuide ribbonGuideObject;

	public static RibbonGuide Get () 
	{
		return ribbonGuideObject;
	}

	private void Awake()
	{
		// A second instance only logs an error and still replaces the stored one, so Get returns
		// whichever instance ran Awake last, or null before any has.
		if (ribbonGuideObject != null)
		{
			Debug.LogError("There is already a RibbonGuide object in the scene, we can't have more than one!");
		}
		ribbonGuideObject = this;
	}

	public void SetParameters(float angleOfRibbon, float alpha)
	{
		angle = angleOfRibbon;
		// Ring and arrow share one clamped alpha; for example, 1.4 becomes 1 and -0.2 becomes 0.
		// The change shows on the next Update.
		ringAlpha = arrowAlpha = Mathf.Clamp01(alpha);
	}

	void Start () 
	{
		// Keep this component at the world origin. This simplifies maths and positioning
		animFrame = 0;
		// Total sprite-sheet frames; 2 columns by 4 rows gives 8.
		numAnimFrames = animColumns * animRows;
		transform.position = Vector3.zero;
		transform.rotation = Quaternion.identity;
		transform.localScale = Vector3.one;
		
		gameObject.layer = LayerMask.NameToLayer("UI");		
		if (ribbonGuide == null)
		{
			ribbonGuide = new Mesh();
		}
		if (ribbonGuideMeshFilter == null)
		{
			ribbonGuideMeshFilter = gameObject.AddComponent<MeshFilter>();
		}
		if (ribbonGuideMeshRenderer == null)
		{
			ribbonGuideMeshRenderer = gameObject.AddComponent<MeshRenderer>();
		}
		// Two vertices per ring segment plus four for the arrow, so 48 segments give 100.
		var verticeCount = 4 + (ringSegments * 2);
		
		vertices = new Vector3[verticeCount];
		UVs = new Vector2[verticeCount];
		
		int vertexBase = 0;
		
		ribbonGuideMeshRenderer.materials = new Material[]
		{
			ringMaterial,
			arrowMaterial
		};
		ribbonGuide.subMeshCount = 2;
		ribbonGuideMeshFilter.mesh = ribbonGuide;

		// The material colours are read once here, so Update scales their original alpha each
		// frame instead of compounding it.
		ringColour = ribbonGuideMeshRenderer.materials[0].GetColor(ringColourName);
		arrowColour = ribbonGuideMeshRenderer.materials[1].GetColor(arrowColourName);

		vertexBase = BuildRingGeometry(vertexBase);
		arrowBaseVertexIndex = vertexBase;
		vertexBase = BuildArrowGeometry(vertexBase);
		
		ribbonGuide.vertices = vertices;
		ribbonGuide.uv = UVs;
		ribbonGuide.SetTriangles (ringTriangleVertices, 0);
		ribbonGuide.SetTriangles (arrowTriangleVertices, 1);
	}

	/*
		Build the geometry for the ring portion of the mesh
	*/
	private int BuildRingGeometry(int vertexIndexBase)
	{
		int startVertexIndex = vertexIndexBase;
		// Each segment adds an inner and an outer vertex, so the ring uses 2 vertices and 6
		// triangle indices per segment.
		int stride = ringSegments * 2;
		int triangleVerticeCount = stride;
		ringTriangleVertices = new int[triangleVerticeCount * 3];

		// Establish offsets and geometry dimensions
		var nearClipPlane = Camera.main.nearClipPlane;
		var outerRadius = ringRadius;
		var innerRadius = ringRadius - ringWidth;
		outerRadius *= nearClipPlane;
		innerRadius *= nearClipPlane;
		
		float UvY = 0;
		for (int segment = 0; segment < ringSegments; segment++)
		{
			float UvX = (float)segment / (float)ringSegments;
			float angle = UvX * Mathf.PI * 2.0f;
            float cosAngle = Mathf.Cos(angle);
            float sinAngle = Mathf.Sin(angle);
            vertices[vertexIndexBase] = new Vector3(cosAngle * innerRadius, sinAngle * innerRadius, nearClipPlane);
			UVs[vertexIndexBase] = new Vector2(0, UvY);
			vertexIndexBase++;
			vertices[vertexIndexBase] = new Vector3(cosAngle * outerRadius, sinAngle * outerRadius, nearClipPlane);
			UVs[vertexIndexBase] = new Vector2(1, UvY);
			vertexIndexBase++;
			// v alternates between 0 and 1 from one segment to the next, flipping the texture on
			// every other segment, while u runs from 0 on the inner edge to 1 on the outer edge.
			UvY = 1 - UvY;
		}		

		for (int segment = 0; segment < ringSegments; segment++)
		{
			// Indices wrap modulo stride so the last segment joins the first. With 48 segments,
			// the last one (base 94) gives triangles 0,95,94 and 95,0,1. The wrap holds only
			// because the ring starts at vertex 0.
			int baseXX = segment * 6;
			int baseSegmentIndex = startVertexIndex + segment * 2;
			ringTriangleVertices[baseXX] = (baseSegmentIndex + 2) % stride;
			ringTriangleVertices[baseXX + 1] = (baseSegmentIndex + 1) % stride;
			ringTriangleVertices[baseXX + 2] = (baseSegmentIndex) % stride;
			
			ringTriangleVertices[baseXX + 3] = (baseSegmentIndex + 1) % stride;
			ringTriangleVertices[baseXX + 4] = (baseSegmentIndex + 2) % stride;
			ringTriangleVertices[baseXX + 5] = (baseSegmentIndex + 3) % stride;
		}

		return vertexIndexBase;
	}

	/*
		Build the arrow geometry, including UVs, which are sensitive to the animation being played
	*/
	private int BuildArrowGeometry(int vertexIndexBase)
	{
		int startVertexIndex = vertexIndexBase;
		var nearClipPlane = Camera.main.nearClipPlane;

		// Set up the UVs for the animating arrow
		float singleUvWidth = 1.0f / animColumns;
		float singleUvHeight = 1.0f / animRows;
		// Frames are read left to right, top row first. With 2 columns and 4 rows, frame 5 is
		// column 1 and row 2, so u spans 0.5 to 1 and v spans 0.25 to 0.5.
		int animFrameColumn = animFrame % animColumns;
		int animFrameRow = animFrame / animColumns;
		float uvLeft = animFrameColumn * singleUvWidth;
		float uvRight = uvLeft + singleUvWidth;
		float uvTop = 1.0f - (animFrameRow * singleUvHeight);
		float uvBottom = uvTop - singleUvHeight;

		arrowTriangleVertices = new int[6];
				
		// angle is in degrees, measured from +x toward +y. arrowEnd's z works out to
		// nearClipPlane, which keeps the whole arrow on the ring's plane.
		float radAngle = angle * Mathf.PI / 180;
		Vector3 arrowStart = new Vector3(0, 0, nearClipPlane);
		Vector3 arrowEnd = new Vector3(Mathf.Cos(radAngle) * arrowLength, Mathf.Sin(radAngle) * arrowLength, 1) * nearClipPlane;
		// arrowDir is perpendicular to the arrow and half its width long, so the quad's long edges
		// sit either side of the line from the origin to arrowEnd.
		Vector3 arrowDir = new Vector3(Mathf.Sin(radAngle) , - Mathf.Cos(radAngle) , 0) * arrowWidth * nearClipPlane * 0.5f;
		
		vertices[vertexIndexBase] = arrowStart - arrowDir;
		UVs[vertexIndexBase] = new Vector2(uvLeft, uvTop);
		vertexIndexBase++;
		vertices[vertexIndexBase] = arrowEnd - arrowDir;
		UVs[vertexIndexBase] = new Vector2(uvRight, uvTop);
		vertexIndexBase++;
		vertices[vertexIndexBase] = arrowStart + arrowDir;
		UVs[vertexIndexBase] = new Vector2(uvLeft, uvBottom);
		vertexIndexBase++;
		vertices[vertexIndexBase] = arrowEnd + arrowDir;
		UVs[vertexIndexBase] = new Vector2(uvRight, uvBottom);
		vertexIndexBase++;

		arrowTriangleVertices[0] = startVertexIndex + 0;
		arrowTriangleVertices[1] = startVertexIndex + 1;
		arrowTriangleVertices[2] = startVertexIndex + 2;
		
		arrowTriangleVertices[3] = startVertexIndex + 2;
		arrowTriangleVertices[4] = startVertexIndex + 1;
		arrowTriangleVertices[5] = startVertexIndex + 3;

		return vertexIndexBase;
	}

	/*
		Animate the ribbon guide and arrow
	*/
	private float animTimer;


	void Update () 
	{
		
		// Animate the UV frame for the arrow
		if (animTimer <= 0)
		{
			animTimer = 1.0f / animFPS;
			animFrame++;
			animFrame %= numAnimFrames;
		}
		else
		{
			animTimer -= Time.deltaTime;
		}
		Color rColour = ringColour;
		Color aColour = arrowColour;
		rColour.a = rColour.a * ringAlpha;
		aColour.a = aColour.a * arrowAlpha;
		ribbonGuideMeshRenderer.materials[0].SetColor(ringColourName, rColour);
		ribbonGuideMeshRenderer.materials[1].SetColor(arrowColourName, aColour);
		
		// Recalculate the UVs for the arrow
		BuildArrowGeometry(arrowBaseVertexIndex);
		ribbonGuide.vertices = vertices;
		ribbonGuide.uv = UVs;
		ribbonGuide.SetTriangles (arrowTriangleVertices, 1);
	}
}
