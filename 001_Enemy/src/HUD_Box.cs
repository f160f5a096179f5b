/*
 * Builds a six-sided box mesh once at start-up, shows it on a new child object, and then lets
 * callers stretch that child to show two values. Start fills 24 vertices, four per face, from
 * centre, width, height and depth, along with per-vertex colours and UVs. It picks one of three
 * triangle lists according to whichFaces and attaches the mesh with a renderer that uses frontFace
 * and sortingID. SetProgressAndAccuracy changes only the child created in Start, so it must be
 * called after Start has run.
 */
using System;
using System.Runtime.CompilerServices;

using System.Collections.Generic;
using UnityEngine;

public class HUD_Box : MonoBehaviour
{
	private Mesh boxMesh;
	/// <summary>
	/// Child object that holds the mesh. It is null until Start runs, and its local scale is the
	/// only thing SetProgressAndAccuracy changes.
	/// </summary>
	private GameObject go;
	
	/// <summary>
	/// On x and y this is a corner anchor, not a centre: the box spans centre.x to centre.x + width
	/// and centre.y to centre.y + height, and it is centred only along z.
	/// </summary>
	public Vector3 centre = Vector3.zero;

	public float width = 1.0f;
	public float depth = 1.0f;
	public float height = 1.0f;

	/// <summary>
	/// When set, the bottom face's u range starts at 0.125 instead of 0. Every other face has
	/// all-zero UVs either way.
	/// </summary>
	public bool useAtlas;
	
	public int sortingID = 3000;// above quad

	public Faces whichFaces = Faces.allFaces;

	public Material frontFace;

	/// <summary>
	/// Scales the child by progress on x and by accuracy on y. With centre at zero the mesh starts
	/// at the child's origin, so the box grows from its left and bottom edges: width 2 with
	/// progress 0.25 spans x 0 to 0.5. Calling this before Start throws a NullReferenceException
	/// because go is still null.
	/// </summary>
	public void SetProgressAndAccuracy(float progress, float accuracy)
	{
		// Change the scale of inner box value (0.0f to 1.0f) causing it to resize based on the amount passed in.
		Vector3 tempScale = go.transform.localScale;
		tempScale.y = accuracy;
		tempScale.x = progress;
		go.transform.localScale = tempScale;
	}

	void Start ()
	{
		// create the vertices
		Vector3[] boxVerts = new Vector3[24];
		// Each face gets two triangles, giving 36 indices into the 24 vertices below.
		// invertedIndices lists every triangle with its winding reversed, so the opposite side
		// faces the camera.
		int[] indices = {	 20, 21, 22, 20, 22, 23,
								 11,  9,  8, 11, 10,  9,
								 13, 12, 14, 14, 12, 15,
								  6,  5,  4,  7,  6,  4,
								  2,  1,  0,  3,  2,  0,
								 18, 17, 16, 19, 18, 16	};
		int[] invertedIndices = {	 22, 21, 20, 23, 22, 20,
									      8,  9, 11,  9, 10, 11,
									     14, 12, 13, 15, 12, 14,
									      4,  5,  6,  4,  6,  7,
									      0,  1,  2,  0,  2,  3,
									     16, 17, 18, 16, 18, 19 };
		// Holds both windings, 72 indices in all, so every face is visible from either side. The
		// switch uses it for any whichFaces value other than insideFaces and outsideFaces.
		int[] indicesWithBothFaces = new int[indices.Length + invertedIndices.Length];
		indices.CopyTo(indicesWithBothFaces, 0);
		invertedIndices.CopyTo(indicesWithBothFaces, indices.Length);

		Vector2[] boxUVs = new Vector2[24];
		// Color is a struct, so this array starts all zero. The code below sets only r, g and b,
		// which leaves every vertex alpha at 0.
		Color[] boxColors = new Color[24];
		
		// Each face gets its own four vertices rather than sharing corners, so colours and UVs can
		// differ per face. For example, centre (0,0,0), width 2, height 1 and depth 1 give x 0 to
		// 2, y 0 to 1 and z -0.5 to 0.5.
		float xFrontLeft = centre.x;
		float xFrontRight = centre.x + width;
		float yTop = centre.y + height;
		float yBottom = centre.y;
		float zFront = centre.z - (depth/2.0f);
		float zBack = centre.z + (depth/2.0f);

		float x2Right = useAtlas ? 0.125f : 0.0f;
		float x2Left = 1.0f;
		float y2Bottom = 1.0f;
		float y2Top = 0.0f;
			
		// Add front vertices and uvs.
		boxVerts[0].x = xFrontLeft;
		boxVerts[0].y = yTop;
		boxVerts[0].z = zFront;
		
		boxVerts[1].x = xFrontRight;
		boxVerts[1].y = yTop;
		boxVerts[1].z = zFront;
		
		boxVerts[2].x = xFrontRight;
		boxVerts[2].y = yBottom;
		boxVerts[2].z = zFront;
		
		boxVerts[3].x = xFrontLeft;
		boxVerts[3].y = yBottom;
		boxVerts[3].z = zFront;
		
		boxUVs[0] = Vector2.zero;
		boxUVs[1] = Vector2.zero;
		boxUVs[2] = Vector2.zero;
		boxUVs[3] = Vector2.zero;

		// Front, right, left, back and top all repeat this pattern: cyan at the first corner,
		// magenta at the third and black at the other two, so colour blends along one diagonal.
		// The bottom face is black throughout.
		boxColors[0].r = 0;
		boxColors[0].g = 1;
		boxColors[0].b = 1;

		boxColors[1].r = 0;
		boxColors[1].g = 0;
		boxColors[1].b = 0;

		boxColors[2].r = 1;
		boxColors[2].g = 0;
		boxColors[2].b = 1;

		boxColors[3].r = 0;
		boxColors[3].g = 0;
		boxColors[3].b = 0;
		
		//right
		boxVerts[4].x = xFrontRight;
		boxVerts[4].y = yTop;
		boxVerts[4].z = zFront;
		
		boxVerts[5].x = xFrontRight;
		boxVerts[5].y = yTop;
		boxVerts[5].z = zBack;
		
		boxVerts[6].x = xFrontRight;
		boxVerts[6].y = yBottom;
		boxVerts[6].z = zBack;

		boxVerts[7].x = xFrontRight;
		boxVerts[7].y = yBottom;
		boxVerts[7].z = zFront;
		
		boxUVs[4] = Vector2.zero;
		boxUVs[5] = Vector2.zero;
		boxUVs[6] = Vector2.zero;
		boxUVs[7] = Vector2.zero;

		boxColors[4].r = 0;
		boxColors[4].g = 1;
		boxColors[4].b = 1;

		boxColors[5].r = 0;
		boxColors[5].g = 0;
		boxColors[5].b = 0;

		boxColors[6].r = 1;
		boxColors[6].g = 0;
		boxColors[6].b = 1;

		boxColors[7].r = 0;
		boxColors[7].g = 0;
		boxColors[7].b = 0;

		//left
		boxVerts[8].x = xFrontLeft;
		boxVerts[8].y = yTop;
		boxVerts[8].z = zBack;
		
		boxVerts[9].x = xFrontLeft;
		boxVerts[9].y = yTop;
		boxVerts[9].z = zFront;
		
		boxVerts[10].x = xFrontLeft;
		boxVerts[10].y = yBottom;
		boxVerts[10].z = zFront;

		boxVerts[11].x = xFrontLeft;
		boxVerts[11].y = yBottom;
		boxVerts[11].z = zBack;
		
		boxUVs[8] = Vector2.zero;
		boxUVs[9] = Vector2.zero;
		boxUVs[10] = Vector2.zero;
		boxUVs[11] = Vector2.zero;

		boxColors[8].r = 0;
		boxColors[8].g = 1;
		boxColors[8].b = 1;
		
		boxColors[9].r = 0;
		boxColors[9].g = 0;
		boxColors[9].b = 0;
		
		boxColors[10].r = 1;
		boxColors[10].g = 0;
		boxColors[10].b = 1;
		
		boxColors[11].r = 0;
		boxColors[11].g = 0;
		boxColors[11].b = 0;

		//back
		boxVerts[12].x = xFrontRight;
		boxVerts[12].y = yTop;
		boxVerts[12].z = zBack;
		
		boxVerts[13].x = xFrontLeft;
		boxVerts[13].y = yTop;
		boxVerts[13].z = zBack;
		
		boxVerts[14].x = xFrontLeft;
		boxVerts[14].y = yBottom;
		boxVerts[14].z = zBack;

		boxVerts[15].x = xFrontRight;
		boxVerts[15].y = yBottom;
		boxVerts[15].z = zBack;
		
		boxUVs[12] = Vector2.zero;
		boxUVs[13] = Vector2.zero;
		boxUVs[14] = Vector2.zero;
		boxUVs[15] = Vector2.zero;

		boxColors[12].r = 0;
		boxColors[12].g = 1;
		boxColors[12].b = 1;
		
		boxColors[13].r = 0;
		boxColors[13].g = 0;
		boxColors[13].b = 0;
		
		boxColors[14].r = 1;
		boxColors[14].g = 0;
		boxColors[14].b = 1;
		
		boxColors[15].r = 0;
		boxColors[15].g = 0;
		boxColors[15].b = 0;
		
		//top
		boxVerts[16].x = xFrontLeft;
		boxVerts[16].y = yTop;
		boxVerts[16].z = zBack;
		
		boxVerts[17].x = xFrontRight;
		boxVerts[17].y = yTop;
		boxVerts[17].z = zBack;
		
		boxVerts[18].x = xFrontRight;
		boxVerts[18].y = yTop;
		boxVerts[18].z = zFront;

		boxVerts[19].x = xFrontLeft;
		boxVerts[19].y = yTop;
		boxVerts[19].z = zFront;
		
		boxUVs[16] = Vector2.zero;
		boxUVs[17] = Vector2.zero;
		boxUVs[18] = Vector2.zero;
		boxUVs[19] = Vector2.zero;

		boxColors[16].r = 0;
		boxColors[16].g = 1;
		boxColors[16].b = 1;

		boxColors[17].r = 0;
		boxColors[17].g = 0;
		boxColors[17].b = 0;
		
		boxColors[18].r = 1;
		boxColors[18].g = 0;
		boxColors[18].b = 1;
		
		boxColors[19].r = 0;
		boxColors[19].g = 0;
		boxColors[19].b = 0;

		//bottom
		boxVerts[20].x = xFrontLeft;
		boxVerts[20].y = yBottom;
		boxVerts[20].z = zBack;
		
		boxVerts[21].x = xFrontRight;
		boxVerts[21].y = yBottom;
		boxVerts[21].z = zBack;
		
		boxVerts[22].x = xFrontRight;
		boxVerts[22].y = yBottom;
		boxVerts[22].z = zFront;
		
		boxVerts[23].x = xFrontLeft;
		boxVerts[23].y = yBottom;
		boxVerts[23].z = zFront;
		
		// Only the bottom face gets real UVs: u runs from x2Right to 1, and v runs from 1 at the
		// back edge to 0 at the front edge.
		boxUVs[20].x = x2Right;
		boxUVs[20].y = y2Bottom;
		boxUVs[21].x = x2Left;
		boxUVs[21].y = y2Bottom;
		boxUVs[22].x = x2Left;
		boxUVs[22].y = y2Top;
		boxUVs[23].x = x2Right;
		boxUVs[23].y = y2Top;

		boxColors[20].r = 0;
		boxColors[20].g = 0;
		boxColors[20].b = 0;
		
		boxColors[21].r = 0;
		boxColors[21].g = 0;
		boxColors[21].b = 0;

		boxColors[22].r = 0;
		boxColors[22].g = 0;
		boxColors[22].b = 0;
		
		boxColors[23].r = 0;
		boxColors[23].g = 0;
		boxColors[23].b = 0;

		// Create the mesh and add to game object
		boxMesh = new Mesh();
		boxMesh.vertices = boxVerts;
		boxMesh.uv = boxUVs;
		boxMesh.colors = boxColors;
		switch (whichFaces)
		{
			case Faces.insideFaces:
				boxMesh.triangles = indices;
				break;
			case Faces.outsideFaces:
				boxMesh.triangles = invertedIndices;
				break;
			default:
				boxMesh.triangles = indicesWithBothFaces;
				break;
		}

		// Vertices are assigned before triangles so Unity can check the indices against the vertex
		// count. Bounds are then recomputed from the new vertices.
		boxMesh.RecalculateBounds();

		go = new GameObject();
		// Zero local position keeps the mesh coordinates relative to this object, so scaling
		// pivots on this object's origin.
		go.transform.parent = transform;
		go.transform.localPosition = Vector3.zero;
		go.layer = 11;//GUI Orthographic
		
		//mesh
		MeshFilter meshFilter = (MeshFilter) go.AddComponent(typeof(MeshFilter));
        meshFilter.mesh = boxMesh;
		
		//material
		MeshRenderer renderer = go.AddComponent(typeof(MeshRenderer)) as MeshRenderer;
		renderer.material = this.frontFace;
		renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		renderer.receiveShadows = false;
		renderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
		renderer.sortingOrder = sortingID;
	}
	
	void Update ()
	{
	
	}
}
