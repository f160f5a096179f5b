using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// Fixed pool of explosion effects built in Start: CreateStickyEffect takes one from the available
/// list, and Update returns it once its lifetime runs out.
/// </summary>
public class StickyEffect : MonoBehaviour
{
	public int maximumExplosions = 5;
	public AudioSource[] audioSources;
	public ExplosionManager.VisualEffectSource[] visualEffectSources;

	private int currentUpdateFrame;
	private List<ExplosionManager.SoundEffect> soundEffects;
	private List<ExplosionManager.VisualEffect> visualEffectsAvailable;
	private List<ExplosionManager.VisualEffect> visualEffectsActive;

	private void PlaySoundEffect()
	{
		// Randomly iterate through all the sound effects until one is found that hasn't been played recently
		int numSoundEffects = soundEffects.Count;
		// The scan begins at a random index and wraps with the modulo, so each effect is checked
		// once. With no sound effects, Range(0, 0) gives 0 and the loop never runs.
		int randomIndex = UnityEngine.Random.Range(0, numSoundEffects);
		for (int i = 0; i < numSoundEffects; i++)
		{
			// Get the effect
			int effectIndex = (i + randomIndex) % numSoundEffects;
			// An effect may play only when more than 10 frames have passed since it last played.
			// Start stamps every effect with frame 0, so no sound can play during the first 10
			// updates.
			ExplosionManager.SoundEffect effect = soundEffects[effectIndex];
			// Check to see if it's less than 10 frames old
			if (effect.wasLastPlayed_Frame + 10 < currentUpdateFrame)
			{
				if (effect.audioSource != null)
				{
					effect.wasLastPlayed_Frame = currentUpdateFrame;

					effect.audioSource.Play();
				}
				else
				{
					Debug.LogError("ExplosionManager's audio effect contains no AudioSource:  " + name );
				}

				// Stops at the first eligible effect even when its AudioSource is missing, so a
				// call plays at most one sound.
				break;
			}
		}
	}

	/// <summary>
	/// If the pool is empty the request is dropped and no sound plays. The parent is set before
	/// localPosition, so the position is taken in the parent's space.
	/// </summary>
	public void CreateStickyEffect(Transform parentObject, Vector3 localPosition, Vector3 velocity)
	{
		// Check to see if there's an visual effect available
		if ( visualEffectsAvailable != null && visualEffectsAvailable.Count > 0)
		{
			// Pull the first one off the available pile
			ExplosionManager.VisualEffect visualEffectActive = visualEffectsAvailable[0];
			// Set the explosion's parent to the colliding object
			visualEffectActive.effectObject.transform.parent = parentObject;
			// Reset life time
			visualEffectActive.LifeTime = visualEffectActive.lifeSpan;
			// Set the explosion to start at the collision position
			visualEffectActive.effectObject.transform.localPosition = localPosition;
			// Activate the object
			visualEffectActive.effectObject.SetActive(true);
			// Remove it from the available pile
			visualEffectsAvailable.RemoveAt(0);
			// Add it to the active list
			visualEffectsActive.Add(visualEffectActive);

			// Since there was a visual effect available, try to play a sound effect
			PlaySoundEffect();
		}
	}
  

	// Use this for initialization 
	void Start()
  	{
		currentUpdateFrame = 0;

  		// Make enough space for all the primed audio sources
		soundEffects = new List<ExplosionManager.SoundEffect>();
		// Fill the list with the sound effects
		foreach(AudioSource audioSource in audioSources)
		{
			ExplosionManager.SoundEffect soundEffect = new ExplosionManager.SoundEffect();
			soundEffect.wasLastPlayed_Frame = currentUpdateFrame;
			soundEffect.audioSource = audioSource;
			soundEffects.Add(soundEffect);
		}

		// Set up the visual effects
		visualEffectsAvailable = new List<ExplosionManager.VisualEffect>();
		visualEffectsActive = new List<ExplosionManager.VisualEffect>();

		// If there are explosion prefabs in the editor
		if (visualEffectSources.Length > 0)
		{
			// The pool size is fixed here. Each slot picks a prefab at random, so the same prefab
			// can fill several slots. With no sources the pool stays empty and CreateStickyEffect
			// does nothing.
			for (int i = 0; i < maximumExplosions; i++)
			{
				// Pick a random explosion sound-visual effect pairing
				int effectIndex = UnityEngine.Random.Range(0, visualEffectSources.Length);
				// Spawn the explosion prefab
				ExplosionManager.VisualEffect visualEffect = new ExplosionManager.VisualEffect();
				// Initialise its lifetime
				visualEffect.lifeSpan = visualEffectSources[effectIndex].lifeSpan;
				// Create and parent our visual effect
				visualEffect.effectObject = Instantiate(visualEffectSources[effectIndex].prefab) as GameObject;
				visualEffect.effectObject.transform.parent = transform;
				visualEffect.effectObject.SetActive(false);
				// Add it to the list
				visualEffectsAvailable.Add(visualEffect);
			}
		}
	}

	void Update()
	{
		// Update frame count
		currentUpdateFrame ++;

		// Keep track if you find an explosion that needs to be removed from the active list
		int index = 0;
		// If there's any explosions currently active
		if (visualEffectsActive != null)
		{
			// Go through them and decrease their lifetimes, checking for removal
			while( index < visualEffectsActive.Count )
			{
				// Get the visual effect at this index
				ExplosionManager.VisualEffect visualEffect = visualEffectsActive[index];
				// The index advances only when the effect is kept, because Remove shifts the later
				// items down into the current slot.
				visualEffect.LifeTime -= Time.deltaTime;
				// Check whether the visual effect has died
				if ( visualEffect.LifeTime <= 0 )
				{
					// Remove it from the active list
					visualEffect.effectObject.transform.parent = transform;
					// Reparenting back to this object means destroying the object it was stuck to
					// does not take the pooled effect with it.
					visualEffect.effectObject.transform.localPosition = Vector3.zero;
					visualEffect.effectObject.SetActive(false);
					visualEffectsActive.Remove(visualEffect);
					// Add it back to the available pile
					visualEffectsAvailable.Add(visualEffect);
				}
				// Only manually increment the index if we didn't remove the explosion
				else
					index ++;
			}
		}
	}
}
