/*
 * Holds the scoring tuning: ribbon score rate, accuracy bonuses, star thresholds, score-add
 * animation timings and the multiplier bonus threshold, plus audio and effect references.
 * ProduceSnapshot copies the plain numeric values into a nested snapshot class that Settings
 * embeds in its XML file. ConsumeSnapshot writes those values back, so the asset references never
 * pass through XML. Settings reads these fields through its static accessors and uses the advanced
 * star thresholds only on advanced and master difficulty.
 */
using UnityEngine;

[System.Serializable]
public class ScoreSettings 
{
    /// <summary>
    /// Plain mirror of the numeric fields, holding only floats and one int, so XmlSerializer can
    /// write it without touching Unity objects.
    /// </summary>
    public class ScoreSettingsSerializableSnapshot
    {
        public float ribbonBaseScorePerSecond;
        public float lowAccuracyBonus;
        public float highAccuracyBonus;
        public float degradeAccuracyDelay;
        public float drainAccuracyRate;
        public float oneStarThreshold;
        public float twoStarThreshold;
        public float threeStarThreshold;
        public float fourStarThreshold;
        public float fiveStarThreshold;
		public float advancedThreeStarThreshold;
		public float advancedFourStarThreshold;
		public float advancedFiveStarThreshold;
        public float scoreAddAnimDuration;
        public int multiplierBonusThreshold;
	}

	[Header ("Miscellaneous settings")]
	public AudioSource coinSound;
	public GameObject collectedObjectEffect;
	
	// The sound that should be played when the player loses multiplier, either through missing an in track object, or by falling off the ribbon
	[Tooltip ("Optional sound to play when the multiplier is dropped.")]
	public AudioSource multiplierDroppedSound;
	/// <summary>
	/// Points per second earned on the ribbon before accuracy and bonuses are applied;
	/// Settings.ScoreSettings_RibbonBaseScorePerSecond returns 0 instead when no Settings instance
	/// exists.
	/// </summary>
	public float ribbonBaseScorePerSecond = 100;
	
	// Percentage of accuracy used for calculating the base ribbon score
	[Tooltip ("Percentage (0.0 to 1.0) accuracy used for ribbon base score calculation")]
	public float ribbonBaseAccuracy = 0.75f;

	public float lowAccuracyBonus = 1.0f;
	public float highAccuracyBonus = 5.0f;
	public float degradeAccuracyDelay = 0.5f;
	public float drainAccuracyRate = 1.0f;

	// Star threshold values
	[Header ("Star rating thresholds for Normal and Chillout modes. (2 stars are awarded by default)")]
	[Tooltip ("Multiplier representing how much of the base score is required to be awarded 3 stars not 2")]

	public float threeStarThreshold = 3.0f;
	[Tooltip ("Multiplier representing how much of the base score is required to be awarded 4 stars")]
	public float fourStarThreshold = 4.0f;
	[Tooltip ("Multiplier representing how much of the base score is required to be awarded 5 stars")]
	public float fiveStarThreshold = 5.0f;
	
	/// <summary>
	/// Settings.GetStarThresholdCoefficient treats any advanced value of 0.1 or less as unset. For
	/// example, advancedFourStarThreshold 0 on master difficulty yields fourStarThreshold, 4.0.
	/// </summary>
	[Header ("Advanced and Master mode Star rating thresholds (zero will use normal)")]
	[Tooltip ("3 star threshold (a value of zero will use the Normal versions above")]
	public float advancedThreeStarThreshold;
	[Tooltip ("4 star threshold (a value of zero will use the Normal versions above")]
	public float advancedFourStarThreshold;
	[Tooltip ("5 star threshold (a value of zero will use the Normal versions above")]
	public float advancedFiveStarThreshold;
	
    [Tooltip ("Pause before the scrolling of 'added' score begins")]
    public float scoreAddAnimDelayDuration = 1.0f;
    [Tooltip ("Duration of the scrolling 'added' score item")]
    public float scoreAddAnimDuration = 1.0f;

    public int multiplierBonusThreshold = 10000;

    /// <summary>
    /// Builds a fresh snapshot on each call from the current field values; later edits to this
    /// object don't change a snapshot already produced.
    /// </summary>
    public ScoreSettingsSerializableSnapshot ProduceSnapshot()
    {
        ScoreSettingsSerializableSnapshot snapshot = new ScoreSettingsSerializableSnapshot();

        snapshot.ribbonBaseScorePerSecond = this.ribbonBaseScorePerSecond;
        snapshot.lowAccuracyBonus = this.lowAccuracyBonus;
        snapshot.highAccuracyBonus = this.highAccuracyBonus;
        snapshot.degradeAccuracyDelay = this.degradeAccuracyDelay;
        snapshot.drainAccuracyRate = this.drainAccuracyRate;
        snapshot.threeStarThreshold = this.threeStarThreshold;
        snapshot.fourStarThreshold = this.fourStarThreshold;
        snapshot.fiveStarThreshold = this.fiveStarThreshold;
        snapshot.advancedThreeStarThreshold = this.advancedThreeStarThreshold;
        snapshot.advancedFourStarThreshold = this.advancedFourStarThreshold;
        snapshot.advancedFiveStarThreshold = this.advancedFiveStarThreshold;
        snapshot.scoreAddAnimDuration = this.scoreAddAnimDuration;
        snapshot.multiplierBonusThreshold = this.multiplierBonusThreshold;
    
        return snapshot;
    }
    
    /// <summary>
    /// Overwrites only the fields the snapshot carries. The audio and effect references,
    /// ribbonBaseAccuracy and scoreAddAnimDelayDuration keep whatever the Inspector set. The
    /// snapshot must not be null, since every line reads from it.
    /// </summary>
    public void ConsumeSnapshot( ScoreSettingsSerializableSnapshot snapshot)
    {
        ribbonBaseScorePerSecond = snapshot.ribbonBaseScorePerSecond;
        lowAccuracyBonus = snapshot.lowAccuracyBonus;
        highAccuracyBonus = snapshot.highAccuracyBonus;
        degradeAccuracyDelay = snapshot.degradeAccuracyDelay;
        drainAccuracyRate = snapshot.drainAccuracyRate;
        threeStarThreshold = snapshot.threeStarThreshold;
        fourStarThreshold = snapshot.fourStarThreshold;
        fiveStarThreshold = snapshot.fiveStarThreshold;
        advancedThreeStarThreshold = snapshot.advancedThreeStarThreshold;
        advancedFourStarThreshold = snapshot.advancedFourStarThreshold;
        advancedFiveStarThreshold = snapshot.advancedFiveStarThreshold;
        scoreAddAnimDuration = snapshot.scoreAddAnimDuration;
        multiplierBonusThreshold = snapshot.multiplierBonusThreshold;
    }
}
