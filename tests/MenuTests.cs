/*
 * Drives the front end as a player would. FrontEndTest boots it with Start, taps keys with Keys
 * and reads the selected row with Selected. MenuTests walks the settings hub and checks that
 * volume, graphics, language and controller choices take effect and come back after a fresh Start.
 * Each test points STEAM_STANDIN_DIR and the persistent data path at its own temp folder, so a
 * later Start within the same test reads what that test saved. Dispose puts both back and deletes
 * the folder.
 */
using System;
using System.IO;
using InControl;
using Menu;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using ZenraVik;

// Boots the game's front end with its save and settings in temp folders and drives it with keys, as a player does.
public abstract class FrontEndTest : EngineTest
{
	protected readonly string steam = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
	/// <summary>
	/// Captured at construction, before the constructor changes it, so Dispose can restore it.
	/// </summary>
	readonly string data = Application.persistentDataPath;

	protected FrontEndTest()
	{
		Environment.SetEnvironmentVariable("STEAM_STANDIN_DIR", steam);
		Application.persistentDataPath = Path.Combine(steam, "PersistentData");
	}

	// A fresh start of the program: the game's static settings at their start values, then the boot. Add-ons listed by
	// other tests stay listed, so track select gets the store row's prefab its scene holds.
	protected static BaseMenu Start()
	{
		EngineHost.Reset();
		// The start values are volume 8, graphics at 80% with VSync and native resolution off.
		// Later asserts expect these as the boot state: 1600x900 at Level 4 and listener volume 1
		// after raising to 10.
		Platform.SetDesiredVolumeLevel(8);
		Platform.SetCurrentMasterVolumeLevel(8);
		Platform.GraphicsPercentage = 80;
		Platform.GraphicsVSync = Platform.GraphicsNativeResolution = false;
		BaseMenu menu = Boot.Start(AppDomain.CurrentDomain.BaseDirectory);
		Aaero_TrackSelect tracks = Resources.FindObjectsOfTypeAll<Aaero_TrackSelect>()[0];
		tracks.newDLCPrefab = tracks.buttonPrefab;
		return menu;
	}

	// Taps each key, then lets 30 frames run; returns the menu open then.
	protected static BaseMenu Keys(params KeyCode[] keys)
	{
		foreach (KeyCode key in keys)
		{
			EngineHost.TapKey(key);
			// Thirty frames after each tap give the menu time to respond before the next key or
			// the check.
			EngineHost.RunFrames(30);
		}
		return Boot.OpenMenu();
	}

	/// <summary>
	/// Null when nothing is selected.
	/// </summary>
	protected static string Selected { get { return EventSystem.current.currentSelectedGameObject?.name; } }

	public override void Dispose()
	{
		// The engine is reset first, then the environment variable and data path are put back and
		// the temp folder is removed.
		base.Dispose();
		Environment.SetEnvironmentVariable("STEAM_STANDIN_DIR", null);
		Application.persistentDataPath = data;
		if (Directory.Exists(steam))
		{
			Directory.Delete(steam, true);
		}
	}
}

public class MenuTests : FrontEndTest
{
	[Fact]
	public void MainMenuOpensTheSettingsHubWhoseButtonsOpenTheirMenusAndBackReturns()
	{
		Assert.IsType<Aaero_MainMenu>(Start());
		Assert.Equal("Tutorial", Selected);
		// From Tutorial, two downs reach the row that opens the settings hub.
		Assert.IsType<Aaero_SettingsMenu>(Keys(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Return));
		Type[] menus = { typeof(Aaero_VolumeMenu), typeof(Aaero_QualityMenu), typeof(Aaero_LanguageSelectMenu), typeof(Aaero_ControlsMenu) };
		for (int i = 0; i < menus.Length; i++)
		{
			// The hub comes back with Volume selected each time, so i downs reach its i-th button.
			Assert.Equal("Volume", Selected);
			for (int down = 0; down < i; down++)
			{
				Keys(KeyCode.DownArrow);
			}
			Assert.IsType(menus[i], Keys(KeyCode.Return));
			Assert.IsType<Aaero_SettingsMenu>(Keys(KeyCode.Escape));
		}
		Assert.IsType<Aaero_MainMenu>(Keys(KeyCode.Escape));
		// Escape on the main menu keeps the main menu open.
		Assert.IsType<Aaero_MainMenu>(Keys(KeyCode.Escape));
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void FirstPlayGoesToTheTutorialThenPlayOpensDifficultySelect()
	{
		Start();
		Keys(KeyCode.UpArrow, KeyCode.Return);
		// On this fresh save the play action loads the tutorial scene and records the tutorial as
		// played, so the next boot starts on Play.
		Assert.Equal("T000_Stage1", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		Assert.True(Platform.HasTutorialPlayed());
		Start();
		Assert.Equal("Play", Selected);
		Assert.IsType<Aaero_DifficultySelect>(Keys(KeyCode.Return));
	}

	/// <summary>
	/// Opens the settings hub from the main menu, then the hub's button at row.
	/// </summary>
	static BaseMenu OpenSetting(int row)
	{
		Keys(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Return);
		for (int down = 0; down < row; down++)
		{
			Keys(KeyCode.DownArrow);
		}
		return Keys(KeyCode.Return);
	}

	// A new player's save holds the start level 8; raised to the most, 10, it is saved and comes back.
	[Fact]
	public void VolumeLevelMovesTheListenerWithin0To10AndIsSaved()
	{
		Start();
		OpenSetting(0);
		// From 8, three steps right stop at 10, and the listener volume is the level divided by
		// 10, so 1.
		Keys(KeyCode.RightArrow, KeyCode.RightArrow, KeyCode.RightArrow);
		Assert.Equal(new[] { 10f, 1f }, new[] { Platform.DesiredVolumeLevel, AudioListener.volume });
		Keys(KeyCode.Escape);
		Start();
		Assert.Equal(1f, AudioListener.volume);
		OpenSetting(0);
		// Eleven steps left from 10 stop at 0.
		for (int i = 0; i < 11; i++)
		{
			Keys(KeyCode.LeftArrow);
		}
		Assert.Equal(new[] { 0f, 0f }, new[] { Platform.DesiredVolumeLevel, AudioListener.volume });
		Keys(KeyCode.Escape);
		Start();
		Assert.Equal(0f, AudioListener.volume);
	}

	static string RenderSize()
	{
		// The camera's render texture size plus the name of the current quality level; the live
		// label also shows VSync when it is on.
		return Camera.main.targetTexture.width + "x" + Camera.main.targetTexture.height + " " + QualitySettings.names[QualitySettings.GetQualityLevel()];
	}

	[Fact]
	public void RenderSizeAndQualityLevelFollowTheGraphicsSettingWhichIsSaved()
	{
		Start();
		Assert.Equal("1600x900 Level 4", RenderSize());
		OpenSetting(1);
		Keys(KeyCode.RightArrow);
		Assert.Equal("1920x1080 Level 5", RenderSize());
		// From 100%, four lefts reach 20% and the fifth stays there.
		Keys(KeyCode.LeftArrow, KeyCode.LeftArrow, KeyCode.LeftArrow, KeyCode.LeftArrow, KeyCode.LeftArrow);
		Assert.Equal(20, Platform.GraphicsPercentage);
		// The next row toggles VSync, which the label then shows.
		Keys(KeyCode.DownArrow, KeyCode.Return);
		Assert.Equal("800x450 Level 1 VSync", RenderSize());
		// The row below turns on native resolution, so the render size becomes the screen size.
		Keys(KeyCode.DownArrow, KeyCode.Return);
		Assert.Equal(Screen.width + "x" + Screen.height + " Level 1 VSync", RenderSize());
		// Return switches native resolution off again, and Escape leaves the menu. After a reboot,
		// 20% with VSync comes back.
		Keys(KeyCode.Return, KeyCode.Escape);
		Start();
		Assert.Equal("800x450 Level 1 VSync", RenderSize());
		OpenSetting(1);
		// The fourth row puts the graphics settings back to the boot values, and a reboot keeps
		// them.
		Keys(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Return);
		Assert.Equal("1600x900 Level 4", RenderSize());
		Keys(KeyCode.Escape);
		Start();
		Assert.Equal(new object[] { 80, false, "1600x900 Level 4" }, new object[] { Platform.GraphicsPercentage, Platform.GraphicsVSync, RenderSize() });
	}

	[Fact]
	public void LanguageChoiceChangesTheTextsAndIsSaved()
	{
		Start();
		// The label is made after the boot and needs one frame for UITranslation to fill in its
		// text.
		Text label = Label();
		EngineHost.RunFrame();
		Assert.Equal("Complete", label.text);
		BaseMenu menu = OpenSetting(2);
		// Two rows below default is fr. Its tick turns on and default's turns off.
		Keys(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Return);
		Assert.Equal("Terminé", label.text);
		Assert.True(menu.transform.Find("fr/Tick").gameObject.activeSelf);
		Assert.False(menu.transform.Find("default/Tick").gameObject.activeSelf);
		Keys(KeyCode.Escape);
		Start();
		label = Label();
		EngineHost.RunFrame();
		Assert.Equal("fr", Platform.GetCurrentLanguage());
		Assert.Equal("Terminé", label.text);
	}

	// "default" follows the system's language and is kept as "default".
	[Fact]
	public void TheDefaultLanguageFollowsTheSystemLanguage()
	{
		SystemLanguage system = Application.systemLanguage;
		// The system language is static, so the finally block restores it for the tests that
		// follow.
		Application.systemLanguage = SystemLanguage.German;
		try
		{
			Start();
			Text label = Label();
			EngineHost.RunFrame();
			Assert.Equal(new[] { "default", "Abgeschlossen" }, new[] { Platform.GetCurrentLanguage(), label.text });
		}
		finally
		{
			Application.systemLanguage = system;
		}
	}

	static Text Label()
	{
		GameObject go = new GameObject("Label", typeof(Text));
		// The key whose English text is "Complete".
		go.AddComponent<UITranslation>().theKey = "IDS_COMPLETE";
		return go.GetComponent<Text>();
	}

	// Rows: the 19 inputs (Menu first), then RumbleIntensity, SwapSticks, InvertLeftStick, InvertRightStick, Defaults.
	[Fact]
	public void ControlsSetRumbleRemapSwapAndInvertWhichAreSavedAndDefaultsPutBack()
	{
		Start();
		BaseMenu menu = OpenSetting(3);
		Keys(KeyCode.Return);
		// Return on the Menu row leaves that input assigned to LeftStickUp.
		Assert.Equal(InputControlType.LeftStickUp, Platform.GetPlayer1Controller().currentConfig.current_Menu);
		for (int down = 0; down < 19; down++)
		{
			Keys(KeyCode.DownArrow);
		}
		// 19 downs from the Menu row pass all 19 input rows and land on RumbleIntensity, row 19.
		Assert.Equal("RumbleIntensity", Selected);
		// Three lefts lower rumble from 1 to 0.7. Down and Return toggle SwapSticks; down and
		// Return again toggle InvertLeftStick. Those toggles read back as sticks swapped and
		// weapon controls inverted.
		Keys(KeyCode.LeftArrow, KeyCode.LeftArrow, KeyCode.LeftArrow, KeyCode.DownArrow, KeyCode.Return, KeyCode.DownArrow, KeyCode.Return);
		Assert.Equal(new[] { true, true, false }, new[] { Platform.AreSticksSwapped(), Platform.AreWeaponControlsInverted(), Platform.AreFlightControlsInverted() });
		Keys(KeyCode.Escape, KeyCode.Escape);
		Start();
		Assert.Equal(0.7f, Platform.MasterRumbleIntensity, 2);
		Assert.Equal(new[] { true, true, false }, new[] { Platform.AreSticksSwapped(), Platform.AreWeaponControlsInverted(), Platform.AreFlightControlsInverted() });
		menu = OpenSetting(3);
		Assert.Equal("LeftStickUp", menu.transform.Find("Menu/Assignment").GetComponent<Text>().text);
		// 23 downs reach Defaults: 19 inputs, then rumble, swap and the two invert rows.
		for (int down = 0; down < 23; down++)
		{
			Keys(KeyCode.DownArrow);
		}
		Keys(KeyCode.Return);
		Assert.Equal(InputControlType.Menu, Platform.GetPlayer1Controller().currentConfig.current_Menu);
		// Defaults restore the Menu input and rumble 1, and leave no controller.cfg behind.
		Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "controller.cfg")));
		Assert.Equal(1f, Platform.MasterRumbleIntensity);
		Assert.Empty(EngineHost.Errors);
	}

	// A controller setup saved for another device, or one that can't be read, leaves the defaults.
	[Fact]
	public void AControllerSetupOfAnotherDeviceOrUnreadableIsNotTaken()
	{
		Start();
		OpenSetting(3);
		Keys(KeyCode.Return);
		// The earlier Return on the Menu row wrote this file, which names the controller it was
		// made for.
		string cfg = Path.Combine(Application.persistentDataPath, "controller.cfg");
		string saved = File.ReadAllText(cfg);
		string name = Platform.GetPlayer1Controller().GetName();
		Assert.Contains("<controllerName>" + name + "</controllerName>", saved);
		// One case keeps the setup but names another device; the other is not a setup at all. Each
		// boot must keep the default Menu assignment without logging errors.
		foreach (string text in new[] { saved.Replace(">" + name + "<", ">Another pad<"), "not a setup" })
		{
			File.WriteAllText(cfg, text);
			Start();
			Assert.Equal(InputControlType.Menu, Platform.GetPlayer1Controller().currentConfig.current_Menu);
		}
		Assert.Empty(EngineHost.Errors);
	}
}
