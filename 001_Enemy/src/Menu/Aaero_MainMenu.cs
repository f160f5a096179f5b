/*
 * Runs the front-end main menu. On enable it sets the phase to main menu and unfreezes the game.
 * It then reads the menu phase stored by the platform and may push the difficulty, track-select or
 * credits menus before displaying the stack, so the player comes back to that screen. Each frame
 * Update keeps the phase pinned to main menu, forces a default button selection for a few frames,
 * and copies the signed-in player's name into the footer while setting a presence string until
 * that succeeds. OnGUI draws a shadowed version label just under the logo image.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Menu
{
	public class Aaero_MainMenu : BaseMenu
	{
		[Header("Footer items")]
		[Tooltip("Username of player currently signed in")]
		public Text footerUsernameText;

		/// <summary>
		/// Frames left in which Update re-applies the default button selection. OnEnable sets it to
		/// 5 and each Update with a positive count lowers it by one, so the selection is applied on
		/// five consecutive frames.
		/// </summary>
		private int updateSelectionCount = 0;

		/// <summary>
		/// Set once PRESENCE_SetString reports success, so the call is retried every frame until it
		/// works. OnEnable clears it, so presence is set again each time the menu is shown.
		/// </summary>
		private bool presenceSet = false;

		public override void OnEnable()
		{
			base.OnEnable();

			ZenraVik.Platform.SetCurrentPhase(ZenraVik.GamePhase.mainMenu);
			ZenraVik.Platform.UnfreezeGame();

			// For trackSelect both menus are pushed, difficulty first, so backing out of track
			// select lands on difficulty select. Phases not listed push nothing and the main menu
			// shows on its own.
			ZenraVik.GamePhase phaseToReturnTo = ZenraVik.Platform.GetMenuPhase();
			switch (phaseToReturnTo)
			{
				case ZenraVik.GamePhase.difficultySelect:
				{
					AddDifficultyMenuToStack();
					break;
				}
				case ZenraVik.GamePhase.trackSelect:
				{
					AddDifficultyMenuToStack();
					AddTrackSelectMenuToStack();
					break;
				}
				case ZenraVik.GamePhase.credits:
				{
					AddCreditsMenuToStack();
					break;
				}
			}

			updateSelectionCount = 5;
			presenceSet = false;

			// Runs after all pushes so the topmost restored menu is the one displayed.
			DisplayStack();
		}

		public void StartAnotherMenu(BaseMenu otherMenu)
		{
			StartNewMenu(otherMenu);
		}

		/// <summary>
		/// Until the tutorial has played, asking for difficulty select starts the tutorial scene
		/// instead.
		/// </summary>
		public void StartDifficultySelect(BaseMenu difficultyMenu)
		{
			if (ZenraVik.Platform.HasTutorialPlayed())
			{
				StartAnotherMenu(difficultyMenu);
			}
			else
			{
				StartTutorial();
			}
		}

		public void StartTutorial()
		{
			// Called before SelectScene so the platform records the tutorial before the scene
			// changes.
			ZenraVik.Platform.TutorialPlayed();
			SelectScene("T000_Stage1");
		}

		public void HandleAchievements()
		{
			ZenraVik.Platform.DisplayAchievements();
		}

		public override void Awake()
		{
			base.Awake();
		}

		public override void Start()
		{
			base.Start();
		}

		private void AddDifficultyMenuToStack()
		{
			// The true argument includes inactive objects, since a submenu not yet pushed may be
			// inactive. The search starts at the hierarchy root. Only the first match is used, and
			// nothing happens if none is found.
			Aaero_DifficultySelect[] difficultySelect = this.transform.root.GetComponentsInChildren<Aaero_DifficultySelect>(true);
			if (difficultySelect != null && difficultySelect.Length > 0)
			{
				// Replaces the stored menu phase with loadingScreen, which matches no case in
				// OnEnable's switch, so a later re-enable does not push the same submenus again.
				ZenraVik.Platform.SetMenuPhase(ZenraVik.GamePhase.loadingScreen);
				StartNewMenu(difficultySelect[0]);
			}
		}

		private void AddTrackSelectMenuToStack()
		{
			Aaero_TrackSelect[] trackSelect = this.transform.root.GetComponentsInChildren<Aaero_TrackSelect>(true);
			if (trackSelect != null && trackSelect.Length > 0)
			{
				ZenraVik.Platform.SetMenuPhase(ZenraVik.GamePhase.loadingScreen);
				StartNewMenu(trackSelect[0]);
			}
		}

		private void AddCreditsMenuToStack()
		{
			Aaero_CreditsMenu[] creditsMenu = this.transform.root.GetComponentsInChildren<Aaero_CreditsMenu>(true);
			if (creditsMenu != null && creditsMenu.Length > 0)
			{
				ZenraVik.Platform.SetMenuPhase(ZenraVik.GamePhase.loadingScreen);
				StartNewMenu(creditsMenu[0]);
			}
		}

		public override void Update()
		{
			base.Update();

			// Pins the current phase to mainMenu every frame while this menu is active, even if
			// other code changed it.
			if (ZenraVik.Platform.GetCurrentPhase() != ZenraVik.GamePhase.mainMenu)
			{
				ZenraVik.Platform.SetCurrentPhase(ZenraVik.GamePhase.mainMenu);
			}

			if (updateSelectionCount > 0)
			{
				EventSystem mainEventSystem = this.transform.root.GetComponentInChildren<EventSystem>();
				// Passing false skips inactive buttons, and buttons[0] is the first active button
				// in hierarchy order.
				Button[] buttons = this.GetComponentsInChildren<Button>(false);
				if (mainEventSystem != null && buttons != null && buttons.Length > 0)
				{
					if (ZenraVik.Platform.HasTutorialPlayed())
					{
						mainEventSystem.SetSelectedGameObject(buttons[0].gameObject);
					}
					else
					{
						// Before the tutorial, the button whose GameObject is named "Tutorial"
						// gets focus; if none has that name, nothing is selected this frame.
						foreach (Button eachButton in buttons)
						{
							if (eachButton.gameObject.name == "Tutorial")
							{
								mainEventSystem.SetSelectedGameObject(eachButton.gameObject);
								break;
							}
						}
					}
				}

				updateSelectionCount -= 1;
			}

			// With no signed-in user, the footer keeps whatever text it had.
			if (ZenraVik.Platform.GetPlayer1User() != null)
			{
				if (footerUsernameText != null)
				{
					footerUsernameText.text = ZenraVik.Platform.GetPlayer1User().GetName();
				}

				if (presenceSet == false)
				{
					if (ZenraVik.Platform.PRESENCE_SetString("STRBrowsingMenus"))
					{
						presenceSet = true;
					}
				}
			}
		}

		void OnGUI()
		{
			// The logo image is searched again on every OnGUI call; if no image is named
			// "AaeroLogo", nothing is drawn.
			Image[] images = this.GetComponentsInChildren<Image>();
			if (images != null)
			{
				Image versionAnchor = null;
				foreach (Image eachImage in images)
				{
					if (eachImage != null && eachImage.name == "AaeroLogo")
					{
						versionAnchor = eachImage;
						break;
					}
				}

				if (versionAnchor != null)
				{
					GUIStyle gs = new GUIStyle(GUI.skin.label);
					gs.normal.textColor = Color.black;
					gs.alignment = TextAnchor.LowerRight;
					gs.fontSize = 15;

					Vector3[] corners = new Vector3[4];
					Vector3[] screenCorners = new Vector3[2];
					// Unity fills corners as bottom-left, top-left, top-right, bottom-right, so
					// corners[1] is the top-left and corners[3] the bottom-right of the logo.
					versionAnchor.rectTransform.GetWorldCorners(corners);
					screenCorners[0] = RectTransformUtility.WorldToScreenPoint(versionAnchor.canvas.worldCamera, corners[1]);
					screenCorners[1] = RectTransformUtility.WorldToScreenPoint(versionAnchor.canvas.worldCamera, corners[3]);

					// Overlay canvases convert with a null camera; camera-space and world-space
					// canvases need the canvas's world camera.
					if (versionAnchor.canvas.renderMode == RenderMode.ScreenSpaceCamera || versionAnchor.canvas.renderMode == RenderMode.WorldSpace)
					{
						screenCorners[0] = RectTransformUtility.WorldToScreenPoint(versionAnchor.canvas.worldCamera, corners[1]);
						screenCorners[1] = RectTransformUtility.WorldToScreenPoint(versionAnchor.canvas.worldCamera, corners[3]);
					}
					else
					{
						screenCorners[0] = RectTransformUtility.WorldToScreenPoint(null, corners[1]);
						screenCorners[1] = RectTransformUtility.WorldToScreenPoint(null, corners[3]);
					}

					// Screen points have their origin at the bottom-left while IMGUI rects start
					// at the top-left, so y is flipped; at a height of 1080, y=100 becomes 980.
					screenCorners[0].y = Screen.height - screenCorners[0].y;
					screenCorners[1].y = Screen.height - screenCorners[1].y;

					float offset = 1;
					// The 100x20 rect ends at the logo's right edge and starts at its bottom edge,
					// so the label sits just below the logo, right-aligned.
					float anchorX = screenCorners[1].x - 100;
					Rect versionPos = new Rect(anchorX, screenCorners[1].y, 100, 20);
					// The shadow is drawn first, one pixel down and right at 30% black, then the
					// white text over it.
					Rect versionPosShadow = new Rect(anchorX + offset, screenCorners[1].y + offset, 100, 20);
					gs.normal.textColor = new Color(0, 0, 0, 0.3f);
					GUI.TextField(versionPosShadow, ZenraVik.Platform.GetVersionString(), gs);
					gs.normal.textColor = new Color(1, 1, 1, 1);
					GUI.TextField(versionPos, ZenraVik.Platform.GetVersionString(), gs);
				}
			}
		}
	}
}
