using UnityEngine;
using ZenraVik;

namespace Menu
{
	/// <summary>
	/// Holds the timings and scroll for one credits page; the menu creates it once per page through
	/// serialisation, calls Start when the page becomes current and calls Update once per frame
	/// after that.
	/// </summary>
	[System.Serializable]
	public class CreditsPage
	{
		//Animation specific timings
		public float introFade = 1.0f;
		public float displayTime = 1.0f;
		public float outroFade = 1.0f;
		//Amount of time to wait before switching to the next one
		public float delayTillNext = 2.0f;
		//Should this credits page be displayed if in China language?
		public bool enabledInChina = true;
		//What is the game object that contains the entire page
		public GameObject thePage;
		//Animation setup
		//In seconds, how much horizontal scroll is applied when fading off
		public float horizontalScroll = 0.0f;

		//Internal variables
		private enum State
		{
			intro,
			display,
			outro
		}
		//Display stuff
		private State currentState = State.intro;
		private float timer = 0.0f;
		private float alpha = 0.0f;

		//Accessors
		public bool FadingOff
		{
			get
			{
				return currentState == State.outro;
			}
		}
		
		//Get ready for starting
		public void Reset()
		{
			timer = 0.0f;
			alpha = 0.0f;
		}
		
		//Programming interface for obtaining the values calculated
		public float Alpha
		{
			get
			{
				// Smoothing the raw linear alpha eases the fade, and ScrollOffset uses this
				// smoothed value too, so position and fade move together.
				return Mathf.SmoothStep(0.0f, 1.0f, alpha);
			}
		}

		public GameObject ThePage
		{
			get
			{
				return thePage;
			}
		}

		public Vector3 ScrollOffset
		{
			get
			{
				Vector3 theOffset = Vector3.zero;

				if (currentState == State.intro)
				{
					// The intro slides in from +horizontalScroll and reaches zero when fully
					// visible; for example, with a scroll of 2 and Alpha at 0.5 the offset is 1.
					theOffset = new Vector3(horizontalScroll * (1.0f - Alpha), 0.0f, 0.0f);
				}
				else if (currentState == State.outro)
				{
					// The outro mirrors the intro, so the page leaves to the negative side and is
					// at -horizontalScroll by the time alpha reaches 0.
					theOffset = new Vector3(-horizontalScroll * (1.0f - Alpha), 0.0f, 0.0f);
				}

				return theOffset;
			}
		}

		//Start may not be the right word for a class that isn't a monobehaviour
		public void Start()
		{
			//Clear out stored values
			Reset();
			
			//Get ready for intro
			timer = introFade;
			currentState = State.intro;
			
			//Turn on the game object before showing something
			thePage.SetActive(true);
		}

		//Returns true once the page has finished its outro
		public bool Update()
		{
			bool theEndResult = false;

			timer -= Time.deltaTime;
			// At most one state advance happens per frame, and any time left over in the frame is
			// dropped, not carried into the next stage.
			if (timer <= 0.0f)
			{
				switch (currentState)
				{
				case State.intro:
					//Set up for the display stage
					currentState = State.display;
					timer = displayTime;
					break;
				case State.display:
					//Set up for the outro stage
					currentState = State.outro;
					timer = outroFade;
					break;
				case State.outro:
					// In outro the method keeps returning true on every later call, because the
					// timer stays at zero and the state is never changed.
					timer = 0.0f;
					theEndResult = true;
					break;
				}
			}

			/*
			 * Calculate the 'alpha' value used to determine the position and strength of fade
			 * It is only useful while this is the current page
			 */
			alpha = 0.0f;
			if (theEndResult == false) {
				alpha = 1.0f;
				if (currentState == State.intro) {
					// This divides by the fade length, so a zero introFade gives a non-finite
					// value; the clamp keeps the result in the 0..1 range.
					alpha = Mathf.Clamp01(1.0f - (timer / introFade));
				}
				else if (currentState == State.outro) {
					// Alpha goes from 1 down to 0 as the outro timer runs out.
					alpha = Mathf.Clamp01(timer / outroFade);
				}
			}

			//Return the combined result
			return theEndResult;
		}
	}
}
