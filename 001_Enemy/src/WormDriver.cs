using UnityEngine;
using MIDITools;

public class WormDriver : MonoBehaviour
{
	public MIDITrigger		timeToStart;

	public BarTime			duration = new BarTime(1, 1, 0);

	private int				durationMS;

	public EBarFraction		objectSeparation;
	private int				separationMS;

	public BasePath			pathToFollowPrefab;

	// Managed internally
	private bool			initialised;
	private BasePath		pathToFollow;
	private GameTrack		gameTrack;

	/// <summary>
	/// Initialize us (if we can).
	/// </summary>
	/// <returns><c>true</c>, if we are initialised, <c>false</c> otherwise.</returns>
	public bool Initialise()
	{
		if (!initialised)
		{
			// If we don't already have a target track to relate our position to, find the default one from the engine!
			gameTrack = GameTrack.Get();
			if (gameTrack && gameTrack.IsInitialised)
			{
				// If no MIDITrigger has been assigned ...
				if (timeToStart == null)
				{
					// Check the gameObject to see if it _has_ one on it!
					timeToStart = GetComponent<MIDITrigger>();

					if (timeToStart == null)
					{
						Debug.LogError("No MIDI Trigger assigned or found for WormDriver: " + name);
					}
				}

				// If no trigger is found this dereferences null; initialisation otherwise waits
				// until the trigger is ready.
				if (timeToStart.IsInitialised)
				{
					durationMS = timeToStart.GetMillisecondsOffsetTime(duration);
					separationMS = gameTrack.tempoMap.GetFractionMillisecondDuration(timeToStart.eventTriggerTime, objectSeparation);

					initialised = true;
				}
			}
		}

		if (pathToFollow == null)
		{
			pathToFollow = Instantiate(pathToFollowPrefab);
		}

		// Every child is hidden on each Initialise call and is re-shown by Update only once it is
		// inside its time window.
		for (int i = 0; i < transform.childCount; ++i)
		{
			transform.GetChild(i).gameObject.SetActive(false);
		}

		return initialised;
	}

	// Use this for initialization
	void Start ()
	{
		Initialise();
	}

	void Update ()
	{
		if (!initialised)
		{
			if (!Initialise())
			{
				return;
			}
		}

		int startTimeMS = timeToStart.GetEventTimeElapsedMS(0);

		// Check are we within the duration
		int childTransforms = transform.childCount;
		// Extends the active window so the last child, starting (count-1) separations late, can
		// still finish its path.
		int startTimeLimitMS = Mathf.Max(0, (childTransforms - 1) * separationMS);

		if (startTimeMS > -1 && startTimeMS < (durationMS + startTimeLimitMS))
		{
			for (int i = 0; i < childTransforms; ++i)
			{
				if (startTimeMS < 0)
					break;
				
				// Each child runs the same path, delayed by separationMS per index; a negative
				// time means this and all later children haven't started, hence the break.
				float positionBetween = (float)startTimeMS / (float)durationMS;

				Transform child = transform.GetChild(i);

				if (child.gameObject.activeInHierarchy == false)
				{
					child.gameObject.SetActive(true);
				}

				child.localPosition = pathToFollow.GetPositionEx(positionBetween);
				child.localRotation = pathToFollow.GetOrientationEx(positionBetween);

				// Subtract the separation
				startTimeMS -= separationMS;
			}
		}
	}
}
