/*
 * Keeps a fixed pool of explosion effect objects and plays a rate-limited sound with each spawn.
 * Start builds both pools. CreateDebris takes an effect from the available list, places and shows
 * it, moves it to the active list and plays a sound. Update counts down each active effect's
 * remaining life and returns expired ones to the available list. The frame counter that Update
 * advances is also the clock PlaySoundEffect uses to stop any one audio source from restarting too
 * soon, and once every pooled effect is in use further requests are ignored.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DebrisManager : MonoBehaviour
{
	[System.Serializable]
	public class VisualEffectSource
	{
	    /// <summary>
	    /// Seconds an effect made from this prefab stays visible before it is hidden and returned
	    /// to the pool.
	    /// </summary>
	    public float lifeSpan;
	    public UnityEngine.Object prefab;
	}

	private class SoundEffect
	{
        public AudioSource audioSource;
        /// <summary>
        /// Value of currentUpdateFrame when this source last started playing; Start sets it to
        /// zero.
        /// </summary>
        public int wasLastPlayed_Frame;
	}
		
	public class VisualEffect
	{
		/// <summary>
		/// Seconds left before Update hides the effect; reset to lifeSpan each time the effect is
		/// taken from the pool.
		/// </summary>
		public float LifeTime { get; set; }
		public float lifeSpan;
		public GameObject effectObject;
	}
	
	public AudioSource[] audioSources;
	public VisualEffectSource[] visualEffectSources;

    public int maximumExplosions = 5;

    /// <summary>
    /// Counts Update calls and serves only as the clock for sound throttling.
    /// </summary>
    private int currentUpdateFrame = 0;

    private List<SoundEffect> soundEffects;

    private List<VisualEffect> visualEffectsAvailable;
    private List<VisualEffect> visualEffectsActive;
	
	private void PlaySoundEffect()
	{
        int numSoundFx = soundEffects.Count;
        int randomOffset = UnityEngine.Random.Range(0, numSoundFx);

        // Walks the sources round-robin from a random start and plays the first one not started in
        // the last 10 frames; if none qualifies no sound plays, and with no sources the loop body
        // never runs.
        for (int i = 0; i < numSoundFx; i++)
        {
            int idx = (i + randomOffset) % numSoundFx;
            SoundEffect soundEffect = soundEffects[idx];
            // Because the comparison is strict, a source played at frame 5 is next eligible at
            // frame 16, and since Start records frame 0 no sound can play before frame 11.
            if (soundEffect.wasLastPlayed_Frame + 10 < currentUpdateFrame)
            {
                soundEffect.wasLastPlayed_Frame = currentUpdateFrame;
                soundEffect.audioSource.Play();
                break;
            }
        }
	}

    public void CreateDebris(Vector3 position, Vector3 velocity)
	{
        // Effects are taken from the front of the available list; when it is empty the request
        // produces neither an effect nor a sound.
        if (visualEffectsAvailable.Count > 0)
		{
            VisualEffect effect = visualEffectsAvailable[0];
			effect.LifeTime = effect.lifeSpan;

            effect.effectObject.transform.position = position;
            effect.effectObject.SetActive(true);

            visualEffectsAvailable.RemoveAt(0);
            visualEffectsActive.Add(effect);

            PlaySoundEffect();
		}
	}
	
	// Use this for initialization
	private void Start()
	{
        currentUpdateFrame = 0;
        soundEffects = new List<SoundEffect>();
        foreach (AudioSource src in audioSources)
            {
                SoundEffect effect = new SoundEffect();
                effect.wasLastPlayed_Frame = currentUpdateFrame;
                effect.audioSource = src;
                soundEffects.Add(effect);
            }

        visualEffectsAvailable = new List<VisualEffect>();
        visualEffectsActive = new List<VisualEffect>();
        if (visualEffectSources.Length > 0)
        {
            // Each slot picks its source at random, so the mix of effect types stays fixed once
            // Start has run.
            for (int i = 0; i < maximumExplosions; ++i)
            {
                //Get a random index for one of the effect sources
                int randomIndex = UnityEngine.Random.Range(0, visualEffectSources.Length);

                VisualEffect effect = new VisualEffect();
                effect.lifeSpan = visualEffectSources[randomIndex].lifeSpan;
                effect.effectObject = (GameObject)UnityEngine.Object.Instantiate(visualEffectSources[randomIndex].prefab);
                effect.effectObject.transform.parent = this.transform;
                // Instances stay hidden under this manager until CreateDebris activates them.
                effect.effectObject.SetActive(false);

                visualEffectsAvailable.Add(effect);
            }
        }
	}
	
	// Update is called once per frame
	void Update()
	{
        currentUpdateFrame += 1;

        int index = 0;

		//Remove the effects when they have finished
        if (visualEffectsActive != null)
        {
            while (index < visualEffectsActive.Count)
            {
                VisualEffect effect = visualEffectsActive[index];
                effect.LifeTime -= Time.deltaTime;

                // Removing an item shifts the later ones down one place, so index only advances
                // when the current effect stays active.
                if (effect.LifeTime <= 0)
                {
                    effect.effectObject.SetActive(false);

                    visualEffectsActive.Remove(effect);
                    visualEffectsAvailable.Add(effect);
                }
                else
                {
                    index++;
                }
            }
        }
	}
}
