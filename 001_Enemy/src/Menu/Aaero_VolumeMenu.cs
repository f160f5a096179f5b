/*
 * Lets the player set a master volume level from 0 to 10 and shows it with the player's name and
 * star totals in the footer. Each frame the screen keeps the phase at settingsMenu, redraws the
 * slider and text from the platform's volume values, and, while the volume button is selected,
 * turns D-pad or stick left and right into steps down or up. The volume is saved each time the
 * menu is disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using ZenraVik;

namespace Menu
{

	public class Aaero_VolumeMenu : BaseMenu
	{
		public Text 	volumeValue;
		
		[Header("Footer items")]
		[Tooltip("Username of player currently signed in")]
		public Text 	footerUsernameText;
		[Tooltip("Difficulty star image for footer")]
		public Image 	footerDifficultyStarImage;
		[Tooltip("Stars totals for user field")]
		public Text 	footerStarsTotalText;
		
		public GameObject volumeButton;
		
		private Aaero_ScrollBar volumeScroller;
		private EventSystem	eventSystem;
		private float 		leftPressed;
		private float 		rightPressed;
		
		/// <summary>
		/// Maps the 0-10 level to a percentage: level 7 gives 100 * 0.7 = 70.
		/// </summary>
		void    SetSlider(int currentVolume)
		{
			if( volumeScroller != null )
				volumeScroller.SetPercentage(100.0f * (currentVolume / 10.0f));
		}

		public override void OnEnable()
		{
			base.OnEnable();
			
			// Grab any dials/scrollbars to reflect original level...
			volumeScroller = GetComponentInChildren<Aaero_ScrollBar>();
			
			// Set current phase
			ZenraVik.Platform.SetCurrentPhase(ZenraVik.GamePhase.settingsMenu);			
		}
		
		public void OnDisable()
		{
			// Save any changed preference value
			ZenraVik.Platform.SaveVolume();
		}

		#region EVENT Response
		
		public void StartAnotherMenu(BaseMenu otherMenu)
		{
			StartNewMenu(otherMenu);
		}
		
		/// <summary>
		/// Stops at 10; a press at the top changes nothing.
		/// </summary>
		public void	VolumeUp()
		{
			int currentVolume = Platform.CurrentMasterVolumeLevel;
			if (currentVolume < 10)
			{
				++currentVolume;
				SetVolume(currentVolume);
			}
		}
		
		/// <summary>
		/// Stops at 0, the floor matching VolumeUp's ceiling.
		/// </summary>
		public void	VolumeDown()
		{
			int currentVolume = Platform.CurrentMasterVolumeLevel;
			if (currentVolume > 0)
			{
				--currentVolume;
				SetVolume(currentVolume);
			}
		}
		
		#endregion

		/// <summary>
		/// Writes one level to all three platform volume values; the label shows DesiredVolumeLevel
		/// and the slider reads CurrentMasterVolumeLevel.
		/// </summary>
		public void SetVolume(int level)
		{
			ZenraVik.Platform.SetDesiredVolumeLevel(level);
			ZenraVik.Platform.SetCurrentMasterVolumeLevel(level);
			ZenraVik.Platform.SetShadowVolume(level);
		}
		
		#region Internal
		private void UpdateDetails()
		{
			if( volumeValue != null )
				volumeValue.text = string.Format("{0}",ZenraVik.Platform.DesiredVolumeLevel);

			// Update footer...
			if( footerUsernameText != null )
				footerUsernameText.text = ZenraVik.Platform.GetPlayer1User().GetName();
				
			GameDifficulty difficulty = ZenraVik.Platform.GetCurrentDifficulty();
				
			// Set current difficulty star image
			if(footerDifficultyStarImage != null)
				footerDifficultyStarImage.sprite = ZenraVik.Platform.GetStarType(difficulty);
			
			// Set star totals
			if( footerStarsTotalText != null )
			{
				// Chillout difficulty shows no total; otherwise each track is worth 5 stars, so 12
				// tracks gives "earned / 60".
				if (difficulty != GameDifficulty.chilloutDifficulty)
				{
					int starsEarned = ZenraVik.Platform.GetTotalStarsForDifficulty(difficulty);
					int totalStars = 5 * ZenraVik.Platform.GetTotalAllTracks();
					footerStarsTotalText.text = starsEarned.ToString() + " / " + totalStars.ToString();
				}
				else
					footerStarsTotalText.text = string.Empty;
			}
		}
		#endregion
		
		public override void Start ()
		{
			base.Start();
			
			eventSystem = transform.root.GetComponentInChildren<EventSystem>();
		}
		
		// Update is called once per frame
		public override void Update () 
		{
			base.Update();
			
			if( ZenraVik.Platform.GetCurrentPhase() != ZenraVik.GamePhase.settingsMenu )
				ZenraVik.Platform.SetCurrentPhase(ZenraVik.GamePhase.settingsMenu);
			
			if( eventSystem != null && eventSystem.currentSelectedGameObject == volumeButton )
			{
				ZenraVik.Controller controller = ZenraVik.Platform.GetPlayer1Controller();
				if( controller != null )
				{
					// Stick input counts only beyond half deflection, so small drift does not step
					// the volume.
					if( controller.DPadLeft || controller.LeftStick_RAW.x < -0.5f )
					{
						// A fresh press steps at once and starts a 0.2 second timer; holding steps
						// again each time the timer runs out, and releasing clears it so the next
						// press acts at once.
						if( leftPressed < 0.001f )
						{
							VolumeDown();
							leftPressed = 0.2f;
						}
					}
					else
						leftPressed = 0;
					
					if( controller.DPadRight || controller.LeftStick_RAW.x > 0.5f )
					{
						if( rightPressed < 0.001f )
						{	
							VolumeUp();
							rightPressed = 0.2f;
						}
					}
					else
						rightPressed = 0;
					// Timers count down after the checks, so a step never happens twice in one
					// frame.
					leftPressed = Mathf.Max(0, leftPressed - Time.deltaTime);
					rightPressed = Mathf.Max(0, rightPressed - Time.deltaTime);
				}
			}
			
			SetSlider(ZenraVik.Platform.CurrentMasterVolumeLevel);
			
			UpdateDetails();
		}
	}
}
