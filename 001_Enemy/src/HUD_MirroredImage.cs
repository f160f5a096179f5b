/*
 * Draws a flat image quad with a fading reflection beneath it and swaps the texture shown by
 * number. Start builds the two-quad mesh on a new child object with the given material.
 * SetMultiplier then writes one of the multipliers textures into the material's _TextureToReflect
 * property. It relies on the renderer that Start creates, so it must come after Start.
 */
using UnityEngine;
using System.Collections.Generic;

public class HUD_MirroredImage : MonoBehaviour
{
	private MeshRenderer imageRenderer;
	private GameObject go;
	private MeshFilter meshFilter;
	
	public Vector3 centre = Vector3.zero;
	
	public float width = 1.0f;
	public float height = 1.0f;
	
	public int sortingID = 3000;// above quad

	public Texture2D[] multipliers = new Texture2D[8];

	public Material material;

	/// <summary>
	/// Maps multiplier 1 to index 0 and clamps other values into the eight slots: 0 or less gives
	/// index 0, and 9 or more gives index 7.
	/// </summary>
	public void SetMultiplier(int multiplier)
	{
		int tempMul = Mathf.Clamp(multiplier-1, 0, 7);
		imageRenderer.material.SetTexture("_TextureToReflect", (Texture)multipliers[tempMul] );
	}

	private int AddTriangles (ref List<int> dest, ref int[] src, int startIndex, int vertexOffset)
	{
		for (int i = 0; i < src.Length; ++i)
		{
			dest.Add(src[i] + vertexOffset);
		}
		return src.Length;
	}

	private Mesh BuildMesh ()
	{
		Mesh boxMesh = new Mesh();
		
		// Boundaries
		float l = centre.x;					// left
		float r = centre.x + width;			// right
		float t = centre.y + height;		// top
		float b = centre.y;					// bottom
		float c = centre.z;					// centre (front to back)

		List<Vector3> boxVerts = new List<Vector3>();
		// Two quads: vertices 0 to 3 form the image, and vertices 4 to 7 form the reflection,
		// which hangs half the image's height below its bottom edge.
		int[] boxTris = new int[] {	0, 1, 2, 1, 3, 2,
									4, 5, 6, 5, 7, 6 };
		List<Vector2> boxUVs = new List<Vector2>();
		List<Color> boxColors = new List<Color>();
		
		boxVerts.Add(new Vector3(l, t, c));
		boxVerts.Add(new Vector3(r, t, c));
		boxVerts.Add(new Vector3(l, b, c));
		boxVerts.Add(new Vector3(r, b, c));
		// These repeat the positions of vertices 2 and 3 but carry alpha 0.2 instead of 1. The
		// reflection therefore starts faint at the seam without changing the image above.
		boxVerts.Add(new Vector3(l, b, c));
		boxVerts.Add(new Vector3(r, b, c));
		boxVerts.Add(new Vector3(l, b - height * 0.5f, c));
		boxVerts.Add(new Vector3(r, b - height * 0.5f, c));
		
		boxUVs.Add(new Vector2(0, 1));
		boxUVs.Add(new Vector2(1, 1));
		boxUVs.Add(new Vector2(0, 0));
		boxUVs.Add(new Vector2(1, 0));
		boxUVs.Add(new Vector2(0, 0));
		boxUVs.Add(new Vector2(1, 0));
		// In the reflection, v runs from 0 at the seam to 0.5 at the lower edge, which mirrors the
		// lower half of the texture while alpha fades to 0.
		boxUVs.Add(new Vector2(0, 0.5f));
		boxUVs.Add(new Vector2(1, 0.5f));

		boxColors.Add(Color.white);
		boxColors.Add(Color.white);
		boxColors.Add(Color.white);
		boxColors.Add(Color.white);
		boxColors.Add(new Color(1.0f, 1.0f, 1.0f, 0.2f));
		boxColors.Add(new Color(1.0f, 1.0f, 1.0f, 0.2f));
		boxColors.Add(new Color(1.0f, 1.0f, 1.0f, 0.0f));
		boxColors.Add(new Color(1.0f, 1.0f, 1.0f, 0.0f));

		// Create the mesh
		boxMesh.vertices = boxVerts.ToArray();
		boxMesh.uv = boxUVs.ToArray();
		boxMesh.triangles = boxTris;
		boxMesh.colors = boxColors.ToArray();
		boxMesh.RecalculateBounds();

		return boxMesh;
	}

	void Start ()
	{
		go = new GameObject();
		go.transform.parent = transform;
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;
		go.layer = 11;//GUI Orthographic
		
		//meshfilter
		meshFilter = (MeshFilter) go.AddComponent(typeof(MeshFilter));
		meshFilter.mesh = BuildMesh();
		
		//material
		imageRenderer = go.AddComponent(typeof(MeshRenderer)) as MeshRenderer;
		imageRenderer.material = material;
		imageRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		imageRenderer.receiveShadows = false;
		imageRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
		imageRenderer.sortingOrder = sortingID;
	}
	
	void Update ()
	{
	
	}
}
