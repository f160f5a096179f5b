/*
 * Holds the serializable ribbon tuning: four per-difficulty sets of off-ribbon timings, plus the
 * ribbon's width, range and pulse and arc visuals. The four timing sets start from the same
 * constructor defaults. Settings picks one set by the current difficulty whenever a timing is
 * requested.
 */
using UnityEngine;
using MIDITools;

[System.Serializable]
public class RibbonSettings
{
	// Settings related to laning on the ribbon
	public bool forceWideTunnel = false;
	[Header("Timings")]
	public RibbonSettingsTimings chilloutTimings = new RibbonSettingsTimings();
	public RibbonSettingsTimings normalTimings = new RibbonSettingsTimings();
	public RibbonSettingsTimings advancedTimings = new RibbonSettingsTimings();
	public RibbonSettingsTimings masterTimings = new RibbonSettingsTimings();

	/// <summary>
	/// One difficulty's off-ribbon timings, all in seconds.
	/// </summary>
	[System.Serializable]
	public class RibbonSettingsTimings
	{
		[Tooltip ("Duration in seconds after which it is decided the player has dropped off the ribbon, unless they regain it.")]
		public float offRibbonToleranceTime;
		[Tooltip ("Duration after multiplier loss from falling off ribbon, before shield is lost if ribbon is not picked back up")]
		public float offRibbonShieldLossTime;
		[Tooltip ("Duration it takes to charge up an empty bar to undo the shield loss")]
		public float offRibbonShieldRecoveryTime;
		[Tooltip ("Duration after losing shield due to ribbon dumbassery before timer is restarted to lose another shield")]
		public float offRibbonShieldLossInvulnerableTime;
		
		/// <summary>
		/// A fresh set starts at 0.2, 1.0, 1.0 and 2.0 seconds, so any difficulty left unedited
		/// behaves like the others.
		/// </summary>
		public RibbonSettingsTimings()	{
			offRibbonToleranceTime = 0.2f;
			offRibbonShieldLossTime = 1.0f;
			offRibbonShieldRecoveryTime = 1.0f;
			offRibbonShieldLossInvulnerableTime = 2.0f;
		}
		
		/// <summary>
		/// Returns a separate instance with the four values copied field by field, so later edits
		/// to the copy leave this set untouched.
		/// </summary>
		public RibbonSettingsTimings MakeCopy()	{
			RibbonSettingsTimings copy = new RibbonSettingsTimings();
			copy.offRibbonToleranceTime = offRibbonToleranceTime;
			copy.offRibbonShieldLossTime = offRibbonShieldLossTime;
			copy.offRibbonShieldRecoveryTime = offRibbonShieldRecoveryTime;
			copy.offRibbonShieldLossInvulnerableTime = offRibbonShieldLossInvulnerableTime;
			return copy;
		}
 	}
 	
 	public float width = 0.05f;
	public int range = 5000;
	[Tooltip ("Number of pulses that travel along the ribbons ahead of the ship")]
	public int numberOfPulses = 4;
	[Tooltip ("The duration of the gap between pulses")]
	public EBarFraction pulseTimingGap = EBarFraction.quarter;
	[Tooltip ("Relative size of pulse to ribbon diammeter")]
	public float pulseScale = 2.5f;
	[Tooltip ("How far ahead of the ship, on the ribbon, is the electric arc when completely off the ribbon.")]
	public EBarFraction arcAheadFraction = EBarFraction.thirtysecond;
}
