using UnityEngine;

using ZenraVik;

namespace Menu
{
	/// <summary>
	/// This is not a menu scene system but a UI typically shown at the end of a tutorial instead of the 'ResultsMenu.'
	/// The rational here is that future tutorials will implement this screen as standard and need to do little code-wise, apart from produce the art, audio, configuration, etc...
	/// </summary>
	[System.Serializable]
	public class Aaero_Tutorial_EndScreen : BaseMenu 
	{
		/// <summary>
		/// Screen shown at the end of a tutorial in place of the results menu; the select button
		/// returns to the main menu.
		/// </summary>
		public override void OnEnable()
		{
			base.OnEnable();
			
			ZenraVik.Platform.SetCurrentPhase(ZenraVik.GamePhase.tutorial_results);
		}
		
		private void HandleContinueRequest()
		{
			ZenraVik.Platform.SetMenuPhase(ZenraVik.GamePhase.mainMenu);
			SelectScene(ZenraVik.Platform.GetFrontendSceneName());
		}
		
		// Update is called once per frame
		public override void Update () 
		{
			// Call 'down chain' for updates
			base.Update();
			
			// Ensure to turn off any HUD elements in track... useful for pausing to check restarts etc...
			GameTrack track = GameTrack.Get();
			// The HUD is hidden every frame, since the track is still present behind this screen.
			if( track )	track.HideHUD();
			
			// Ensure we're keeping the phase up-to-date when let through from the confirm menu
			if( ZenraVik.Platform.GetCurrentPhase() != ZenraVik.GamePhase.tutorial_results )
				ZenraVik.Platform.SetCurrentPhase(ZenraVik.GamePhase.tutorial_results);
			
			// Used for quit from the 'winning' screen
			ZenraVik.Controller controller = ZenraVik.Platform.GetPlayer1Controller();
			if( controller != null )
			{
				// Reads the player 1 controller directly instead of using a menu button.
				if( controller.SelectPressed )
					HandleContinueRequest();
			}
		}
	}
	
}
