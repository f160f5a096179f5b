using UnityEngine;
using UnityEngine.UI;
using ZenraVik;

namespace Menu
{
	/// <summary>
	/// Manage menu that has for a footer - Difficulty selection, Star total and player name
	/// </summary>
	public class Aaero_SettingsMenu : BaseMenu
	{
		/// <summary>
		/// Username of player currently signed in
		/// </summary>
		[Header("Footer items")]
		[Tooltip("Username of player currently signed in")]
		public Text footerUsernameText;

		/// <summary>
		/// Difficulty star image for footer
		/// </summary>
		[Tooltip("Difficulty star image for footer")]
		public Image footerDifficultyStarImage;

		/// <summary>
		/// Stars totals for user field
		/// </summary>
		[Tooltip("Stars totals for user field")]
		public Text footerStarsTotalText;

		/// <summary>
		/// Called when gameObject is activated (once/each time canvas is shown)
		/// </summary>
		public override void OnEnable()
		{
			base.OnEnable();

			Platform.SetCurrentPhase( GamePhase.settingsMenu );
		}

		/// <summary>
		/// Switch to an alternate menu (e.g. Controls or confirmation dialog boxes)
		/// </summary>
		/// <param name="otherMenu"></param>
		public void StartAnotherMenu( BaseMenu otherMenu)
		{
			BaseMenu.StartNewMenu( otherMenu, null );
		}

		/// <summary>
		/// Updates the details.
		/// </summary>
		void UpdateDetails()
		{
			// Update player username each frame:
			if ( footerUsernameText != null )
			{
				footerUsernameText.text = Platform.GetPlayer1User().GetName();
			}

			GameDifficulty diff = Platform.GetCurrentDifficulty();
			if (footerDifficultyStarImage != null)
			{
				footerDifficultyStarImage.sprite = Platform.GetStarType( diff );
			}
			if (footerStarsTotalText != null)
			{
				if ( diff != GameDifficulty.chilloutDifficulty )
				{
					int totalStars = Platform.GetTotalStarsForDifficulty( diff );
					// Every track can give at most five stars. Example: 10 tracks gives "/ 50".
					int totalStarsPossible = 5 * Platform.GetTotalAllTracks();
					footerStarsTotalText.text = totalStars.ToString() + " / " + totalStarsPossible.ToString();
				}
				else
				{
					// Chillout shows no star total.
					footerStarsTotalText.text = string.Empty;
				}
			}
		}

		/// <summary>
		/// Unity API - The Start function is called by Unity on the second frame of object life.
		/// </summary>
		public override void Start ()
		{
			base.Start();
		}

		/// <summary>
		/// Unity API - The Update function is called every frame by Unity. If script component is disabled, function is not called.
		/// </summary>
		public override void Update ()
		{
			base.Update();

			// Ensure state
			if ( Platform.GetCurrentPhase() != GamePhase.settingsMenu )
			{
				Platform.SetCurrentPhase( GamePhase.settingsMenu );
			}

			UpdateDetails();
		}
	}
}
