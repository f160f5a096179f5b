/*
 * Flickers a light by scaling the intensity it had at Start with Perlin noise mapped between
 * minimum and maximum, and restores that intensity when disabled. Optional threshold clamping
 * snaps values to the extremes for a harsher on-off look.
 */
using UnityEngine;

public class LightFlicker : MonoBehaviour
{
	[Header ("Light flicker")]
	[Tooltip ("The lightsource to flicker, will use the light in the object if none is specified...")]
	public Light theLightSource;

	[Header ("Intensity")]
	[Tooltip ("The minimum intensity scale of the flicker")]
	[Range (0.0f, 1.0f)]
	public float minimum = 0.0f;

	[Tooltip ("The maximum intensity scale of the flicker")]
	[Range (0.0f, 1.0f)]
	public float maximum = 1.0f;

	[Header ("Thresholds")]
	[Tooltip ("Enable threshold clamping to create a more severe flicker")]
	public bool thresholdClamping = false;

	[Tooltip ("Lower threshold, below which the intensity is turned off (should be between the intensities)")]
	[Range (0.0f, 1.0f)]
	public float lower = 0.0f;

	[Tooltip ("Upper threshold, above which the intensity is turned on")]
	[Range (0.0f, 1.0f)]
	public float upper = 1.0f;

	[Header ("Frequency")]
	[Tooltip ("The percieved frequency, larger numbers make the flicker quicker...")]
	public float frequency = 2.0f;

	/// <summary>
	/// Stays 1.0 if no light was found at Start, so a light assigned later is scaled from 1.
	/// </summary>
	private float originalIntensity = 1.0f;

	// Now start caching
	private void Start()
	{
		if (theLightSource == null)
		{
			theLightSource = GetComponent<Light>();
		}
		if (theLightSource != null)
		{
			originalIntensity = theLightSource.intensity;
		}
	}
	
	// Feels wrong not to -return- lighting to its original state, when the script's disabled...
	private void OnDisable()
	{
		// return lighting to its pre-flicker level...
		if (theLightSource != null)
		{
			theLightSource.intensity = originalIntensity;
		}
	}
	
	private void Update()
	{
		if (theLightSource)
		{
			// Generate a random number, i.e. +ve Perlin noise...
			Vector2 randomNumber = new Vector2(Time.realtimeSinceStartup, Time.timeSinceLevelLoad) * frequency;
			float maxIntensity  = Mathf.PerlinNoise(randomNumber.x, randomNumber.y );
			
			// Lerp between our two specified extremes...
			float minFlickerIntensity = minimum;
			float maxFlickerIntensity = maximum;
			
			float lerpedFlickerIntensity = Mathf.Lerp(minFlickerIntensity, maxFlickerIntensity, maxIntensity);

			if (thresholdClamping)
			{
				// Example: with minimum 0.2, maximum 1, lower 0.3 and upper 0.8, noise 0.05 lerps
				// to 0.24, which is below lower and snaps to 0.2. Noise 0.9 gives 0.92, which
				// snaps to 1.
				if (lerpedFlickerIntensity < lower)
				{
					lerpedFlickerIntensity = minimum;
				}
				else if (lerpedFlickerIntensity > upper)
				{
					lerpedFlickerIntensity = maximum;
				}
			}
			
			theLightSource.intensity = originalIntensity * lerpedFlickerIntensity;
		}
	}
}
