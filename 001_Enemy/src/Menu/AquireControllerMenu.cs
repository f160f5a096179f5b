using UnityEngine;

using ZenraVik;

namespace Menu
{
	/// <summary>
	/// Prompt shown until the player 1 controller is connected; the track is paused and menu input
	/// is off while it shows.
	/// </summary>
	[System.Serializable]
	public class AquireControllerMenu : BaseMenu 
	{
		#region Interface implementation
		public override void OnEnable()
		{
			PauseTrack();
			
			// Ensure that nothing is trapped on the GamePad - have seen this!
			TurnOffMenuInputs();
			
			DisplayStack();
		}
		#endregion
		
		#region 
		public void OnDisable()
		{
			ResumeTrack();
			
			// Can now engage the input processing...
			TurnOnMenuInputs();
		}
		#endregion
		#region BaseMenu implementation
		// Update is called once per frame
		public override void Update () 
		{
			base.Update();
			
			// Escape deletes all PlayerPrefs and then quits.
			if(Input.GetKeyDown(KeyCode.Escape))
			{
				UnityEngine.Debug.LogError("Platform.Quit() has been issued");
				PlayerPrefs.DeleteAll();
				Platform.Quit();
			}
			
			if( Platform.GetCurrentPhase() != ZenraVik.GamePhase.aquireController )
				Platform.SetCurrentPhase(ZenraVik.GamePhase.aquireController);
			
			Platform platform = Platform.Get();
			// Returns true once the controller dialog has finished, and this menu then closes.
			if( platform.UpdateControllerDialog() )
			{
				// Exit from this through the back procedure
				if( MENU_CanGoBack() )
					MENU_BackToPrevious();
				else
				{
					UnityEngine.Debug.Log("JUst dismissing this menu as there's nothing to go back to...");
					Dismiss();
				}
			}
		}
		#endregion

	}
}
