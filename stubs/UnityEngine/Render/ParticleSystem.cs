// Stand-in for the engine's ParticleSystem: play state and module settings kept as data (modules are views onto their system), no particles simulated.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		bool playing;
		float startSpeed = 1f, startSize = 1f, rate = 10f;
		bool emitting = true;

		public bool isPlaying
		{
			get { return playing; }
		}

		public MainModule main
		{
			get { return new MainModule { ps = this }; }
		}

		public EmissionModule emission
		{
			get { return new EmissionModule { ps = this }; }
		}

		// Play and Stop act on the child systems too, as the engine does by default.
		public void Play(bool withChildren = true)
		{
			SetPlaying(true, withChildren);
		}

		public void Stop(bool withChildren = true)
		{
			SetPlaying(false, withChildren);
		}

		void SetPlaying(bool on, bool withChildren)
		{
			if (!withChildren)
				playing = on;
			else
				foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true))
					p.playing = on;
		}

		public struct MainModule
		{
			internal ParticleSystem ps;

			public float startSpeedMultiplier
			{
				get { return ps.startSpeed; }
				set { ps.startSpeed = value; }
			}

			public float startSizeMultiplier
			{
				get { return ps.startSize; }
				set { ps.startSize = value; }
			}
		}

		public struct EmissionModule
		{
			internal ParticleSystem ps;

			public bool enabled
			{
				get { return ps.emitting; }
				set { ps.emitting = value; }
			}

			public float rateOverTimeMultiplier
			{
				get { return ps.rate; }
				set { ps.rate = value; }
			}
		}
	}
}
