using UnityEngine;
using System;
using System.Collections.Generic;

public class WormTrail : MonoBehaviour
{
	/// <summary>
	/// A pooled mound with the music time it was triggered at and a countdown timer in seconds.
	/// </summary>
	private class MoundEntry
	{
		public GameObject mound;
		public int triggerTimeMS;
		public float timer;

		public MoundEntry(GameObject moundObject, int triggerMS)
		{
			mound = moundObject;
			triggerTimeMS = triggerMS;
			timer = 0;

			mound.transform.localRotation = Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0);
			// Parked far below the ground so unused mounds are out of sight.
			mound.transform.localPosition = new Vector3(0, -10000, 0);
		}
	}

	public UnityEngine.Object	frontOfTrailPrefab;
	private GameObject		frontOfTrail;

	public UnityEngine.Object	moundPrefab;

	public BasePath			groundPathPrefab;
	private BasePath		groundPath;

	public MIDITools.BarTime	duration = new MIDITools.BarTime(4, 0, 0);

	public MIDITools.MIDITrigger	timeToStart;

	public float			sinkSpeed = 0.02f;
	public int				eruptionMS = 1000;
	public MIDITools.EBarFraction		gapBetweenEruptions = MIDITools.EBarFraction.eighth;

	public int				poolSize = 25;
	public float			offsetDistance = 10;

	private int				durationMS;
	private int				gapBetweenEruptionsMS;

	private GameTrack		gameTrack;
	private GameObject[]	moundPool;
	private List<MoundEntry>	moundsFree;
	private List<MoundEntry>	moundsUsed;
	private bool			initialised;

	private int				triggerTimeOffsetMS;

	/// <summary>
	/// Initialize us (if we can).
	/// </summary>
	/// <returns><c>true</c>, if we are initialised, <c>false</c> otherwise.</returns>
	private bool Initialise()
	{
		// OK, this is a giant factorial improvement over procedural generation... procedural generation of eruption lengths and time would be a nightmare, as would the "peeling" trail of back-filling numbers etc
		// The solution uses a fixed pool of ground mounds displayed behind/above the Placeholder character models representing the worms poking there head above the ground, and each of these mounds has a trigger
		// value relative to the music clock - when that playhead time is reached and the mound pool is exhausted, then the oldest in the list is recycled and it starts
		// rising again. This causes a nice illusion of infinite off-screen procedural generation, despite there being a practical limit on eruption length only
		// depending on the speed you traverse the worm-trail.

		// Reset our position along the path
		triggerTimeOffsetMS = -eruptionMS;

		// Instantiate all objects from prefabs
		if (groundPath == null)
		{
			groundPath = Instantiate(groundPathPrefab);
			groundPath.transform.parent = transform;
		}

		if (moundPool == null)
		{
			moundPool = new GameObject[poolSize];
			for (int i = 0; i < poolSize; ++i)
			{
				moundPool[i] = (GameObject)Instantiate(moundPrefab);
				moundPool[i].transform.parent = transform;
			}
		}

		if (frontOfTrailPrefab && frontOfTrail == null)
		{
			frontOfTrail = (GameObject)Instantiate (frontOfTrailPrefab);
			frontOfTrail.transform.parent = transform;
			frontOfTrail.transform.localPosition = new Vector3(0, -10000, 0);
		}

		if (moundsFree == null)
		{
			moundsFree = new List<MoundEntry>();
			if (moundPool != null)
			{
				for (int i = 0; i < poolSize; ++i)
				{
					MoundEntry entry = new MoundEntry(moundPool[i], 0);
					moundsFree.Add(entry);
				}
			}
		}

		if (moundsUsed == null)
		{
			moundsUsed = new List<MoundEntry>();
		}

		// Initialise our internal state

		// If no MIDITrigger has been assigned ...
		if (timeToStart == null)
		{
			// Check the gameObject to see if it _has_ one on it!
			timeToStart = GetComponent<MIDITools.MIDITrigger>();

			if (timeToStart == null)
			{
				Debug.LogError("Failed to find a valid MIDITrigger for WormTrail: " + name);
			}
		}

		// If we don't already have a target track to relate our position to, find the default one from the engine!
		if (gameTrack == null)
		{
			gameTrack = GameTrack.Get();
		}

		if (gameTrack != null)
		{
			if (gameTrack.IsInitialised)
			{
				// Work out how long between eruptions we are
				gapBetweenEruptionsMS = gameTrack.tempoMap.GetFractionMillisecondDuration(timeToStart.eventTriggerTime, gapBetweenEruptions);

				// Work out how long this trigger lasts as an int ms value
				durationMS = timeToStart.GetMillisecondsOffsetTime(duration);

				initialised = true;
			}
		}

		return initialised;
	}

	// Use this for initialization
	void Start ()
	{
		Initialise();
	}

	// Update is called once per frame
	void Update ()
	{
		if (!initialised)
		{
			if (!Initialise())
			{
				return;
			}
		}

		// Move the object whilst the timer is still running
		int startTimeMS = timeToStart.GetEventTimeElapsedMS(0);

		if (startTimeMS > -1 && startTimeMS < durationMS)
		{
			// If we pass the next eruption point, trigger it!
			if (timeToStart.GetEventTimeElapsedMS(triggerTimeOffsetMS) > -1)
			{
				TriggerEruption(triggerTimeOffsetMS);
				triggerTimeOffsetMS += gapBetweenEruptionsMS;
			}

			if (frontOfTrail)
			{
				frontOfTrail.transform.localPosition = groundPath.GetPositionEx((float)startTimeMS / (float)durationMS);
				frontOfTrail.transform.localRotation = groundPath.GetOrientationEx((float)startTimeMS / (float)durationMS);
			}
		}

		foreach(MoundEntry mound in moundsUsed)
		{
			// Allow the timer to count down, where negative times mean raising, and positives mean falling
			mound.timer -= Time.deltaTime;

			// Apply this to the position
			float deltaPosition = mound.timer * offsetDistance;

			// Apply sinkspeed multiplier on the way down
			if (mound.timer < 0.0f)
			{
				deltaPosition *= -sinkSpeed;
			}

			// and rise peform translation from the ground
			Vector3 positionOnGround = groundPath.GetPositionEx((float)mound.triggerTimeMS / (float)durationMS);
			positionOnGround.y = positionOnGround.y - deltaPosition;

			mound.mound.transform.localPosition = positionOnGround;
		}
	}

	private void TriggerEruption(int triggerTimeMS)
	{
		// This should never happen as we've allocated the right number of explosions for "infinite" procedural generation, but
		// handle it anyway :)
		if (moundsFree.Count == 0)
		{
			// Sort the moundUsed list based on time triggered
			moundsUsed.Sort(
				delegate(MoundEntry m1, MoundEntry m2)
				{
					return m1.triggerTimeMS.CompareTo(m2.triggerTimeMS);
				}
			);

			// First mound is the last used one, as we have sorted the list...
			moundsFree.Add(moundsUsed[0]);
			moundsUsed.RemoveAt(0);
		}

		if (moundsFree.Count > 0)
		{
			// Mounds keep running their timers after recycling, so reuse just resets the timer and
			// position time.
			moundsFree[0].timer = eruptionMS / 1000.0f;
			moundsFree[0].triggerTimeMS = triggerTimeMS;
			moundsUsed.Add (moundsFree [0]);
			moundsFree.RemoveAt (0);
		}
	}
}
