/*
 * Holds one timed message. Initialise finds the parent MessageManager and, once that manager's
 * track is ready, converts the start and end bar times into a start time and duration in
 * milliseconds and hides the message object. Update keeps retrying Initialise until it succeeds,
 * and MessageManager reads the two times and toggles the object through Activate.
 */
using System;
using UnityEngine;

[AddComponentMenu("Scripts/ZenraVik/MessageDisplay/Message")]
public class Message : MonoBehaviour
{
	public MIDITools.BarTime startTime;
	public MIDITools.BarTime endTime;
	public GameObject objectMessage;
	/// <summary>
	/// Share of each blink cycle during which MessageManager shows the object; values below 0.1 are
	/// treated as 0.1.
	/// </summary>
	[Range(0.1f,1.0f)]
	public float displayFraction = 0.75f;
	public float pulsesPerBeat;
	
	private int musicTimeMS;
	private int durationMS;
	private bool initialised = false;
	private MessageManager theManager;
	
	public Message(int start, int duration)
	{
		musicTimeMS = start;
		durationMS = duration;
	}
	
	public void Activate(bool activate)
	{
		if (objectMessage && (activate != objectMessage.activeInHierarchy))
		{
			objectMessage.SetActive(activate);
		}
	}
	
	public int MusicTimeMS { get { return musicTimeMS; } }
	public int DurationMS { get { return durationMS; } }
	
	public bool Initialise()
	{
		// The manager is found on the first call, and the times are computed as soon as its track
		// is ready.
		if (theManager == null)
		{
			theManager = GetComponentInParent<MessageManager>();
			if (theManager == null)
			{
				Debug.LogError(this.name + ": This message hasn't got a parent of type MessageManager");
			}
		}
		if (theManager != null)
		{
			if (theManager.gameTrack && theManager.gameTrack.IsInitialised)
			{
				musicTimeMS = theManager.gameTrack.tempoMap.GetMillisecondTimeFromBarTime(startTime);
				// Duration is the end time minus the start time, so a start at 2000 ms and an end
				// at 5000 ms give 3000 ms.
				durationMS = theManager.gameTrack.tempoMap.GetMillisecondTimeFromBarTime(endTime) - musicTimeMS;
				Activate(false);
				initialised = true;
			}
		}
		return initialised;
	}
	
	void Start()
	{
		Initialise();
	}
	
	void Update()
	{
		if (initialised == false && Initialise() == false)
		{
			return;
		}
	}
}
