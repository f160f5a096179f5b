/*
 * FadeValue turns elapsed frame time into a 0..1 ramp that rises or falls over a fixed duration.
 * timerUtilities holds one falling ramp, ten seconds by default, and advances it each frame until
 * it finishes. A FadeValue moves only when its Update is called, once per frame, since it
 * accumulates Time.deltaTime.
 */
using UnityEngine;
namespace ZenraVik
{
	#region timerUtility
	public class timerUtilities : MonoBehaviour
	{
		private FadeValue fadingValue;
		public float duration = 10.0f;

		// Use this for initialization
		void Start ()
		{
			fadingValue = FadeValue.CreateFadeDown(duration);
		}
		
		// Update is called once per frame
		void Update ()
		{
			if(fadingValue != null && !fadingValue.IsDone())
			{
				fadingValue.Update();
			}
		}
	}
	#endregion

	#region FADE_VALUE
	public class FadeValue {
		enum FadeDirection {
			Up,
			Down
		}
		
		private FadeDirection fadeDirection;
		private float fadeDuration;
		private float currentFadeTime;
		
		/// <summary>
		/// Private, so instances come only from CreateFadeUp and CreateFadeDown.
		/// </summary>
		private FadeValue(float fadeDuration_in, FadeDirection fadeDirection_in) {
			fadeDuration = fadeDuration_in;
			fadeDirection = fadeDirection_in;
			currentFadeTime = 0.0f;
		}
		
		public static FadeValue CreateFadeUp(float fadeUpDuration) {
			return new FadeValue(fadeUpDuration, FadeDirection.Up);
		}
		
		public static FadeValue CreateFadeDown(float fadeUpDuration) {
			return new FadeValue(fadeUpDuration, FadeDirection.Down);
		}
		
		public float fadeValue { get {
				// With duration 10 and 2.5 s elapsed, fade is 0.25: returned as is when fading up
				// and as 0.75 when fading down.
				float fade = Mathf.Clamp01(currentFadeTime / fadeDuration);
				if (fadeDirection == FadeDirection.Up) {
					return fade;
				} else {
					return 1.0f - fade;
				}
			}}
		
		//calling update updates the value
		public float Update() {
			// Capped at the duration so IsDone turns true and the value holds at its end point.
			currentFadeTime = Mathf.Min(currentFadeTime + Time.deltaTime, fadeDuration);
			return fadeValue;
		}
		
		//is complete
		public bool IsDone() {
			return currentFadeTime >= fadeDuration;
		}

		public bool IsFadeOut()
		{
			return fadeDirection == FadeDirection.Down;
		}

		public bool IsFadeIn()
		{
			return fadeDirection == FadeDirection.Up;
		}
	}
	#endregion

}
