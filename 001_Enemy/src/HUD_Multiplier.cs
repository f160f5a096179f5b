/*
 * Builds a box mesh once in Start, puts it on a new child GameObject, and then rescales that child
 * so the box works as a bar. The bar's width follows a progress value and its height follows an
 * accuracy value. Start fills 24 vertices (four per face), their UVs and colours, and picks a
 * triangle winding from whichFaces. It then creates the child with a MeshFilter and a MeshRenderer
 * that has shadows and light probes turned off. SetProgressAndAccuracy only changes the child's
 * local scale, so Start must already have created go.
 */
using UnityEngine;
using System.Collections.Generic;

public class HUD_Multiplier : MonoBehaviour
{

	/// <summary>
	/// centre.x and centre.y mark the box's minimum corner, not its middle; only z is centred, with
	/// depth split evenly either side.
	/// </summary>
	public Vector3 centre = Vector3.zero;
	public float width = 1;
	public float depth = 1;
	public float height = 1;
	public int sortingID = 3000;
	public Faces whichFaces = Faces.allFaces;

	public bool useAtlas;

	public Material frontFace;
	private Mesh boxMesh;
	private GameObject go;

	/// <summary>
	/// Writes progress into the child's x scale and accuracy into its y scale and leaves z as it
	/// was. With a zero centre the left and bottom edges sit on the pivot, so progress 0.5 gives a
	/// box half as wide, still anchored at its left edge.
	/// </summary>
	public void SetProgressAndAccuracy(float progress, float accuracy)
	{
		Vector3 scale = go.transform.localScale;
		scale.y = accuracy;
		scale.x = progress;
		go.transform.localScale = scale;
	}

	void Start ()
	{
		Vector3[] vertices = new Vector3[24];
		// Each quad's triangles are listed so that, under Unity's clockwise front-face rule, they
		// face into the box. backTriangles is this list with every triple reversed, so it faces
		// outward, and allTriangles holds both, which makes every face double-sided.
		int[] frontTriangles = new int[] {20,21,22,20,22,23,10,9,8,11,10,8,13,12,14,14,12,15,6,5,4,7,6,4,2,1,0,3,2,0,18,17,16,19,18,16};		
		int[] backTriangles = new int[] {22,21,20,23,22,20,8,9,10,8,10,11,14,12,13,15,12,14,4,5,6,4,6,7,0,1,2,0,2,3,16,17,18,16,18,19};
		int [] allTriangles = new int[frontTriangles.Length + backTriangles.Length];
		frontTriangles.CopyTo(allTriangles, 0);
		backTriangles.CopyTo(allTriangles, frontTriangles.Length);
		Vector2[] uvs = new Vector2[24];
		Color[] boxColours = new Color[24];
		
		// For example, centre (0,0,0), width 2 and depth 1 give x from 0 to 2 and z from -0.5 to
		// 0.5.
		float minX = centre.x;
		float maxX = centre.x + width;
		float maxY = centre.y + height;
		float minY = centre.y;
		float minZ = centre.z - depth/2;
		float maxZ = centre.z + depth/2;
		
		float minUVx = 0;
		// Only the bottom face gets non-zero UVs: u runs from 0 to 0.125 when useAtlas is set and
		// stays 0 otherwise, while v runs from 1 on the maxZ edge to 0 on the minZ edge.
		float maxUVx = useAtlas ? 0.125f : 0;
		float minUVy = 1;
		float maxUVy = 0;
		
        // first box rectangle(front face)
		vertices[0].x = minX;
		vertices[0].y = maxY;
		vertices[0].z = minZ;

		vertices[1].x = maxX;
		vertices[1].y = maxY;
		vertices[1].z = minZ;

		vertices[2].x = maxX;
		vertices[2].y = minY;
		vertices[2].z = minZ;

		vertices[3].x = minX;
		vertices[3].y = minY;
		vertices[3].z = minZ;

		uvs[0] = Vector2.zero;
		uvs[1] = Vector2.zero;
		uvs[2] = Vector2.zero;
		uvs[3] = Vector2.zero;

		// The first five faces share one colour pattern by corner: corner 0 is (0,1,1), corner 2
		// is (1,0,1), and corners 1 and 3 are black. Alpha is never set, so every vertex keeps the
		// zero alpha of the fresh array.
		boxColours[0].r = 0;
		boxColours[0].g = 1;
		boxColours[0].b = 1;

		boxColours[1].r = 0;
		boxColours[1].g = 0;
		boxColours[1].b = 0;

		boxColours[2].r = 1;
		boxColours[2].g = 0;
		boxColours[2].b = 1;

		boxColours[3].r = 0;
		boxColours[3].g = 0;
		boxColours[3].b = 0;
		
		// second box rectangle (right side)
		vertices[4].x = maxX;
		vertices[4].y = maxY;
		vertices[4].z = minZ;

		vertices[5].x = maxX;
		vertices[5].y = maxY;
		vertices[5].z = maxZ;

		vertices[6].x = maxX;
		vertices[6].y = minY;
		vertices[6].z = maxZ;

		vertices[7].x = maxX;
		vertices[7].y = minY;
		vertices[7].z = minZ;

		uvs[4] = Vector2.zero;
		uvs[5] = Vector2.zero;
		uvs[6] = Vector2.zero;
		uvs[7] = Vector2.zero;

		boxColours[4].r = 0;
		boxColours[4].g = 1;
		boxColours[4].b = 1;

		boxColours[5].r = 0;
		boxColours[5].g = 0;
		boxColours[5].b = 0;

		boxColours[6].r = 1;
		boxColours[6].g = 0;
		boxColours[6].b = 1;

		boxColours[7].r = 0;
		boxColours[7].g = 0;
		boxColours[7].b = 0;

		// third rectangle (left side)
		vertices[8].x = minX;
		vertices[8].y = maxY;
		vertices[8].z = maxZ;

		vertices[9].x = minX;
		vertices[9].y = maxY;
		vertices[9].z = minZ;

		vertices[10].x = minX;
		vertices[10].y = minY;
		vertices[10].z = minZ;

		vertices[11].x = minX;
		vertices[11].y = minY;
		vertices[11].z = maxZ;

		uvs[8] = Vector2.zero;
		uvs[9] = Vector2.zero;
		uvs[10] = Vector2.zero;
		uvs[11] = Vector2.zero;

		boxColours[8].r = 0;
		boxColours[8].g = 1;
		boxColours[8].b = 1;

		boxColours[9].r = 0;
		boxColours[9].g = 0;
		boxColours[9].b = 0;

		boxColours[10].r = 1;
		boxColours[10].g = 0;
		boxColours[10].b = 1;

		boxColours[11].r = 0;
		boxColours[11].g = 0;
		boxColours[11].b = 0;

        // fourth rectangle (back)
		vertices[12].x = maxX;
		vertices[12].y = maxY;
		vertices[12].z = maxZ;

		vertices[13].x = minX;
		vertices[13].y = maxY;
		vertices[13].z = maxZ;

		vertices[14].x = minX;
		vertices[14].y = minY;
		vertices[14].z = maxZ;

		vertices[15].x = maxX;
		vertices[15].y = minY;
		vertices[15].z = maxZ;

		uvs[12] = Vector2.zero;
		uvs[13] = Vector2.zero;
		uvs[14] = Vector2.zero;
		uvs[15] = Vector2.zero;
		
		boxColours[12].r = 0;
		boxColours[12].g = 1;
		boxColours[12].b = 1;

		boxColours[13].r = 0;
		boxColours[13].g = 0;
		boxColours[13].b = 0;

		boxColours[14].r = 1;
		boxColours[14].g = 0;
		boxColours[14].b = 1;

		boxColours[15].r = 0;
		boxColours[15].g = 0;
		boxColours[15].b = 0;

		// fifth rectangle (top side)
		vertices[16].x = minX;
		vertices[16].y = maxY;
		vertices[16].z = maxZ;

		vertices[17].x = maxX;
		vertices[17].y = maxY;
		vertices[17].z = maxZ;

		vertices[18].x = maxX;
		vertices[18].y = maxY;
		vertices[18].z = minZ;

		vertices[19].x = minX;
		vertices[19].y = maxY;
		vertices[19].z = minZ;
		
		uvs[16] = Vector2.zero;
		uvs[17] = Vector2.zero;
		uvs[18] = Vector2.zero;
		uvs[19] = Vector2.zero;

		boxColours[16].r = 0;
		boxColours[16].g = 1;
		boxColours[16].b = 1;

		boxColours[17].r = 0;
		boxColours[17].g = 0;
		boxColours[17].b = 0;

		boxColours[18].r = 1;
		boxColours[18].g = 0;
		boxColours[18].b = 1;

		boxColours[19].r = 0;
		boxColours[19].g = 0;
		boxColours[19].b = 0;
		
		// last rectangle (bottom)

		vertices[20].x = minX;
		vertices[20].y = minY;
		vertices[20].z = maxZ;

		vertices[21].x = maxX;
		vertices[21].y = minY;
		vertices[21].z = maxZ;

		vertices[22].x = maxX;
		vertices[22].y = minY;
		vertices[22].z = minZ;

		vertices[23].x = minX;
		vertices[23].y = minY;
		vertices[23].z = minZ;
		
		uvs[20].x = minUVx;
		uvs[20].y = minUVy;
		uvs[21].x = maxUVx;
		uvs[21].y = minUVy;
		uvs[22].x = maxUVx;
		uvs[22].y = maxUVy;
		uvs[23].x = minUVx;
		uvs[23].y = maxUVy;
		
		// The bottom face is all black, unlike the other five.
		boxColours[20].r = 0;
		boxColours[20].g = 0;
		boxColours[20].b = 0;

		boxColours[21].r = 0;
		boxColours[21].g = 0;
		boxColours[21].b = 0;

		boxColours[22].r = 0;
		boxColours[22].g = 0;
		boxColours[22].b = 0;

		boxColours[23].r = 0;
		boxColours[23].g = 0;
		boxColours[23].b = 0;

		// Vertices, UVs and colours are assigned before triangles, because Unity checks triangle
		// indices against the current vertex count.
		boxMesh = new Mesh();
		boxMesh.vertices = vertices;
		boxMesh.uv = uvs;
		boxMesh.colors = boxColours;
		// insideFaces uses the inward list and outsideFaces the outward one; any other value,
		// including the default allFaces, draws both.
		switch(whichFaces)
		{
		case Faces.insideFaces:
			boxMesh.triangles = frontTriangles;
			break;
		case Faces.outsideFaces:
			boxMesh.triangles = backTriangles;
			break;
		default:
			boxMesh.triangles = allTriangles;
			break;

		}
		boxMesh.RecalculateBounds();

		go = new GameObject();
		go.transform.parent = gameObject.transform;
		go.transform.localPosition = Vector3.zero;
				
		go.layer = 11;
		
		MeshFilter meshFilter = (MeshFilter)go.AddComponent(typeof(MeshFilter));
		meshFilter.mesh = boxMesh;
		// sortingOrder comes from sortingID (3000 unless changed), which sets the box's order
		// among other sorted renderers.
		MeshRenderer meshRenderer = go.AddComponent(typeof(MeshRenderer)) as MeshRenderer;
		meshRenderer.material = frontFace;
		meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		meshRenderer.receiveShadows = false;
		meshRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
		meshRenderer.sortingOrder = sortingID;
	}
	
	/// <summary>
	/// Nothing runs per frame; the box changes only through SetProgressAndAccuracy.
	/// </summary>
	void Update ()
	{
	}
}
