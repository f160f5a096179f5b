using UnityEngine;
using UnityEngine.UI;		//For UI Components

namespace Menu
{
	public class Aaero_CreditsMenu : BaseMenu
	{
		/*
		 * Internal variables
		 */
		//Definitions and states
		private enum Phase
		{
			buildup,
			textPhase,
			pagePhase,
			finale
		}

		//Footer items
		[Header("Footer items")]
		[Tooltip("Username of player currently signed in")]
		public Text footerUsernameText;

		//Credits layout
		[Header("Credits layout")]
		public CreditsPage[] thePageArray;

		//What state are you currently in?
		private Phase currentPhase = Phase.buildup;

		//Button handling
		private ZenraVik.Controller controller;

		//When the menu first appears, wait for a small period before beginning
		public float initialDelay = 2.0f;
		
		//Index of first item in the list of credits that is enabled (-1 due to nothing being activated)
		private int indexOfFirstItem = -1;

		//Main update function
		private float timer = 0.0f;

		#region inherited
		//This function is called when the menu is appearing on screen
		public override void OnEnable()
		{
			//Inform the platform we are on the credits menu
			ZenraVik.Platform.SetCurrentPhase(ZenraVik.GamePhase.credits);

			//Update our timer to the initial value before starting
			timer = initialDelay;
			// Showing the credits again restarts from buildup, and every page is hidden until its
			// turn comes.
			currentPhase = Phase.buildup;

			//Start off index at lower limit
			indexOfFirstItem = -1;

			//Turn off all pages
			if (thePageArray != null && thePageArray.Length > 0)
			{
				foreach(var thePage in thePageArray)
				{
					if (thePage != null && thePage.thePage != null)
					{
						thePage.thePage.SetActive(false);
					}
				}
			}

			//Tell the platform presence that the credits are being watched
			ZenraVik.Platform.PRESENCE_SetString("STRWatchingCredits");
		}

		//Start is called before the first frame
		public override void Start()
		{
			//Call base class initialise first
			base.Start();

			//Start off with a clean phase
			currentPhase = Phase.buildup;
			
			//Start off index at lower limit
			indexOfFirstItem = -1;
		}
		#endregion

		#region custom
		/*
		 * Main functionality code
		 */
		private bool Process_PagePhase()
		{
			// Returns true while a page is still being shown; a false result ends the page phase
			// in Update.
			bool isExpectingLastCreditsToActivate = false;
			CreditsPage thePage = null;

			if (thePageArray != null && thePageArray.Length > 0)
			{
				//Step 1: Tick the current page and move on to the next one when it is done
				if (indexOfFirstItem < thePageArray.Length)
				{
					//Is the next one the most recent item?
					bool isNextOneTheEnd = ((indexOfFirstItem + 1) == thePageArray.Length);

					//Tick the timing of the current one (and check for end of life)
					if (indexOfFirstItem < 0 || thePageArray[indexOfFirstItem].Update() == true)
					{
						// The last page is never advanced past, so the index stays on it after its
						// outro finishes.
						if ((indexOfFirstItem + 1) < thePageArray.Length)
						{
							if (indexOfFirstItem >= 0) {
								thePageArray[indexOfFirstItem].thePage.SetActive(false);
							}
							bool repeat = true;
							// The loop body clears repeat, so each pass moves forward by exactly
							// one page; enabledInChina is not checked here.
							while (repeat == true && isNextOneTheEnd == false)
							{
								indexOfFirstItem++;
								repeat = false;
								isNextOneTheEnd = ((indexOfFirstItem + 1) == thePageArray.Length);
							}

							//Start up the next one (we can assume it is ready because we quit out if no more items)
							if (repeat == false) {
								thePageArray[indexOfFirstItem].Start();
							}
						}
					}
					if (indexOfFirstItem < thePageArray.Length)
					{
						thePage = thePageArray[indexOfFirstItem];
						if (thePage != null && thePage.thePage != null)
						{
							//Ignore fade out if on last item
							if (isNextOneTheEnd == false || thePage.FadingOff == false)
							{
								//Update the alpha being applied
								Graphic[] theElements = thePage.thePage.GetComponentsInChildren<Graphic>();
								if (theElements != null && theElements.Length > 0)
								{
									foreach (var theElement in theElements)
									{
										//Get the colour
										Color theColour = theElement.color;
										theColour.a = thePage.Alpha;

										//Set the new colour (with alpha)
										theElement.color = theColour;
									}
								}

								//Update position of the credits itself
								thePage.thePage.transform.localPosition = thePage.ScrollOffset;

								//We expect another item to present next step
								isExpectingLastCreditsToActivate = true;
							}
						}

					}
				}

				//Any page not the last one must be deactivated
				if (isExpectingLastCreditsToActivate == false && thePage != null && thePage.thePage != null && thePage != thePageArray[thePageArray.Length - 1])
				{
					thePage.thePage.SetActive(false);
				}
			}

			return isExpectingLastCreditsToActivate;
		}
		#endregion

		#region inherited
		//Main updating code that is called once per frame
		public override void Update()
		{
			base.Update();

			//Check that the platform phase is still credits in case the user has resigned or change users etc
			if (ZenraVik.Platform.GetCurrentPhase() != ZenraVik.GamePhase.credits)
			{
				ZenraVik.Platform.SetCurrentPhase(ZenraVik.GamePhase.credits);
			}

			//Tick the timer
			timer -= Time.deltaTime;
			if (timer <= 0.0f) {
				//reset timer
				timer = 1.0f;

				//Go to next state if finished
				switch (currentPhase)
				{
					case Phase.buildup:
						currentPhase = Phase.pagePhase;
						break;
				}
			}

			//Handle the chosen processing
			if (currentPhase == Phase.pagePhase)
			{
				if (Process_PagePhase() == true)
				{
					timer = 1.0f;
				}
				else
				{
					currentPhase = Phase.finale;
					indexOfFirstItem = -1;
					// The index is reset so that the next showing starts over again, and the
					// credits-watched event is raised once here.
					ZenraVik.Platform.EVENT_CreditsWatched();
				}
			}

			//Show the name of the signed in user
			if (footerUsernameText != null && ZenraVik.Platform.GetPlayer1User() != null)
			{
				footerUsernameText.text = ZenraVik.Platform.GetPlayer1User().GetName();
			}

			//Handle menu stuff
			MenuHandlingStuff();
		}
		#endregion

		#region custom
		/*
		 * Action based responses
		 */
		//Internal handler for leaving the credits
		private void MenuHandlingStuff()
		{
			controller = ZenraVik.Platform.GetPlayer1Controller ();
			if (controller != null && controller.SelectPressed) {
				if (BaseMenu.MENU_CanGoBack ()) {
					BaseMenu.MENU_BackToPrevious ();
				} else {
					Dismiss ();
				}

				// Clearing the controller stops the same press from also being handled by the menu
				// that opens next.
				controller.Reset ();
			}
		}
		#endregion
	}
}
