/*
 * These tests play the tutorial's front end. They build the intro video and its start, pause and
 * confirm menus, set up staged tutorial tracks with their results menus, and add the stick and
 * trigger guides. Keys and timed engine runs then drive them, and each test checks the open menu,
 * the game phase and the text shown.
 */
using System.Linq;
using Menu;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using ZenraVik;

public class TutorialTests : FrontEndTest
{
	// The intro video (a 4 s movie with its sound, one subtitle from 1 s for 1 s) handing over to the start menu,
	// the pause menu and the confirm menu.
	static Aaero_Tutorial_VideoMenu Intro()
	{
		// The Yes/No options are ordered No then Yes, so Down followed by Return picks Yes.
		var confirm = Stage.Menu<Aaero_YesNoMenu>(("No", m => m.CancelSelected()), ("Yes", m => m.OkSelected()));
		var start = Stage.Menu<Aaero_Tutorial_StartMenu>(("Play", m => m.StartPressed()), ("Quit", m => m.RespondToQuitRequest()));
		var pause = Stage.Menu<Aaero_Tutorial_PauseMenu>(("Resume", m => m.HandleResume()), ("Quit", m => m.RespondToQuitRequest()));
		// Start and pause share one confirm menu.
		start.confirmMenu = pause.confirmMenu = confirm;
		var video = Stage.Menu<Aaero_Tutorial_VideoMenu>();
		video.onVideoEnding = start;
		video.pauseMenu = pause;
		// treatAsStringIDs makes the subtitle "IDS_GOOD" go through string lookup, which is why
		// the tests then expect to see "Good" on screen.
		video.treatAsStringIDs = true;
		video.subtitles = new[] { new Aaero_Tutorial_VideoMenu.Subtitle { triggerTime = 1f, theString = "IDS_GOOD", duration = 1f } };
		video.theSubtitleText = Stage.Ui<Text>(video.transform, "Subtitle")[0];
		var movie = Stage.Ui<MeshRenderer>(video.transform, "Movie")[0];
		movie.material = new Material(Shader.Find("Unlit/Texture")) { mainTexture = new MovieTexture(4f) };
		// 44100 × 4 samples at 44100 Hz gives a 4 s clip, the same length as the movie texture.
		movie.gameObject.AddComponent<AudioSource>().clip = AudioClip.Create("Movie", 44100 * 4, 2, 44100, false);
		movie.gameObject.AddComponent<MoviePlayback>();
		video.gameObject.SetActive(true);
		return video;
	}

	[Fact]
	public void TheIntroShowsItsSubtitlePausesAndSkipsToStartWhoseQuitGoesBack()
	{
		Start();
		Keys(KeyCode.Return);
		Stage.Events();
		var video = Intro();
		// At 1.5 s the subtitle, shown from 1 s for 1 s, is visible; by 2.5 s it has been cleared.
		EngineHost.RunSeconds(1.5f);
		Assert.True(Platform.GetCurrentPhase() == GamePhase.tutorial_introVideo && video.theSubtitleText.text == "Good");
		EngineHost.RunSeconds(1f);
		Assert.Equal("", video.theSubtitleText.text);
		float at = video.GetVideoTimeInSeconds();
		Assert.IsType<Aaero_Tutorial_PauseMenu>(Keys(KeyCode.P));
		// Resume is the first pause option, so Return goes straight back to the video, whose time
		// then has to lie within 0.6 s of where it was paused.
		Assert.Same(video, Keys(KeyCode.Return));
		Assert.InRange(video.GetVideoTimeInSeconds(), at, at + 0.6f);
		// Y skips the rest of the video to the start menu and moves the phase to
		// tutorial_waitingToStart.
		Assert.IsType<Aaero_Tutorial_StartMenu>(Keys(KeyCode.Y));
		Assert.Equal(GamePhase.tutorial_waitingToStart, Platform.GetCurrentPhase());
		Assert.IsType<Aaero_YesNoMenu>(Keys(KeyCode.DownArrow, KeyCode.Return));
		Assert.IsType<Aaero_MainMenu>(Keys(KeyCode.DownArrow, KeyCode.Return));
		Assert.Equal("Play", Selected);
		Assert.Empty(EngineHost.Errors);
	}

	// A tutorial stage waiting on its start menu; its results have Continue and Retry. These menus hold their own
	// event system, where their code looks for it.
	static T Waiting<T>(string scene, int seconds) where T : BaseMenu
	{
		// The track is held paused, and the scene's shared EventSystem is disabled so that only
		// the two menus' own systems take input.
		Stage.Start(scene, seconds).PauseTrack(true);
		Stage.menus.GetComponent<EventSystem>().enabled = false;
		var start = Stage.Menu<Aaero_Tutorial_StartMenu>(("Play", m => m.StartPressed()));
		// Continue is sent with DontRequireReceiver because not every results menu type handles
		// it; Retry must be handled.
		var results = Stage.Menu<T>(("Continue", m => m.SendMessage("HandleContinueRequest", SendMessageOptions.DontRequireReceiver)),
			("Retry", m => m.SendMessage("RespondToRetryRequest")));
		foreach (BaseMenu menu in new BaseMenu[] { start, results })
		{
			menu.gameObject.AddComponent<EventSystem>();
			menu.gameObject.AddComponent<ZenraVikInputModule>();
		}
		// retryOption and summaryText are set by field name through reflection, so renaming either
		// field breaks this lookup.
		results.GetType().GetField("retryOption").SetValue(results, results.transform.Find("Retry").gameObject);
		results.GetType().GetField("summaryText").SetValue(results, Stage.Ui<Text>(results.transform, "Summary")[0]);
		// Registering the results menu here lets the stage open it when play ends.
		Settings.Get().menuSettings.resultsMenuOnePlayer = results;
		start.gameObject.SetActive(true);
		EngineHost.RunFrames(10);
		return results;
	}

	[Fact]
	public void StartPlaysTheStageRatedByRibbonAccuracyWithRetryFirstBelowHalf()
	{
		var results = Waiting<Aaero_TutorialStage1_ResultsMenu>("T000_Stage1", 6);
		results.accuracyText = Stage.Ui<Text>(results.transform, "Accuracy")[0];
		Assert.Equal(GamePhase.tutorial_waitingToStart, Platform.GetCurrentPhase());
		// Holding LeftArrow for the whole stage keeps ribbon accuracy below half, so Retry is
		// preselected and the summary reads Fail under 20% and OK otherwise.
		Play.Ribbon(1000, 3000, 1, 0);
		Assert.Null(Keys(KeyCode.Return));
		EngineHost.PressKey(KeyCode.LeftArrow);
		EngineHost.RunSeconds(6);
		Assert.True(Boot.OpenMenu() == results && Platform.GetCurrentPhase() == GamePhase.tutorial_results);
		int accuracy = Platform.RibbonAverageAccuracyPercentage;
		Assert.InRange(accuracy, 0, 49);
		Assert.Equal(new[] { accuracy + "%", accuracy < 20 ? "Fail" : "OK", "Retry" }, new[] { results.accuracyText.text, results.summaryText.text, Selected });
		// Return on Retry reloads the stage scene: the GameTrack is gone and a fresh View exists.
		Keys(KeyCode.Return);
		Assert.Equal("T000_Stage1", SceneManager.GetActiveScene().name);
		Assert.True(GameTrack.Get() == null && GameObject.Find("View") != null);
		Assert.Empty(EngineHost.Errors);
	}

	// The tally counts projectiles with the enemies, retry the enemies alone; the end screen goes back on Select.
	[Fact]
	public void StageTwoTalliesShotsAndContinuesToTheEndScreenThenTheMainMenu()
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
		// Four enemies plus four projectiles make 8 encounters; four projectiles destroyed plus
		// one enemy make 5, giving the tally "5/8".
		for (int i = 0; i < 4; i++)
		{
			Platform.EnemyEncounterEx();
			Platform.ProjectileEncounter();
			Platform.ProjectileDestroyed();
		}
		Platform.EnemyDestroyedEx();
		EngineHost.RunSeconds(3);
		Assert.Same(results, Boot.OpenMenu());
		// Retry is still preselected because retry looks at enemies alone, where only 1 of 4 was
		// destroyed.
		Assert.Equal(new[] { "5/8", "Good", "Retry" }, new[] { results.enemyTallyText.text, results.summaryText.text, Selected });
		// Up then Return picks Continue and loads T000_End. There the menu phase reads trackSelect
		// while the current phase stays tutorial_results.
		Assert.IsType<Aaero_Tutorial_EndScreen>(Keys(KeyCode.UpArrow, KeyCode.Return));
		Assert.Equal(new object[] { "T000_End", GamePhase.trackSelect, GamePhase.tutorial_results }, new object[] { SceneManager.GetActiveScene().name, Platform.GetMenuPhase(), Platform.GetCurrentPhase() });
		// Return on the end screen goes back to the front-end scene with the menu phase at
		// mainMenu.
		Keys(KeyCode.Return);
		Assert.Equal(new object[] { Platform.GetFrontendSceneName(), GamePhase.mainMenu }, new object[] { SceneManager.GetActiveScene().name, Platform.GetMenuPhase() });
		Assert.Empty(EngineHost.Errors);
	}

	// The stick guides show the pushed direction or their centre; the trigger guide brightens while fire is held.
	[Fact]
	public void TheStickAndTriggerGuidesFollowTheController()
	{
		Start();
		Keys(KeyCode.Return);
		var ui = Play.Add<TutorialStick_UI>("StickUI");
		var stick = Play.Add<TutorialStick>("Stick");
		var trigger = Play.Add<TutorialTrigger>("Trigger");
		stick.stickMaterial = trigger.triggerMaterial = new Material((Shader)null);
		EngineHost.PressKey(KeyCode.UpArrow);
		EngineHost.PressKey(KeyCode.Space);
		EngineHost.RunFrame();
		Image[] images = ui.GetComponentsInChildren<Image>(true);
		// While Up and fire are held, the second image, the centre, is hidden and the fourth is
		// turned to 270° about z, checked to one decimal place.
		Assert.Equal(new[] { true, false, true, true }, images.Select(i => i.enabled));
		Assert.Equal(270f, images[3].transform.localRotation.eulerAngles.z, 1);
		Vector3[] v = stick.GetComponent<MeshFilter>().mesh.vertices;
		// Vertices 4 and 5 moving to negative x shows the stick mesh bent by the push, and
		// triggerState shows fire held.
		Assert.True(v[4].x < 0f && v[4].y < 0f && v[5].x < 0f && v[5].y > 0f && trigger.triggerState);
		EngineHost.ReleaseKey(KeyCode.UpArrow);
		EngineHost.ReleaseKey(KeyCode.Space);
		EngineHost.RunFrame();
		// On release the centre image returns, the direction images hide and triggerState clears.
		Assert.Equal(new[] { true, true, false, false }, images.Select(i => i.enabled));
		Assert.False(trigger.triggerState);
		Assert.Empty(EngineHost.Errors);
	}

	// Switch setting (X) restarts the intro, and its subtitle shows again from 1 s.
	[Fact]
	public void RestartingTheIntroShowsItsSubtitleAgain()
	{
		Start();
		Keys(KeyCode.Return);
		Stage.Events();
		var video = Intro();
		EngineHost.RunSeconds(2.5f);
		Assert.Equal("", video.theSubtitleText.text);
		// X restarts the intro from the beginning, so one second later the 1 s subtitle is on
		// screen again.
		Keys(KeyCode.X);
		EngineHost.RunSeconds(1f);
		Assert.Equal("Good", video.theSubtitleText.text);
	}

	// A movie without sound resumes where it was paused: the 4 s intro, paused at 3 s, has ended 1.5 s after the resume.
	[Fact]
	public void AnIntroWithoutSoundResumesWhereItWasPaused()
	{
		Start();
		Keys(KeyCode.Return);
		Stage.Events();
		var video = Intro();
		// With the audio source removed, playback time comes from the movie alone.
		Object.DestroyImmediate(video.GetComponentInChildren<AudioSource>());
		EngineHost.RunSeconds(3f);
		Assert.IsType<Aaero_Tutorial_PauseMenu>(Keys(KeyCode.P));
		Assert.Same(video, Keys(KeyCode.Return));
		// Paused at 3 s, the 4 s intro needs one more second after the resume to end and open the
		// start menu.
		EngineHost.RunSeconds(1f);
		Assert.IsType<Aaero_Tutorial_StartMenu>(Boot.OpenMenu());
	}
}
