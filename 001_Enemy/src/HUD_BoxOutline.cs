/*
 * Builds a chamfered box mesh in which each drawn side is a 4 by 4 vertex grid: the outer ring
 * sits on the edges and the inner corners are inset by chamfer, giving a border band around a
 * centre panel. BuildMesh appends one grid per side, four sides when innerFaces is set and four
 * more when outerFaces is set. Every side reuses one 54-index triangle pattern, shifted by that
 * side's first vertex. Start creates a child object that holds the mesh and renderer. Update
 * rebuilds the mesh whenever chamfer differs from the value last built, and SetProgressAndAccuracy
 * scales the child after Start.
 */
using UnityEngine;
using System.Collections.Generic;

public class HUD_BoxOutline : MonoBehaviour
{
	/// <summary>
	/// The chamfer the current mesh was built with. BuildMesh resets it, so Update rebuilds only
	/// once for each change to chamfer.
	/// </summary>
	private float currentChamfer;
	private GameObject go;
	private MeshFilter meshFilter;

	public Vector3 centre = Vector3.zero;
	
	public float width = 1.0f;
	public float depth = 1.0f;
	public float height = 1.0f;
	/// <summary>
	/// The inset of the inner grid lines from every edge. With width 1 and chamfer 0.1 the x lines
	/// are 0, 0.1, 0.9 and 1; they stay in that order only while chamfer is under half the size.
	/// </summary>
	public float chamfer = 0.1f;

	public bool innerFaces = true;
	public bool outerFaces = true;
	/// <summary>
	/// When set, the bottom side gets highBoxColors instead of lowBoxColors.
	/// </summary>
	public bool textureBase;
	
	public int sortingID = 3000;// above quad
	
	public Material material;
	
	public void SetProgressAndAccuracy(float progress, float accuracy)
	{
		// Change the scale of inner box value (0.0f to 1.0f) causing it to resize based on the amount passed in.
		Vector3 tempScale = go.transform.localScale;
		tempScale.y = accuracy;
		tempScale.x = progress;
		go.transform.localScale = tempScale;
	}

	/// <summary>
	/// Appends every index of src with vertexOffset added and returns src.Length, which is 54 for
	/// boxTris. Callers pass colorIndex as vertexOffset, so each side's triangles address that
	/// side's own 16 vertices.
	/// </summary>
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

		// As in HUD_Box, centre anchors the box's left and bottom, and the box is centred only
		// along z.
		float l = centre.x;					// left
		float r = centre.x + width;			// right
		float ln = l + chamfer;				// left near
		float rn = r - chamfer;				// right near
		float t = centre.y + height;		// top
		float b = centre.y;					// bottom
		float tn = t - chamfer;				// top near
		float bn = b + chamfer;				// bottom near
		float f = centre.z - (depth/2.0f);	// front
		float p = centre.z + (depth/2.0f);	// back (can't use 'b')
		float fn = f + chamfer;				// front near
		float pn = p - chamfer;				// back near
		
		List<Vector3> boxVerts = new List<Vector3>();
		// Describes one 4 by 4 grid numbered row by row, with 0 to 3 the first row and 12 to 15
		// the last. It holds nine quads of two triangles each, covering the border cells and the
		// centre cell 5, 6, 9, 10.
		int[] boxTris = new int[] {	0,  1,  5,  5,  4,  0,
									1,  2,  5,  2,  6,  5,
									2,  3,  6,  3,  7,  6,
									4,  5,  8,  5,  9,  8,
									5,  6,  9,  6, 10,  9,
									6,  7, 10,  7, 11, 10,
									8,  9, 12,  9, 13, 12,
									9, 10, 13, 10, 14, 13,
									10, 11, 15, 15, 14, 10 };
		List<int> boxIndices = new List<int>();
		List<Vector2> boxUVs = new List<Vector2>();
		List<Color> boxColors = new List<Color>();
		
		// The colours are indexed like the grid: inner vertices 5, 6, 9 and 10 get one colour and
		// the twelve edge vertices another. Colour therefore blends across each chamfer band, and
		// the centre cell is flat.
		Color[] highBoxColors = new Color[]{	Color.white,
												Color.white,
												Color.white,
												Color.white,
												Color.white,
												Color.green,
												Color.green,
												Color.white,
												Color.white,
												Color.green,
												Color.green,
												Color.white,
												Color.white,
												Color.white,
												Color.white,
												Color.white	};
		
		Color[] lowBoxColors = new Color[]{	Color.red,
											Color.red,
											Color.red,
											Color.red,
											Color.red,
											Color.black,
											Color.black,
											Color.red,
											Color.red,
											Color.black,
											Color.black,
											Color.red,
											Color.red,
											Color.red,
											Color.red,
											Color.red	};
											
		// Colours and UVs
		int vertexOffset = 0;
		// Counts the vertices added so far across all sides. colorIndex % 4 picks the column of
		// the current grid and colorIndex % 16 / 4 picks the row. For example, 21 is the second
		// side's vertex 5, at column 1, row 1.
		int colorIndex = 0;
		
		if (innerFaces == true)
		{
			float[] y = {t, tn, bn, b};
			float[] x = {l, ln, rn, r};
			// Maps the grid lines to texture fractions; width 1 with chamfer 0.1 gives u 0, 0.1,
			// 0.9 and 1. Because these divide by width, height or depth, a zero size produces
			// infinite or NaN coordinates.
			float[] u = {	0.0f,
							chamfer / width,
							(width - chamfer)/ width,
							1.0f };
			float[] v = {	1.0f,
							(height - chamfer)/ height,
							(chamfer) / height,
							0.0f };
			
			// BACK SIDE
			boxColors.AddRange(lowBoxColors);
			// Indices must be added before the loop advances colorIndex, because colorIndex at
			// this point is the offset of this side's first vertex.
			vertexOffset += AddTriangles(ref boxIndices, ref boxTris, vertexOffset, colorIndex);
			for (int i = 0; i < 16; ++i)
			{
				boxVerts.Add(new Vector3(x[colorIndex%4], y[colorIndex%16/4], p));
				boxUVs.Add(new Vector2(u[colorIndex%4], v[colorIndex%16/4]));
				colorIndex++;
			}

			// RIGHT SIDE
			float[] y2 = {t, tn, bn, b};
			float[] z2 = {p, pn, fn, f};
			float[] u2 = {	0.0f,
							chamfer / depth,
							(width - chamfer)/ width,
							1.0f };
			float[] v2 = {	1.0f,
							(height - chamfer)/ height,
							(chamfer) / height,
							0.0f };

			boxColors.AddRange(lowBoxColors);
			vertexOffset += AddTriangles(ref boxIndices, ref boxTris, vertexOffset, colorIndex);
			for (int i = 0; i < 16; ++i)
			{
				boxVerts.Add(new Vector3(r, y2[colorIndex%16/4], z2[colorIndex%4]));
				boxUVs.Add(new Vector2(u2[colorIndex%4], v2[colorIndex%16/4]));
				colorIndex++;
			}
			
			// LEFT SIDE
			float[] y3 = {t, tn, bn, b};
			float[] z3 = {f, fn, pn, p};
			float[] u3 = {	0.0f,
							chamfer / depth,
							(width - chamfer)/ width,
							1.0f };
			float[] v3 = {	1.0f,
							(height - chamfer)/ height,
							(chamfer) / height,
							0.0f };
			boxColors.AddRange(lowBoxColors);
			vertexOffset += AddTriangles(ref boxIndices, ref boxTris, vertexOffset, colorIndex);
			for (int i = 0; i < 16; ++i)
			{
				boxVerts.Add(new Vector3(l, y3[colorIndex%16/4], z3[colorIndex%4]));
				boxUVs.Add(new Vector2(u3[colorIndex%4], v3[colorIndex%16/4]));
				colorIndex++;
			}

			// BOTTOM SIDE
			float[] x4 = {l, ln, rn, r};
			float[] z4 = {p, pn, fn, f};
			float[] u4 = {	0.0f,
							chamfer / width,
							(width - chamfer)/ width,
							1.0f };
			float[] v4 = {	1.0f,
							(height - chamfer)/ height,
							(chamfer) / height,
							0.0f };

			if (textureBase == true)
			{
				boxColors.AddRange(highBoxColors);
			}
			else
			{
				boxColors.AddRange(lowBoxColors);	
			}
			vertexOffset += AddTriangles(ref boxIndices, ref boxTris, vertexOffset, colorIndex);
			for (int i = 0; i < 16; ++i)
			{
				boxVerts.Add(new Vector3(x4[colorIndex%4], b, z4[colorIndex%16/4]));
				boxUVs.Add(new Vector2(u4[colorIndex%4], v4[colorIndex%16/4]));
				colorIndex++;
			}
		}
	
		// The outer left and right sides list z in the opposite order from the inner left and
		// right sides, which reverses the winding of their triangles.
		if (outerFaces == true)
		{
			// FRONT SIDE
			float[] y5 = {t, tn, bn, b};
			float[] x5 = {l, ln, rn, r};
			float[] u5 = {	0.0f,
							chamfer / width,
							(width - chamfer)/ width,
							1.0f };
			float[] v5 = {	1.0f,
							(height - chamfer)/ height,
							(chamfer) / height,
							0.0f };
			
			boxColors.AddRange(lowBoxColors);
			vertexOffset += AddTriangles(ref boxIndices, ref boxTris, vertexOffset, colorIndex);
			for (int i = 0; i < 16; ++i)
			{
				boxVerts.Add(new Vector3(x5[colorIndex%4], y5[colorIndex%16/4], f));
				boxUVs.Add(new Vector2(u5[colorIndex%4], v5[colorIndex%16/4]));
				colorIndex++;
			}
			
			// LEFT SIDE
			float[] y6 = {t, tn, bn, b};
			float[] z6 = {p, pn, fn, f};
			float[] u6 = {	0.0f,
							chamfer / depth,
							(width - chamfer)/ width,
							1.0f };
			float[] v6 = {	1.0f,
							(height - chamfer)/ height,
							(chamfer) / height,
							0.0f };
			boxColors.AddRange(lowBoxColors);
			vertexOffset += AddTriangles(ref boxIndices, ref boxTris, vertexOffset, colorIndex);
			for (int i = 0; i < 16; ++i)
			{
				boxVerts.Add(new Vector3(l, y6[colorIndex%16/4], z6[colorIndex%4]));
				boxUVs.Add(new Vector2(u6[colorIndex%4], v6[colorIndex%16/4]));
				colorIndex++;
			}

			// RIGHT SIDE
			float[] y7 = {t, tn, bn, b};
			float[] z7 = {f, fn, pn, p};
			float[] u7 = {	0.0f,
							chamfer / depth,
							(width - chamfer)/ width,
							1.0f };
			float[] v7 = {	1.0f,
							(height - chamfer)/ height,
							(chamfer) / height,
							0.0f };
			boxColors.AddRange(lowBoxColors);
			vertexOffset += AddTriangles(ref boxIndices, ref boxTris, vertexOffset, colorIndex);
			for (int i = 0; i < 16; ++i)
			{
				boxVerts.Add(new Vector3(r, y7[colorIndex%16/4], z7[colorIndex%4]));
				boxUVs.Add(new Vector2(u7[colorIndex%4], v7[colorIndex%16/4]));
				colorIndex++;
			}

			// TOP SIDE
			float[] x8 = {l, ln, rn, r};
			float[] z8 = {p, pn, fn, f};
			float[] u8 = {	0.0f,
							chamfer / width,
							(width - chamfer)/ width,
							1.0f };
			float[] v8 = {	1.0f,
							(height - chamfer)/ height,
							(chamfer) / height,
							0.0f };
			boxColors.AddRange(lowBoxColors);
			vertexOffset += AddTriangles(ref boxIndices, ref boxTris, vertexOffset, colorIndex);
			for (int i = 0; i < 16; ++i)
			{
				boxVerts.Add(new Vector3(x8[colorIndex%4], t, z8[colorIndex%16/4]));
				boxUVs.Add(new Vector2(u8[colorIndex%4], v8[colorIndex%16/4]));
				colorIndex++;
			}
		}

		// Create the mesh
		boxMesh.vertices = boxVerts.ToArray();
		boxMesh.uv = boxUVs.ToArray();
		boxMesh.triangles = boxIndices.ToArray();
		boxMesh.colors = boxColors.ToArray();
		boxMesh.RecalculateBounds();
		currentChamfer = chamfer;
		
		return boxMesh;
	}
		
	void Start ()
	{
		go = new GameObject();
		go.transform.parent = transform;
		go.transform.localPosition = Vector3.zero;
		// Unlike HUD_Box, the child gets an explicit unit scale and a name.
		go.transform.localScale = Vector3.one;
		go.name = "HUD Boxed Outline component";
		go.layer = 11;//GUI Orthographic
		
		//meshfilter
		meshFilter = (MeshFilter) go.AddComponent(typeof(MeshFilter));
        meshFilter.mesh = BuildMesh();
		
		//material
		MeshRenderer renderer = go.AddComponent(typeof(MeshRenderer)) as MeshRenderer;
		renderer.material = material;
		renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		renderer.receiveShadows = false;
		renderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
		renderer.sortingOrder = sortingID;
		currentChamfer = chamfer;
	}
	
	void Update ()
	{
		// An exact float comparison works here because currentChamfer is copied directly from
		// chamfer. Only chamfer is watched, so changing size or centre does not trigger a rebuild.
		if (currentChamfer != chamfer)
		{
			Debug.Log("Rebuilding mesh for " + this.name);
			meshFilter.mesh = BuildMesh();
		}
	}
}
