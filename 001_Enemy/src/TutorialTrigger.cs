/*
 * Shows a trigger button guide as one textured quad on the UI layer. Each Update sets a pressed
 * state, either from player 1's held fire button or, in animated mode, from a pulse that runs only
 * while player one's TargetAllocations is above zero. It then rewrites the quad's vertex colours:
 * white when released, and white doubled to (2,2,2,2) when pressed.
 */
using UnityEngine;
using ZenraVik;

public class TutorialTrigger : MonoBehaviour 
{
	
	public enum WhichType { animated, playerController };
    Vector3[] vertices;
    Color[] colours;
    Vector2[] UVs;
	
    private Mesh triggerMesh;
    private MeshFilter triggerMeshFilter;
    private MeshRenderer triggerMeshRenderer;
    public Material triggerMaterial;
	
    public Texture2D triggerTexture;
    public WhichType animType = WhichType.playerController;
    public float scale = 0.1f;
    public string textureName = "_MainTex";
    
    public bool triggerState;
	public float clickAnimTimer;
	


	/// <summary>
	/// Rebuilds and uploads all four vertices on every call, so Start must allocate the arrays and
	/// mesh first.
	/// </summary>
	void SetupVertices(Color colour)
    {
        float dist = Camera.main.nearClipPlane;
        float size = 0.5f * dist * scale;
        
		// Backing
        vertices[0] = new Vector3(-size, size, dist);
        colours[0] = colour;
        UVs[0] = new Vector2(0.0f, 1.0f);
		
        vertices[1] = new Vector3(size, size, dist);
        colours[1] = colour;
        UVs[1] = new Vector2(1.0f, 1.0f);
		
        vertices[2] = new Vector3(-size, -size, dist);
        colours[2] = colour;
        UVs[2] = new Vector2(0.0f, 0.0f);
		
        vertices[3] = new Vector3(size, -size, dist);
        colours[3] = colour;
        UVs[3] = new Vector2(1.0f, 0.0f);
        
        triggerMesh.vertices = vertices;
        triggerMesh.colors = colours;
        triggerMesh.uv = UVs;
    }
	
	
	
	
	void Start()
    {
        gameObject.layer = LayerMask.NameToLayer("UI");
     
        const int verts = 4;
        vertices = new Vector3[verts];
        colours = new Color[verts];
        UVs = new Vector2[verts];

        if (triggerMesh == null)
        {
            triggerMesh = new Mesh();
        }
        if (triggerMeshFilter == null)
        {
            triggerMeshFilter = gameObject.AddComponent<MeshFilter>();
        }
        if (triggerMeshRenderer == null)
        {
            triggerMeshRenderer = gameObject.AddComponent<MeshRenderer>();
        }
            
        triggerMeshRenderer.material = triggerMaterial;
        triggerMeshRenderer.material.SetTexture(textureName, triggerTexture);
		
        // Vertices are uploaded before the triangles, because Unity rejects indices past the
        // current vertex count.
        SetupVertices(Color.white);
     
        int[] backingIndices = { 0, 1, 2, 2, 1, 3 };
    	triggerMesh.triangles = backingIndices;

		triggerMeshFilter.mesh = triggerMesh;
    }
	


    /// <summary>
    /// In animated mode the timer serves as a phase in radians, so this value sets where the pulse
    /// starts.
    /// </summary>
    public void StartAnimation(float duration)
    {
        clickAnimTimer = duration;
    }

	void Update () 
    {
        switch (animType)
        {
            case WhichType.playerController:
                Controller controller = Platform.GetPlayer1Controller();
                // With no controller, triggerState keeps its previous value.
                if (controller != null)
                {
                    triggerState = false;
                    if (animType == WhichType.playerController)
                    {
                        triggerState = controller.FireHeld;
                    }
                }
                break;
            case WhichType.animated:
                triggerState = false;
                PlayerMovement pm = PlayerMovement.FindPlayerMovement(PlayerNumber.playerOne);
                if (pm != null && pm.TargetAllocations > 0)
                {
                    // The phase advances 10 rad/s and wraps into 0..2π. |sin| stays above 0.9 for
                    // about 0.9 rad around each odd multiple of π/2, giving two flashes of about
                    // 0.09 s every 0.63 s.
                    clickAnimTimer += Time.deltaTime * 10.0f;
                    while (clickAnimTimer > Mathf.PI * 2.0f)
                    {
                        clickAnimTimer -= Mathf.PI * 2.0f;
                    }
                    triggerState = Mathf.Abs(Mathf.Sin(clickAnimTimer)) > 0.9f;
                }
                break;
        }

        if (triggerState)
        {
            SetupVertices(Color.white * 2.0f);
        }
        else
        {
            SetupVertices(Color.white);
        }
	}
}
