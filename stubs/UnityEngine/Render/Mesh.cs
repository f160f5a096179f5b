// Stand-in for the engine's Mesh and MeshFilter: vertex data and sub-mesh indices kept (arrays copied in and out, as the engine does), bounds really computed.
namespace UnityEngine
{
	public class Mesh : Object
	{
		Vector3[] verts = new Vector3[0], norms = new Vector3[0];
		Vector2[] uv0 = new Vector2[0], uv1 = new Vector2[0], uv2_ = new Vector2[0];
		Color[] cols = new Color[0];
		int[][] subs = { new int[0] };

		public Bounds bounds { get; set; }

		public Vector3[] vertices
		{
			get { return (Vector3[])verts.Clone(); }
			set { verts = Copy(value); }
		}

		public Vector3[] normals
		{
			get { return (Vector3[])norms.Clone(); }
			set { norms = Copy(value); }
		}

		public Vector2[] uv
		{
			get { return (Vector2[])uv0.Clone(); }
			set { uv0 = Copy(value); }
		}

		public Vector2[] uv2
		{
			get { return (Vector2[])uv1.Clone(); }
			set { uv1 = Copy(value); }
		}

		public Vector2[] uv3
		{
			get { return (Vector2[])uv2_.Clone(); }
			set { uv2_ = Copy(value); }
		}

		public Color[] colors
		{
			get { return (Color[])cols.Clone(); }
			set { cols = Copy(value); }
		}

		public Color32[] colors32
		{
			get { return System.Array.ConvertAll(cols, c => (Color32)c); }
			set { cols = value == null ? new Color[0] : System.Array.ConvertAll(value, c => (Color)c); }
		}

		// All sub-meshes' indices one after another; setting makes a single sub-mesh.
		public int[] triangles
		{
			get
			{
				var all = new System.Collections.Generic.List<int>();
				foreach (int[] s in subs)
					all.AddRange(s);
				return all.ToArray();
			}
			set
			{
				// This stub stores the indices unchecked, unlike Unity, which logs an error and
				// rejects a count that is not a multiple of three or an index past the vertex
				// count.
				subs = new[] { Copy(value) };
				RecalculateBounds();
			}
		}

		public int subMeshCount
		{
			get { return subs.Length; }
			set
			{
				int[][] n = new int[System.Math.Max(value, 0)][];
				for (int i = 0; i < n.Length; i++)
					n[i] = i < subs.Length ? subs[i] : new int[0];
				subs = n;
			}
		}

		static T[] Copy<T>(T[] a)
		{
			return a == null ? new T[0] : (T[])a.Clone();
		}

		public void SetTriangles(int[] triangles, int submesh)
		{
			int[][] n = (int[][])subs.Clone();
			// An out-of-range submesh throws an index exception here; Unity reports an error
			// instead.
			n[submesh] = Copy(triangles);
			subs = n;
			RecalculateBounds();
		}

		public int[] GetTriangles(int submesh)
		{
			return (int[])subs[submesh].Clone();
		}

		public void Clear()
		{
			verts = new Vector3[0];
			norms = new Vector3[0];
			uv0 = new Vector2[0];
			uv1 = new Vector2[0];
			uv2_ = new Vector2[0];
			cols = new Color[0];
			subs = new int[subs.Length][];
			for (int i = 0; i < subs.Length; i++)
				subs[i] = new int[0];
			bounds = default(Bounds);
		}

		public void RecalculateBounds()
		{
			if (verts.Length == 0)
			{
				bounds = default(Bounds);
				return;
			}
			Bounds b = new Bounds(verts[0], Vector3.zero);
			foreach (Vector3 v in verts)
				b.Encapsulate(v);
			bounds = b;
		}
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
		Mesh own;

		// Reading gives this filter its own copy of the shared mesh (an empty one if none), as the engine does.
		public Mesh mesh
		{
			get
			{
				if (sharedMesh == null || sharedMesh != own)
				{
					own = sharedMesh == null ? new Mesh() : Instantiate(sharedMesh);
					if (sharedMesh != null)
						own.name = sharedMesh.name + " Instance";
					sharedMesh = own;
				}
				return own;
			}
			set { sharedMesh = own = value; }
		}
	}
}
