// Stand-in for the engine's Light and RenderSettings: lighting values kept as data, nothing lit.
namespace UnityEngine
{
	public class Light : Behaviour
	{
		public Color color = Color.white;
		public float intensity = 1f;
	}

	public static class RenderSettings
	{
		public static Color fogColor = Color.gray;
	}
}
