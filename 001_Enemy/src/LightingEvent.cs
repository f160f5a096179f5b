/*
 * Applies a timed float event from the MIDIControlFloat base to a Light's intensity, blending from
 * whatever intensity the light has when the event activates.
 */
using UnityEngine;


[AddComponentMenu("Scripts/ZenraVik/Effects/LightingEvent")]
public class LightingEvent : MIDITools.MIDIControlFloat
{
	public Light affectedLight;
	private bool initialised = false;

	private bool Initialise()
    {
		// Setup internal caching for the controlling blend value...
		SetEventTime (eventStart, duration, valueAtEnd);

		initialised = true;
		return initialised;
	}

	public void Start()
	{
		Initialise();
	}

	void Update ()
	{
		if (affectedLight != null)
		{
			if (!initialised && !Initialise())
            {
				return;
			}

			if (NewlyActived)
			{
				// Captured on each activation so the blend starts from the current intensity.
				SetStartingValue( affectedLight.intensity );
			}

			float value;
			if (ProcessEvent(out value))
			{
				affectedLight.intensity = value;
			}
		}
	}
}
