/*
 * Drives the in-game pause menu. On enable it fills in track, artist, difficulty and star details,
 * pauses the track, sets the pause phase and freezes the game. The quit and new-track handlers
 * store the choice in optionSelected, set the confirmation text and push the yes/no menu. When the
 * pause menu is enabled again with ConfirmResponse set, the stored choice is carried out by
 * setting a menu phase and loading the front-end scene. HandleResume dismisses the menu, resumes
 * the track only when no choice is pending, and unfreezes the game.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Menu
{
	public class Aaero_PauseMenu : BaseMenu
	{
		/// <summary>
		/// A choice waiting for yes/no confirmation; nothing means none is pending.
		/// </summary>
		private enum Selections
		{
			nothing,
			newTrack,
			quit
		}

		[Tooltip("Text item that displays the Players username")]
		public Text footerUsernameText;
		[Tooltip("Text item that displays the Track's name")]
		public Text trackName;
		[Tooltip("Text item that displays the Artist's name")]
		public Text artistName;
		[Tooltip("Text item that displays the current difficulty mode")]
		public Text difficultyMode;
		[Tooltip("Image representing the current difficulty mode's star")]
		public Image difficultyStar;
		[Tooltip("Text item that displays the total stars earned by the player")]
		public Text starCount;

		private ZenraVik.Controller controller;
		/// <summary>
		/// Kept across disable and enable of this component, which is how the choice made before
		/// the confirm menu opened is still known when this menu returns.
		/// </summary>
		private Selections optionSelected;

		[Tooltip("The yes/no menu")]
		public Aaero_YesNoMenu confirmMenu;

		private bool updateSelection;

		public override void OnEnable()
		{
			base.OnEnable();

			if (trackName != null)
			{
				trackName.text = ZenraVik.Platform.GetCurrentTrackName();
			}

			if (artistName != null)
			{
				artistName.text = ZenraVik.Platform.GetCurrentArtistName();
			}

			if (difficultyMode != null)
			{
				difficultyMode.text = ZenraVik.Platform.GetCurrentDifficultyName();
			}

			if (difficultyStar != null)
			{
				difficultyStar.sprite = ZenraVik.Platform.GetCurrentStarType();
			}

			if (starCount != null)
			{
				starCount.text = ZenraVik.Platform.GetTotalStarsForDifficulty(ZenraVik.Platform.GetCurrentDifficulty()).ToString();
			}

			if (footerUsernameText != null)
			{
				ZenraVik.User user = ZenraVik.Platform.GetPlayer1User();
				if (user != null)
				{
					footerUsernameText.text = user.GetName();
				}
				else
				{
					footerUsernameText.text = string.Empty;
				}
			}

			// Makes the next Update select the first active button once.
			updateSelection = true;

			GameTrack gt = GameTrack.Get();
			if (gt != null)
			{
				gt.PauseTrack(true);
				controller = ZenraVik.Platform.GetPlayer1Controller();
			}

			ZenraVik.Platform.SetCurrentPhase(ZenraVik.GamePhase.pauseMenu);

			// ConfirmResponse is cleared as it is used so it cannot act again on a later enable.
			// When it is not set, any pending choice is dropped.
			if (ZenraVik.Platform.ConfirmResponse)
			{
				ZenraVik.Platform.ConfirmResponse = false;
				switch (optionSelected)
				{
					case Selections.nothing:
					{
						break;
					}
					case Selections.newTrack:
					{
						HandleNewTrackRequest();
						break;
					}
					case Selections.quit:
					{
						HandleQuitRequest();
						break;
					}
				}
			}
			else
			{
				optionSelected = Selections.nothing;
			}

			ZenraVik.Platform.FreezeGame(true);
		}

		void OnDisable()
		{
		}

		public void HandleResume()
		{
			this.Dismiss();
			GameTrack gt = GameTrack.Get();
			// The track is not resumed while it is reloading, or while optionSelected still holds
			// a quit or new-track choice.
			if (gt != null && gt.IsReloading == false)
			{
				if (optionSelected == Selections.nothing)
				{
					gt.ResumeTrack(true);
				}
			}
			// Unfreezing happens whether or not the track was resumed.
			ZenraVik.Platform.UnfreezeGame();
		}

		public override void Start()
		{
			base.Start();
		}

		public void RespondToQuitRequest()
		{
			optionSelected = Selections.quit;
			ZenraVik.Platform.ConfirmString = ZenraVik.Platform.GetTranslation("IDS_QUIT");
			StartNewMenu(confirmMenu);
		}

		public void RespondToNewTrackRequest()
		{
			optionSelected = Selections.newTrack;
			ZenraVik.Platform.ConfirmString = ZenraVik.Platform.GetTranslation("IDS_LEVELSELECT");
			StartNewMenu(confirmMenu);
		}

		private void HandleQuitRequest()
		{
			// Both branches load the same front-end scene. The main menu reads the stored phase,
			// so demo mode returns to track select with difficulty select beneath it, and other
			// modes return to the main menu.
			if (ZenraVik.Platform.IsDemoMode())
			{
				ZenraVik.Platform.SetMenuPhase(ZenraVik.GamePhase.trackSelect);
			}
			else
			{
				ZenraVik.Platform.SetMenuPhase(ZenraVik.GamePhase.mainMenu);
			}
			this.SelectScene(ZenraVik.Platform.GetFrontendSceneName());
		}

		private void HandleNewTrackRequest()
		{
			ZenraVik.Platform.SetMenuPhase(ZenraVik.GamePhase.trackSelect);
			this.SelectScene(ZenraVik.Platform.GetFrontendSceneName());
		}

		public override void Update()
		{
			base.Update();

			if (updateSelection == true)
			{
				EventSystem mainEventSystem = this.transform.root.GetComponentInChildren<EventSystem>();
				Button[] buttons = this.GetComponentsInChildren<Button>(false);
				if (mainEventSystem != null && buttons != null && buttons.Length > 0)
				{
					mainEventSystem.enabled = false;
					mainEventSystem.SetSelectedGameObject(buttons[0].gameObject);
					mainEventSystem.enabled = true;
				}

				updateSelection = false;
			}

			if (controller != null)
			{
				// The menu button or releasing P or Escape resumes. The keys are only checked when
				// a controller exists.
				if (controller.MenuPressed || Input.GetKeyUp(KeyCode.P) || Input.GetKeyUp(KeyCode.Escape))
				{
					HandleResume();
				}
			}
		}
	}
}
