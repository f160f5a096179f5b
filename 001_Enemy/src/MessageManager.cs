/*
 * Shows the Message children of this object while the music is inside their time windows, blinking
 * each in time with the tempo. Initialise waits for the track, gathers every child Message
 * including inactive ones, hides their renderers, initialises them and disables the components.
 * Update then switches between two states: CheckNextMessage searches for a message whose window
 * holds the current music time, and ProcessCurrentMessage blinks the active one until its window
 * closes.
 */
using UnityEngine;

[AddComponentMenu("Scripts/ZenraVik/MessageDisplay/MessageManager")]
public class MessageManager : MonoBehaviour
{
	public GameTrack gameTrack;
	
	private Message activeMessage;
	private Message[] messageArray;
	private int nextActiveMessage;
	private bool initialised = false;
	
	private bool Initialise()
	{
		if (gameTrack == null)
		{
			gameTrack = GameTrack.Get();
			if (gameTrack == null)
			{
				Debug.LogError("Track object not assigned, please add a track!");
			}
		}
		
		if (gameTrack != null && gameTrack.IsInitialised)
		{
			messageArray = this.GetComponentsInChildren<Message>(true);
			
			foreach(Message m in messageArray)
			{
				Renderer[] rens = m.GetComponentsInChildren<Renderer> ();
				foreach(Renderer r in rens)
				{
					r.enabled = false;
				}
				m.Initialise();
				// Disabling the component stops its own Update retries, so each message depends on
				// the Initialise call just before.
				m.enabled = false;
			}
			
			activeMessage = null;
			nextActiveMessage = 0;
			initialised = true;
		}
		return initialised;
	}
	
	void Start()
	{
		Initialise();
	}
	
	private Message CheckNextMessage()
	{
		Message m = null;
		if (messageArray != null)
		{
			// The search resumes where the previous one stopped; if nothing matches, the index
			// resets to 0 so the whole array is scanned again next frame.
			while (nextActiveMessage < messageArray.Length)
			{
				int currentTime = gameTrack.musicTime;
				Message messageToCheck = messageArray[nextActiveMessage++];
				if (currentTime >= messageToCheck.MusicTimeMS && currentTime < (messageToCheck.MusicTimeMS + messageToCheck.DurationMS))
				{
					//We've found an active message.
					m = messageToCheck;
					m.Activate(true);
					break;
				}
			}
			
			if (m == null)
			{
				nextActiveMessage = 0;
			}
		}
		return m;
	}
	
	private Message ProcessCurrentMessage()
	{
		int currentTime = gameTrack.musicTime;
		if (currentTime >= activeMessage.MusicTimeMS && currentTime < (activeMessage.MusicTimeMS + activeMessage.DurationMS))
		{
			float secondsPerBeat = gameTrack.tempoMap.GetBeatDurationAtTimeMS(gameTrack.musicTime) / 1000.0f;
			// At 120 beats per minute a beat lasts 0.5 s, so with pulsesPerBeat 1 there are 8
			// blink cycles per second, and a displayFraction of 0.75 shows the message for the
			// first 75% of each 0.125 s cycle.
			float framesPerSecond = 4.0f * (activeMessage.pulsesPerBeat / secondsPerBeat);
			float frameCurrentTime = Mathf.Repeat(Time.realtimeSinceStartup * framesPerSecond, 1);
			
			if (frameCurrentTime < Mathf.Max(0.1f, activeMessage.displayFraction))
			{
				activeMessage.Activate(true);
			}
			else
			{
				activeMessage.Activate(false);
			}
			
			return activeMessage;
		}
		
		// Once the window closes the message is hidden, and returning null sends Update back to
		// searching.
		activeMessage.Activate(false);
		return null;
	}
	
	// Update is called once per frame
	void Update()
	{
		if (initialised == false && Initialise() == false)
		{
			return;
		}
		
		if (messageArray != null && messageArray.Length > 0)
		{
			if (activeMessage != null)
			{
				activeMessage = ProcessCurrentMessage();
			}
			else
			{
				activeMessage = CheckNextMessage();
			}
		}
	}
}
