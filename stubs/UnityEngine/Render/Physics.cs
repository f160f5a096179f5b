// Stand-in for the engine's physics queries (Physics.Raycast, Collider, RaycastHit, Collision): rays are tested against enabled colliders' world-space bounding boxes, and colliders whose boxes start to overlap get OnCollisionEnter; no bodies are simulated.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public struct RaycastHit
	{
		public Vector3 point;
		public float distance;
		public Collider collider;

		public Transform transform
		{
			get { return collider != null ? collider.transform : null; }
		}
	}

	public class Collision
	{
		public Collider collider;

		public GameObject gameObject
		{
			get { return collider != null ? collider.gameObject : null; }
		}

		public Transform transform
		{
			get { return collider != null ? collider.transform : null; }
		}
	}

	public class Collider : Component
	{
		public bool enabled = true;

		// World box around the shape: the sibling mesh's bounds if there is one, else a unit cube, through the transform.
		public Bounds bounds
		{
			get
			{
				MeshFilter mf = GetComponent<MeshFilter>();
				Bounds local = mf != null && mf.sharedMesh != null ? mf.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.one);
				Bounds b = new Bounds(transform.TransformPoint(local.min), Vector3.zero);
				for (int i = 1; i < 8; i++)
					b.Encapsulate(transform.TransformPoint(new Vector3((i & 1) != 0 ? local.max.x : local.min.x, (i & 2) != 0 ? local.max.y : local.min.y, (i & 4) != 0 ? local.max.z : local.min.z)));
				return b;
			}
		}

		// A ray starting inside the box does not hit it, as with the engine's colliders.
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = default(RaycastHit);
			Bounds b = bounds;
			Vector3 o = ray.origin, d = ray.direction;
			float near = float.NegativeInfinity, far = float.PositiveInfinity;
			for (int a = 0; a < 3; a++)
			{
				if (Mathf.Abs(d[a]) < 1e-8f)
				{
					if (o[a] < b.min[a] || o[a] > b.max[a])
						return false;
					continue;
				}
				float t1 = (b.min[a] - o[a]) / d[a], t2 = (b.max[a] - o[a]) / d[a];
				near = Mathf.Max(near, Mathf.Min(t1, t2));
				far = Mathf.Min(far, Mathf.Max(t1, t2));
			}
			if (near > far || near < 0f || near > maxDistance)
				return false;
			hitInfo = new RaycastHit { point = o + d * near, distance = near, collider = this };
			return true;
		}
	}

	public static class Physics
	{
		// The nearest hit among enabled colliders on active objects.
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity)
		{
			hitInfo = default(RaycastHit);
			Ray ray = new Ray(origin, direction);
			bool found = false;
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
			{
				RaycastHit h;
				if (c.enabled && c.Raycast(ray, out h, found ? hitInfo.distance : maxDistance))
				{
					hitInfo = h;
					found = true;
				}
			}
			return found;
		}

		internal static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

		// Once a frame: pairs of enabled colliders on active objects that overlap now but did not last frame.
		internal static void Step()
		{
			Collider[] all = Object.FindObjectsOfType<Collider>().Where(c => c.enabled).ToArray();
			var now = new HashSet<(Collider, Collider)>();
			for (int i = 0; i < all.Length; i++)
				for (int j = i + 1; j < all.Length; j++)
					if (all[i].bounds.Intersects(all[j].bounds) && now.Add((all[i], all[j])) && !touching.Contains((all[i], all[j])))
					{
						Enter(all[i], all[j]);
						Enter(all[j], all[i]);
					}
			touching = now;
		}

		// To the object's running scripts only.
		static void Enter(Collider c, Collider other)
		{
			foreach (MonoBehaviour m in c.GetComponents<MonoBehaviour>())
				if (m.isActiveAndEnabled) EngineLoop.Call(m, "OnCollisionEnter", new Collision { collider = other });
		}
	}
}
