// Stand-in for the engine's renderers (Renderer, MeshRenderer, SkinnedMeshRenderer, LineRenderer) and the UnityEngine.Rendering enums they use: settings and materials kept, nothing drawn.
namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode
	{
		Off,
		On,
		TwoSided,
		ShadowsOnly
	}

	public enum LightProbeUsage
	{
		Off,
		BlendProbes
	}

	public enum ReflectionProbeUsage
	{
		Off,
		BlendProbes
	}
}

namespace UnityEngine
{
	using UnityEngine.Rendering;

	public class Renderer : Component
	{
		public bool enabled = true;
		public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
		public bool receiveShadows = true;
		public LightProbeUsage lightProbeUsage = LightProbeUsage.BlendProbes;
		public ReflectionProbeUsage reflectionProbeUsage = ReflectionProbeUsage.BlendProbes;
		public int sortingOrder;
		Material[] shared = new Material[0];

		public Material[] sharedMaterials
		{
			get { return (Material[])shared.Clone(); }
			set { shared = value == null ? new Material[0] : (Material[])value.Clone(); }
		}

		public Material sharedMaterial
		{
			get { return shared.Length > 0 ? shared[0] : null; }
			set
			{
				if (shared.Length == 0)
					shared = new Material[1];
				shared[0] = value;
			}
		}

		// Reading gives this renderer its own copies, named "<name> (Instance)", of any materials it does not own yet.
		public Material[] materials
		{
			get
			{
				for (int i = 0; i < shared.Length; i++)
					Own(i);
				return sharedMaterials;
			}
			set { sharedMaterials = value; }
		}

		public Material material
		{
			get { return shared.Length > 0 ? Own(0) : null; }
			set { sharedMaterial = value; }
		}

		Material Own(int i)
		{
			if (shared[i] != null && shared[i].owner != this)
				shared[i] = new Material(shared[i]) { name = shared[i].name + " (Instance)", owner = this };
			return shared[i];
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh;
	}

	public class LineRenderer : Renderer
	{
		public float startWidth = 1f, endWidth = 1f;
		public Color startColor = Color.white, endColor = Color.white;
		/// <summary>
		/// A new line starts with no points in this stub, unlike Unity, where a newly added
		/// LineRenderer has two.
		/// </summary>
		Vector3[] points = new Vector3[0];

		public int positionCount
		{
			get { return points.Length; }
			set { System.Array.Resize(ref points, System.Math.Max(value, 0)); }
		}

		public void SetPosition(int index, Vector3 position)
		{
			points[index] = position;
		}

		public Vector3 GetPosition(int index)
		{
			return points[index];
		}
	}
}
