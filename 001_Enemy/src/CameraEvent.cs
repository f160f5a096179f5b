/*
 * Holds one camera event set up in the inspector and turns its bar-based timings into milliseconds
 * using the game track's tempo map. Initialise must run before FinalPositionTimeMS or durationMS
 * are read; for spline-offset events it also creates this event's own path from the prefab.
 */
using UnityEngine;

[System.Serializable]
public class CameraEvent
{
	public string		eventName;
	public CameraEventType	eventType;
	
	[Tooltip("BarTime at which the event should reach it's goal")]
	public MIDITools.BarTime	finalPositionTime;
	public Vector3		offsetFromTarget;

	// If the type of this event is FollowSplineOffset, we need one of these too!
	public BasePath		basePathPrefab;
	[HideInInspector]
	public BasePath		basePath;

	public MIDITools.BarTime	durationIfPath;
	[HideInInspector]
	public int			durationMS;	// iffy, but generated

	// otherwise, if it's a lookAt) event...
	public Transform	lookAtPosition;
	public bool			revertToPlayfieldSettings;

	[HideInInspector]
	public int			finalPositionTimeMS;
	public int FinalPositionTimeMS { get { return finalPositionTimeMS; } }

	public void Initialise(GameTrack gameTrack)
	{
        finalPositionTimeMS = gameTrack.tempoMap.GetMillisecondTimeFromBarTime(finalPositionTime);

		// durationIfPath is measured forwards from finalPositionTime, and this is computed for
		// every event type, not only path events.
		durationMS = gameTrack.tempoMap.GetDeltaTimeMS(finalPositionTime, durationIfPath);
		if ((eventType == CameraEventType.followSplineOffset) && (basePathPrefab != null))
		{
			basePath = UnityEngine.Object.Instantiate(basePathPrefab);
		}

		// A missing target only logs an error; the event still finishes initialising.
		if ((eventType == CameraEventType.lookAt) && (lookAtPosition == null))
		{
			Debug.LogError("For a 'lookAt' event, you _must_ provide a lookAtPosition...");
		}
	}
}
