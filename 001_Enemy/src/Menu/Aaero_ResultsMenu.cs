using UnityEngine;
using UnityEngine.UI;
using ZenraVik;

namespace Menu
{
	/// <summary>
	/// Manage menu that has for a footer - Difficulty selection, Star total and player name
	/// </summary>
	public class Aaero_ResultsMenu : BaseMenu
	{
		// Timeout in seconds before trophy display starts manually. This can change
		// because it starts after the score animation, which is not necessarily the
		// same length for every track
		private const float manualOverrideTimeout = 15f;

		/// <summary>
		/// Track stars, in order from left
		/// </summary>
		[Tooltip("Track stars, in order from left")]
		public Image[] trackStars;

		/// <summary>
		/// Score digits, start from right (1s) then 10s etc... to 100,000,000s
		/// </summary>
		[Tooltip("Score digits, start from right (1s) then 10s etc... to 100,000,000s")]
		public Text[] scoreDigits;

		/// <summary>
		/// Score digit separators, start at 1,000s, then 1,000,000s
		/// </summary>
		[Tooltip("Score digit separators, start at 1,000s, then 1,000,000s")]
		public Text[] scoreDigitThousandSeparators;

		/// <summary>
		/// Text item that displays the Players username
		/// </summary>
		[Tooltip("Text item that displays the Players username")]
		public Text footerUsernameText;

		/// <summary>
		/// Text item that displays the Track's name
		/// </summary>
		[Tooltip("Text item that displays the Track's name")]
		public Text trackName;

		/// <summary>
		/// Text item that displays the Artist's name
		/// </summary>
		[Tooltip("Text item that displays the Artist's name")]
		public Text artistName;

		/// <summary>
		/// Text item that displays the current difficulty mode
		/// </summary>
		[Tooltip("Text item that displays the current difficulty mode")]
		public Text difficultyMode;

		/// <summary>
		/// Image representing the current difficulty mode's star
		/// </summary>
		[Tooltip("Image representing the current difficulty mode's star")]
		public Image difficultyStar;

		/// <summary>
		/// Text item that displays the total stars earned by the player
		/// </summary>
		[Tooltip("Text item that displays the total stars earned by the player")]
		public Text starCount;

		/// <summary>
		/// The number of secrets found in this playthrough
		/// </summary>
		[Tooltip("The number of secrets found in this playthrough")]
		public Text secretCount;

		/// <summary>
		/// Text for 'Filter: xxxxx'
		/// </summary>
		[Tooltip("Text for 'Filter: xxxxx'")]
		public Text filterText;

		/// <summary>
		/// Ribbon Accuracy Figure
		/// </summary>
		[Tooltip("Ribbon Accuracy Figure")]
		public Text ribbonAccuracy;

		/// <summary>
		/// Enemies Destroyed Tally
		/// </summary>
		[Tooltip("Enemies Destroyed Tally")]
		public Text enemiesDestroyed;

		/// <summary>
		/// Leaderboard display script, so that object can be disabled in demo modes
		/// </summary>
		[Tooltip("Leaderboard display script, so that object can be disabled in demo modes")]
		public LeaderboardDisplay theLeaderboardDisplay;

		/// <summary>
		/// Leaderboard options panel, so that object can be disabled in demo modes
		/// </summary>
		[Tooltip("Leaderboard options panel, so that object can be disabled in demo modes")]
		public GameObject theLeaderboardOptions;

		/// <summary>
		/// Off by default, this object is enabled if in demo mode.
		/// </summary>
		[Tooltip("Off by default, this object is enabled if in demo mode.")]
		public GameObject theDemoPanel;

		/// <summary>
		/// Digit barrel rolling click
		/// </summary>
		[Header("Audio slots")]
		[Tooltip("Digit barrel rolling click")]
		public AudioSource digitBarrelClickSound;

		/// <summary>
		/// Digit locks in place sound
		/// </summary>
		[Tooltip("Digit locks in place sound")]
		public AudioSource digitLocksInPlaceSound;

		/// <summary>
		/// Empty digit locks in place sound
		/// </summary>
		[Tooltip("Empty digit locks in place sound")]
		public AudioSource digitBarrelEmptiedSound;

		/// <summary>
		/// Set this to greater than -1 (which means use player's own score) to apply this as the score (useful for testing the scoring animation
		/// </summary>
		[Header("Layout and timing parameters")]
		[Tooltip("Set this to greater than -1 (which means use player's own score) to apply this as the score (useful for testing the scoring animation")]
		public int dummyScore = -1;

		/// <summary>
		/// Delay before score animation
		/// </summary>
		[Tooltip("Delay before score animation")]
		public float delayBeforeAnimation = 3.0f;

		/// <summary>
		/// Spacing between vertical digits
		/// </summary>
		[Tooltip("Spacing between vertical digits")]
		public float digitLineSpacing = 0.6f;

		/// <summary>
		/// Digit vertical scroll speed in pixels/s
		/// </summary>
		[Tooltip("Digit vertical scroll speed in pixels/s")]
		public float digitScrollSpeedPPS = 800.0f;

		/// <summary>
		/// Digits that are part of the score, scroll for this many seconds before locking
		/// </summary>
		[Tooltip("Digits that are part of the score, scroll for this many seconds before locking")]
		public float lockingTimeActive = 0.5f;

		/// <summary>
		/// Digits that are not part of the score, scroll for this many seconds before either vanishing or becoming light grey zeros.
		/// </summary>
		[Tooltip("Digits that are not part of the score, scroll for this many seconds before either vanishing or becoming light grey zeros.")]
		public float lockingTimeInactive = 0.25f;

		/// <summary>
		/// Cached child display, looked up again each frame while null, so a leaderboard enabled
		/// after Start is still found; stays null in demo mode until then.
		/// </summary>
		private LeaderboardDisplay leaderboardDisplay;

		// Private data:
		Text[] scoreDigitsAbove;
		/// <summary>
		/// Rolling-barrel copies of each scoreDigits entry, one line below and two lines below;
		/// with scoreDigitsAbove they form a four-line wheel per digit.
		/// </summary>
		Text[] scoreDigitsBelow;
		Text[] scoreDigitsBelowTwo;
		/// <summary>
		/// Resting local position of each real digit; a digit is put back here when it locks.
		/// </summary>
		Vector3[] scoreDigitOffsets;
		/// <summary>
		/// Accumulated scroll per digit in pixels; it only grows, and Mathf.Repeat folds it into
		/// one line height.
		/// </summary>
		float[] offsetY;
		/// <summary>
		/// Scroll value from the previous frame; a drop below it means the wheel wrapped one full
		/// line.
		/// </summary>
		float[] lastScroll;
		float activationTimer;
		/// <summary>
		/// Count of digits that show real score figures; wheels at or above this index lock empty
		/// and hide.
		/// </summary>
		int numDigits = 1;
		/// <summary>
		/// Index of the next wheel to lock; every wheel below it locks on its next wrap. Starts at
		/// -1 so no wheel locks before the first tick.
		/// </summary>
		int lockDigit = -1;
		/// <summary>
		/// Seconds left until lockDigit moves on. The first step happens once this 1.0 runs out.
		/// </summary>
		float lockCounter = 1.0f;
		int finalScore;
		/// <summary>
		/// Fixed at 9 wheels. The loops below also run 0..8, so scoreDigits must hold at least 9
		/// entries.
		/// </summary>
		bool[] digitsLocked;
		Leaderboard.Filter currentFilter;

		// Timeout to display trophies if no information is returned within
		// a reasonable time limit
		float switchToManualTimer;

		/// <summary>
		/// Set the behaviour of this script to disable some elements if in demo mode
		/// </summary>
		void SetDemoMode()
		{
			if (theLeaderboardDisplay != null)
			{
				theLeaderboardDisplay.gameObject.SetActive(false);
			}

			if (theLeaderboardOptions != null)
			{
				theLeaderboardOptions.SetActive(false);
			}

			if (theDemoPanel != null)
			{
				theDemoPanel.SetActive(true);
			}
		}

		/// <summary>
		/// Called when gameObject is activated (once/each time canvas is shown)
		/// </summary>
		public override void OnEnable()
		{
			base.OnEnable();

			Platform.RumbleOff();

			currentFilter = Leaderboard.Filter.global;

			// A paused track stops gameplay audio under the results screen.
			GameTrack gameTrack = GameTrack.Get();
			if (gameTrack != null)
			{
				gameTrack.PauseTrack(true);
			}

			Platform.SetCurrentPhase(GamePhase.resultsScreen);
			Platform.SetMenuPhase(GamePhase.trackSelect);

			// Make sure the score is updated by this point
			Platform.UpdateTrophyInformation();

			// Chillout runs never write high scores.
			if (Platform.GetCurrentDifficulty() != GameDifficulty.chilloutDifficulty)
			{
				// Update high scores (note does nothing if in demo)
				Platform.UpdateScore(playerMovement.GetScore(),
					Platform.RibbonAverageAccuracyPercentage,
					playerMovement.GetStars());
			}

			// Counts down in Update. The roll-up starts once it reaches zero.
			activationTimer = delayBeforeAnimation;
			// Only the roll-up uses this. It is also used for numDigits, which may end up lower
			// than the full score length.
			finalScore = playerMovement.GetScore();
			numDigits = 1;

			// Work out how many digits to target for counting up, allowing for feedback on game function.
			// Note that this deliberately overrides the earlier settings.
			// (Which otherwise say: numDigits = max(1, finalScore.ToString().Length)
			// This is because we don't want the score to grind up a lot of digits needlessly.
			if (finalScore > 99999999)
			{
				// Example: a score of 123456789 is above 99999999, so all 9 wheels show figures. A
				// score of 0 keeps numDigits at 1 and shows a single "0".
				numDigits = 9;
			}
			else if (finalScore > 9999999)
			{
				numDigits = 8;
			}
			else if (finalScore > 999999)
			{
				numDigits = 7;
			}
			else if (finalScore > 99999)
			{
				numDigits = 6;
			}
			else if (finalScore > 9999)
			{
				numDigits = 5;
			}
			else if (finalScore > 999)
			{
				numDigits = 4;
			}
			else if (finalScore > 99)
			{
				numDigits = 3;
			}
			else if (finalScore > 9)
			{
				numDigits = 2;
			}
		}

		/// <summary>
		/// Creates track score animation digits and sets sound effects.
		/// Unity API - The Start function is called by Unity on the second frame of object life.
		/// </summary>
		public override void Start()
		{
			base.Start();

			// Zero means no timeout runs until Update sets one after the roll-up.
			switchToManualTimer = 0;

			// Create objects to animate digits:
			scoreDigitsAbove = new Text[scoreDigits.Length];
			scoreDigitsBelow = new Text[scoreDigits.Length];
			scoreDigitsBelowTwo = new Text[scoreDigits.Length];
			scoreDigitOffsets = new Vector3[scoreDigits.Length];
			offsetY = new float[scoreDigits.Length];
			lastScroll = new float[scoreDigits.Length];
			// Sized for nine wheels no matter how long scoreDigits is.
			digitsLocked = new bool[9];
			for (int digit = 0; digit < scoreDigits.Length; digit++)
			{
				// Above
				scoreDigitsAbove[digit] = Instantiate(scoreDigits[digit]);
				scoreDigitsAbove[digit].transform.SetParent(scoreDigits[digit].transform.parent);
				scoreDigitsAbove[digit].transform.localScale = Vector3.one;
				scoreDigitsAbove[digit].rectTransform.offsetMax = Vector3.zero;
				scoreDigitsAbove[digit].rectTransform.offsetMin = Vector3.zero;
				scoreDigitOffsets[digit] = scoreDigits[digit].rectTransform.localPosition;
				// The above copy sits 0.6 of a digit height up, matching the default
				// digitLineSpacing. Changing one without the other leaves gaps in the wheel.
				scoreDigitsAbove[digit].rectTransform.localPosition += Vector3.up * scoreDigits[digit].rectTransform.rect.height * 0.6f;
				Vector3 pos = scoreDigitsAbove[digit].transform.localPosition;
				pos.z = 0;
				scoreDigitsAbove[digit].transform.localPosition = pos;
				scoreDigitsAbove[digit].name = scoreDigits[digit].name + " ABOVE";
				// Random.Range with ints excludes the upper bound, so filler digits run 0 to 8 and
				// never 9.
				scoreDigitsAbove[digit].text = Random.Range(0, 9).ToString();
				// Below
				scoreDigitsBelow[digit] = Instantiate(scoreDigits[digit]);
				scoreDigitsBelow[digit].transform.SetParent(scoreDigits[digit].transform.parent);
				scoreDigitsBelow[digit].transform.localScale = Vector3.one;
				scoreDigitsBelow[digit].rectTransform.offsetMax = Vector3.zero;
				scoreDigitsBelow[digit].rectTransform.offsetMin = Vector3.zero;
				scoreDigitsBelow[digit].rectTransform.localPosition += Vector3.down * scoreDigits[digit].rectTransform.rect.height * 0.6f;
				pos = scoreDigitsBelow[digit].transform.localPosition;
				pos.z = 0;
				scoreDigitsBelow[digit].transform.localPosition = pos;
				scoreDigitsBelow[digit].text = Random.Range(0, 9).ToString();
				scoreDigitsBelow[digit].name = scoreDigits[digit].name + " BELOW";
				// Below Two
				scoreDigitsBelowTwo[digit] = Instantiate(scoreDigits[digit]);
				scoreDigitsBelowTwo[digit].transform.SetParent(scoreDigits[digit].transform.parent);
				scoreDigitsBelowTwo[digit].transform.localScale = Vector3.one;
				scoreDigitsBelowTwo[digit].rectTransform.offsetMax = Vector3.zero;
				scoreDigitsBelowTwo[digit].rectTransform.offsetMin = Vector3.zero;
				// Two line heights below the real digit, so the wheel has four lines.
				scoreDigitsBelowTwo[digit].rectTransform.localPosition += Vector3.down * scoreDigits[digit].rectTransform.rect.height * 0.6f * 2.0f;
				pos = scoreDigitsBelowTwo[digit].transform.localPosition;
				pos.z = 0;
				scoreDigitsBelowTwo[digit].transform.localPosition = pos;
				scoreDigitsBelowTwo[digit].text = Random.Range(0, 9).ToString();
				scoreDigitsBelowTwo[digit].name = scoreDigits[digit].name + " BELOW TWO";
			}
			// Digits stay hidden during delayBeforeAnimation. Update shows them once the timer
			// reaches zero.
			HideAllDigits();

			if (Platform.IsDemoMode() == true)
			{
				SetDemoMode();

				// Demo mode starts with no leaderboard reference. Update still searches for one
				// later.
				leaderboardDisplay = null;
			}
			else
			{
				leaderboardDisplay = GetComponentInChildren<LeaderboardDisplay>();
			}

			if ( Platform.AreTherePendingTrophyAwards() == true )
			{
				// While trophies are still waiting to be awarded, input stays off until Update
				// turns it back on.
				TurnOffMenuInputs();
			}
		}

		/// <summary>
		/// See if we need to launch the credits after, return true if launched credits
		/// </summary>
		/// <returns></returns>
		private bool CheckAndTriggerCreditsIfNeeded()
		{
			bool returner = false;

			// Reaching the end screen by finishing track 8 shows the credits once, and never in
			// demo mode.
			if ( ( Platform.GetCurrentTrackID() == 8 ) &&
			     ( !Platform.IsDemoMode() ) &&
			     ( !Platform.HaveCreditsBeenShownAtEnd() ) )
			{
				Platform.SetMenuPhase( GamePhase.credits );
				Platform.CreditsShownAtEnd();
				this.SelectScene( Platform.GetFrontendSceneName() );
				returner = true;
			}

			return returner;
		}


		public void RespondToQuitRequest()
		{
			// Pending trophies block leaving the screen. If credits start, they take the place of
			// the normal destination.
			if ( !Platform.AreTherePendingTrophyAwards() && !CheckAndTriggerCreditsIfNeeded() )
			{
				if ( Platform.IsDemoMode() == true )
				{
					Platform.SetMenuPhase( GamePhase.trackSelect );
				}
				else
				{
					Platform.SetMenuPhase( GamePhase.mainMenu );
				}

				// Select scene to use next time around
				this.SelectScene( Platform.GetFrontendSceneName() );
			}
		}

		/// <summary>
		/// Progress on to the next menu
		/// </summary>
		public void RespondToContinueRequest()
		{
			// This uses the same rule as quitting: pending trophies block it, and credits take
			// priority.
			if ( !Platform.AreTherePendingTrophyAwards() && !CheckAndTriggerCreditsIfNeeded() )
			{
				Platform.SetMenuPhase( GamePhase.trackSelect );

				// Select scene to use next time around
				this.SelectScene( Platform.GetFrontendSceneName() );
			}
		}

		/// <summary>
		/// Scrolls a digit that s in play in score animation.
		/// </summary>
		/// <param name="digit">digit number, starting from 0.</param>
		/// <param name="lockingDigit">locking digit = current digit that s supposed to lock next, if less then digit will lock.</param>
		/// <param name="numDigits">number of digits out of 9 that are used for the count animation</param>
		/// <param name="offset">offset digit by a set amount to make wheels spin at different rates.</param>
		/// <param name="trueDigit">the target score digit the wheel will lock onto</param>
		/// <returns>false</returns>
		private bool ScrollDigit(int digit, int lockingDigit, int numDigits, float offset, string trueDigit)
		{
			bool result = false;

			// Locked wheels keep no state: they don't scroll, make no sound and don't move.
			if (digitsLocked[digit] == false)
			{
				// Calculate scroll speed relative to a 1080 pixel high screen
				offsetY[digit] += Time.deltaTime * digitScrollSpeedPPS * Screen.height / 1080f;
				float lineHeight = scoreDigits[digit].rectTransform.rect.height * digitLineSpacing; // Hard set for screen size
				float newScroll = Mathf.Repeat(offsetY[digit] + offset, lineHeight);
				// A wrap shifts the texts up one line and marks the moment the wheel can lock.
				if (newScroll < lastScroll[digit])
				{
					// Only wheel 8 plays the click, so one sound plays rather than nine.
					if (digit == 8 && digitBarrelClickSound != null)
					{
						digitBarrelClickSound.Play();
					}
					scoreDigitsAbove[digit].text = scoreDigits[digit].text;
					scoreDigits[digit].text = scoreDigitsBelow[digit].text;
					scoreDigitsBelow[digit].text = scoreDigitsBelowTwo[digit].text;
					// Wheels lock only at a wrap, so the locked digit never stops partway through
					// its scroll.
					if (digit < lockingDigit)
					{
						digitsLocked[digit] = true;
						// Remove unwanted digits
						scoreDigitsAbove[digit].enabled = false;
						scoreDigitsBelow[digit].enabled = false;
						scoreDigitsBelowTwo[digit].enabled = false;
						//
						// Handle setting of digits we're locking
						//
						if (digit >= numDigits)
						{
							// Don't show this digit at all
							scoreDigits[digit].enabled = false;
							// Don't show any irrelevant separators (i.e. 100's 000's if the score's not that high)
							if (digit == 3)
							{
								scoreDigitThousandSeparators[0].enabled = false;
							}
							else if (digit == 6)
							{
								scoreDigitThousandSeparators[1].enabled = false;
							}
							// We need to indicate we've reach the "FIGURE" limit, and set the wheel to "empty" (which will be empty apart from a nice strip above and below to indicate supported overflow.
							if (digitBarrelEmptiedSound != null)
							{
								digitBarrelEmptiedSound.Play();
							}
						}
						else
						{
							// Lock real value
							scoreDigits[digit].text = trueDigit;
							if (digitLocksInPlaceSound != null)
							{
								digitLocksInPlaceSound.Play();
							}
						}
						scoreDigits[digit].rectTransform.localPosition = scoreDigitOffsets[digit];
					}
					else
					{
						scoreDigitsBelowTwo[digit].text = Random.Range(0, 9).ToString();
					}
				}
				// Only wheels still spinning move. A wheel locked this frame keeps the resting
				// position set above.
				if (digit >= lockingDigit)
				{
					scoreDigitsAbove[digit].rectTransform.localPosition = scoreDigitOffsets[digit] + Vector3.up * (lineHeight + newScroll);
					scoreDigits[digit].rectTransform.localPosition = scoreDigitOffsets[digit] + Vector3.up * newScroll;
					scoreDigitsBelow[digit].rectTransform.localPosition = scoreDigitOffsets[digit] + Vector3.down * (lineHeight - newScroll);
					scoreDigitsBelowTwo[digit].rectTransform.localPosition = scoreDigitOffsets[digit] + Vector3.down * (lineHeight * 2 - newScroll);
				}
				lastScroll[digit] = newScroll;
			}

			return result;
		}

		/// <summary>
		/// Hides the digits above the current digit being used in the animation to count up to the score
		/// </summary>
		void HideDigitsAbove(int hideAbove)
		{
			for (int digit = hideAbove; digit < 9; digit++)
			{
				scoreDigitsAbove[digit].enabled = false;
				scoreDigits[digit].enabled = false;
				scoreDigitsBelow[digit].enabled = false;
				scoreDigitsBelowTwo[digit].enabled = false;
			}

			// hideAbove below 7 hides the millions separator, and below 4 it also hides the
			// thousands one. Example: hideAbove 5 keeps only the thousands separator.
			if (hideAbove < 7)
			{
				scoreDigitThousandSeparators[1].enabled = false;

				// add a new thousand separator condition for 10 and 100's of thousands
				if (hideAbove < 4)
				{
					scoreDigitThousandSeparators[0].enabled = false;
				}
			}
		}

		/// <summary>
		/// Parameterised way of hiding and showing the animated digits.
		/// </summary>
		/// <param name="visible">Pass in a true/false flag, to use with the iTween scaling animation.</param>
		void SetDigitsVisibility(bool visible)
		{
			for (int digit = 0; digit < 9; digit++)
			{
				scoreDigitsAbove[digit].enabled = visible;
				scoreDigits[digit].enabled = visible;
				scoreDigitsBelow[digit].enabled = visible;
				scoreDigitsBelowTwo[digit].enabled = visible;
			}
			scoreDigitThousandSeparators[0].enabled = visible;
			scoreDigitThousandSeparators[1].enabled = visible;
		}

		/// <summary>
		/// Hides all the animation digits
		/// </summary>
		void HideAllDigits()
		{
			SetDigitsVisibility(false);
		}

		/// <summary>
		/// Makes all the animation digits visible - keeping the setup of which digits we're counting up to (and thus which ones we're hiding again).
		/// </summary>
		void ShowAllDigits()
		{
			SetDigitsVisibility(true);
		}

		/// <summary>
		/// Advances the count animation, locking digits in sequence.
		/// </summary>
		void AnimateDigits()
		{
			// decrement digit lock counter
			lockCounter -= Time.deltaTime;

			// Handle digit locking in sequence
			if (lockCounter < 0.0f)
			{
				// Wheels past numDigits lock faster, so blank wheels don't slow the roll-up.
				lockCounter += (lockDigit + 1 >= numDigits) ? lockingTimeInactive : lockingTimeActive;
				lockDigit++;
			}

			string scoreString = finalScore.ToString();

			for (int digit = 0; digit < 9; digit++)
			{
				// digit 0 is the ones place. Wheels past the score length read index 0. Example:
				// for score 42, wheel 5 gets '4', but it locks blank because digit >= numDigits.
				char digitChar = scoreString[Mathf.Max(0, scoreString.Length - (1 + digit))];
				// The 37 px per wheel phase makes each wheel wrap at a different time, so wheels
				// lock in an uneven order.
				ScrollDigit(digit, lockDigit, numDigits, digit * 37, digitChar.ToString());
			}
		}

		/// <summary>
		/// Unity update loop - used to animate the score animation
		/// </summary>
		public override void Update()
		{
			base.Update();

			// Ensure this is the state, might have been overridden for pause state
			if ( Platform.GetCurrentPhase() != GamePhase.resultsScreen )
			{
				Platform.SetCurrentPhase(GamePhase.resultsScreen);
			}

			// If this wasn't found in Start, look again since we may have re-enabled
			// a leaderboard since then
			if ( leaderboardDisplay == null )
			{
				leaderboardDisplay = GetComponentInChildren<LeaderboardDisplay>();
			}

			if ( leaderboardDisplay != null )
			{
				leaderboardDisplay.SetTrackID( Platform.GetCurrentTrackID() );
			}

			// Update stars, number of stars, grey out the odd unwanted ones, display relevant star image
			Sprite starType = Platform.GetStarType( Platform.GetCurrentDifficulty() );
			for (int i = 0; i < 5; i++ )
			{
				trackStars[ i ].sprite = starType;
			}
			int numStars = playerMovement.GetStars();
			// Each check turns stars off and never back on. A count of 0 or 1 hides the first two
			// stars as well.
			if ( numStars < 5 )
			{
				trackStars[ 4 ].enabled = false;
			}
			if ( numStars < 4 )
			{
				trackStars[ 3 ].enabled = false;
			}
			if ( numStars < 3 )
			{
				trackStars[ 2 ].enabled = false;
			}
			if ( numStars < 2 )
			{
				trackStars[ 1 ].enabled = false;
				trackStars[ 0 ].enabled = false;
			}

			// Timer to start animation after delayBeforeAnimation seconds has passed since OnEnable call
			float preUpdateActivationTimer = activationTimer;
			// Clamped at -1 so it stops going down. Any value <= 0 means the animation has
			// started.
			activationTimer = Mathf.Max(-1.0f, activationTimer - Time.deltaTime);

			if (activationTimer <= 0.0f)
			{
				// Animation is only done after a set time limit has finished, but rest of the Update call is called even if max digits has been exceeded.
				if ( lockDigit < 10 ) // Digit 1 is units
				{
					// This is true only on the frame the timer goes from positive to zero or
					// below.
					if( preUpdateActivationTimer > 0.0f )
					{
						// Just turned on, unhide the scromable layer digits
						ShowAllDigits();

						// Prevent this from being accessed again
						preUpdateActivationTimer = -1.0f;
					}

					//
					// Animation of numbers
					//
					AnimateDigits();
				}
				else
				{
					//
					// Animation has stopped, so show trophies, or a cursor make the screen interactive
					//

					// Make sure that the trophy information is latest
					if ( Platform.IsTrophyInformationReady() == true )
					{
						if ( Platform.AreTherePendingTrophyAwards() == true )
						{
							// This will turn off in a special way
							switchToManualTimer = -1.0f;

							// Call this to trigger the trophy animation
							Platform.AwardNextTrophy();
						}
						else
						{
							ZenraVik.Platform.Log("COMPLETED...");

							// We only do a timeout when there are no trophies to display
							if ( switchToManualTimer < 0.0f )
							{
								switchToManualTimer = manualOverrideTimeout;
							}
						}

						// Note: this will switch it on, as all trophies have been shown, or no trophies to show
						if ( !Platform.AreTrophiesBeingDisplayed() )
						{
							TurnOnMenuInputs();
						}
					}
					else
					{
						// Until trophy information is ready, the timeout keeps resetting to the
						// full 15 seconds. It only counts down once information is ready.
						switchToManualTimer = manualOverrideTimeout;
					}

					// See if timeout has expired, definately switch it on
					if ( switchToManualTimer > 0.0f )
					{
						switchToManualTimer -= Time.deltaTime;

						if ( switchToManualTimer < 0.0f )
						{
							switchToManualTimer = 0.0f;

							TurnOnMenuInputs();
						}
					}

				}

			}

			// Update track name text box each frame:
			if (trackName != null)
			{
				trackName.text = Platform.GetCurrentTrackName();
			}

			// Update artist name text box each frame:
			if (artistName != null)
			{
				artistName.text = Platform.GetCurrentArtistName();
			}

			// Update difficulty name text box each frame:
			if (difficultyMode != null)
			{
				difficultyMode.text = Platform.GetCurrentDifficultyName();
			}

			// Update difficulty star image each frame:
			if (difficultyStar != null)
			{
				difficultyStar.sprite = Platform.GetCurrentStarType();
			}

			// Update total stars each frame:
			if (starCount != null)
			{
				starCount.text = Platform.GetTotalStarsForDifficulty(Platform.GetCurrentDifficulty()).ToString();
			}

			if (secretCount != null)
			{
				if (Platform.IsCurrentTrackDLC())
				{
					secretCount.text = string.Format("{0}/{1}", Platform.DLCSecretsDestroyed, Platform.DLCSecretsEncountered);
				}
				else
				{
					secretCount.text = string.Format("{0}/{1}", Platform.SecretsDestroyed_, Platform.SecretsEncountered_);
				}
			}

			// Update player's username text box each frame:
			if (footerUsernameText != null)
			{
				footerUsernameText.text = Platform.GetPlayer1User().GetName();
			}

			if (ribbonAccuracy != null)
			{
				ribbonAccuracy.text = Platform.RibbonAverageAccuracyPercentage.ToString() + "%";
			}

			if (enemiesDestroyed != null)
			{
				enemiesDestroyed.text = string.Format("{0} / {1}", Platform.EnemiesDestroyed, Platform.EnemiesEncountered);
			}

			Controller ctrl = Platform.GetPlayer1Controller();
			if (ctrl != null)
			{
				if ( ctrl.SwitchSettingReleased )
				{
					// The switch button moves between global and friends. Each press changes the
					// filter once.
					if ( currentFilter == Leaderboard.Filter.global )
					{
						currentFilter = Leaderboard.Filter.friends;
					}
					else
					{
						currentFilter = Leaderboard.Filter.global;
					}
				}

				if ( ctrl.SpecialOptionPressed && leaderboardDisplay != null )
				{
					leaderboardDisplay.ShowUserInfo();
				}
			}

			if ( filterText != null )
			{
				filterText.text = Platform.GetLeaderboardFilterString(currentFilter);
			}

			if ( leaderboardDisplay != null )
			{
				leaderboardDisplay.SetTrackFilter(currentFilter);
			}
		}
	}
}
