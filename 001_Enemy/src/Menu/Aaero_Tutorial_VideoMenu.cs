using UnityEngine;
using UnityEngine.UI;

namespace Menu
{
	/// <summary>
	/// Plays the tutorial intro video with timed subtitles; the special option skips it, switch
	/// setting restarts it and the menu button pauses it behind the pause menu.
	/// </summary>
	[System.Serializable]
	public class Aaero_Tutorial_VideoMenu : BaseMenu
	{
		private ZenraVik.MoviePlayback theMovie;
		
		[Tooltip("This name is prefixed internally by 'StreamingAssets/'")]
		public string movieFileName = "theMovie.mp4";
		
		[Tooltip("Menu that is presented once the video completes or is skipped")]
		public BaseMenu	onVideoEnding;
		[Tooltip("Should the video ending simply load next scene?")]
		public string	optionalNextSceneOnVideoEnd;
		
		[Tooltip("Pause menu to use when menu button pressed")]
		public BaseMenu	pauseMenu;
		
		[Tooltip("Menu with options to return to main menu etc...")]
		public BaseMenu	onMenuOption;
		
		[Header("PS4 Settings...")]
		
		public GameObject nonPS4VideoQuad;
		public GameObject PS4VideoQuad;
		
		[System.Serializable]
		public class Subtitle
		{
			public float	triggerTime;
			public string	theString = "<text>";
			/// <summary>
			/// Any value below 0.001 is treated as 1 second.
			/// </summary>
			[Tooltip("0 implies default of 1 second")]
			public float	duration = 1;
		}
		
		[Header("Subtitles system")]
		
		[Tooltip("Checking this treats the strings as language IDs for localisation")]
		public bool		treatAsStringIDs = false;
		
		public Subtitle[] subtitles;
		
		[Tooltip("Text object to receive the subtitles...")]
		public Text		theSubtitleText;
		
		// Have we initialised moview and it requires a 'play' command when everything is ready
		private bool	hasRequestedPlay = false;		
		/// <summary>
		/// Index of the next subtitle not yet expired; it only ever moves forward, so subtitles
		/// must be sorted by triggerTime.
		/// </summary>
		private int		indexIntoSubtitles;
		
		#region Interface implementation
		public override void OnEnable()
		{
			base.OnEnable();
			
			if( ZenraVik.Platform.GetCurrentPhase() != ZenraVik.GamePhase.tutorial_introVideo )
				ZenraVik.Platform.SetCurrentPhase(ZenraVik.GamePhase.tutorial_introVideo);
			
			// Just ensure we're switched on...
			if( nonPS4VideoQuad != null && PS4VideoQuad != null )
			{
				nonPS4VideoQuad.SetActive(true);
				PS4VideoQuad.SetActive(false);
			}
			
			// Create the moview to endure on this canvas
			hasRequestedPlay = false;
			theMovie = GetComponentInChildren<ZenraVik.MoviePlayback>();
			// Play is delayed until the movie reports Initialised, which Update checks each frame.
			theMovie.Initialise(movieFileName);
			
		}
		#endregion

		public float GetVideoTimeInSeconds()
		{
			float videoTimeInSeconds = 0;
			
			if( theMovie != null && ! theMovie.HasFinished())
				videoTimeInSeconds = theMovie.GetPlaybackTime();
			
			return videoTimeInSeconds;
		}
		
		private void HandleEndingOfVideo()
		{
			if( optionalNextSceneOnVideoEnd != null && optionalNextSceneOnVideoEnd.Length > 0)
				SelectScene(optionalNextSceneOnVideoEnd);
			else
				StartNewMenu(onVideoEnding);
		}
		
		private void UpdateSubtitles(float time)
		{
			// Check any pending subtitles are on the specified time...
			if( theSubtitleText != null && subtitles != null && subtitles.Length > indexIntoSubtitles )
			{
				string currentSubtitle = string.Empty;
				
				Subtitle nextSub = subtitles[indexIntoSubtitles];
				
				// A subtitle shows while time is past triggerTime and not past triggerTime plus
				// duration; e.g. trigger 3, duration 2 shows from just after 3 up to 5.
				float startTest = time - nextSub.triggerTime;	// Would be negative asuch if not applicable...
				float endTest = startTest - (( nextSub.duration < 0.001f) ? 1 : nextSub.duration); // Default to 1 second if not specific
				
				// Info we need to display this substring item
				if( startTest > 0 && endTest <= 0 )
				{
					if( treatAsStringIDs )
						currentSubtitle = ZenraVik.Platform.GetTranslation(nextSub.theString);
					else
						currentSubtitle = nextSub.theString;
					theSubtitleText.text = currentSubtitle;
				}
				else if( endTest > 0 )
					indexIntoSubtitles++;
				
				// Just ensure that either show the item or the whole string is blank...
				theSubtitleText.text = currentSubtitle;
			}
		}
		
		// Update is called once per frame
		public override void Update () 
		{
			// Keep calling down the line
			base.Update();			
			
			// Track subtitles based on video frame count (if available)
			if( theMovie != null )
				UpdateSubtitles(theMovie.GetPlaybackTime());
			
			// Ensure we're keeping the phase up-to-date when let through from the confirm menu
			if( ZenraVik.Platform.GetCurrentPhase() != ZenraVik.GamePhase.tutorial_introVideo )
				ZenraVik.Platform.SetCurrentPhase(ZenraVik.GamePhase.tutorial_introVideo);
			
			if( ! theMovie )
				theMovie = GetComponentInChildren<ZenraVik.MoviePlayback>();
			
			if( theMovie )
			{
				// Respond according to MoviePlayback states...
				if( ! hasRequestedPlay && theMovie.Initialised )
				{
					// Set before Play so the call is made only once per enable.
					hasRequestedPlay = true;
					theMovie.Play();
				}
				
				if( ! theMovie.HasFinished() )
				{
					// Check user inputs to stop the movie (sets flag = whole thing's done)...
					ZenraVik.Controller controller = ZenraVik.Platform.GetPlayer1Controller();
					if( controller != null )
					{
						if( controller.SpecialOptionPressed )
						{
							theMovie.Stop();
							// A skip goes to the same ending as a natural finish.
							HandleEndingOfVideo();
						}
						else if( controller.SwitchSettingPressed )
						{
							theMovie.Restart();
							indexIntoSubtitles = 0;
						}
						else if( controller.MenuPressed )
						{
							theMovie.Pause();
							// Present the overlay menu...
							StartNewMenu(pauseMenu);	// always expect a child off a back...
						}
					}
				}
				else
					HandleEndingOfVideo();
			}
			else
				HandleEndingOfVideo();
			
		}
	}
}
