// Stand-in for the engine's AudioSource, AudioClip and AudioListener: play state and position kept and advanced with the frame loop; no sound is made.
using UnityEngine.Audio;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		public int samples { get; private set; }
		public int channels { get; private set; }
		public int frequency { get; private set; }

		public float length
		{
			get { return frequency > 0 ? (float)samples / frequency : 0f; }
		}

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
		}
	}

	public static class AudioListener
	{
		public static float volume = 1f;
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public AudioMixerGroup outputAudioMixerGroup;
		bool playing;
		double position;

		public bool isPlaying
		{
			get { return playing; }
		}

		public float time
		{
			get { return (float)position; }
			set { position = value; }
		}

		public int timeSamples
		{
			get { return clip != null ? (int)(position * clip.frequency) : 0; }
			set { position = clip != null && clip.frequency > 0 ? (double)value / clip.frequency : 0; }
		}

		// Plays on from the current position (kept by Pause, rewound by Stop and at the clip's end); a disabled source does not play.
		public void Play()
		{
			playing = clip != null && isActiveAndEnabled;
		}

		public void Pause()
		{
			playing = false;
		}

		public void Stop()
		{
			playing = false;
			position = 0;
		}

		// No sound is made, so the output is silence.
		public void GetOutputData(float[] samples, int channel)
		{
			System.Array.Clear(samples, 0, samples.Length);
		}

		void OnDisable()
		{
			Stop();
		}

		void Update()
		{
			if (!playing || clip == null)
			{
				playing = false;
				return;
			}
			position += Time.deltaTime * pitch;
			float length = clip.length;
			if (position >= length)
			{
				if (loop && length > 0f)
					position %= length;
				else
					Stop();
			}
		}
	}
}
