/*
 * Groups enemy tuning edited in the Inspector: target and web textures, and hit, explosion and
 * debris managers for three unit classes. It also holds flash, laser and web materials, sounds,
 * scoring values and visual widths. The nested snapshot type carries only the nine int and float
 * fields. ProduceSnapshot copies them out and ConsumeSnapshot writes them back, so textures,
 * materials, managers and audio sources never travel through a snapshot and keep their Inspector
 * values.
 */
using UnityEngine;

[System.Serializable]
public class EnemySettings
{
	[Header("Offensive textures :)")]
	[Tooltip("Texture expanded onto screen to indicate area that enemy laser will hit when fired.")]
	public Texture2D laserTargetTexture;
	
   [Tooltip("Texture expanded onto screen to indicate area that enemy web will hit when cast.")]
   public Texture2D webTargetTexture;

	[Tooltip("Texture applied over the player's ship when entangled.")]
   public Texture2D webEntangledTexture;
	
   [Header("Effect managers for normal enemies (selecatble in baseUnit 'Effect Type')")]
   public ExplosionManager hitEffectManager;
	public ExplosionManager explosionManager;
	public DebrisManager debrisManager;
	
   [Header("Effect managers for miniboss enemies (selecatble in baseUnit 'Effect Type')")]
   public ExplosionManager hitEffectManagerMiniboss;
	public ExplosionManager explosionManagerMiniboss;
	public DebrisManager debrisManagerMiniboss;
	
   [Header("Effect managers for ground units (selecatble in baseUnit 'Effect Type')")]
   public ExplosionManager hitEffectManagerGroundUnit;
	public ExplosionManager explosionManagerGroundUnit;
	public DebrisManager debrisManagerGroundUnit;

   [Header("Targetting notification settings")]
   [Tooltip("Material to flash enemy to when targetted.")]
   public Material targettedFlashMaterial;

	public Material missileTrailMaterial;

	[Header("Kamikaze settings")]

	public AudioSource attackScream;

	[Header("Attacking laser settings")]
	public Material trackingLaserMaterial;

	public Material chargingLaserMaterial;

	public AudioSource chargingLaserSound;

	public Material firingLaserMaterial;

	public AudioSource firingLaserSound;

    [Tooltip("Web entanglement material")]
	public Material webEntanglementMaterial;

   [Header("Scoring...")]
   [Tooltip("Points awarded per hit on an enemy if on time [perfect {laser shot}] (before multiplier is applied)")]
   public int baseHitScorePerfect = 5;

   [Tooltip("Base points awarded per hit on an enemy used to calculate base values for star allocation")]
   public int baseHitScoreBase = 4;


   [Tooltip("Points awarded per hit on an enemy if not time [imperfect, {missile shot}] (before multiplier is applied)")]
   public int baseHitScoreImperfect = 3;

	[Tooltip("Points awarded for collecting a dropped coin from an enemy (before multiplier is applied)")]
	public int baseScoreCollectble = 10;

   /// <summary>
   /// The flash duration travels with the snapshot, but targettedFlashMaterial does not.
   /// </summary>
   [Tooltip("Duration of flash when targetted.")]
   public float targettedFlashDuration = 0.2f;

	[Header("Enemy missile settings")]
	public float missileTrailWidth = 0.04f;
	
	public float missileArcAmount = 0.25f;

	public float laserScannerWidth = 0.015f;

	[Header("Spider web settings")]
	[Tooltip("Width of entanglment web")]
	public float webEntanglementWidth = 0.015f;

	/// <summary>
	/// Holds plain copies of the numeric settings only, so a snapshot holds no Unity asset
	/// references.
	/// </summary>
	public class EnemySettingsSerializableSnapshot
	{
		public int baseHitScorePerfect;
		public int baseHitScoreBase;
		public int baseHitScoreImperfect;
		public int baseScoreCollectble;
		public float targettedFlashDuration;
		public float missileTrailWidth;
		public float missileArcAmount;
		public float laserScannerWidth;
		public float webEntanglementWidth;
	};

	/// <summary>
	/// Copies all nine ints and floats into a new snapshot; because they are value types, later
	/// edits to the snapshot leave this instance unchanged.
	/// </summary>
	public EnemySettingsSerializableSnapshot ProduceSnapshot()
	{
		EnemySettingsSerializableSnapshot newValues = new EnemySettingsSerializableSnapshot();
		
		newValues.baseHitScorePerfect = this.baseHitScorePerfect;
		newValues.baseHitScoreBase = this.baseHitScoreBase;
		newValues.baseHitScoreImperfect = this.baseHitScoreImperfect;

		newValues.baseScoreCollectble = this.baseScoreCollectble;

		newValues.targettedFlashDuration = this.targettedFlashDuration;
		newValues.missileTrailWidth = this.missileTrailWidth;
		newValues.missileArcAmount = this.missileArcAmount;
		newValues.laserScannerWidth = this.laserScannerWidth;
		newValues.webEntanglementWidth = this.webEntanglementWidth;

		return newValues;
	}
	
	/// <summary>
	/// Overwrites the same nine fields. A null snapshot throws NullReferenceException on the first
	/// read, and any snapshot field never set writes its default zero.
	/// </summary>
	public void ConsumeSnapshot(EnemySettingsSerializableSnapshot snapshot)
	{
		this.baseHitScorePerfect = snapshot.baseHitScorePerfect;
		this.baseHitScoreBase = snapshot.baseHitScoreBase;
		this.baseHitScoreImperfect = snapshot.baseHitScoreImperfect;
		
		this.baseScoreCollectble = snapshot.baseScoreCollectble;
		
		this.targettedFlashDuration = snapshot.targettedFlashDuration;
		this.missileTrailWidth = snapshot.missileTrailWidth;
		this.missileArcAmount = snapshot.missileArcAmount;
		this.laserScannerWidth = snapshot.laserScannerWidth;
		this.webEntanglementWidth = snapshot.webEntanglementWidth;
	}
};
