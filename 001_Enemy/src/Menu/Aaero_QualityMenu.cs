/*
 * Runs the graphics settings screen. Buttons and held left or right input step the graphics
 * percentage by 20 within 20 to 100, and other buttons toggle vsync and native resolution. Each
 * change is applied through UpdateGraphicalQuality. Every frame Update pins the phase to
 * settingsMenu, handles repeated input while the quality button is selected, then refreshes the
 * slider, labels, ticks, resolution preview and footer from platform state. Settings are saved
 * when the menu is disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Menu
{
	public class Aaero_QualityMenu : BaseMenu
	{
		public Text qualityValue;
		public Image resolutionImage;
		public Image vsyncTick;
		public Image nativeRezTick;
		public Text nativeRezText;

		[Header("Footer items")]
		[Tooltip("Username of player currently signed in")]
		public Text footerUsernameText;
		[Tooltip("Difficulty star image for footer")]
		public Image footerDifficultyStarImage;
		[Tooltip("Stars totals for user field")]
		public Text footerStarsTotalText;

		public GameObject qualityButton;

		private Aaero_ScrollBar qualityScroller;
		private EventSystem eventSystem;

		public Sprite sprite1920x1080;
		public Sprite sprite1600x900;
		public Sprite sprite1280x720;
		public Sprite sprite1024x576;
		public Sprite sprite800x450;

		/// <summary>
		/// Repeat cooldowns in seconds. A press fires when its timer is near zero, then sets it to
		/// 0.2, so a held direction repeats about five times a second. Releasing resets it to zero,
		/// so the next press fires at once.
		/// </summary>
		private float leftPressed = 0f;
		private float rightPressed = 0f;

		/// <summary>
		/// Maps quality 20–100 onto slider 0–100 as (q-20)*100/80, so 20 gives 0, 60 gives 50 and
		/// 100 gives 100. Integer division truncates, so 50 gives 37.
		/// </summary>
		void SetSlider(int currentQualityPercentage)
		{
			if (qualityScroller != null)
			{
				qualityScroller.SetPercentage(((currentQualityPercentage - 20) * 100) / 80);
			}
		}

		public override void OnEnable()
		{
			base.OnEnable();
			// Looked up on every enable; if there is no scroll bar, SetSlider does nothing.
			qualityScroller = GetComponentInChildren<Aaero_ScrollBar>();
			ZenraVik.Platform.SetCurrentPhase(ZenraVik.GamePhase.settingsMenu);
		}

		public void OnDisable()
		{
			ZenraVik.Platform.SaveGraphicsQuality();
		}

		public void StartAnotherMenu(BaseMenu otherMenu)
		{
			StartNewMenu(otherMenu);
		}

		public void QualityToggleVSync()
		{
			bool vsync = ZenraVik.Platform.GraphicsVSync;
			ZenraVik.Platform.GraphicsVSync = !vsync;
			ZenraVik.Platform.UpdateGraphicalQuality();
		}

		public void QualityToggleNativeResolution()
		{
			bool native = ZenraVik.Platform.GraphicsNativeResolution;
			ZenraVik.Platform.GraphicsNativeResolution = !native;
			ZenraVik.Platform.UpdateGraphicalQuality();

		}

		public void QualityUp()
		{
			int quality = ZenraVik.Platform.GraphicsPercentage;
			// Values below 100 gain 20, so the default 80 becomes 100 and further presses change
			// nothing.
			if (quality < 100)
			{
				quality += 20;
				ZenraVik.Platform.GraphicsPercentage = quality;
				ZenraVik.Platform.UpdateGraphicalQuality();
			}
		}

		public void QualityDown()
		{
			int quality = ZenraVik.Platform.GraphicsPercentage;
			// Values above 20 lose 20, so 40 becomes 20 and the value then stays there.
			if (quality > 20)
			{
				quality -= 20;
				ZenraVik.Platform.GraphicsPercentage = quality;
				ZenraVik.Platform.UpdateGraphicalQuality();
			}
		}

		public void QualityDefault()
		{
			// Restores 80%, vsync off and native resolution off, applied in a single
			// UpdateGraphicalQuality call.
			ZenraVik.Platform.GraphicsPercentage = 80;
			ZenraVik.Platform.GraphicsVSync = false;
			ZenraVik.Platform.GraphicsNativeResolution = false;
			ZenraVik.Platform.UpdateGraphicalQuality();
		}

		private void UpdateDetails()
		{
			int renderWidth, renderHeight;
			ZenraVik.Platform.GetRenderTargetDimensions(out renderWidth, out renderHeight);

			if (nativeRezText != null)
			{
				nativeRezText.text = string.Format("{0}x{1}", Screen.width, Screen.height);
			}

			if (qualityValue != null)
			{
				int w = renderWidth;
				int h = renderHeight;
				// With native resolution on, the label shows the screen size instead of the
				// render-target size.
				if (ZenraVik.Platform.GraphicsNativeResolution)
				{
					w = Screen.width;
					h = Screen.height;
				}
				qualityValue.text = string.Format("{0}%  @  {1}x{2}", ZenraVik.Platform.GraphicsPercentage, w, h);
			}

			if (vsyncTick != null)
			{
				// SetActive is only called when the tick's state differs from the setting, not on
				// every frame.
				if (ZenraVik.Platform.GraphicsVSync != vsyncTick.gameObject.activeSelf)
				{
					vsyncTick.gameObject.SetActive(ZenraVik.Platform.GraphicsVSync);
				}
			}

			if (nativeRezTick != null)
			{
				if (ZenraVik.Platform.GraphicsNativeResolution != nativeRezTick.gameObject.activeSelf)
				{
					nativeRezTick.gameObject.SetActive(ZenraVik.Platform.GraphicsNativeResolution);
				}
			}

			if (resolutionImage != null)
			{
				// The preview sprite is chosen by render height alone. Heights not listed, or a
				// sprite field left empty, keep the current sprite.
				switch (renderHeight)
				{
					case 1080:
					{
						if (sprite1920x1080 != null) { resolutionImage.sprite = sprite1920x1080; }
						break;
					}
					case 900:
					{
						if (sprite1600x900 != null) { resolutionImage.sprite = sprite1600x900; }
						break;
					}
					case 720:
					{
						if (sprite1280x720 != null) { resolutionImage.sprite = sprite1280x720; }
						break;
					}
					case 576:
					{
						if (sprite1024x576 != null) { resolutionImage.sprite = sprite1024x576; }
						break;
					}
					case 450:
					{
						if (sprite800x450 != null) { resolutionImage.sprite = sprite800x450; }
						break;
					}
				}
			}

			if (footerUsernameText != null)
			{
				footerUsernameText.text = ZenraVik.Platform.GetPlayer1User().GetName();
			}

			GameDifficulty gd = ZenraVik.Platform.GetCurrentDifficulty();
			if (footerDifficultyStarImage != null)
			{
				footerDifficultyStarImage.sprite = ZenraVik.Platform.GetStarType(gd);
			}

			if (footerStarsTotalText != null)
			{
				// Chillout difficulty shows no star total. Other difficulties show stars earned
				// over five per track, so 12 tracks gives "n / 60".
				if (gd != GameDifficulty.chilloutDifficulty)
				{
					int stars = ZenraVik.Platform.GetTotalStarsForDifficulty(gd);
					int starsTotal = ZenraVik.Platform.GetTotalAllTracks() * 5;
					footerStarsTotalText.text = stars.ToString() + " / " + starsTotal.ToString();
				}
				else
				{
					footerStarsTotalText.text = string.Empty;
				}
			}
		}

		public override void Start()
		{
			base.Start();
			eventSystem = this.transform.root.GetComponentInChildren<EventSystem>();
		}

		public override void Update()
		{
			base.Update();

			if (ZenraVik.Platform.GetCurrentPhase() != ZenraVik.GamePhase.settingsMenu)
			{
				ZenraVik.Platform.SetCurrentPhase(ZenraVik.GamePhase.settingsMenu);
			}

			// Stepping only works while the quality button is selected; otherwise the cooldown
			// timers are neither decayed nor reset.
			if (eventSystem != null && eventSystem.currentSelectedGameObject == qualityButton)
			{
				ZenraVik.Controller controller = ZenraVik.Platform.GetPlayer1Controller();
				if (controller != null)
				{
					if (controller.DPadLeft || controller.LeftStick_RAW.x < -0.5f)
					{
						if (leftPressed < 0.001f)
						{
							QualityDown();
							leftPressed = 0.2f;
						}
					}
					else
					{
						leftPressed = 0f;
					}

					if (controller.DPadRight || controller.LeftStick_RAW.x > 0.5f)
					{
						if (rightPressed < 0.001f)
						{
							QualityUp();
							rightPressed = 0.2f;
						}
					}
					else
					{
						rightPressed = 0f;
					}

					// The timers decay after the checks, so a timer set this frame already loses
					// this frame's deltaTime. At 60 fps a held direction repeats about every 12
					// frames.
					leftPressed = Mathf.Max(0f, leftPressed - Time.deltaTime);
					rightPressed = Mathf.Max(0f, rightPressed - Time.deltaTime);
				}
			}

			// The slider and details are refreshed every frame, so changes from buttons or stick
			// input show at once.
			SetSlider(ZenraVik.Platform.GraphicsPercentage);
			UpdateDetails();
		}
	}
}
