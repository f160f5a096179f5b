using System;
using UnityEngine;

[System.Serializable]
public class TargetSettings
{
    [System.Serializable]
    public class TargetSettingsSerializableSnapshot
    {
        /// <summary>
        /// Only damageFlashDuration is saved. Textures, sounds and materials are asset references
        /// and stay as set in the inspector.
        /// </summary>
        public float damageFlashDuration;
    }

	// Texture to use on a designated, but not yet locked target.
	[Tooltip ("The texture used to imply the system is locking onto this target.")]
	public Texture2D designatedTexture;

	// Texture to use on a locked target.
	[Tooltip ("The texture overlaid on the enemy to indicate a lock has been established and can be fired on.")]
	public Texture2D lockedTexture;

	// Texture to use (replicating it) when stacking multiple targets
	[Tooltip ("Texture that gets replicated and enlarged to give the impression of stacking locks on a target.")]
	public Texture2D stackingTexture;
	
	// Sound to play when a locked target is successfully hit.
	[Tooltip ("[DEPRECATED] The sound to play when a lock has been achieved (this is deprecated and is hidden by the new accent system).")]
	public AudioSource lockedSound;

	[Tooltip ("Shield up sound effect, used to indicate shields are up on VIP enemies with entourage")]
	public AudioSource shieldsUp;

	[Tooltip ("Shield down sound effect, used to indicate shields are lost on VIP enemies now without entourage")]
	public AudioSource shieldsDown;

	// Material to apply to an enemy ship when it's first hit
	[Tooltip ("Material that is used to flash the enemy each time they're hit. Currently only used on Rupert?")]
	public Material damageFlashMaterial;
	
	// Duration in seconds of the above
	[Tooltip ("Duration of the flash to the above material once the enemy unit is hit (in seconds).")]
	public float damageFlashDuration = 0.1f;

    /// <summary>
    /// Any new value-type field has to be added both to the snapshot and here, or it won't persist.
    /// </summary>
    public TargetSettingsSerializableSnapshot ProduceSnapshot()
    {
        TargetSettingsSerializableSnapshot snapshot = new TargetSettingsSerializableSnapshot();

        snapshot.damageFlashDuration = this.damageFlashDuration;

        return snapshot;
    }

    /// <summary>
    /// The snapshot must not be null. A file without this element gives a null here and throws.
    /// </summary>
    public void ConsumeSnapshot( TargetSettingsSerializableSnapshot snapshot)
    {
        damageFlashDuration = snapshot.damageFlashDuration;
    }
};
