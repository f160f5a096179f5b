/*
 * Follows the player with a damped chase camera, and timed camera events override its offset and
 * look-at point. Start subscribes to a sequencer note's velocity changes, takes the starting
 * offset from the player's current rotation, and initialises the events before sorting them by
 * final position time. Each LateUpdate finds the last event already reached and the first still
 * ahead, blends offset and look-at target between them by music time, then eases the stored offset
 * and rotation toward the result. The note's velocity adds a sine shake, and the camera looks at
 * the chosen point using the player's up direction.
 */
using System;
using UnityEngine;

[AddComponentMenu("Scripts/ZenraVik/Cameras/TrackingCamera")]
public class TrackingCamera : MonoBehaviour
{
    public PlayerMovement movementObject;
    /// <summary>
    /// Fraction of the remaining gap closed each LateUpdate: with 0.1 the camera covers 10% of the
    /// distance to its target per frame, so the smoothing depends on frame rate.
    /// </summary>
    public float damping = 0.1f;
    public float shakeMagnitude = 0.5f;
    public float shakeFrequency = 10f;
    public MIDI.MIDISequencer sequencer;
    public byte note;
    public CameraEvent[] cameraEvents;

    private Vector3 cameraPosition;
    private Quaternion cameraRotation;

    private GameTrack gameTrack;
	/// <summary>
	/// Starts at 1, which the shake formula maps to no shake.
	/// </summary>
	private byte currentVelocity = 1;

    private void OnVelocityChange()
    {
        if (sequencer)
        {
            // Runs when the watched note's velocity changes and copies the new velocity for the
            // shake.
            MIDI.MIDIEntry entry = sequencer.GetEntry(this.note);
            if (entry != null)
            {
                this.currentVelocity = entry.velocity;
            }
        }
    }

	// Use this for initialization
    void Start()
    {
        if (sequencer)
        {
            MIDI.MIDIEntry entry = sequencer.GetEntry(this.note);
            if (entry != null)
            {
                entry.VelocityChange += OnVelocityChange;
                currentVelocity = 1;
            }
        }

        if (gameTrack == null)
            gameTrack = GameTrack.Get();

        if (movementObject == null)
            movementObject = PlayerMovement.FindPlayerMovement(PlayerNumber.playerOne);

        if (movementObject != null)
        {
            cameraPosition = movementObject.GetRootRotation() * gameTrack.CameraOffsetFromTarget;
            cameraRotation = movementObject.GetRootRotation();
        }
        else
        {
            Debug.LogError("TrackingCamera requires that an object containing the PlayerMovement.cs script be assigned");
        }

		if (cameraEvents != null)
		{
			foreach (CameraEvent ce in cameraEvents)
				ce.Initialise(gameTrack);
			
			//Sort the events
			Array.Sort(cameraEvents, delegate(CameraEvent ce1, CameraEvent ce2)
			{
				return ce1.FinalPositionTimeMS.CompareTo(ce2.FinalPositionTimeMS);
			});
		}
    }

    void LateUpdate()
    {
        if (movementObject != null)
        {
			if (gameTrack == null)
				gameTrack = GameTrack.Get();

            Vector3 finalOffset = gameTrack.CameraOffsetFromTarget;
            Vector3 finalLookAt = movementObject.GetRootPosition();

			CameraEvent currentEvent = null;
			CameraEvent nextEvent = null;

			if (cameraEvents != null && cameraEvents.Length > 0)
			{
				int currentTime = gameTrack.musicTime;

				foreach (CameraEvent newEvent in cameraEvents)
				{
					// After the loop, currentEvent is the latest event already reached and
					// nextEvent the earliest still ahead; either can be null.
					if (newEvent.FinalPositionTimeMS <= currentTime)
					{
						currentEvent = newEvent;
					}
					else if (newEvent.FinalPositionTimeMS > currentTime)
					{
						nextEvent = newEvent;
						break;
					}
				}
				
				Vector3 finalFrom = Vector3.zero;
				Vector3 finalTo = Vector3.zero;
				Vector3 currentLookAt = finalLookAt;
				Vector3 nextLookAt = finalLookAt;
				
				if (currentEvent != null && nextEvent != null)
				{
					float eventDuration = Math.Abs(nextEvent.FinalPositionTimeMS - currentEvent.FinalPositionTimeMS);
					// Progress falls from 1 at the current event to 0 at the next: with events at
					// 1000 and 3000 ms and music at 2500 ms, progress is 500 / 2000 = 0.25.
					float progress = Math.Abs(currentTime - nextEvent.FinalPositionTimeMS) / eventDuration;
					
					// finalFrom holds the next event's offset and finalTo the current one's, so as
					// progress falls toward 0 the lerp moves from the current event's offset to
					// the next event's; the look-at points below follow the same pattern.
					finalFrom = nextEvent.offsetFromTarget;
					finalTo = currentEvent.offsetFromTarget;
					
					if (nextEvent.eventType == CameraEventType.lookAt)
					{
						currentLookAt = nextEvent.lookAtPosition.position;
					}
					
					if (currentEvent.eventType == CameraEventType.lookAt)
					{
						nextLookAt = currentEvent.lookAtPosition.position;
					}
					
					finalLookAt = Vector3.Lerp(currentLookAt, nextLookAt, progress);
					
					if (nextEvent.eventType == CameraEventType.followSplineOffset && nextEvent.basePath && nextEvent.basePath.IsInitialised)
					{
						// For spline events, the spline's end point replaces the stored offset as
						// that event's resting offset.
						finalFrom = nextEvent.basePath.GetPositionEx(1);
					}
					
					if (currentEvent.eventType == CameraEventType.followSplineOffset && currentEvent.basePath && currentEvent.basePath.IsInitialised)
					{
						finalTo = currentEvent.basePath.GetPositionEx(1);
					}
					
					// When only one side reverts, the track's playfield offset stands in for that
					// side; when both revert, finalOffset keeps the track default.
					if (currentEvent.revertToPlayfieldSettings && nextEvent.revertToPlayfieldSettings)
					{
						//Do nothing!  The camera will reset to the default position.
					}
					else if (currentEvent.revertToPlayfieldSettings)
					{
						finalOffset = Vector3.Lerp(finalFrom, gameTrack.CameraOffsetFromTarget, progress);
					}
					else if (nextEvent.revertToPlayfieldSettings)
					{
						finalOffset = Vector3.Lerp(gameTrack.CameraOffsetFromTarget, finalTo, progress);
					}
					else
					{
						switch (nextEvent.eventType)
						{
						case CameraEventType.moveTo:
							finalOffset = Vector3.Lerp(finalFrom, finalTo, progress);
							break;
						case CameraEventType.followSplineOffset:
							// The spline runs over durationMS and ends at finalPositionTimeMS:
							// with a final time of 5000, a duration of 2000 and music at 4500 ms,
							// startTime is 1500 and splineProgress is 0.75.
							int startTime = currentTime+nextEvent.durationMS-nextEvent.finalPositionTimeMS;
                            float splineProgress = Mathf.Clamp01((float)startTime / nextEvent.durationMS);
							Vector3 splinePoint = nextEvent.basePath.GetPositionEx(splineProgress);
							// The weight (1 - splineProgress)^10 is 1 at the spline's start and
							// drops quickly, so at 0.75 it is about 0.000001 and the camera sits
							// almost on the spline point.
							float splineOffsetProgress = Mathf.Pow(Mathf.Clamp01(1f-splineProgress), 10);
							finalOffset = Vector3.Lerp(splinePoint, finalTo, splineOffsetProgress);
							break;
						case CameraEventType.lookAt:
							finalOffset = Vector3.Lerp(finalFrom, finalTo, progress);
							break;
						}
					}
				}
				else if (nextEvent != null)
				{
					float lagTime = nextEvent.FinalPositionTimeMS;
					// Before the first event, progress rises from 0 at music time zero to 1 at the
					// event, so an event at 4000 ms gives 0.25 at 1000 ms.
					float progress = currentTime / lagTime;
					//This is the first event
					//Therefore, move from the default position, to the event position
					if (nextEvent.eventType == CameraEventType.lookAt)
					{
						nextLookAt = nextEvent.lookAtPosition.position;
					}
					
					finalLookAt = Vector3.Lerp(currentLookAt, nextLookAt, progress);
					
					if (nextEvent.revertToPlayfieldSettings)
					{
						//Do nothing!  The camera will reset to the default position.
					}
					else
					{
						switch (nextEvent.eventType)
						{
						case CameraEventType.moveTo:
							finalOffset = Vector3.Lerp(gameTrack.CameraOffsetFromTarget, nextEvent.offsetFromTarget, progress);
							break;
						case CameraEventType.followSplineOffset:
							int startTime = currentTime+nextEvent.durationMS-nextEvent.finalPositionTimeMS;
                            float splineProgress = Mathf.Clamp01((float)startTime / nextEvent.durationMS);
							Vector3 splinePoint = nextEvent.basePath.GetPositionEx(splineProgress);
							float splineOffsetProgress = Mathf.Pow(Mathf.Clamp01(1f-splineProgress), 10);
							finalOffset = Vector3.Lerp(splinePoint, gameTrack.CameraOffsetFromTarget, splineOffsetProgress);
							break;
						case CameraEventType.lookAt:
							break;
						}
					}
				}
				else if (currentEvent != null)
				{
					//Out of events or at least the last event has finished
					//Therefore, go to either the final point or the default camera settings - depending on the event type
					if (currentEvent.revertToPlayfieldSettings == false)
					{
						finalOffset = currentEvent.offsetFromTarget;
						if (currentEvent.lookAtPosition != null)
						{
							finalLookAt = currentEvent.lookAtPosition.position;
						}
					}
					else
					{
						//Do nothing.  The camera will reset to the default position.
					}
				}
			}
			
            //Keep the camera behind the object
            cameraPosition = Vector3.Lerp(cameraPosition, movementObject.GetRootRotation() * finalOffset, damping);
			// Rotation eases toward the player's root rotation at the same damping rate as the
			// offset, which is turned into the player's frame before easing.
			cameraRotation = Quaternion.Slerp(cameraRotation, movementObject.GetRootRotation(), damping);
			
			Vector3 shakeOffset = new Vector3(0,0,0);

			// Shake is off while the track is paused.
			if (sequencer && !gameTrack.IsPaused())
			{
				// Velocity 1 gives no shake; with shakeMagnitude 0.5 and velocity 64 the amplitude
				// is 0.1 × 0.5 × 63 / 127 ≈ 0.025.
				float shakeMag = 0.1f * shakeMagnitude * (currentVelocity - 1) / 127;
				float frequency = shakeFrequency * 100f;

				// Sine and cosine of one phase trace a circle in X and Y, with Z following X, at
				// shakeFrequency × 100 radians per second of real time.
				float xOffset = Mathf.Sin(Time.realtimeSinceStartup * frequency);
				float yOffset = Mathf.Cos(Time.realtimeSinceStartup * frequency);

				shakeOffset = new Vector3(xOffset, yOffset, xOffset) * shakeMag;
			}
			
            transform.position = (movementObject.GetRootPosition() + cameraPosition) + shakeOffset;
            // The up vector comes from the player's rotation, so the camera rolls with the player.
            Vector3 finalUpVec = movementObject.GetRootRotation() * new Vector3(0, 1, 0); //Default up vec
            transform.LookAt(finalLookAt, finalUpVec);
        }
    }
}
