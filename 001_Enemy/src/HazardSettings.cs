/*
 * Holds hazard warning sounds, an incoming-threat overlay and four timings expressed as MIDITools
 * bar fractions. The inform stage defaults to a quarter bar at eighth frequency, and the alert
 * stage to half a bar at sixteenth frequency. The snapshot carries only the four timings;
 * ProduceSnapshot copies them out and ConsumeSnapshot writes them back, leaving the sounds and
 * overlay as set in the Inspector.
 */
using UnityEngine;

[System.Serializable]
public class HazardSettings
{
	public AudioSource hazardInformSound;

	public AudioSource hazardAlertSound;

	public Texture2D incomingThreatOverlay;

	public MIDITools.EBarFraction hazardInformTime = MIDITools.EBarFraction.quarter;
	public MIDITools.EBarFraction hazardInformFrequency = MIDITools.EBarFraction.eighth;
	
	public MIDITools.EBarFraction hazardAlertTime = MIDITools.EBarFraction.half;
	public MIDITools.EBarFraction hazardAlertFrequency = MIDITools.EBarFraction.sixteenth;
	
	public class HazardSettingsSerializableSnapshot
	{
		public MIDITools.EBarFraction hazardInformTime;
		public MIDITools.EBarFraction hazardInformFrequency;
		
		public MIDITools.EBarFraction hazardAlertTime;
		public MIDITools.EBarFraction hazardAlertFrequency;
	};
	
	public HazardSettingsSerializableSnapshot ProduceSnapshot()
	{
		HazardSettingsSerializableSnapshot newValues = new HazardSettingsSerializableSnapshot();

		newValues.hazardInformTime = this.hazardInformTime;
		newValues.hazardInformFrequency = this.hazardInformFrequency;
		
		newValues.hazardAlertTime = this.hazardAlertTime;
		newValues.hazardAlertFrequency = this.hazardAlertFrequency;
		
		return newValues;
	}
	
	/// <summary>
	/// A null snapshot throws on the first read.
	/// </summary>
	public void ConsumeSnapshot(HazardSettingsSerializableSnapshot snapshot)
	{
		this.hazardInformTime = snapshot.hazardInformTime;
		this.hazardInformFrequency = snapshot.hazardInformFrequency;
		
		this.hazardAlertTime = snapshot.hazardAlertTime;
		this.hazardAlertFrequency = snapshot.hazardAlertFrequency;
	}
};
