/*
 * Plays a movie texture on this object's renderer and keeps its audio in step. Start picks up the
 * MovieTexture and the AudioSource. Initialise must be called before Play, Pause, Stop or Restart,
 * which otherwise only log an error. Pause stores the audio sample position so the next Play
 * resumes there, while Stop rewinds both. HasFinished and GetPlaybackTime read the texture and
 * audio state.
 */
using UnityEngine;

namespace ZenraVik
{
	public class MoviePlayback : MonoBehaviour
	{
		bool hasBeenStarted;
		bool initialised;
		int audioSamples;
		bool isPaused;
		MovieTexture movieTexture;
		AudioSource movieAudio;

		[Tooltip("This allows us to turn on scaling for 4K required when in tutorial videos")]
		public bool scaleFor4K = true;

		public void Start()
		{
			Platform_Start();

			// The layout is authored for 1920x1080; at 3840x2160 both scale factors and the
			// vertical position double, and the horizontal position is left as it is.
			if (scaleFor4K)
			{
				Vector3 position = transform.localPosition;
				Vector3 scale = transform.localScale;
				position.y = position.y * (Screen.height / 1080f);
				scale.x = scale.x * (Screen.width / 1920f);
				scale.y = scale.y * (Screen.height / 1080f);
				transform.localPosition = position;
				transform.localScale = scale;
			}
		}

		public void Update()
		{
			Platform_Update();
		}

		public bool Initialised
		{
			get { return initialised; }
		}

		void OnEnable()
		{
			// Re-enabling clears hasBeenStarted, so HasFinished reports false until Play runs
			// again.
			hasBeenStarted = false;
		}

		/// <summary>
		/// Platform_Initialise does nothing here, so this call only raises the flag that Play,
		/// Pause, Stop and Restart check.
		/// </summary>
		public void Initialise(string filename)
		{
			Platform_Initialise(filename);
			initialised = true;
		}

		void OnDisable()
		{
			hasBeenStarted = false;
		}

		public void Play()
		{
			if (initialised)
				Platform_Play();
			else
				Debug.LogError("Call to MoviePlayback.Play() before initialisation");
		}

		public void Pause()
		{
			if (initialised)
				Platform_Pause();
			else
				Debug.LogError("Call to MoviePlayback.Pause() before initialisation");
		}

		public void Stop()
		{
			if (initialised)
				Platform_Stop();
			else
				Debug.LogError("Call to MoviePlayback.Stop() before initialisation");
		}

		public void Restart()
		{
			if (initialised)
				Platform_Restart();
			else
				Debug.LogError("Call to MoviePlayback.Restart() before initialisation");
		}

		public bool HasFinished()
		{
			return Platform_HasFinished();
		}

		public float GetPlaybackTime()
		{
			return Platform_GetPlaybackTime();
		}

		//--------------------------------------------------
		//--------------------------------------------------
		// PLATFORM SPECIFIC FUNCTIONS FOLLOW
		//--------------------------------------------------
		//--------------------------------------------------
		void Platform_Start()
		{
			Renderer movieRenderer = GetComponent<Renderer>();
			if (movieRenderer != null && movieRenderer.material != null)
			{
				movieTexture = (MovieTexture)movieRenderer.material.mainTexture;
				movieAudio = GetComponent<AudioSource>();
			}
		}

		void Platform_Initialise(string filename)
		{
		}

		void Platform_Update()
		{
		}

		void Platform_Play()
		{
			if (movieTexture)
			{
				// A paused clip resumes where it was paused, with the audio at the saved sample count;
				// otherwise both are rewound to play from the start.
				if (audioSamples > 0 || isPaused)
				{
					// resume the audio from where it was paused
					if (movieAudio)
						movieAudio.timeSamples = audioSamples;
				}
				else
				{
					movieTexture.Stop();
					if (movieAudio)
						movieAudio.Stop();
				}

				audioSamples = 0;
				isPaused = false;
				movieTexture.Play();
				if (movieAudio)
					movieAudio.Play();

				hasBeenStarted = true;
			}
		}

		void Platform_Pause()
		{
			if (movieTexture)
			{
				// The audio is stopped rather than paused, so its position is saved in
				// audioSamples and written back by Platform_Play.
				movieTexture.Pause();
				isPaused = true;
				if (movieAudio)
				{
					audioSamples = movieAudio.timeSamples;
					movieAudio.Stop();
				}
			}
		}

		void Platform_Restart()
		{
			Platform_Stop();
			// Goes through the public Play, so the initialised check applies again.
			Play();
		}

		void Platform_Stop()
		{
			if (movieTexture)
			{
				movieTexture.Stop();
				if (movieAudio)
				{
					movieAudio.Stop();
					movieAudio.time = 0f;
					audioSamples = 0;
				}
				isPaused = false;
			}
		}

		bool Platform_HasFinished()
		{
			// Finished means started, not paused and no longer playing; a clip that was started
			// and then stopped also counts as finished.
			return movieTexture && !movieTexture.isPlaying && hasBeenStarted && !isPaused;
		}

		float Platform_GetPlaybackTime()
		{
			float playbackTime = 0f;
			// Reports the audio clock, so it reads 0 without an AudioSource or once the movie has
			// finished.
			if (movieAudio != null && !Platform_HasFinished())
			{
				playbackTime = movieAudio.time;
			}
			return playbackTime;
		}
	}
}
