using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Menu
{
	/// <summary>
	/// Yes/no confirmation dialog. The caller sets ConfirmString before starting it and reads
	/// ConfirmResponse when it is re-enabled.
	/// </summary>
	public class Aaero_YesNoMenu : BaseMenu
	{
		public Text		confirmStringText;
		
		[Tooltip("Text item that displays the Players username")]
		public Text 	footerUsernameText;
		
		[Tooltip("Text item that displays the Track's name")]
		public Text 	trackName;
		
		[Tooltip("Text item that displays the Artist's name")]
		public Text 	artistName;
		
		[Tooltip("Text item that displays the current difficulty mode")]
		public Text 	difficultyMode;
		
		[Tooltip("Image representing the current difficulty mode's star")]
		public Image 	difficultyStar;
		
		[Tooltip("Text item that displays the total stars earned by the player")]
		public Text 	starCount;
		

		/// <summary>
		/// Called by button event
		/// </summary>
		public void CancelSelected()
		{
			// Important to nil this out otherwise new confirms will default!
			ZenraVik.Platform.ConfirmResponse = false;
			
			// 'Lock' the menu display from further selections - in case multiple presses...
			EventSystem eventSystem = GetComponent<EventSystem>();
			// Disabling the event system stops a second press from answering twice.
			if( eventSystem )	eventSystem.enabled = false;
			
			// Back to issuer does not remove, so never show it again
			if( MENU_CanGoBack() )
				MENU_BackToPrevious();
			else
				Dismiss();
		}
		
		/// <summary>
		/// Called by button event
		/// </summary>
		public void OkSelected()
		{
			// Set before going back, because the issuing menu reads it in its OnEnable.
			ZenraVik.Platform.ConfirmResponse = true;
			
			// 'Lock' the menu display from further selections - in case multiple presses...
			EventSystem eventSystem = GetComponent<EventSystem>();
			if( eventSystem )	eventSystem.enabled = false;
			
			// Back to issuer does not remove, so never show it again
			if( MENU_CanGoBack() )
				MENU_BackToPrevious();
			else
				Dismiss();			
		}
		
		
		public override void Start ()
		{
			// Allow Unity's Start method to be called in BaseClass
			base.Start();
			
			// Only need to update these once...
			if( confirmStringText != null )
				confirmStringText.text = ZenraVik.Platform.ConfirmString;
			
			// We expect track, artist name and difficulty 'islands' to be set up from another menu which has set up the platform with appropriate info
			if( trackName != null )
				trackName.text = ZenraVik.Platform.GetCurrentTrackName();
			
			if( artistName != null )
				artistName.text = ZenraVik.Platform.GetCurrentArtistName();
			
			if( difficultyMode != null )
				difficultyMode.text = ZenraVik.Platform.GetCurrentDifficultyName();
			
			if( difficultyStar != null )
				difficultyStar.sprite = ZenraVik.Platform.GetCurrentStarType();
			
			if( starCount != null )
				starCount.text = ZenraVik.Platform.GetTotalStarsForDifficulty(ZenraVik.Platform.GetCurrentDifficulty()).ToString();
			
			if( footerUsernameText != null )
				footerUsernameText.text = ZenraVik.Platform.GetPlayer1User().GetName();
		}


		#region Private Menu control
		/// <summary>
		/// Will only action when supplied by a special "matched" menu.
		/// </summary>
		public void RespondToQuitRequest()
		{
			// Back to 'start menu'
			if (ZenraVik.Platform.IsDemoMode())
				ZenraVik.Platform.SetMenuPhase(ZenraVik.GamePhase.trackSelect);
			else
				ZenraVik.Platform.SetMenuPhase(ZenraVik.GamePhase.mainMenu);
			
			SelectScene(ZenraVik.Platform.GetFrontendSceneName());
		}
		
		/// <summary>
		/// Will only action when supplied by a special "matched" menu.
		/// </summary>
		public void RespondToNewTrackRequest()
		{
			ZenraVik.Platform.SetMenuPhase(ZenraVik.GamePhase.trackSelect);
			SelectScene(ZenraVik.Platform.GetFrontendSceneName());
		}
		#endregion
		#region BaseMenu implementation
		// Update is called once per frame
		public override void Update () 
		{		
			// Keep calling down the line
			base.Update();
		}
		#endregion
	}
}
