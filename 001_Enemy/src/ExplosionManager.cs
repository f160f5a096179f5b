using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Keeps a fixed pool of explosion objects; when all are active, further CreateExplosion calls are
/// dropped.
/// </summary>
public class ExplosionManager : MonoBehaviour
{

	public int maximumExplosions = 5;	// The number of explosion objects we'll pre-create, cycled through as they expire
	public AudioSource[] audioSources;	// Audio sources to be randomised
	public class SoundEffect			// wrapper for sound effects
	{
		public AudioSource audioSource;
		public int wasLastPlayed_Frame;
	}
	[System.Serializable]
	public class VisualEffectSource
	{
		public float lifeSpan;
		public Object prefab;
	};
	public class VisualEffect
	{
		public float lifeSpan;              // The period over which the effect will finish...
		public GameObject effectObject;     // GameObject for the visual effect
		public float LifeTime {get;set;}                // Pre-cached lifeTime to save having to find it for each effect object
	};
	public VisualEffectSource[] visualEffectSources;	// Visual sources, these prefabs should be pre-built with the FixedDurationParticleSystem scripts attached
	private int currentUpdateFrame;						// For each explosion, we don't want the -exact same- sound effect played!

	private List<SoundEffect> soundEffects;
	private List<VisualEffect> visualEffectsAvailable;
	private List<VisualEffect> visualEffectsActive;

	/// <summary>
	/// Begins at a random index and takes the first sound not played in the last 10 frames; if
	/// every sound is that recent, nothing plays.
	/// </summary>
	void PlaySoundEffect()
	{
		int noOfSFX = soundEffects.Count;
		// With no audio sources, noOfSFX is 0 and the loop never runs, so the modulo by zero is
		// never reached.
		int start = Random.Range(0, noOfSFX);
		for (int i = 0; i < noOfSFX; i++)
		{
			int index = (i + start) % noOfSFX;

			SoundEffect sfx = soundEffects[index];
			// Every sound starts at frame 0, so none can play until currentUpdateFrame passes 10.
			if (sfx.wasLastPlayed_Frame + 10 < currentUpdateFrame)
			{
				if (sfx.audioSource != null)
				{
					sfx.wasLastPlayed_Frame = currentUpdateFrame;
					sfx.audioSource.Play();
				}
				else
				{
					Debug.LogError ("ExplosionManager's audio effect contains no AudioSource:  " + name);
				}
				break;
			}
		}
	}

	// Should be called from elsewhere in the game
	public void CreateExplosion( Vector3 position, Vector3 velocity )
	{
		// Don't call this if we don't have any effects to play...
		if(visualEffectsAvailable != null)
		{
			if(visualEffectsAvailable.Count > 0)
			{
				VisualEffect effect = visualEffectsAvailable[0];
				// Restarts the countdown from the lifespan of the prefab this pool entry was built
				// from.
				effect.LifeTime = effect.lifeSpan;
				effect.effectObject.transform.position = position;
				effect.effectObject.SetActive (true);			// Hopefully turn the particle effect, explosion and sound on too!
				visualEffectsAvailable.RemoveAt(0);
				visualEffectsActive.Add (effect);
				
				PlaySoundEffect();
			}
		}
	}

	private void Start()
	{
		currentUpdateFrame = 0;		// Frame zero at start!

		// Copy all the sfx into the list of available sfx...
		soundEffects = new List<SoundEffect>();
		foreach (var sfx in audioSources)
		{
			SoundEffect effect = new SoundEffect();
			effect.wasLastPlayed_Frame = currentUpdateFrame;
			effect.audioSource = sfx;
			soundEffects.Add(effect);
		}

		// Setup two global in-game lists that handle the instantiation,
		// of explosions... (i.e. make new ones, or recycle old ones)
		visualEffectsAvailable = new List<VisualEffect>();
		visualEffectsActive = new List<VisualEffect>();

		if (visualEffectSources.Length > 0)
		{
			// Each pool slot picks its prefab at random once, so the mix of effect types is fixed
			// from Start onward.
			for (int i = 0; i < maximumExplosions; i++)
			{
				int r = Random.Range(0, visualEffectSources.Length);
				VisualEffect effect = new VisualEffect();
				effect.lifeSpan = visualEffectSources[r].lifeSpan;
				effect.effectObject = (GameObject)Instantiate(visualEffectSources[r].prefab);
				effect.effectObject.transform.parent = this.transform;
				effect.effectObject.SetActive(false);
				visualEffectsAvailable.Add(effect);
			}
		}
	}

	private void Update()
	{
		currentUpdateFrame++;

		int i = 0;
		if (visualEffectsActive != null)
		{
			while (i < visualEffectsActive.Count)
			{
				VisualEffect explosion = visualEffectsActive[i];
				explosion.LifeTime -= Time.deltaTime;
				if (explosion.LifeTime <= 0.0f)
				{
					explosion.effectObject.SetActive(false);
					// i is not advanced after a removal, because the next entry shifts into slot
					// i.
					visualEffectsActive.Remove(explosion);
					visualEffectsAvailable.Add(explosion);
				}
				else
				{
					i++;
				}
			}
		}
	}
}
