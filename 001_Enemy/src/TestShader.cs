using UnityEngine;

/// <summary>
/// Builds a quad-sized test mesh at Start from three unindexed triangles, each with per-vertex
/// colours, UVs and a uv2 of edge lengths for the material's shader.
/// </summary>
public class TestShader : MonoBehaviour {
	
	private Mesh boxMesh;
	public Material material;
	public Vector3 centre = Vector3.zero;
	public float width = 1.0f;
	public float depth = 1.0f;
	public float height = 1.0f;
	// Use this for initialization
	void Start () {
		// Nine vertices, one per triangle corner; no vertex is shared, so each triangle can carry
		// its own uv2 values.
		const int indices = 9;

		float lowx = centre.x - width / 2.0f;
		float highx = centre.x + width / 2.0f;
		float highy = centre.y + height / 2.0f;
		float lowy = centre.y - height / 2.0f;
		// Every vertex lies on this one plane, the front face of the box given by centre and
		// depth.
		float z = centre.z - depth / 2.0f;

		// u min is 0
		float umin = 0.0f;
		float ext = 1.0f;
		float m1 = 1.0f;
		float m2 = 0.0f;

		
		Vector3[] verts = new Vector3[indices];
		Color[] colours = new Color[indices];
		// Indices run straight through the vertex array, so the triangle order must match the
		// vertex order below.
		int[] tris 		= { 0, 1, 2, 3, 4, 5, 6, 7, 8 }; 
		Vector2[] uvs	= new Vector2[indices]; 
		Vector2[] uvs2	= new Vector2[indices];

		//0,1,2
		verts[0].x = lowx;
		verts[0].y = highy;
		verts[0].z = z;
		
		verts[1].x = highx;
		verts[1].y = highy;
		verts[1].z = z;
		
		verts[2].x = highx;
		verts[2].y = lowy;
		verts[2].z = z;
		
		uvs[0].x = umin;
		uvs[0].y = ext;
		
		uvs[1].x = m1;
		uvs[1].y = ext;
		
		uvs[2].x = m1;
		uvs[2].y = m2;
		
		colours[0].r = 0;
		colours[0].g = 1;
		colours[0].b = 1;
		colours[0].a = 1;
		
		colours[1].r = 0;
		colours[1].g = 0;
		colours[1].b = 0;
		colours[1].a = 1;
		
		colours[2].r = 1;
		colours[2].g = 0;
		colours[2].b = 1;
		colours[2].a = 1;
		
		// uv2 holds two edge lengths of the triangle, shared by all its vertices
		uvs2[0].x = uvs2[1].x = uvs2[2].x = ( verts[0] - verts[1] ).magnitude;
		uvs2[0].y = uvs2[1].y = uvs2[2].y = ( verts[1] - verts[2] ).magnitude;
		
		//3,4,5
		verts[3].x = highx;
		verts[3].y = lowy;
		verts[3].z = z;
		
		verts[4].x = lowx;
		verts[4].y = lowy;
		verts[4].z = z;
		
		verts[5].x = lowx;
		verts[5].y = highy;
		verts[5].z = z;
		
		uvs[3].x = m1;
		uvs[3].y = m2;
		
		uvs[4].x = umin;
		uvs[4].y = m2;
		
		uvs[5].x = umin;
		uvs[5].y = ext;
		
		colours[3].r = 0;
		colours[3].g = 1;
		colours[3].b = 1;
		colours[3].a = 1;
		
		colours[4].r = 0;
		colours[4].g = 0;
		colours[4].b = 0;
		colours[4].a = 1;
		
		colours[5].r = 1;
		colours[5].g = 0;
		colours[5].b = 1;
		colours[5].a = 1;
		
		// uv2 holds two edge lengths of the triangle, shared by all its vertices
		uvs2[3].x = uvs2[4].x = uvs2[5].x = ( verts[3] - verts[4] ).magnitude;
		uvs2[3].y = uvs2[4].y = uvs2[5].y = ( verts[4] - verts[5] ).magnitude;
		
		//6,7,8
		verts[6].x = lowx;
		verts[6].y = lowy;
		verts[6].z = z;
		
		verts[7].x = lowx;
		verts[7].y = highy;
		verts[7].z = z;
		
		verts[8].x = highx;
		verts[8].y = highy;
		verts[8].z = z;
		
		uvs[6].x = umin;
		uvs[6].y = m2;
		
		uvs[7].x = umin;
		uvs[7].y = ext;
		
		uvs[8].x = m1;
		uvs[8].y = ext;

		
		colours[6].r = 0;
		colours[6].g = 1;
		colours[6].b = 1;
		colours[6].a = 1;
		
		colours[7].r = 0;
		colours[7].g = 0;
		colours[7].b = 0;
		colours[7].a = 1;
		
		colours[8].r = 1;
		colours[8].g = 0;
		colours[8].b = 1;
		colours[8].a = 1;
		
		// uv2 holds two edge lengths of the triangle, shared by all its vertices
		uvs2[6].x = uvs2[7].x = uvs2[8].x = ( verts[6] - verts[7] ).magnitude;
		uvs2[6].y = uvs2[7].y = uvs2[8].y = ( verts[7] - verts[8] ).magnitude;
		
		
		
		boxMesh = new Mesh();
		boxMesh.vertices = verts;
		boxMesh.uv = uvs;
		boxMesh.colors = colours;
		boxMesh.uv2 = uvs2;
		boxMesh.triangles = tris;
		// Bounds are recomputed after the vertices are assigned; otherwise culling would use stale
		// bounds.
		boxMesh.RecalculateBounds();
		
		// Put this box on Layer 11, our tutorial instructional layer.
		gameObject.layer = 11;

		// add the Mesh filter component and assign the generated mesh to it
		MeshFilter mf = (MeshFilter)gameObject.AddComponent( typeof(MeshFilter) );
		mf.mesh = boxMesh;

		// add the mesh renderer component and assign our material
		MeshRenderer mr = gameObject.AddComponent(typeof(MeshRenderer)) as MeshRenderer;
		mr.material = this.material;
		mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		mr.receiveShadows = false;
		mr.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
		// A high sorting order draws this over other renderers that share its sorting layer.
		mr.sortingOrder = 3000;
		
	}

	void Update () 
	{

	}

}
