using System.Linq;
using Menu;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using ZenraVik;

public class TutorialTests : FrontTest
{
	// The tutorial's menus as its scene holds them: the intro video (a four-second movie with its sound and one
	// subtitle, from 1 s for 1 s) handing over to the start menu, the pause menu and the confirm menu.
	static Aaero_Tutorial_VideoMenu Intro()
	{
		var confirm = Stage.Menu<Aaero_YesNoMenu>(("No", m => m.CancelSelected()), ("Yes", m => m.OkSelected()));
		var start = Stage.Menu<Aaero_Tutorial_StartMenu>(("Play", m => m.StartPressed()), ("Video", m => m.RespondToReplayVideoRequest()), ("Quit", m => m.RespondToQuitRequest()));
		var pause = Stage.Menu<Aaero_Tutorial_PauseMenu>(("Resume", m => m.HandleResume()), ("Quit", m => m.RespondToQuitRequest()));
		start.confirmMenu = pause.confirmMenu = confirm;
		var video = Stage.Menu<Aaero_Tutorial_VideoMenu>();
		video.onVideoEnding = start;
		video.pauseMenu = pause;
		video.treatAsStringIDs = true;
		video.subtitles = new[] { new Aaero_Tutorial_VideoMenu.Subtitle { triggerTime = 1f, theString = "IDS_GOOD", duration = 1f } };
		video.theSubtitleText = Stage.Ui<Text>(video.transform, "Subtitle")[0];
		var movie = Stage.Ui<MeshRenderer>(video.transform, "Movie")[0];
		movie.material = new Material(Shader.Find("Unlit/Texture")) { mainTexture = new MovieTexture(4f) };
		movie.gameObject.AddComponent<AudioSource>().clip = AudioClip.Create("Movie", 44100 * 4, 2, 44100, false);
		movie.gameObject.AddComponent<MoviePlayback>();
		video.gameObject.SetActive(true);
		return video;
	}

	[Fact]
	public void TheIntroVideoShowsItsSubtitlePausesAndIsSkippedToTheStartMenuWhoseConfirmedQuitGoesBack()
	{
		Start();
		Keys(KeyCode.Return);
		Assert.Equal("T000_Stage1", SceneManager.GetActiveScene().name);
		Stage.Events();
		var video = Intro();
		EngineHost.RunSeconds(1.5f);
		Assert.Equal(GamePhase.tutorial_introVideo, Platform.GetCurrentPhase());
		Assert.Equal("Good", video.theSubtitleText.text);
		EngineHost.RunSeconds(1f);
		Assert.Equal("", video.theSubtitleText.text);
		float at = video.GetVideoTimeInSeconds();
		Assert.IsType<Aaero_Tutorial_PauseMenu>(Keys(KeyCode.P));
		Assert.Equal(GamePhase.tutorial_pause, Platform.GetCurrentPhase());
		Assert.Same(video, Keys(KeyCode.Return));
		Assert.InRange(video.GetVideoTimeInSeconds(), at, at + 0.6f);
		Assert.IsType<Aaero_Tutorial_StartMenu>(Keys(KeyCode.Y));
		Assert.Equal(GamePhase.tutorial_waitingToStart, Platform.GetCurrentPhase());
		Assert.IsType<Aaero_YesNoMenu>(Keys(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Return));
		Assert.IsType<Aaero_MainMenu>(Keys(KeyCode.DownArrow, KeyCode.Return));
		Assert.Equal("Play", Selected());
		Assert.Empty(EngineHost.Errors);
	}

	// A tutorial stage of the given length, waiting on its start menu, whose results menu has Continue and Retry; these
	// menus hold their own event system, where their code looks it up.
	static T Waiting<T>(string scene, int seconds) where T : BaseMenu
	{
		Stage.Start(scene, seconds).PauseTrack(true);
		Stage.menus.GetComponent<UnityEngine.EventSystems.EventSystem>().enabled = false;
		var start = Stage.Menu<Aaero_Tutorial_StartMenu>(("Play", m => m.StartPressed()));
		var results = Stage.Menu<T>(("Continue", m => m.SendMessage("HandleContinueRequest", SendMessageOptions.DontRequireReceiver)), ("Retry", m => m.SendMessage("RespondToRetryRequest")));
		foreach (BaseMenu menu in new BaseMenu[] { start, results })
		{
			menu.gameObject.AddComponent<UnityEngine.EventSystems.EventSystem>();
			menu.gameObject.AddComponent<ZenraVikInputModule>();
		}
		results.GetType().GetField("retryOption").SetValue(results, results.transform.Find("Retry").gameObject);
		results.GetType().GetField("summaryText").SetValue(results, Stage.Ui<Text>(results.transform, "Summary")[0]);
		Settings.Get().menuSettings.resultsMenuOnePlayer = results;
		start.gameObject.SetActive(true);
		EngineHost.RunFrames(10);
		return results;
	}

	[Fact]
	public void StartPlaysTheStageAndItsResultsRateTheRibbonAccuracyWithRetryFirstBelowHalfWhichReloads()
	{
		var results = Waiting<Aaero_TutorialStage1_ResultsMenu>("T000_Stage1", 6);
		results.accuracyText = Stage.Ui<Text>(results.transform, "Accuracy")[0];
		Assert.Equal(GamePhase.tutorial_waitingToStart, Platform.GetCurrentPhase());
		Play.Ribbon(1000, 3000, 1, 0);
		Assert.Null(Keys(KeyCode.Return));
		Assert.True(Play.track.IsPlaying());
		EngineHost.PressKey(KeyCode.LeftArrow);
		EngineHost.RunSeconds(6);
		Assert.Same(results, Boot.OpenMenu());
		Assert.Equal(GamePhase.tutorial_results, Platform.GetCurrentPhase());
		int accuracy = Platform.RibbonAverageAccuracyPercentage;
		Assert.InRange(accuracy, 0, 49);
		Assert.Equal(new[] { accuracy + "%", accuracy < 20 ? "Fail" : "OK", "Retry" }, new[] { results.accuracyText.text, results.summaryText.text, Selected() });
		Keys(KeyCode.Return);
		Assert.Equal("T000_Stage1", SceneManager.GetActiveScene().name);
		Assert.True(GameTrack.Get() == null && GameObject.Find("View") != null);
		Assert.Empty(EngineHost.Errors);
	}

	// The tally counts shot projectiles with the enemies, retry looks at the enemies alone; Continue goes on to the
	// following scene, whose end screen returns to the main menu on Select.
	[Fact]
	public void StageTwoTalliesEnemiesAndProjectilesThenContinuesToTheEndScreenWhichReturnsToTheMainMenu()
	{
		var results = Waiting<Aaero_TutorialStage2_ResultsMenu>("T000_Stage2", 3);
		results.enemyTallyText = Stage.Ui<Text>(results.transform, "Tally")[0];
		results.followingSceneName = "T000_End";
		EngineHost.SetScene("T000_End", () =>
		{
			Stage.View();
			Stage.Events();
			Stage.Menu<Aaero_Tutorial_EndScreen>().gameObject.SetActive(true);
		});
		Keys(KeyCode.Return);
		for (int i = 0; i < 4; i++)
		{
			Platform.EnemyEncounterEx();
			Platform.ProjectileEncounter();
			Platform.ProjectileDestroyed();
		}
		Platform.EnemyDestroyedEx();
		EngineHost.RunSeconds(3);
		Assert.Same(results, Boot.OpenMenu());
		Assert.Equal(new[] { "5/8", "Good", "Retry" }, new[] { results.enemyTallyText.text, results.summaryText.text, Selected() });
		Keys(KeyCode.UpArrow, KeyCode.Return);
		Assert.Equal("T000_End", SceneManager.GetActiveScene().name);
		Assert.Equal(GamePhase.trackSelect, Platform.GetMenuPhase());
		Assert.IsType<Aaero_Tutorial_EndScreen>(Boot.OpenMenu());
		Assert.Equal(GamePhase.tutorial_results, Platform.GetCurrentPhase());
		Keys(KeyCode.Return);
		Assert.Equal(Platform.GetFrontendSceneName(), SceneManager.GetActiveScene().name);
		Assert.Equal(GamePhase.mainMenu, Platform.GetMenuPhase());
		Assert.Empty(EngineHost.Errors);
	}

	// The stick guides show the pushed direction (the arrow turned to point it) or their centre when let go; the
	// trigger guide brightens while fire is held.
	[Fact]
	public void TheStickAndTriggerGuidesFollowTheController()
	{
		Start();
		Keys(KeyCode.Return);
		var ui = Stage.Ui<TutorialStick_UI>(Camera.main.transform, "StickUI")[0];
		var stick = Stage.Ui<TutorialStick>(Camera.main.transform, "Stick")[0];
		var trigger = Stage.Ui<TutorialTrigger>(Camera.main.transform, "Trigger")[0];
		stick.stickMaterial = trigger.triggerMaterial = new Material((Shader)null);
		EngineHost.PressKey(KeyCode.UpArrow);
		EngineHost.PressKey(KeyCode.Space);
		EngineHost.RunFrames(3);
		Image[] images = ui.GetComponentsInChildren<Image>(true);
		Assert.Equal(new[] { true, false, true, true }, images.Select(i => i.enabled));
		Assert.Equal(270f, images[3].transform.localRotation.eulerAngles.z, 1);
		Vector3[] v = stick.GetComponent<MeshFilter>().mesh.vertices;
		Assert.True(v[4].x < 0f && v[4].y < 0f && v[5].x < 0f && v[5].y > 0f);
		Assert.Equal(Color.white * 2f, trigger.GetComponent<MeshFilter>().mesh.colors[0]);
		EngineHost.ReleaseKey(KeyCode.UpArrow);
		EngineHost.ReleaseKey(KeyCode.Space);
		EngineHost.RunFrames(3);
		Assert.Equal(new[] { true, true, false, false }, images.Select(i => i.enabled));
		Assert.Equal(Vector3.zero, stick.GetComponent<MeshFilter>().mesh.vertices[8]);
		Assert.Equal(Color.white, trigger.GetComponent<MeshFilter>().mesh.colors[0]);
		Assert.Empty(EngineHost.Errors);
	}
}
