// Stand-in for two renderer-side libraries: Particle Playground's particle system component (only its size scale) and Camera Filter Pack's layer list (only the showroom layer, given a free user layer number).
namespace ParticlePlayground
{
	public class PlaygroundParticlesC : UnityEngine.MonoBehaviour
	{
		public float scale = 1f;
	}
}

namespace CameraFilterPack
{
	public enum eLayer
	{
		AERO_SHOWROOM = 12
	}
}
