/*
 * Slides a GlobalFog component's start distance, and optionally its height density, to set values
 * over the duration leading up to a MIDI trigger on the same object. Initialise caches the fog
 * component and only succeeds once GameTrack reports it is initialised, so Update retries it each
 * frame until then. Outside the blend window, Update keeps caching the fog's current values, which
 * become the starting point of the next blend.
 */
using UnityEngine;

public class GlobalFogEvent : MonoBehaviour
{
	MIDITools.MIDITrigger triggerTime;
	bool initialised = false;

	GameTrack gameTrack;

	[Tooltip ("The object containing the GlobalFog component to change")]
	public GameObject theFogObject;

	[Tooltip ("It will take this long to reach the value at the trigger")]
	public float duration = 1.0f;			// Time to 'slide' to our value from the last on in seconds

	[Tooltip ("GlobalFog's Start Distance to set at this event")]
	public float startDistance;

	[Tooltip ("If enabled, the height density is modified to the value specified below.")]
	public bool useHeightDensity;

	[Tooltip ("GlobalFog's height density to set at this event (if required)")]
	public float heightDensity;

	private float oldStartDistance;
	private float oldHeightDensity;

	private UnityStandardAssets.ImageEffects.GlobalFog theGlobalFogComponent;
	private bool triggered = false;		// this lets us cache the last non-0 value
	
	private void Start()
	{
		if (triggerTime == null)
		{
			triggerTime = GetComponent<MIDITools.MIDITrigger>();
			if (triggerTime == null)
			{
				Debug.LogError ("" + name + ": Failed to find a valid MIDITrigger for GlobalFogEvent");
			}
		}

		Initialise();
	}
	
	private bool Initialise()
	{
		if (gameTrack == null)
		{
			gameTrack = GameTrack.Get();
		}

		if (theFogObject == null)
		{
			Debug.LogError ("" + name + ": I'll need an object assigned that has a GlobalFog component!");
		}
		else
		{
			if (theGlobalFogComponent == null)
			{
				theGlobalFogComponent = theFogObject.GetComponent<UnityStandardAssets.ImageEffects.GlobalFog>();
				if (!theGlobalFogComponent)
				{
					Debug.LogError("" + name + ": There's no GlobalFog component attached to " + theFogObject.name);
				}
			}
			
			if (theGlobalFogComponent != null)
			{
				// Clamped to at least 0.1 s so the millisecond window below never has zero length.
				duration = Mathf.Max(0.1f, duration);
				
				if (gameTrack && gameTrack.IsInitialised)
				{
					initialised = true;
				}
			}
		}

		return initialised;
	}

	void Update()
	{
		int durationInMS = (int)(duration * 1000);

		if (!initialised && !Initialise())
		{
			return;
		}
		
		// The window covers elapsed values above minus the duration up to zero. With duration 1 s,
		// an elapsed value of -250 gives triggeredValue 750 and a blend factor of 0.75.
		int triggeredValue = (triggerTime.GetEventTimeElapsedMS (0) + durationInMS);
		if (triggeredValue > 0 && triggeredValue <= durationInMS)
		{
			triggered = true;

			// Lerp between the two
			float lerpSpeed = (float)(triggeredValue) / (float)(durationInMS);
			float lerpedStartDistance = Mathf.Lerp (oldStartDistance, startDistance, lerpSpeed);
			theGlobalFogComponent.startDistance = lerpedStartDistance;

			if (useHeightDensity)
			{
				float lerpedHeightDensity = Mathf.Lerp (oldHeightDensity, heightDensity, lerpSpeed);
				theGlobalFogComponent.heightDensity = lerpedHeightDensity;
			}
		}
		else
		{
			// Runs once after a blend, so a blend whose last frame fell short of factor 1 still
			// ends exactly on the targets.
			if (triggered)
			{
				// Hard-set the final values to enforce that we reached our target
				theGlobalFogComponent.startDistance = startDistance;
				if (useHeightDensity)
				{
					theGlobalFogComponent.heightDensity = heightDensity;
				}
				triggered = false;
			}

			// Cache value of -this- object - will be used if/when triggered...
			oldStartDistance = theGlobalFogComponent.startDistance;
			if (useHeightDensity)
			{
				oldHeightDensity = theGlobalFogComponent.heightDensity;
			}
		}
	}
}
