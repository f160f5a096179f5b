/*
 * Draws an on-screen stick guide as one 12-vertex mesh with three submeshes: a backing quad, a
 * middle quad whose texture switches between centre and extent art, and a cap quad with the arrow
 * texture. Start builds the mesh and materials. Each Update picks a direction from player 1's
 * sticks, the ribbon direction or a timed animation, or stickVector when there is no controller,
 * and SetupStickAndArrowVertices rebuilds vertices 4–11 from it. The vertex arrays persist, so
 * backing vertices 0–3, filled once in Start, are re-uploaded unchanged every frame.
 */
using UnityEngine;
using ZenraVik;

public class TutorialStick : MonoBehaviour {
	public enum WhichStick { leftStick, rightStick, ribbonPosition, circularAnimation, waggleAnimation };
   
    Vector3[] vertices;
    Color[] colours;
    Vector2[] UVs;

    private Mesh stickMesh;
    private MeshFilter stickMeshFilter;
    private MeshRenderer stickMeshRenderer;
    public Material stickMaterial;

    public Texture2D backingTexture;
    public Texture2D stickCentreTexture;
    public Texture2D stickExtentTexture;
    public Texture2D stickArrowTexture;
    public Vector2 stickVector = Vector2.right;
    public WhichStick stick;
    public float scale = 0.1f;
    public string textureName = "_MainTex";
    
    private Vector2 circularMotion = Vector2.up;
    private float circularTimer = 0.0f;

    /// <summary>
    /// Only fills the arrays, as a square of half-width size at z equal to the near clip distance;
    /// near 0.3 and scale 0.1 give size 0.015. The values reach the mesh when
    /// SetupStickAndArrowVertices uploads them.
    /// </summary>
    void SetupBackingVertices()
    {
        float dist = Camera.main.nearClipPlane;
        float size = 0.5f * dist * scale;
        // Backing
        vertices[0] = new Vector3(-size, size, dist);
        colours[0] = Color.white;
        UVs[0] = new Vector2(0.0f, 1.0f);
        vertices[1] = new Vector3(size, size, dist);
        colours[1] = Color.white;
        UVs[1] = new Vector2(1.0f, 1.0f);
        vertices[2] = new Vector3(-size, -size, dist);
        colours[2] = Color.white;
        UVs[2] = new Vector2(0.0f, 0.0f);
        vertices[3] = new Vector3(size, -size, dist);
        colours[3] = Color.white;
        UVs[3] = new Vector2(1.0f, 0.0f);
    }

    /// <summary>
    /// Input of magnitude 0.25 or less counts as centred: the middle quad is an upright square with
    /// the centre texture, and the cap collapses to a point, so it draws nothing. Above that, the
    /// middle quad takes the extent texture and turns toward the stick, and the cap is the same
    /// turned square shifted along the stick's axis.
    /// </summary>
    void SetupStickAndArrowVertices(Vector2 stickPos, float arrowOpacity)
    {
        float dist = Camera.main.nearClipPlane;
        float size = 0.5f * dist * scale;

        // Text on stick
        if (stickPos.magnitude > 0.25f)
        {
            // work out animation
            float animationSize = -0.5f + 0.7f * (Mathf.Abs(Mathf.Sin(Time.timeSinceLevelLoad * 4.0f)));

            // Extent
            stickMeshRenderer.materials[1].SetTexture(textureName, stickExtentTexture);
            // work out size
            float outerSize = Mathf.Sqrt(size * size + size * size);
            // work out angle in degrees
            float angle = Vector2.Angle(Vector2.right, stickPos.normalized);
            // Vector2.Angle is unsigned (0 to 180), so negating it for negative y gives a signed
            // angle; (0,-1) gives 90, then -90.
            if (stickPos.y < 0.0f)
            {
                angle = -angle;
            }
            // work out angle in radians
            const float deg2rad = 0.0174532925f;			// equals: Mathf.PI / 180.0f
            // The extra 45 degrees aims ts at a corner. For angle 0, ts = (cos45°, sin45°) *
            // outerSize = (size, size), so vertices 4–7 match the upright square of the else
            // branch, and other angles rotate that square about its centre.
            float rad = deg2rad * (angle + 45.0f);
            // transform a square to fit arrows
            Vector2 ts = (new Vector2(Mathf.Cos(rad), Mathf.Sin(rad))) * outerSize;

            // animationSize swings from -0.5 to 0.2 every ~0.79 s, so the cap mostly sits opposite
            // the stick and briefly moves along it; the shift also scales with stick magnitude.
            Vector3 p = new Vector3(-stickPos.x, -stickPos.y, 0.0f) * animationSize * outerSize * 0.5f;

            // arrow
            vertices[4] = new Vector3(-ts.y, ts.x, dist);
            vertices[5] = new Vector3(ts.x, ts.y, dist);
            vertices[6] = new Vector3(-ts.x, -ts.y, dist);
            vertices[7] = new Vector3(ts.y, -ts.x, dist);

            // cap
            vertices[8] = new Vector3(-ts.y, ts.x, dist) + p;
            vertices[9] = new Vector3(ts.x, ts.y, dist) + p;
            vertices[10] = new Vector3(-ts.x, -ts.y, dist) + p;
            vertices[11] = new Vector3(ts.y, -ts.x, dist) + p;

            // Accuracy 0.5 gives 0.125. All four channels take the value, so brightness and alpha
            // fall together.
            float opacity = Mathf.Pow(1.0f - Platform.CurrentRibbonAccuracy, 3.0f);
            colours[8] = new Color(opacity, opacity, opacity, opacity);
            colours[9] = colours[8];
            colours[10] = colours[8];
            colours[11] = colours[8];
        }
        else
        {
            // Centre
            stickMeshRenderer.materials[1].SetTexture(textureName, stickCentreTexture);
            // arrow
            vertices[4] = new Vector3(-size, size, dist);
            vertices[5] = new Vector3(size, size, dist);
            vertices[6] = new Vector3(-size, -size, dist);
            vertices[7] = new Vector3(size, -size, dist);

            // cap
            vertices[8] = vertices[9] = vertices[10] = vertices[11] = Vector3.zero;

            // colours
            colours[8] = Color.white;
            colours[9] = Color.white;
            colours[10] = Color.white;
            colours[11] = Color.white;
        }

        // arrow
        UVs[4] = new Vector2(1.0f, 1.0f);
        colours[4] = Color.white;
        UVs[5] = new Vector2(0.0f, 1.0f);
        colours[5] = Color.white;
        UVs[6] = new Vector2(1.0f, 0.0f);
        colours[6] = Color.white;
        UVs[7] = new Vector2(0.0f, 0.0f);
        colours[7] = Color.white;

        // caps
        UVs[8] = new Vector2(1.0f, 1.0f);
        UVs[9] = new Vector2(0.0f, 1.0f);
        UVs[10] = new Vector2(1.0f, 0.0f);
        UVs[11] = new Vector2(0.0f, 0.0f);

        stickMesh.vertices = vertices;
        stickMesh.colors = colours;
        stickMesh.uv = UVs;
    }

    void Start()
    {
        gameObject.layer = LayerMask.NameToLayer("UI");
     
        const int verts = 12;
        vertices = new Vector3[verts];
        colours = new Color[verts];
        UVs = new Vector2[verts];

        if (stickMesh == null)
        {
            stickMesh = new Mesh();
        }
        if (stickMeshFilter == null)
        {
            stickMeshFilter = gameObject.AddComponent<MeshFilter>();
        }
        if (stickMeshRenderer == null)
        {
            stickMeshRenderer = gameObject.AddComponent<MeshRenderer>();
        }
            
        // Three submeshes must exist before SetTriangles targets 1 and 2. Material slot n draws
        // submesh n, so slot 1 (vertices 4–7) is retextured every frame, and slot 2 (the cap)
        // keeps the arrow texture.
        stickMesh.subMeshCount = 3;
        stickMeshRenderer.materials = new Material[] { stickMaterial, stickMaterial, stickMaterial };
        stickMeshRenderer.materials[0].SetTexture(textureName, backingTexture);
        stickMeshRenderer.materials[2].SetTexture(textureName, stickArrowTexture);

        // stick
        SetupBackingVertices();
        // Both setup calls come before SetTriangles because Unity rejects triangle indices past
        // the uploaded vertex count.
        SetupStickAndArrowVertices(Vector2.right, 1.0f);

        // Indices
        int[] backingIndices = { 0, 1, 2, 2, 1, 3 };
        stickMesh.SetTriangles(backingIndices, 0);
        int[] arrowIndices = { 4, 5, 6, 6, 5, 7 };
        stickMesh.SetTriangles(arrowIndices, 1);
        int[] capIndices = { 8, 9, 10, 10, 9, 11 };
        stickMesh.SetTriangles(capIndices, 2);
        
        stickMeshFilter.mesh = stickMesh;
    }

    public void StartCicularMotion(float duration)
    {
        circularTimer = duration;
    }


	void Update () 
    {
        // Clamped at zero. The timer ticks in every mode, but only the two animation modes read
        // circularMotion.
        circularTimer = Mathf.Max(0.0f, circularTimer - Time.deltaTime);
        if (circularTimer > 0.0f)
        {
            if (stick == WhichStick.waggleAnimation)
            {
                // With the 0.5 s restart below, timer*8π runs from 4π down to 0, so x goes through
                // two full sine cycles per loop.
                float sineOfTime = Mathf.Sin(circularTimer * Mathf.PI * 8.0f);
                circularMotion = new Vector2(sineOfTime, 0.0f);
            }
            else
            {
                // circularMotion stays a unit vector at 3*sin(timer*π) radians from straight up.
                // For a duration of 1, that angle sweeps out to 3 rad and back.
                float motion = 3.0f * Mathf.Sin(circularTimer * Mathf.PI);
                circularMotion = new Vector2(Mathf.Sin(motion), Mathf.Cos(motion));
            }
        }
        else
        {
            if (stick == WhichStick.waggleAnimation)
            {
                // Waggle re-arms itself and so loops without outside calls.
                StartCicularMotion(0.5f);
            }
            else
            {
                // A zero vector falls under the 0.25 threshold, so the centre texture shows once
                // the animation ends.
                circularMotion = Vector2.zero;
            }
        }

        
        Controller controller = Platform.GetPlayer1Controller();
	    if (controller != null)
        {
            Vector2 vec = Vector2.zero;
            switch (stick)
            {
                case WhichStick.leftStick:
                    vec = controller.LeftStick_RAW;
                    break;
                case WhichStick.rightStick:
                    vec = controller.RightStick_RAW;
                    break;
                case WhichStick.ribbonPosition:
                    vec = Platform.CurrentRibbonDirection;
                    break;
                case WhichStick.circularAnimation:
                    vec = circularMotion;
                    break;
                case WhichStick.waggleAnimation:
                    vec = circularMotion;
                    break;
            }
            SetupStickAndArrowVertices(vec, 1.0f);    
        }
        else
        {
            // Without a player 1 controller, every mode, the animations included, falls back to
            // stickVector.
            SetupStickAndArrowVertices(stickVector, 1.0f);    
        }
	}
}
