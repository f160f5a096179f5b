/*
 * Blends the fog values on an assigned MF_Fog toward target start, end, exponent and maximum
 * values over duration seconds, timed by a MIDITrigger on the same object. Start looks up that
 * trigger, and Initialise waits until the fog component is assigned and the GameTrack reports it
 * is initialised; Update retries until then. Outside the blend window, Update snapshots the fog's
 * current values as the blend's starting point. When a window ends, it writes the targets once.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class PostEffectEvent : MonoBehaviour {
	MIDITools.MIDITrigger triggerTime;
	bool initialised;
	GameTrack gameTrack;

	[Tooltip("The MF_Fog we'll adjust")]
	public MF_Fog theMFFogComponent;
	[Tooltip("Fog start position (set by end of the event).")]
	public float fogStartRange;
	[Tooltip("Fog end position (set by end of the event).")]
	public float fogEndRange;
	[Tooltip("The exponent the fog range is raised to, higher values mean sharper transitions")]
	public float fogExponent;
	[Tooltip("The fog will never have more than this value of effect on the geometry (used to prevent bleaching of horizon)")]
	public float fogMaximumEffect;
	float oldFogStartRange;
	float oldFogEndRange;
	float oldFogExponent;
	float oldFogMaximumEffect;
	/// <summary>
	/// Set while a blend is running so the exact target values are written once when the window
	/// closes.
	/// </summary>
	bool triggered = false;

	[Tooltip("It will take this long to reach the value at the trigger")]
	public float duration = 1.0f;

	// Use this for initialization
	void Start () {
		if(triggerTime == null)
		{
			triggerTime = GetComponent<MIDITools.MIDITrigger> ();
			if(triggerTime == null)
			{
				Debug.LogError(name + ": Failed to find a valid MIDITrigger for " + name);
			}
		}

		Initialise ();
	}

	bool Initialise()
	{
		if(gameTrack == null)
		{
			gameTrack = GameTrack.Get();
		}


		if(theMFFogComponent == null)
		{
			Debug.LogError(name + ": I'll need an object assigned that has a GlobalFog component!");
		}
		else if(theMFFogComponent != null)
		{
			// At least 0.1 s, so duration_int is at least 100 and the completion division never
			// uses zero.
			duration = Mathf.Max(0.1f,duration);
			
			if(gameTrack && gameTrack.IsInitialised)
			{
				initialised = true;
			}
		}
		else
		{
			Debug.LogError(name + ": There's no MF_Fog component assigned " + name);
		}

		return initialised;
	}

	// Update is called once per frame
	void Update () 
	{
		int duration_int = (int)((duration) * 1000.0f);

		if(!initialised && !Initialise())
		{
			return;
		}

		int timeElapsedMS = triggerTime.GetEventTimeElapsedMS(0) + duration_int;
		// Blends while the trigger's returned time lies in (-duration, 0] ms; e.g. duration 1 s
		// and a return of -250 give 750, completion 0.75.
		if(timeElapsedMS > 0 && timeElapsedMS <= duration_int)
		{
			triggered = true;
			float completion = (float)timeElapsedMS/(float)duration_int;

			theMFFogComponent.fogStart = Mathf.Lerp(oldFogStartRange,fogStartRange,completion);
			theMFFogComponent.fogEnd = Mathf.Lerp(oldFogEndRange,fogEndRange,completion);
			theMFFogComponent.fogPower = Mathf.Lerp(oldFogExponent,fogExponent,completion);
			theMFFogComponent.fogMaximum = Mathf.Lerp(oldFogMaximumEffect,fogMaximumEffect,completion);
		}
		else
		{
			if(triggered)
			{
				theMFFogComponent.fogStart = fogStartRange;
				theMFFogComponent.fogEnd = fogEndRange;
				theMFFogComponent.fogPower = fogExponent;
				theMFFogComponent.fogMaximum = fogMaximumEffect;
				triggered = false;
			}
			// Snapshotted every frame outside the window, so a blend starts from whatever the fog
			// held just before it.
			oldFogStartRange = theMFFogComponent.fogStart;
			oldFogEndRange = theMFFogComponent.fogEnd;
			oldFogExponent = theMFFogComponent.fogPower;
			oldFogMaximumEffect = theMFFogComponent.fogMaximum;
		}
	}
}
