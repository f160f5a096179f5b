/*
 * Drives the game's menus and phases end to end: each test starts a track or the front end, builds
 * menus as inactive GameObjects under an event system, wires their buttons by hand, advances the
 * engine clock with EngineHost and then checks the phase, scene, music time and menu left showing.
 * Menus are handed to Settings' menu settings, and the game opens them from there; the keys then
 * move the selection through buttons stacked in a column. All tests but the volume test end by
 * requiring EngineHost.Errors to be empty, so a logged error fails a flow even when its visible
 * result looks right.
 */
using System.Linq;
using Menu;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using ZenraVik;

/// <summary>
/// The tests compare Keys' result with the menu that should be showing after the presses, and with
/// null once play has resumed and no menu is open.
/// </summary>
public class FlowTests : FrontEndTest
{
	// An event system under a canvas, the parent the menus look their input up in, as a scene holds it.
	static Transform Events()
	{
		// Both objects are created with a RectTransform so they carry the transform type UI
		// objects use rather than a plain Transform.
		var canvas = new GameObject("Canvas", typeof(RectTransform)).AddComponent<Canvas>();
		var events = new GameObject("Menus", typeof(RectTransform)).AddComponent<EventSystem>();
		events.transform.SetParent(canvas.transform, false);
		// The game's own input module sits on the event system, so key presses reach the menus by
		// the same path as in play.
		events.gameObject.AddComponent<ZenraVikInputModule>();
		return events.transform;
	}

	// An inactive menu with a column of buttons, the first its default option.
	static T Menu<T>(Transform events, params string[] buttons) where T : BaseMenu
	{
		var go = new GameObject(typeof(T).Name, typeof(RectTransform));
		// The object is inactive before its menu is added, so the menu waits hidden until the game
		// itself shows it.
		go.SetActive(false);
		go.transform.SetParent(events, false);
		T menu = go.AddComponent<T>();
		foreach (string name in buttons)
		{
			var b = new GameObject(name, typeof(RectTransform));
			b.transform.SetParent(go.transform, false);
			// Each button sits 60 units below the one before, by sibling index (0, -60, -120), so
			// Down moves from the first button to the second; every Keys(DownArrow, Return) below
			// relies on this order.
			b.transform.localPosition = new Vector3(0f, -60f * b.transform.GetSiblingIndex(), 0f);
			b.AddComponent<Image>();
			b.AddComponent<Button>();
		}
		// A menu built with no buttons, such as the account picker, gets a null default option
		// instead of failing on GetChild(0).
		menu.defaultMenuOption = buttons.Length > 0 ? go.transform.GetChild(0).gameObject : null;
		return menu;
	}

	static Button Button(BaseMenu menu, string name)
	{
		// Find looks only at direct children by name, so the name must be one of those passed to
		// Menu.
		return menu.transform.Find(name).GetComponent<Button>();
	}

	static T[] Children<T>(Transform parent, int count) where T : Component
	{
		// Builds count siblings named by type and index, e.g. Text0 and Text1 for count 2, each
		// sized 50 by 50.
		return Enumerable.Range(0, count).Select(i =>
		{
			var go = new GameObject(typeof(T).Name + i, typeof(RectTransform));
			go.transform.SetParent(parent, false);
			((RectTransform)go.transform).sizeDelta = new Vector2(50f, 50f);
			return go.AddComponent<T>();
		}).ToArray();
	}

	// A track playing two seconds with the pause menu (Resume, Quit) and its confirm menu (No, Yes); Escape opens it.
	static Aaero_PauseMenu Pause()
	{
		var track = Play.Start();
		// The ribbon track plays beside the song so the pause has both sources to freeze;
		// PauseFreezesATrackThatHasNoRibbonSong covers a track without one.
		track.theRibbonTrack = Play.Sound("Ribbons", 20);
		track.theRibbonTrack.Play();
		// Registers how the front-end scene is built: a FrontEnd camera tagged MainCamera
		// rendering into a 1920x1080 texture, and a SceneRenderImage; the quit test later loads
		// this scene and finds that camera.
		EngineHost.SetScene(Platform.GetFrontendSceneName(), () =>
		{
			var camera = new GameObject("FrontEnd").AddComponent<Camera>();
			camera.tag = "MainCamera";
			camera.targetTexture = new RenderTexture(1920, 1080, 24, RenderTextureFormat.ARGB32);
			Play.Add<RawImage>("SceneRenderImage");
		});
		Transform events = Events();
		var pause = Menu<Aaero_PauseMenu>(events, "Resume", "Quit");
		// The confirm menu becomes the pause menu's confirmMenu, the one opened when Quit is
		// chosen.
		var confirm = pause.confirmMenu = Menu<Aaero_YesNoMenu>(events, "No", "Yes");
		// The first button of each menu keeps play (Resume, No) and the second leaves it (Quit,
		// Yes), so Down then Return always picks the leaving choice.
		Button(pause, "Resume").onClick.AddListener(pause.HandleResume);
		Button(pause, "Quit").onClick.AddListener(pause.RespondToQuitRequest);
		Button(confirm, "No").onClick.AddListener(confirm.CancelSelected);
		Button(confirm, "Yes").onClick.AddListener(confirm.OkSelected);
		// The pause menu is registered in settings so the game can open it when Escape is pressed.
		Settings.Get().menuSettings.pauseMenu = pause;
		// Two seconds of play give the track a nonzero music time before the pause.
		EngineHost.RunSeconds(2);
		Assert.Same(pause, Keys(KeyCode.Escape));
		return pause;
	}

	// A player without an account during play is asked for one; once picked, the picker closes and the song plays on.
	[Fact]
	public void PickingAnAccountDuringPlayClosesThePickerAndPlaysOn()
	{
		var track = Play.Start();
		Transform events = Events();
		// The pause menu is registered here too, though no key in this test opens it.
		Settings.Get().menuSettings.pauseMenu = Menu<Aaero_PauseMenu>(events, "Resume", "Quit");
		var picker = Settings.Get().menuSettings.aquireUserMenu = Menu<AquireUserMenu>(events);
		EngineHost.RunSeconds(1);
		// With no user on the default player, the picker dialog has to ask for one.
		Platform.Get().defaultPlayer.playerUser = null;
		Platform.Get().StartAccountPickerDialog();
		// Opening the picker shows it and pauses the track straight away.
		Assert.True(picker.gameObject.activeSelf && track.IsPaused());
		// No key is pressed: within a second the picker closes by itself and the track plays on.
		EngineHost.RunSeconds(1);
		Assert.False(picker.gameObject.activeSelf);
		Assert.False(track.IsPaused());
		Assert.Equal(GamePhase.trackPlaying, Platform.GetCurrentPhase());
		// About two seconds have run in all, less the time the picker held the pause, so music
		// time must land between 1500 and 2100 ms.
		Assert.InRange(track.musicTime, 1500, 2100);
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void PauseFreezesTheTrackAndAConfirmedQuitReturnsToTheFrontEnd()
	{
		var pause = Pause();
		// Music time is read once paused and must not move over another full second.
		int paused = Play.track.musicTime;
		EngineHost.RunSeconds(1);
		Assert.Equal(paused, Play.track.musicTime);
		Assert.Equal(GamePhase.pauseMenu, Platform.GetCurrentPhase());
		// Down then Return picks Quit, which opens the confirm menu.
		Assert.Same(pause.confirmMenu, Keys(KeyCode.DownArrow, KeyCode.Return));
		// Down then Return on the confirm menu picks Yes, leaving the track for the front-end
		// scene.
		Keys(KeyCode.DownArrow, KeyCode.Return);
		Assert.Equal(Platform.GetFrontendSceneName(), SceneManager.GetActiveScene().name);
		Assert.NotNull(GameObject.Find("FrontEnd"));
		Assert.Equal(GamePhase.mainMenu, Platform.GetMenuPhase());
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void ACancelledQuitKeepsThePauseAndResumePlaysOn()
	{
		var pause = Pause();
		int paused = Play.track.musicTime;
		// Quit first opens the confirm menu, whose default option is No.
		Assert.Same(pause.confirmMenu, Keys(KeyCode.DownArrow, KeyCode.Return));
		// Return on No closes the confirm menu and leaves the pause menu showing, with the track
		// still frozen.
		Assert.Same(pause, Keys(KeyCode.Return));
		Assert.Equal(paused, Play.track.musicTime);
		// Selection is back on Resume, the pause menu's default option.
		Assert.Equal("Resume", Selected);
		// Return on Resume closes every menu, so Keys gives null.
		Assert.Null(Keys(KeyCode.Return));
		// Music time must have moved on from the frozen value by 300 to 700 ms, showing play
		// resumed without a jump.
		Assert.InRange(Play.track.musicTime, paused + 300, paused + 700);
		Assert.Equal(GamePhase.trackPlaying, Platform.GetCurrentPhase());
		// No FrontEnd camera exists, so no scene change took place.
		Assert.Null(GameObject.Find("FrontEnd"));
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void CreditsRunTheirPagesInTurnThenSetTheAchievement()
	{
		// FindObjectsOfTypeAll also finds inactive objects, which is how the hidden credits menu
		// is reached.
		Start();
		// The achievement is cleared first so only this run can set it.
		Steamworks.SteamUserStats.ClearAchievement("A_CREDITS");
		var credits = Resources.FindObjectsOfTypeAll<Aaero_CreditsMenu>()[0];
		// Two Text pages under the credits menu replace its page array, so page timing can be
		// watched.
		credits.thePageArray = Children<Text>(credits.transform, 2).Select(t => new CreditsPage { thePage = t.gameObject }).ToArray();
		GameObject first = credits.thePageArray[0].thePage, second = credits.thePageArray[1].thePage;
		// Three Down presses and Return from the main menu open the credits.
		Assert.Same(credits, Keys(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Return));
		Assert.False(first.activeSelf || second.activeSelf);
		// Each page shows for three seconds in turn: the first by 3 s, the second by 6 s.
		EngineHost.RunSeconds(3);
		Assert.True(first.activeSelf && !second.activeSelf);
		EngineHost.RunSeconds(3);
		Assert.True(!first.activeSelf && second.activeSelf);
		bool achieved;
		Steamworks.SteamUserStats.GetAchievement("A_CREDITS", out achieved);
		Assert.False(achieved);
		// The achievement is set only after the last page has run, by 9 s, not while it shows.
		EngineHost.RunSeconds(3);
		Steamworks.SteamUserStats.GetAchievement("A_CREDITS", out achieved);
		Assert.True(achieved);
		// Return on the credits goes back to the main menu.
		Assert.IsType<Aaero_MainMenu>(Keys(KeyCode.Return));
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void PauseFreezesATrackThatHasNoRibbonSong()
	{
		var track = Play.Start();
		// Unlike Pause(), nothing assigns theRibbonTrack here, so the pause must freeze a track
		// whose ribbon track is not set up.
		var pause = Menu<Aaero_PauseMenu>(Events(), "Resume", "Quit");
		Settings.Get().menuSettings.pauseMenu = pause;
		EngineHost.RunSeconds(2);
		Assert.Same(pause, Keys(KeyCode.Escape));
		int paused = track.musicTime;
		EngineHost.RunSeconds(1);
		Assert.Equal(paused, track.musicTime);
		Assert.Equal(GamePhase.pauseMenu, Platform.GetCurrentPhase());
		Assert.Empty(EngineHost.Errors);
	}

	// At the frame rate the game sets (100 a second), resuming fades the sound back up to the chosen level.
	[Fact]
	public void ResumeFadesTheSoundBackToTheChosenVolume()
	{
		Pause();
		// The open pause menu has the listener silenced.
		Assert.Equal(0f, AudioListener.volume);
		// Frames are stepped at the game's target frame rate for this test, so the fade-up runs
		// per frame at the rate the game sets.
		EngineHost.frameStep = 1f / Application.targetFrameRate;
		try
		{
			Keys(KeyCode.Return);
			EngineHost.RunSeconds(1);
		}
		finally
		{
			// The finally block puts the 1/60 s step back even when a key press or run throws.
			EngineHost.frameStep = 1f / 60f;
		}
		// After one second the volume must equal the chosen level exactly, not be partway up.
		Assert.Equal(Platform.GetDesiredVolume(), AudioListener.volume);
	}
}
