// Stand-in for the engine's MovieTexture: a movie of a given duration whose play state follows Time.unscaledTime; no frames are decoded, and a placeholder (duration 0) ends at once.
namespace UnityEngine
{
	public class MovieTexture : Texture
	{
		public float duration { get; private set; }
		public bool loop;
		bool playing;
		float start, elapsed;

		public MovieTexture()
		{
		}

		public MovieTexture(float duration)
		{
			this.duration = duration;
		}

		public bool isPlaying
		{
			get
			{
				if (playing && !loop && Time.unscaledTime - start >= duration)
					Stop();
				return playing;
			}
		}

		public void Play()
		{
			if (!playing)
				start = Time.unscaledTime - elapsed;
			playing = true;
		}

		public void Pause()
		{
			if (isPlaying)
				elapsed = Time.unscaledTime - start;
			playing = false;
		}

		public void Stop()
		{
			playing = false;
			elapsed = 0f;
		}
	}
}
