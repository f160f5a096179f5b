// The engine's part of the game's start. The scenes can't be had, so this builds the objects the first scene would
// hold: the platform, the screen resolution script, the settings with their menus, the test platform, the main camera
// with its render image, the event system and the front end (splash, main menu and the menus it opens), each menu with
// only the children and buttons its code looks up or its handlers need; the onClick listeners a scene would hold are
// added here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using Menu;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ZenraVik;

public static class Boot
{
	// Builds the boot objects from the data in dir and runs frames until the splash has handed over to its following
	// menu (20 seconds at most); returns the menu then open.
	public static BaseMenu Start(string dir)
	{
		EngineHost.SetQualityLevels(Enumerable.Range(1, 5).SelectMany(n => new[] { "Level " + n, "Level " + n + " VSync" }).ToArray());
		TrackDatabase db = TrackDatabasePrefab(Path.Combine(dir, "Resources/TrackDatabase.txt"));
		EngineHost.SetResource("TrackDatabase", db.gameObject);
		Chainloader.LoadPlugins(Path.Combine(dir, "BepInEx/plugins"));
		new GameObject("Platform").AddComponent<Platform>();
		new GameObject("ScreenResolution").AddComponent<ScreenResolution>();
		EngineHost.SetScene(Platform.GetFrontendSceneName(), () => FrontEnd(false));
		// The tutorial (Aaero_MainMenu.StartTutorial) and the tracks load as scenes holding only their view.
		foreach (string scene in db.entries.Select(e => e.trackSceneName).Concat(new[] { "T000_Stage1" }))
		{
			EngineHost.SetScene(scene, () =>
			{
				View();
				ActivateRoots();
			});
		}
		FrontEnd(true);
		for (int i = 0; i < 1200 && OpenMenu() is Aaero_SplashVideo_PC; i++)
		{
			EngineHost.RunFrame();
		}
		// A few frames more, in which the menu selects its default option.
		EngineHost.RunFrames(10);
		return OpenMenu();
	}

	public static BaseMenu OpenMenu()
	{
		return UnityEngine.Object.FindObjectOfType<BaseMenu>();
	}

	// KeyCode names, and Up, Down, Left and Right for the arrow keys.
	public static bool TryKey(string name, out KeyCode key)
	{
		name = name.Trim();
		if (new[] { "up", "down", "left", "right" }.Contains(name.ToLowerInvariant()))
		{
			name += "Arrow";
		}
		return Enum.TryParse(name, true, out key) && Enum.IsDefined(typeof(KeyCode), key);
	}

	// The prefab Platform loads: a TrackDatabase whose entries are the lines of the data file.
	static TrackDatabase TrackDatabasePrefab(string file)
	{
		TrackDatabase db = Child(Holder("Resources", true), "TrackDatabase").AddComponent<TrackDatabase>();
		db.entries = File.ReadAllLines(file).Where(l => l.Trim().Length > 0 && !l.StartsWith("#")).Select((line, i) =>
		{
			string[] f = line.Split('|').Select(s => s.Trim()).ToArray();
			return new TrackDatabase.TrackEntry
			{
				trackID = int.Parse(f[0]), trackName = f[1], trackArtist = f[2], trackSceneName = f[3], runningOrderNumber = i,
				starsForNormal = int.Parse(f[4]), starsForAdvanced = int.Parse(f[5]), starsForMaster = int.Parse(f[6]), secrets = new TrackDatabase.TrackSecret[0]
			};
		}).ToArray();
		return db;
	}

	// The front end scene. Everything is built inactive and wired, then the roots are activated, as a scene load wakes
	// its objects with their fields already set.
	static void FrontEnd(bool withSplash)
	{
		Settings settings = Root<Settings>("Settings");
		// The menus go back on the controller's Back only once they find player one's movement component.
		Root<PlayerMovement>("Player");
		Root<TestPlatform>("TestPlatform");
		Transform canvas = View();
		EventSystem events = Ui<EventSystem>(canvas, "Menus");
		events.gameObject.AddComponent<ZenraVikInputModule>();
		Transform menus = events.transform;

		MenuSettings ms = settings.menuSettings;
		ms.resultsMenuOnePlayer = Menu<Aaero_ResultsMenu>(menus, "ResultsMenu");
		ms.trackFailedMenu = Menu<Aaero_TrackFailedMenu>(menus, "TrackFailedMenu");
		ms.pauseMenu = Menu<Aaero_PauseMenu>(menus, "PauseMenu");
		ms.aquireControllerMenu = Menu<AquireControllerMenu>(menus, "AquireControllerMenu");
		ms.aquireUserMenu = Menu<AquireUserMenu>(menus, "AquireUserMenu");
		ms.userMustLogInMenu = Menu<Aaero_MustLogInToPlay>(menus, "MustLogInMenu");

		var main = Menu<Aaero_MainMenu>(menus, "MainMenu", !withSplash);
		var hub = Menu<Aaero_SettingsMenu>(menus, "SettingsMenu");
		var volume = Menu<Aaero_VolumeMenu>(menus, "VolumeMenu");
		var quality = Menu<Aaero_QualityMenu>(menus, "QualityMenu");
		var language = Menu<Aaero_LanguageSelectMenu>(menus, "LanguageMenu");
		var controls = Menu<Aaero_ControlsMenu>(menus, "ControlsMenu");
		var difficulty = Menu<Aaero_DifficultySelect>(menus, "DifficultySelect");
		var tracks = Menu<Aaero_TrackSelect>(menus, "TrackSelect");
		var ships = Menu<Aaero_ShipSelectMenu>(menus, "ShipSelectMenu");
		var credits = Menu<Aaero_CreditsMenu>(menus, "CreditsMenu");

		// The overlay a menu shows while the scene it asked for loads, with the load's progress.
		GameObject overlay = Ui<LoadingScreen>(menus, "LoadingOverlay").gameObject;
		Ui<Text>(overlay.transform, "Progress");
		overlay.SetActive(false);
		foreach (BaseMenu menu in menus.GetComponentsInChildren<BaseMenu>(true))
		{
			menu.loadingOverlay = overlay;
		}

		if (withSplash)
		{
			var splash = Menu<Aaero_SplashVideo_PC>(menus, "SplashVideo", true);
			splash.followingMenu = main;
			splash.followingScene = "";
			// The movie is a blank placeholder of two seconds.
			MeshRenderer movie = Ui<MeshRenderer>(splash.transform, "Movie");
			movie.material = new Material(Shader.Find("Unlit/Texture")) { mainTexture = new MovieTexture(2f) };
			movie.gameObject.AddComponent<MoviePlayback>();
		}

		Buttons(main, ("Play", () => main.StartDifficultySelect(difficulty)), ("Tutorial", main.StartTutorial), ("Ships", () => main.StartAnotherMenu(ships)),
			("Settings", () => main.SelectOption(hub)), ("Credits", () => main.StartAnotherMenu(credits)), ("Achievements", main.HandleAchievements), ("Quit", main.ExitApplication));
		Buttons(hub, ("Volume", () => hub.StartAnotherMenu(volume)), ("Graphics", () => hub.StartAnotherMenu(quality)),
			("Language", () => hub.StartAnotherMenu(language)), ("Controls", () => hub.StartAnotherMenu(controls)));
		volume.volumeButton = Buttons(volume, ("Volume", null))[0].gameObject;
		quality.qualityButton = Buttons(quality, ("Quality", null), ("VSync", quality.QualityToggleVSync),
			("NativeResolution", quality.QualityToggleNativeResolution), ("Default", quality.QualityDefault))[0].gameObject;
		language.selectedIcons = Buttons(language, Platform.languageLookupArray.Select(code => (code, (UnityAction)(() => language.SetLanguage(code)))).ToArray())
			.Select(b => Ui<Image>(b.transform, "Tick")).ToArray();

		// Controls: a row for each input (its assignment text is a child of the row), the rumble row, the stick options,
		// the drop-down for picking a control, the two sounds and the controller pictures.
		object rows = controls.menuAssignments;
		FieldInfo[] rowFields = typeof(Aaero_ControlsMenu.SMenuAssignments).GetFields();
		Button[] rowButtons = Buttons(controls, rowFields.Select(f => char.ToUpperInvariant(f.Name[0]) + f.Name.Substring(1, f.Name.Length - 15))
			.Select(input => (input, (UnityAction)(() => controls.StartControlAssignmentDropdown(input))))
			.Concat(new (string, UnityAction)[] { ("RumbleIntensity", null), ("SwapSticks", controls.SwapStickFunctionality),
				("InvertLeftStick", controls.InvertLeftFunctionality), ("InvertRightStick", controls.InvertRightFunctionality), ("Defaults", controls.SetDefaults) }).ToArray());
		for (int i = 0; i < rowFields.Length; i++)
		{
			rowFields[i].SetValue(rows, Ui<Text>(rowButtons[i].transform, "Assignment"));
		}
		controls.menuAssignments = (Aaero_ControlsMenu.SMenuAssignments)rows;
		controls.rumbleIntensityButton = rowButtons[rowFields.Length].gameObject;
		Ui<Aaero_DropDown>(controls.transform, "ControlDropDown");
		controls.upSound = Ui<AudioSource>(controls.transform, "UpSound");
		controls.downSound = Ui<AudioSource>(controls.transform, "DownSound");
		controls.xboxControllerMap = Pictures(controls.xboxControllerMap, controls.transform, "Xbox");
		controls.playStationControllerMap = Pictures(controls.playStationControllerMap, controls.transform, "PlayStation");

		Button[] modes = Buttons(difficulty, ("normalDifficulty", difficulty.SelectNormalDifficulty), ("advancedDifficulty", difficulty.SelectAdvancedDifficulty),
			("masterDifficulty", difficulty.SelectMasterDifficulty), ("chilloutDifficulty", difficulty.SelectChillloutDifficulty));
		difficulty.normalOption = modes[0];
		difficulty.advancedOption = modes[1];
		difficulty.masterOption = modes[2];
		difficulty.chilloutOption = modes[3];

		// Track select makes a row from the button prefab for each track of the database and shows only the rows placed
		// within the middle of the screen, around the row its vertical offset puts at mid-height.
		tracks.eventSystem = events;
		tracks.verticalOffset = Screen.height / 2f;
		tracks.trackPreviewScore = Ui<Text>(tracks.transform, "PreviewScore");
		tracks.panelToAddButtonsTo = Ui<RectTransform>(tracks.transform, "TrackList").gameObject;
		tracks.buttonPrefab = Child(Holder("Prefabs", false), "TrackButton");
		tracks.buttonPrefab.AddComponent<Image>();
		tracks.buttonPrefab.AddComponent<Button>();
		Ui<Text>(tracks.buttonPrefab.transform, "TrackName");
		Ui<Text>(tracks.buttonPrefab.transform, "Artist");

		ships.theShips = Buttons(ships, Enumerable.Range(0, (int)ShipIDs.MAX_VALUE).Select(id => (((ShipIDs)id).ToString(), (UnityAction)(() => ships.SelectShip(id)))).ToArray())
			.Select((b, id) => new Aaero_ShipSelectMenu.ShipOption { button = b, shipID = (ShipIDs)id }).ToArray();

		ActivateRoots();
	}

	// What every scene has for DynamicRenderSize: the main camera drawing into a texture and the image showing it.
	static Transform View()
	{
		Camera camera = Root<Camera>("Main Camera");
		camera.tag = "MainCamera";
		camera.targetTexture = new RenderTexture(1920, 1080, 24, RenderTextureFormat.ARGB32);
		Transform canvas = Root<Canvas>("Canvas").transform;
		Ui<RawImage>(canvas, "SceneRenderImage");
		return canvas;
	}

	static void ActivateRoots()
	{
		foreach (GameObject root in roots)
		{
			root.SetActive(true);
		}
		roots.Clear();
	}

	static readonly List<GameObject> roots = new List<GameObject>();

	// A scene root, activated once the whole scene is built.
	static T Root<T>(string name) where T : Component
	{
		GameObject go = new GameObject(name, typeof(RectTransform));
		go.SetActive(false);
		roots.Add(go);
		return go.AddComponent<T>();
	}

	// An inactive holder for objects that stand for assets, kept across scene loads or not.
	static Transform Holder(string name, bool keep)
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		if (keep)
		{
			UnityEngine.Object.DontDestroyOnLoad(go);
		}
		return go.transform;
	}

	static GameObject Child(Transform parent, string name)
	{
		GameObject go = new GameObject(name, typeof(RectTransform));
		go.transform.SetParent(parent, false);
		((RectTransform)go.transform).sizeDelta = new Vector2(400f, 50f);
		return go;
	}

	static T Ui<T>(Transform parent, string name) where T : Component
	{
		GameObject go = Child(parent, name);
		return go.GetComponent<T>() ?? go.AddComponent<T>();
	}

	static T Menu<T>(Transform menus, string name, bool active = false) where T : BaseMenu
	{
		T menu = Ui<T>(menus, name);
		menu.gameObject.SetActive(active);
		return menu;
	}

	// A column of buttons on the menu, the first its default option; each button's onClick calls its handler.
	static Button[] Buttons(BaseMenu menu, params (string name, UnityAction click)[] buttons)
	{
		Button[] made = buttons.Select((b, row) =>
		{
			GameObject go = Child(menu.transform, b.name);
			go.transform.localPosition = new Vector3(0f, -60f * row, 0f);
			go.AddComponent<Image>();
			Button button = go.AddComponent<Button>();
			if (b.click != null)
			{
				button.onClick.AddListener(b.click);
			}
			return button;
		}).ToArray();
		menu.defaultMenuOption = made[0].gameObject;
		return made;
	}

	// Fills every Image field of a controller picture map with a blank image under a holder object.
	static T Pictures<T>(T map, Transform menu, string name) where T : struct
	{
		object boxed = map;
		Transform holder = Child(menu, name).transform;
		foreach (FieldInfo f in typeof(T).GetFields().Where(f => f.FieldType == typeof(Image)))
		{
			f.SetValue(boxed, Ui<Image>(holder, f.Name));
		}
		return (T)boxed;
	}
}
