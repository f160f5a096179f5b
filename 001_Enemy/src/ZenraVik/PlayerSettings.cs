/*
 * Groups player ship tuning edited in the Inspector: enemy, missile-trail and laser materials, and
 * explosion managers for ship loss, shield hit, shield loss and hull hit. It also holds a laser
 * sound, a fuse object, rumble settings, damping values and visual widths. The snapshot carries
 * seven floats plus the two rumble fields. ProduceSnapshot copies them out and ConsumeSnapshot
 * writes them back, while the materials, managers, sound and fuse keep their Inspector values.
 */
using UnityEngine;

namespace ZenraVik
{
	[System.Serializable]
	public class PlayerSettings
	{
		public Material enemyMaterial;

		public Material missileTrailMaterial;

		public Material laserMaterial;
		
   		[Tooltip("Main explosion of the player's ship, big showy and unmistakably bad-news!")]
		public ExplosionManager explosionManager;

   		[Tooltip("Player's shield got hit by something, we're fine, shields are holding, but wow, scary!")]
		public ExplosionManager shieldTakesHitManager;

   		[Tooltip("Player's shield just got hit and we've now lost shields, damn, we in trouble. Take care!")]
		public ExplosionManager shieldRemovedManager;

   		[Tooltip("Ouch, hull taking damage, more of this and we'll fully explodificate.")]
		public ExplosionManager hullTakesHitManager;

		public AudioSource laserSound;

		public GameObject fuse;

		public Rumblage hitRumble;
		public Rumblage destroyedRumble;

		/// <summary>
		/// The defaults put minDamping at 0.5 and maxDamping at 1; nothing in this class keeps
		/// minDamping below maxDamping.
		/// </summary>
		public float dampingRate = 4f;

		public float minDamping = 0.5f;

		public float maxDamping = 1f;
		
		public float largeMovementBias = 0.3f;

		public float missileTrailWidth = 0.04f;
		
		public float missileArcAmount = 0.25f;

		public float laserWidth = 0.01f;

		public class PlayerSettingsSerializableSnapshot
		{
			public float dampingRate;
			public float minDamping;
			public float maxDamping;
			public float largeMovementBias;
			public float missileTrailWidth;
			public float missileArcAmount;
			public float laserWidth;
			/// <summary>
			/// Unlike the enemy and hazard snapshots, this one carries two non-numeric fields, the
			/// rumble settings.
			/// </summary>
			public Rumblage hitRumble;
			public Rumblage destroyedRumble;
		};
	
		public PlayerSettingsSerializableSnapshot ProduceSnapshot()
		{
			PlayerSettingsSerializableSnapshot newValues = new PlayerSettingsSerializableSnapshot();
			
			newValues.dampingRate = this.dampingRate;
			newValues.minDamping = this.minDamping;
			newValues.maxDamping = this.maxDamping;
			newValues.largeMovementBias = this.largeMovementBias;
			newValues.missileTrailWidth = this.missileTrailWidth;
			newValues.missileArcAmount = this.missileArcAmount;
			newValues.laserWidth = this.laserWidth;
			newValues.hitRumble = this.hitRumble;
			newValues.destroyedRumble = this.destroyedRumble;
			
			return newValues;
		}
		
		/// <summary>
		/// A null snapshot throws on the first read, and any snapshot float never set arrives as
		/// zero.
		/// </summary>
		public void ConsumeSnapshot(PlayerSettingsSerializableSnapshot snapshot)
		{
			this.dampingRate = snapshot.dampingRate;
			this.minDamping = snapshot.minDamping;
			this.maxDamping = snapshot.maxDamping;
			this.largeMovementBias = snapshot.largeMovementBias;
			this.missileTrailWidth = snapshot.missileTrailWidth;
			this.missileArcAmount = snapshot.missileArcAmount;
			this.laserWidth = snapshot.laserWidth;
			this.hitRumble = snapshot.hitRumble;
			this.destroyedRumble = snapshot.destroyedRumble;
		}
	};
};
