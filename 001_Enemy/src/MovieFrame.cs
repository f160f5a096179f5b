/*
 * Builds one mesh of two quads, a movie quad and a larger overlay quad, and draws them as two
 * submeshes that both use material. Slot 0 gets theMovie as its texture and slot 1 gets filmFrame.
 * Start creates whatever mesh, filter and renderer are missing and sets the textures. It then
 * calls SetupVertices, which needs the arrays Start has just allocated, before handing the
 * triangles to the mesh.
 */
using UnityEngine;

public class MovieFrame : MonoBehaviour {

    private Vector3[] vertices;
    private Vector2[] UVs;
    private Mesh movieMesh;
    private MeshFilter movieMeshFilter;
    private MeshRenderer movieMeshRenderer;
    public Material material;
    public Texture2D filmFrame;
    public float movieWidth = 0.5f;
    public float movieHeight = 0.35f;
    public float overlayWidth = 0.7f;
    public float overlayHeight = 0.355f;
    public MovieTexture theMovie;
    private MovieTexture movieTexture;
    public string textureName = "_MainTex";

    /// <summary>
    /// Sizes are fractions of Camera.main.nearClipPlane, so the quads grow with the depth they sit
    /// at; for example, a near plane of 0.3 and movieWidth 0.5 give a half-width of 0.075. The
    /// movie quad sits 0.01 farther along z than the overlay.
    /// </summary>
    private void SetupVertices()
    {
        var nearClipPlane = Camera.main.nearClipPlane;
        var halfCropWidth = 0.5f * nearClipPlane * movieWidth;
        var halfCropHeight = 0.5f * nearClipPlane * movieHeight;
        var halfOverlayWidth = 0.5f * nearClipPlane * overlayWidth;
        var halfOverlayHeight = 0.5f * nearClipPlane * overlayHeight;


          vertices[0] = new Vector3(-halfCropWidth, halfCropHeight, nearClipPlane + 0.01F);
        vertices[1] = new Vector3(halfCropWidth, halfCropHeight, nearClipPlane + 0.01F);
        vertices[2] = new Vector3(-halfCropWidth, -halfCropHeight, nearClipPlane + 0.01F);
        vertices[3] = new Vector3(halfCropWidth, -halfCropHeight, nearClipPlane + 0.01F);

        vertices[4] = new Vector3(-halfOverlayWidth, halfOverlayHeight, nearClipPlane);
        vertices[5] = new Vector3(halfOverlayWidth, halfOverlayHeight, nearClipPlane);
        vertices[6] = new Vector3(-halfOverlayWidth, -halfOverlayHeight, nearClipPlane);
        vertices[7] = new Vector3(halfOverlayWidth, -halfOverlayHeight, nearClipPlane);

        // Both quads map the whole texture, with the top-left corner at (0,1) and the bottom-right
        // at (1,0).
        UVs[0] = UVs[4] = new Vector2(0, 1);
        UVs[1] = UVs[5] = new Vector2(1, 1);
        UVs[2] = UVs[6] = new Vector2(0, 0);
        UVs[3] = UVs[7] = new Vector2(1, 0);

    }

    void Start () 
    {
        gameObject.layer = LayerMask.NameToLayer("UI");
        var verticeCount = 8;
        vertices = new Vector3[verticeCount];
        UVs = new Vector2[verticeCount];
        if (movieMesh == null) {
            movieMesh = new Mesh ();
        }
        if (movieMeshFilter == null) {
            movieMeshFilter = gameObject.AddComponent<MeshFilter> ();
        }
        if (movieMeshRenderer == null) {
            movieMeshRenderer = gameObject.AddComponent<MeshRenderer> ();
        }
        // Submesh 0 (vertices 0 to 3) draws with slot 0, the movie; submesh 1 (vertices 4 to 7)
        // draws with slot 1, the frame.
        movieMesh.subMeshCount = 2;
        movieMeshRenderer.materials = new Material[]
        {
            material,
            material
        };
        


        movieMeshRenderer.materials [0].SetTexture (textureName, theMovie);
        movieTexture = movieMeshRenderer.materials [0].GetTexture (textureName) as MovieTexture;
        movieMeshRenderer.materials [1].SetTexture (textureName, filmFrame);
        SetupVertices ();

        int[] ibaFrame = new int[] {
            0,1,2,
            2,1,3
        };
        int[] ibaOverlay = new int[] {
            4,5,6,
            6,5,7
        };

        movieMesh.vertices = vertices;
        movieMesh.uv = UVs;
        movieMesh.SetTriangles (ibaFrame, 0);
        movieMesh.SetTriangles (ibaOverlay, 1);
        movieMeshFilter.mesh = movieMesh;
    }

	void Update () 
	{
	}
}
