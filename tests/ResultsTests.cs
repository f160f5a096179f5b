/*
 * Drives the one-player results menu and the track-failed menu, from a real run of a track through
 * to the front-end phase they lead to. Stage loads the scene, starts a track with a ribbon song
 * and registers View as the setup for the front-end scene and the track scene. It also lists that
 * scene as track 1 and builds the event system that holds the menus Menu creates. ResultsTests
 * fills the results menu's fields with Ui, flies the ribbon and seeds the saved best, then steps
 * time until Boot.OpenMenu returns the menu.
 */
using System.Linq;
using Menu;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using ZenraVik;

// A track playing in the named scene, listed as track 1, with the players' manager and the ribbons' song that the
// results look up, and an event system to build the menus under.
public static class Stage
{
	public static Transform menus;

	public static GameTrack Start(string scene, int seconds)
	{
		SceneManager.LoadScene(scene);
		EngineHost.RunFrames(3);
		Play.Add<PlayerManager>("Players");
		GameTrack track = Play.Start(seconds);
		// The ribbon song is as long as the track and is started at once.
		track.theRibbonTrack = Play.Sound("Ribbons", seconds);
		track.theRibbonTrack.Play();
		// Scenes loaded later, such as the return to the front end, also get a camera and image.
		EngineHost.SetScene(Platform.GetFrontendSceneName(), View);
		EngineHost.SetScene(scene, View);
		// One entry lists this scene as track 1, "First Track", the name both menus are expected
		// to show.
		Platform.Get().trackDatabase.entries = new[] { new TrackDatabase.TrackEntry { trackID = 1, trackName = "First Track", trackSceneName = scene, secrets = new TrackDatabase.TrackSecret[0] } };
		Events();
		return track;
	}

	// What every scene has: the main camera drawing into a texture and the image showing it.
	public static void View()
	{
		var camera = Play.Add<Camera>("View");
		camera.tag = "MainCamera";
		// A 1920x1080 target with a 24-bit depth buffer.
		camera.targetTexture = new RenderTexture(1920, 1080, 24, RenderTextureFormat.ARGB32);
		Play.Add<RawImage>("SceneRenderImage");
	}

	public static void Events()
	{
		var canvas = new GameObject("Canvas", typeof(RectTransform)).AddComponent<Canvas>();
		// Menu parents every menu to this transform, so Events must run first; Start calls it.
		menus = new GameObject("Menus", typeof(RectTransform)).AddComponent<EventSystem>().transform;
		menus.SetParent(canvas.transform, false);
		menus.gameObject.AddComponent<ZenraVikInputModule>();
	}

	public static T[] Ui<T>(Transform parent, params string[] names) where T : Component
	{
		return names.Select((name, row) =>
		{
			var go = new GameObject(name, typeof(RectTransform));
			go.transform.SetParent(parent, false);
			// Row i sits 60 units below the first, e.g. row 2 at y = -120.
			go.transform.localPosition = Vector3.down * 60f * row;
			// Reuses a component the new object already has, such as its RectTransform, and
			// otherwise adds one.
			return go.GetComponent<T>() ?? go.AddComponent<T>();
		}).ToArray();
	}

	// An inactive menu under the event system with a column of buttons calling their handlers, the first its default.
	public static T Menu<T>(params (string name, System.Action<T> click)[] buttons) where T : BaseMenu
	{
		var go = new GameObject(typeof(T).Name, typeof(RectTransform));
		// Inactive before the component is added, so the menu's Awake and Start wait until it is
		// opened.
		go.SetActive(false);
		go.transform.SetParent(menus, false);
		T menu = go.AddComponent<T>();
		Button[] made = Ui<Button>(menu.transform, buttons.Select(b => b.name).ToArray());
		foreach (var b in buttons)
		{
			// Buttons are matched by name, so a repeated name would send every handler of that
			// name to the first such button.
			made.First(m => m.name == b.name).onClick.AddListener(() => b.click(menu));
		}
		// Without buttons the default stays null.
		menu.defaultMenuOption = made.FirstOrDefault()?.gameObject;
		return menu;
	}
}

public class ResultsTests : FrontEndTest
{
	// Track 1 on the given difficulty, flown along a ribbon (a two-star run) to the results, the save holding a best.
	static Aaero_ResultsMenu Finish(GameDifficulty difficulty, int bestScore, int bestStars)
	{
		GameTrack track = Stage.Start("T001_Track", 7);
		var results = Stage.Menu<Aaero_ResultsMenu>(("Continue", m => m.RespondToContinueRequest()));
		results.trackStars = Stage.Ui<Image>(results.transform, "1", "2", "3", "4", "5");
		// Nine digits, Digit0 first. The test reads the lowest four in reverse, so Digit0 is the
		// ones place.
		results.scoreDigits = Stage.Ui<Text>(results.transform, Enumerable.Range(0, 9).Select(i => "Digit" + i).ToArray());
		results.scoreDigitThousandSeparators = Stage.Ui<Text>(results.transform, "Thousands", "Millions");
		results.trackName = Stage.Ui<Text>(results.transform, "Track")[0];
		results.filterText = Stage.Ui<Text>(results.transform, "Filter")[0];
		Settings.Get().menuSettings.resultsMenuOnePlayer = results;
		// A ribbon from 1 s to 4 s, flown with the right arrow held through a seven-second track,
		// gives the two-star run.
		Play.Ribbon(1000, 4000, 1, 0);
		EngineHost.PressKey(KeyCode.RightArrow);
		EngineHost.RunSeconds(5);
		Platform.SetCurrentDifficulty(difficulty);
		// Set after the run and before the results open. The best is always seeded for normal,
		// which Best reads back.
		Platform.Get().saveGameInfo.UpdateScore("T001_Track", GameDifficulty.normalDifficulty, bestScore, bestStars);
		// No menu is open straight after the run; two seconds later the results are open and the
		// track is paused.
		Assert.Null(Boot.OpenMenu());
		EngineHost.RunSeconds(2);
		Assert.True(Boot.OpenMenu() == results && track.IsPaused());
		return results;
	}

	static int[] Best()
	{
		return new[] { Platform.GetTrackBestScore(1, GameDifficulty.normalDifficulty), Platform.GetTrackBestStars(1, GameDifficulty.normalDifficulty) };
	}

	[Fact]
	public void TheResultsRollUpTheScoreLightTheStarsSaveTheBestAndContinue()
	{
		var results = Finish(GameDifficulty.normalDifficulty, 0, 0);
		int score = Play.ship.GetScore();
		EngineHost.RunSeconds(8);
		Assert.Equal(score.ToString(), string.Concat(results.scoreDigits.Take(4).Reverse().Select(d => d.text)));
		// A four-digit score lights Digit0 to Digit3 and only the thousands separator, and stars 1
		// and 2 of 5 are lit.
		Assert.Equal("111100000 10 11000", string.Concat(results.scoreDigits.Select(d => d.enabled ? 1 : 0)) + " "
			+ string.Concat(results.scoreDigitThousandSeparators.Select(d => d.enabled ? 1 : 0)) + " " + string.Concat(results.trackStars.Select(d => d.enabled ? 1 : 0)));
		Assert.Equal(new[] { "First Track", "Filter: Global" }, new[] { results.trackName.text, results.filterText.text });
		// A seeded best of 0 and 0 is replaced by this run's score and its two stars.
		Assert.Equal(new[] { score, 2 }, Best());
		// Return presses the default Continue button, which leads back to the front-end scene in
		// the track-select phase.
		Assert.Null(Keys(KeyCode.Return));
		Assert.Equal(new object[] { Platform.GetFrontendSceneName(), GamePhase.trackSelect }, new object[] { SceneManager.GetActiveScene().name, Platform.GetMenuPhase() });
		Assert.Empty(EngineHost.Errors);
	}

	// The switch (X, the controller's Action3) toggles the leaderboard filter; it used to stay on global.
	[Fact]
	public void TheSwitchTogglesTheFilterBetweenGlobalAndFriends()
	{
		var results = Finish(GameDifficulty.normalDifficulty, 0, 0);
		// X is the switch, and each press flips the filter text, starting from Global.
		Keys(KeyCode.X);
		Assert.Equal("Filter: Friends", results.filterText.text);
		Keys(KeyCode.X);
		Assert.Equal("Filter: Global", results.filterText.text);
		Assert.Empty(EngineHost.Errors);
	}

	// Score and stars are each kept at their best; a chillout run writes no best at all.
	[Fact]
	public void TheBestKeepsEachOfScoreAndStarsAndChilloutSavesNone()
	{
		Finish(GameDifficulty.chilloutDifficulty, 1000, 4);
		Assert.Equal(new[] { 1000, 4 }, Best());
		EngineHost.Reset();
		// Chillout left 1000 and 4 untouched. On normal the run's score replaces 1000, since it is
		// higher, while the saved 4 stars beat the run's 2 and stay.
		Finish(GameDifficulty.normalDifficulty, 1000, 4);
		Assert.Equal(new[] { Play.ship.GetScore(), 4 }, Best());
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void ShotDownTheTrackFailsToAFreezingScreenThatQuitsToTheMainMenu()
	{
		GameTrack track = Stage.Start("T001_Track", 20);
		var failed = Stage.Menu<Aaero_TrackFailedMenu>(("Quit", m => m.RespondToQuitRequest()));
		failed.trackName = Stage.Ui<Text>(failed.transform, "Track")[0];
		Settings.Get().menuSettings.trackFailedMenu = failed;
		// At most ten hits, three seconds apart, stopping once the track is over.
		for (int i = 0; i < 10 && !track.IsGameOver(); i++)
		{
			EngineHost.RunSeconds(3);
			Play.ship.ShipDestroyed();
		}
		Assert.True(track.IsGameOver() && Boot.OpenMenu() == null);
		// The failed menu opens 1.1 s after game over. 1.1 s later time is frozen, and Quit
		// restores a time scale of 1 and loads the front end's main menu.
		EngineHost.RunSeconds(1.1f);
		Assert.Same(failed, Boot.OpenMenu());
		Assert.True(track.IsPaused() && Platform.GetCurrentPhase() == GamePhase.gameOverScreen && failed.trackName.text == "First Track");
		EngineHost.RunSeconds(1.1f);
		Assert.Equal(0f, Time.timeScale);
		Assert.Null(Keys(KeyCode.Return));
		Assert.Equal(new object[] { 1f, Platform.GetFrontendSceneName(), GamePhase.mainMenu }, new object[] { Time.timeScale, SceneManager.GetActiveScene().name, Platform.GetMenuPhase() });
		Assert.Empty(EngineHost.Errors);
	}
}
