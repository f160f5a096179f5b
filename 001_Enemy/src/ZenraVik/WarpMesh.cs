/*
 * Copies a GameObject hierarchy into new empty objects and bends meshes along a spline. Each
 * vertex's z is remapped from a z range into the parameter interval tf_start..tf_end. The spline's
 * position and orientation at that parameter then replace the z axis, and the vertex's x/y are
 * rotated into that frame. WarpToSpline uses an MF_Spline and the mesh's own local z range.
 * WarpToSplineWithBounds uses a route, world-space vertices and a caller-supplied range, so
 * several pieces can share one mapping. The result goes onto the duplicate as a new mesh with the
 * original's materials.
 */
using UnityEngine;
using System.Collections.Generic;
//allows the function of warping meshes along a spline for track, etc
namespace ZenraVik
{
	//this class allows copying of the entire hierarchy of an object!
	public class WarpMesh {

		/// <summary>
		/// Pairs a source object with a new empty copy, and records whether the source has a mesh
		/// and that mesh's world-space z range.
		/// </summary>
		public class OriginalAndCopy
		{
			public GameObject original;
			public GameObject copy;
			
			public bool hasMesh;
			public Vector2 zBounds;
			
			public OriginalAndCopy(GameObject in_original, GameObject currentParent)
			{
				original = in_original;
				
				// A new GameObject starts at the world origin, and SetParent keeps its world pose
				// by default, so the copy stays at the origin with identity rotation.
				copy = new GameObject ();
				copy.name = "Copy of " + in_original.name;
				copy.transform.SetParent(currentParent.transform);
				hasMesh = false;
				zBounds = Vector2.zero;
				MeshFilter currentMeshFilter = in_original.GetComponent<MeshFilter>();
				if( currentMeshFilter != null)
				{
					Mesh currentMesh = currentMeshFilter.sharedMesh;
					if (currentMesh != null)
					{
						hasMesh = true;
						Vector3[] vertices = currentMesh.vertices;
						for(int i = 0; i < vertices.Length;++i)
						{
							// MultiplyPoint3x4 treats the Vector3 as a point with w = 1, so translation
							// is included.
							vertices[i] = in_original.transform.localToWorldMatrix.MultiplyPoint3x4(vertices[i]);
						}
						// These bounds are in world space, the same space WarpToSplineWithBounds
						// moves vertices into.
						zBounds = GetMeshBounds(ref vertices);
					}
				}
			}
			
			public bool HasMesh()
			{
				return hasMesh;
			}
		}
		
		public static Vector2 GetMeshBounds (ref Vector3[] meshVertices)
		{
			// Starts at ±100000 so the first vertex replaces both values; an empty array returns
			// (100000, -100000).
			Vector2 in_out_zBounds = new Vector2(100000.0f,-100000.0f);
			
			for (int i = 0; i < meshVertices.Length;++i)
			{
				in_out_zBounds.x = Mathf.Min(in_out_zBounds.x, meshVertices[i].z);
				in_out_zBounds.y = Mathf.Max(in_out_zBounds.y, meshVertices[i].z);
			}
			
			return in_out_zBounds;
		}
		
		
		/// <summary>
		/// Union of the z ranges of the entries that have a mesh; (-1, 2) and (0, 5) give (-1, 5).
		/// </summary>
		public static Vector2 GetTotalMeshBounds (ref OriginalAndCopy[] objArray)
		{
			Vector2 zBounds = new Vector2(100000.0f,-100000.0f);
			
			for(int i = 0; i < objArray.Length;++i)
			{
				if(objArray[i].hasMesh)
				{
					zBounds.x = Mathf.Min(zBounds.x,objArray[i].zBounds.x);
					zBounds.y = Mathf.Max(zBounds.y, objArray[i].zBounds.y);
				}	
			}
			
			return zBounds;
		}
		
		
		/// <summary>
		/// Depth-first: creates a copy for every node, parented under its parent's copy so the
		/// hierarchy is mirrored, but lists only nodes with a mesh. The list is created on first
		/// use.
		/// </summary>
		public static void BuildListToCopy(ref List<OriginalAndCopy> theList, GameObject original, GameObject currentParent)
		{
			if(original != null)
			{
				if( theList == null)
				{
					theList = new List<OriginalAndCopy>();
				}
			}
			
			
			OriginalAndCopy currentItem = new OriginalAndCopy(original,currentParent);

			if(currentItem.HasMesh() )
			{
				theList.Add(currentItem);
			}
			

			for(int i = 0; i < original.transform.childCount;++i)
			{
				BuildListToCopy(ref theList, original.transform.GetChild(i).gameObject, currentItem.copy);
			}
		}
		
		/// <summary>
		/// Returns the mesh-bearing pairs from originalRoot's hierarchy, with their copies built
		/// under copyRoot.
		/// </summary>
		public static OriginalAndCopy[] GetArrayOfCopies(GameObject originalRoot, GameObject copyRoot)
		{
			List<OriginalAndCopy> theList = null;
			BuildListToCopy (ref theList, originalRoot, copyRoot);
			return theList.ToArray ();
		}
		
		
		public static void WarpToSpline (GameObject original, GameObject duplicate, MF_Spline spline, float tf_start, float tf_end)
		{
			if(original == null)
			{
				Debug.LogError("Original object is null!");
				return;	
			}
			if(duplicate == null)
			{
				Debug.LogError("Duplicate object is null!");
				return;	
			}
			if(spline == null)
			{
				Debug.LogError("MF_Spline object is null!");
				return;	
			}
			
			MeshFilter originalMesh = original.GetComponent<MeshFilter>();
			MeshRenderer originalRenderer = original.GetComponent<MeshRenderer>();

			if(originalMesh == null)
			{
				Debug.LogError("Original object has no MeshFilter!");
				return;
			}
			if(originalRenderer == null)
			{
				Debug.LogError("Original object has no MeshRenderer!");
				return;
			}

			// The duplicate's filter and renderer are reused when present and added otherwise.
			MeshFilter duplicateMesh = duplicate.GetComponent<MeshFilter>();
			if(duplicateMesh == null)
			{
				duplicateMesh = duplicate.AddComponent<MeshFilter>();
			}
			MeshRenderer duplicateRenderer = duplicate.GetComponent<MeshRenderer>();
			if(duplicateRenderer == null)
			{
				duplicateRenderer = duplicate.AddComponent<MeshRenderer>();
			}

			//mesh and lms
			Mesh originalMeshSharedMesh = originalMesh.sharedMesh;
			int originalVerticesCount = originalMeshSharedMesh.vertices.Length;
			
			int originalNormalsCount = originalMeshSharedMesh.normals.Length;

			int originaluvCount = originalMeshSharedMesh.uv.Length;
			
			// Mesh getters return copies of their arrays, so editing these leaves the shared mesh
			// untouched.
			Vector3[] warpedVertices	= originalMeshSharedMesh.vertices;
			Vector3[] warpedNormals		= originalMeshSharedMesh.normals;
			Vector2[] warpedUvs			= originalMeshSharedMesh.uv;
			Vector2[] warpedUvs1		= originalMeshSharedMesh.uv2;
			Vector2[] warpedUvs2		= originalMeshSharedMesh.uv3;
			
			// Warping happens only when there is one normal per vertex; otherwise the new mesh
			// gets the vertices unchanged.
			if(warpedVertices.Length == warpedNormals.Length)
			{
				Quaternion originalOrientation = original.transform.rotation;
				Vector3 originalPosition = original.transform.position;
				// Local z range of this mesh alone, so its full length maps onto tf_start..tf_end.
				float minZ = 100000.0f;
				float maxZ = -100000.0f;
				for(int i = 0; i < warpedVertices.Length;++i)
				{
					maxZ = Mathf.Max(maxZ,warpedVertices[i].z);
					minZ = Mathf.Min(minZ,warpedVertices[i].z);
					
				}
				
				float zDiff = maxZ - minZ;
				
				for(int i = 0; i < warpedVertices.Length;++i)
				{
					//assume that the z is density along the spline, so normalise it according to mesh
					float originalDensity  = warpedVertices[i].z;
					// Example: with a z range of -2..2 and tf 0.2..0.4, vertex z 1 gives (1 + 2) /
					// 4 = 0.75, times 0.2 = 0.15, so t = 0.35.
					float remappedDensity = (originalDensity - minZ) / zDiff;
					float tSplineSize = tf_end - tf_start;
					float tBlendPercent = remappedDensity * tSplineSize;
					float tTranslated = tf_start + tBlendPercent;
					
					//request spline position
					Quaternion splineOrientation = Quaternion.identity;
					Vector3 splinePosition = Vector3.zero;
					spline.GetPositionAndOrientation(tTranslated,ref splinePosition,ref splineOrientation);
					// z is zeroed so the vertex keeps only its x/y cross-section, which is rotated
					// into the spline frame at t and added to the spline point. The normal gets
					// the same rotation.
					warpedVertices[i].z = 0.0f;
					warpedVertices[i] = splinePosition + splineOrientation * warpedVertices[i];
					warpedNormals[i] = splineOrientation *  warpedNormals[i];
				}
			}
			
			Mesh newMesh = new Mesh ();
			newMesh.vertices = warpedVertices;
			newMesh.normals = warpedNormals;
			newMesh.uv = warpedUvs;
			newMesh.uv2 = warpedUvs1;
			newMesh.uv3 = warpedUvs2;
			
			
			// Triangles are copied per submesh so each submesh keeps its material slot.
			newMesh.subMeshCount = originalMeshSharedMesh.subMeshCount;
			for (int i = 0; i < originalMeshSharedMesh.subMeshCount; i++)
			{
				newMesh.SetTriangles(originalMeshSharedMesh.GetTriangles(i), i);
			}
			
			duplicateMesh.sharedMesh = newMesh;
			
			duplicateRenderer.sharedMaterial = originalRenderer.sharedMaterial;
			// The full material array is assigned after the single material, so multi-material
			// meshes keep every slot.
			duplicateRenderer.sharedMaterials = originalRenderer.sharedMaterials;
		}
		
		/// <summary>
		/// Same warp as WarpToSpline, but the z range comes from the caller, such as one from
		/// GetTotalMeshBounds, so separate objects map onto one continuous stretch of the route.
		/// </summary>
		public static void WarpToSplineWithBounds (GameObject original, GameObject duplicate, GameRouteEngine.Route theRoute, float tf_start,float tf_end, Vector2 zBounds)
		{
			if(original == null)
			{
				Debug.LogError("Original object is null!");
				return;	
			}
			if(duplicate == null)
			{
				Debug.LogError("Duplicate object is null!");
				return;	
			}
			if(theRoute == null)
			{
				Debug.LogError("Route object is null!");
				return;	
			}
			
			
			MeshFilter originalMesh = original.GetComponent<MeshFilter>();
			MeshRenderer originalRenderer = original.GetComponent<MeshRenderer>();
			
			if(originalMesh == null)
			{
				Debug.LogError("Original object has no MeshFilter!");
				return;
			}
			if(originalRenderer == null)
			{
				Debug.LogError("Original object has no MeshRenderer!");
				return;
			}
			
			MeshFilter duplicateMesh = duplicate.GetComponent<MeshFilter>();
			if(duplicateMesh == null)
			{
				duplicateMesh = duplicate.AddComponent<MeshFilter>();
			}
			MeshRenderer duplicateRenderer = duplicate.GetComponent<MeshRenderer>();
			if(duplicateRenderer == null)
			{
				duplicateRenderer = duplicate.AddComponent<MeshRenderer>();
			}
			
			//mesh and lms
			Mesh originalMeshSharedMesh = originalMesh.sharedMesh;
			int originalVerticesCount = originalMeshSharedMesh.vertices.Length;
			
			int originalNormalsCount = originalMeshSharedMesh.normals.Length;
			
			int originaluvCount = originalMeshSharedMesh.uv.Length;
			
			Vector3[] warpedVertices	= originalMeshSharedMesh.vertices;
			Vector3[] warpedNormals		= originalMeshSharedMesh.normals;
			Vector2[] warpedUvs			= originalMeshSharedMesh.uv;
			Vector2[] warpedUvs1		= originalMeshSharedMesh.uv2;
			Vector2[] warpedUvs2		= originalMeshSharedMesh.uv3;
			
			if(warpedVertices.Length == warpedNormals.Length)
			{
				Quaternion originalOrientation = original.transform.rotation;
				Vector3 originalPosition = original.transform.position;
				
				float MinZ = zBounds.x;
				float MaxZ = zBounds.y;
				float zDiff = MaxZ - MinZ;
				
				// Each vertex is first taken to world space, matching the world-space zBounds from
				// OriginalAndCopy; normals get only the object's rotation.
				for(int i = 0; i < warpedVertices.Length;++i)
				{
					//rebasing the verts into objects own transform, 
					//rebase the vertex into the objects own transform space
					warpedVertices[i] = original.transform.localToWorldMatrix.MultiplyPoint3x4(warpedVertices[i]);

					//actually, only need to rotate the normal, but we can do it in full localToWorldSpace, might be safer
					warpedNormals[i] = original.transform.rotation * warpedNormals[i];
					
					
					//assume that the z is density along the spline, so normalise it according to mesh
					float originalDensity  = warpedVertices[i].z;
					float remappedDensity = (originalDensity - MinZ) / zDiff;
					float tSplineSize = tf_end - tf_start;
					float tBlendPercent = remappedDensity * tSplineSize;
					float tTranslated = tf_start + tBlendPercent;
					
					//request spline position
					Quaternion splineOrientation = Quaternion.identity;
					Vector3 splinePosition = Vector3.zero;
					// Position and orientation come from the route at t, then the same zero-z
					// cross-section step as in WarpToSpline follows.
					theRoute.GetPositionAndOrientation_EDITOR(tTranslated, ref splinePosition, ref splineOrientation);
					warpedVertices[i].z = 0.0f;
					warpedVertices[i] = splinePosition + splineOrientation * warpedVertices[i];
					warpedNormals[i] = splineOrientation *  warpedNormals[i];
				}
			}
			
			Mesh newMesh = new Mesh ();
			newMesh.vertices = warpedVertices;
			newMesh.normals = warpedNormals;
			newMesh.uv = warpedUvs;
			newMesh.uv2 = warpedUvs1;
			newMesh.uv3 = warpedUvs2;
			
			
			newMesh.subMeshCount = originalMeshSharedMesh.subMeshCount;
			for (int i = 0; i < originalMeshSharedMesh.subMeshCount; i++)
			{
				newMesh.SetTriangles(originalMeshSharedMesh.GetTriangles(i), i);
			}
			
			duplicateMesh.sharedMesh = newMesh;
			
			
			duplicateRenderer.sharedMaterial = originalRenderer.sharedMaterial;
			duplicateRenderer.sharedMaterials = originalRenderer.sharedMaterials;
		}

	}
}
