/*
 * Draws a faint reference lattice of three perpendicular 21 by 21 vertex planes around the parent
 * object. Every frame, Update snaps a world position to a coarse block grid and rebuilds the mesh
 * through CreateFloorGrid. LateUpdate then moves this object to that snapped point with identity
 * rotation, so the lattice stays world-aligned while the parent moves and turns. Vertex alpha
 * fades with distance from the parent and with the angle between the parent's forward axis and
 * each plane's axis.
 */
using UnityEngine;
using System.Collections; using System.Collections.Generic;

//effectively a vertex grid used as pseudo 'ground', gives the player a point of reference and allows easier track following

//ONLY USED TO AID DEVELOPMENT
[AddComponentMenu("Scripts/ZenraVik/Track/Utilities/WorldSpaceGrid")]
public class WorldSpaceGrid : MonoBehaviour 
{
	/// <summary>
	/// Snapped position set in Update, read by CreateFloorGrid for the fade, and applied to the
	/// transform in LateUpdate.
	/// </summary>
	private Vector3 worldPosition;
	/// <summary>
	/// Vertices per side of each plane: 21 vertices give 20 quads and 441 vertices per plane,
	/// centred by midPoint 10 so offsets run -10..10.
	/// </summary>
	private const int vertexSpacing = 21;

	public float gridScale = 1f;
	public float gridOpacity = 0.2f;

	/// <summary>
	/// Fade rate: alpha reaches zero 1 / 0.02 = 50 units from the parent.
	/// </summary>
	private float range = 0.02f;

	private void CreateFloorGrid(List<Vector3> vertices, List<Color32> colours, List<int> triangles)
	{
		Vector3 upVector = new Vector3(0.0f, 1.0f, 0.0f);
		Vector3 fwdVector = new Vector3(0.0f, 0.0f, 1.0f);
		Vector3 sideVector = new Vector3(1.0f, 0.0f, 0.0f);
		
		float viewAngle = 0.0f;

		// The parent's forward direction in world space; its component signs choose which side
		// each plane sits on, and the plane fades are measured against it.
		Vector3 cameraPos = new Vector3(0.0f,0.0f,1.0f); cameraPos =transform.parent.rotation * cameraPos;
		
		//negative values flip planes around
		Vector3 topLeftPoint = new Vector3 (2.0f,2.0f,2.0f);
		
		// Each plane sits 2 units (times gridScale) toward where the forward direction points; the
		// z plane moves to -4 when it points backwards.
		if (cameraPos.x < 0.0f ) { topLeftPoint.x = -2.0f; }
		if (cameraPos.y < 0.0f ) { topLeftPoint.y = -2.0f; }		
		if (cameraPos.z < 0.0f ) { topLeftPoint.z = -4.0f; }	

		int numVertices = vertexSpacing - 1;

		int midPoint = numVertices / 2;

		int i;
		int j;
		
		int startVertexIndex = 0;
		int startTriIndex = 0;

		//fading stuff
		viewAngle = Vector3.Angle(cameraPos, upVector);
		// View fade: the angle to the axis maps to 1 at 90 degrees and to 0 at 0 or 180, then is
		// squared. For example, 45 degrees gives 0.5, squared 0.25.
		viewAngle = (viewAngle - 90.0f) / 90.0f;
		viewAngle = Mathf.Abs(viewAngle);
		viewAngle = 1.0f- Mathf.Clamp01(viewAngle);
		viewAngle *= viewAngle;


		// Base index of this plane's vertices in the shared list: 0, then 441, then 882.
		startTriIndex = startVertexIndex;
		
		for(i = 0; i < vertexSpacing ; ++i)
		{
			for (j = 0; j < vertexSpacing;++j)
			{
				Vector3 vertex = new Vector3((float)(j - midPoint),topLeftPoint.y,(float)(i - midPoint)) * gridScale;
				vertices.Add(vertex);

				// Parent position relative to the snapped origin, so positionalOffset is the
				// vertex measured from the parent.
				Vector3 fromOffset = (transform.parent.position - worldPosition);
				Vector3 positionalOffset = vertex - fromOffset;

				// With viewAngle 1 and gridOpacity 0.2, a vertex 25 units away gives 0.5 and alpha
				// (255 - 127.5) × 0.2 = 25.5, which the byte cast truncates to 25.
				float distanceAdjusted = Mathf.Clamp01(positionalOffset.magnitude * range);

				//alpha
				byte alpha = (byte)((255.0f - 255.0f * distanceAdjusted) * viewAngle * gridOpacity);
				
				colours.Add(new Color32(255,255,255,alpha));

				startVertexIndex++;
			}
		}
		
		//now triangles us ethe mesh 
		for (i = 0; i < numVertices;++i)
		{
			// Only quads with both row and column even get triangles, leaving a checkerboard of 10
			// by 10 filled quads per plane.
			for (j = 0; j < numVertices;++j)
			{
				//checker board spacing
				if( !(((j & 1) == 1) || ((i & 1)== 1)) )
				{	
					// Each filled quad gets four triangles: its two halves, then the same two with
					// reversed winding so the plane shows from both sides. The index is base +
					// column + 21 × row.
					triangles.Add (startTriIndex + j + vertexSpacing* i);
					triangles.Add (startTriIndex + j + vertexSpacing* (i+ 1));
					triangles.Add (startTriIndex + j + 1 + vertexSpacing* (i+ 1));

					triangles.Add (startTriIndex + j + vertexSpacing* i);
					triangles.Add (startTriIndex + j + 1  + vertexSpacing* (i+ 1));
					triangles.Add (startTriIndex + j + 1  + vertexSpacing* i);

					
					triangles.Add (startTriIndex + j + 1  + vertexSpacing* (i+ 1));
					triangles.Add (startTriIndex + j + vertexSpacing* (i+ 1));
					triangles.Add (startTriIndex + j + vertexSpacing* i);
					
					triangles.Add (startTriIndex + j + 1  + vertexSpacing* i);
					triangles.Add (startTriIndex + j + 1  + vertexSpacing* (i+ 1));
					triangles.Add (startTriIndex + j + vertexSpacing* i);
				}		
			}
		}

		//vertical planes

		viewAngle = Vector3.Angle(cameraPos, fwdVector);
		viewAngle = (viewAngle - 90.0f) / 90.0f;
		viewAngle = Mathf.Abs(viewAngle);
		viewAngle = 1.0f- Mathf.Clamp01(viewAngle);
		viewAngle *= viewAngle;

		startTriIndex = startVertexIndex;
		
		for(i = 0; i < vertexSpacing ; ++i)
		{
			for (j = 0; j < vertexSpacing;++j)
			{
				// Second plane, perpendicular to z at topLeftPoint.z, sharing the same fade and
				// triangle layout.
				Vector3 vertex = new Vector3((float)(j - midPoint),(float)(i - midPoint),topLeftPoint.z) * gridScale;
				vertices.Add(vertex);


				Vector3 fromOffset = (transform.parent.position - worldPosition);
				Vector3 positionalOffset = vertex - fromOffset;

				float distanceAdjusted = Mathf.Clamp01(positionalOffset.magnitude * range);

				//alpha
				byte alpha = (byte)((255.0f - 255.0f * distanceAdjusted) * viewAngle * gridOpacity);
				
				colours.Add(new Color32(255,255,255,alpha));
				startVertexIndex++;
			}
		}

		
		//now triangles us ethe mesh 
		for (i = 0; i < numVertices;++i)
		{
			for (j = 0; j < numVertices;++j)
			{
				//checker board spacing
				if( !(((j & 1) == 1) || ((i & 1)== 1)) )
				{	
					triangles.Add (startTriIndex + j + vertexSpacing* i);
					triangles.Add (startTriIndex + j + vertexSpacing* (i+ 1));
					triangles.Add (startTriIndex + j + 1 + vertexSpacing* (i+ 1));
					
					triangles.Add (startTriIndex + j + vertexSpacing* i);
					triangles.Add (startTriIndex + j + 1  + vertexSpacing* (i+ 1));
					triangles.Add (startTriIndex + j + 1  + vertexSpacing* i);

					
					triangles.Add (startTriIndex + j + 1  + vertexSpacing* (i+ 1));
					triangles.Add (startTriIndex + j + vertexSpacing* (i+ 1));
					triangles.Add (startTriIndex + j + vertexSpacing* i);

					triangles.Add (startTriIndex + j + 1  + vertexSpacing* i);
					triangles.Add (startTriIndex + j + 1  + vertexSpacing* (i+ 1));
					triangles.Add (startTriIndex + j + vertexSpacing* i);
				}		
			}
		}

		//vertical planes

		viewAngle = Vector3.Angle(cameraPos, sideVector);
		viewAngle = (viewAngle - 90.0f) / 90.0f;
		viewAngle = Mathf.Abs(viewAngle);
		viewAngle = 1.0f- Mathf.Clamp01(viewAngle);
		viewAngle *= viewAngle;
		
		startTriIndex = startVertexIndex;
		
		for(i = 0; i < vertexSpacing ; ++i)
		{
			for (j = 0; j < vertexSpacing;++j)
			{
				// Third plane, perpendicular to x; here i runs along y and j along z.
				Vector3 vertex = new Vector3(topLeftPoint.x,(float)(i - midPoint),(float)(j - midPoint)) * gridScale;
				vertices.Add(vertex);


				Vector3 fromOffset = (transform.parent.position - worldPosition);
				Vector3 positionalOffset = vertex - fromOffset;

				float distanceAdjusted = Mathf.Clamp01(positionalOffset.magnitude * range);

				//alpha
				byte alpha = (byte)((255.0f - 255.0f * distanceAdjusted) * viewAngle * gridOpacity);
				
				colours.Add(new Color32(255,255,255,alpha));
				startVertexIndex++;
			}
		}
		
		//now triangles us ethe mesh 
		for (i = 0; i < numVertices;++i)
		{
			for (j = 0; j < numVertices;++j)
			{
				//checker board spacing
				if( !(((j & 1) == 1) || ((i & 1)== 1)) )
				{	
					triangles.Add (startTriIndex + j + vertexSpacing* i);
					triangles.Add (startTriIndex + j + vertexSpacing* (i+ 1));
					triangles.Add (startTriIndex + j + 1 + vertexSpacing* (i+ 1));
					
					triangles.Add (startTriIndex + j + vertexSpacing* i);
					triangles.Add (startTriIndex + j + 1  + vertexSpacing* (i+ 1));
					triangles.Add (startTriIndex + j + 1  + vertexSpacing* i);

					
					triangles.Add (startTriIndex + j + 1  + vertexSpacing* (i+ 1));
					triangles.Add (startTriIndex + j + vertexSpacing* (i+ 1));
					triangles.Add (startTriIndex + j + vertexSpacing* i);

					triangles.Add (startTriIndex + j + 1  + vertexSpacing* i);
					triangles.Add (startTriIndex + j + 1  + vertexSpacing* (i+ 1));
					triangles.Add (startTriIndex + j + vertexSpacing* i);
				}			
			}
		}
	}

	void Start() {
		
		// Adds the filter and renderer that this script draws through.
		gameObject.AddComponent<MeshFilter>();
		gameObject.AddComponent<MeshRenderer>();
		
		Mesh mesh = GetComponent<MeshFilter>().mesh;
		Renderer mesh_renderer = GetComponent<Renderer>();
		
		
		// Clear drops the old mesh data before the new arrays are assigned.
		mesh.Clear();
		
		List<Vector3> vertices = new List<Vector3>();
		List<int> triangles = new List<int>();
		List<Color32> colours = new List<Color32>();
		
		CreateFloorGrid(vertices, colours, triangles);
		
		
		mesh.vertices = vertices.ToArray();
		mesh.triangles = triangles.ToArray();
		
		mesh.colors32 = colours.ToArray();
		
		// The per-vertex alphas take effect through this alpha-blended shader, looked up by name.
		Shader myShader = Shader.Find("Particles/Alpha Blended");
		
		mesh_renderer.material.shader = myShader;
	}

	void Update () 
	{
		//round it to the nearest block 
		worldPosition = 0.5f * this.transform.parent.position / gridScale;
		
		// With gridScale 1 and the parent at (3.2, 0, 7.9): halved to (1.6, 0, 3.95), rounded to
		// (2, 0, 4), z plus one gives (2, 0, 5), then doubled to (4, 0, 10). The position moves in
		// steps of 2 × gridScale.
		worldPosition = new Vector3(Mathf.Round(worldPosition.x), Mathf.Round(worldPosition.y), Mathf.Round(worldPosition.z) + 1.0f);

		worldPosition*=gridScale * 2.0f;



		// Rebuilt every frame because vertex alpha depends on where the parent is relative to the
		// snapped origin.
		Mesh mesh = GetComponent<MeshFilter>().mesh;
		mesh.Clear();
		List<Vector3> vertices = new List<Vector3>();
		List<int> triangles = new List<int>();
		List<Color32> colours = new List<Color32>();
		CreateFloorGrid(vertices, colours, triangles);

		mesh.vertices = vertices.ToArray();
		mesh.triangles = triangles.ToArray();
		mesh.colors32 = colours.ToArray();
	}

	void LateUpdate()
	{
		// not local, world
		this.transform.position = worldPosition;
		// Runs after Update and resets world rotation, so the planes stay on world axes however
		// the parent turns.
		this.transform.rotation = Quaternion.identity;
	}
 }
