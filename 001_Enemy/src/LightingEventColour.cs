using UnityEngine;


[AddComponentMenu("Scripts/ZenraVik/Effects/LightingEventColour")]
public class LightingEventColour : MIDITools.MIDIControlColour
{
	public Light affectedLight;
	private bool initialised = false;

	private bool Initialise()
    {
		// Auto-assign light component if the user didn't set it
		if (affectedLight == null)
		{
			affectedLight = GetComponent<Light>();
		}

		// Setup internal caching for the controlling blend value...
		SetEventTime (eventStart, duration, colourAtEnd);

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
				// The current colour is taken as the blend origin, so consecutive colour events
				// chain smoothly.
				SetStartingValue( affectedLight.color );
			}

			Color value;
			if (ProcessEvent(out value))
			{
				affectedLight.color = value;
			}
		}
	}
}
