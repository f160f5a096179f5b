/*
 * Tests the platform's online features against Steam: leaderboard upload and display, the sample
 * board, which ranks a board keeps, achievements, add-on tracks, add-on secrets and the debug log.
 * PlatformTest gives each test its own temporary folder, used both as the working directory and as
 * the Steam folder, so files such as stats.txt and .DLC files are created and removed per test.
 * Boot must run before Play and the Platform events. It registers the track database resource and
 * runs one frame so the Platform object can start.
 */
using System;
using System.IO;
using System.Linq;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using ZenraVik;

// Boots the smallest real Platform: a TrackDatabase resource and the Platform object, with Steam and the working folder in a fresh place.
public abstract class PlatformTest : EngineTest
{
	/// <summary>
	/// Captured at construction so Dispose can restore the working directory and the environment
	/// variable, which every test in the process shares.
	/// </summary>
	readonly string oldDir = Environment.CurrentDirectory;
	readonly string oldSteam = Environment.GetEnvironmentVariable("STEAM_STANDIN_DIR");
	/// <summary>
	/// A unique temporary folder per instance, "tfx" plus a GUID without hyphens, created as the
	/// field initialises and so before the constructor body runs.
	/// </summary>
	protected readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "tfx" + Guid.NewGuid().ToString("N"))).FullName;

	protected PlatformTest()
	{
		// Both point at the fresh folder, so the .DLC files the tests write and the files they
		// look for (stats.txt, leaderboards.txt) all sit in one place.
		Environment.SetEnvironmentVariable("STEAM_STANDIN_DIR", folder);
		Environment.CurrentDirectory = folder;
	}

	public override void Dispose()
	{
		// Base cleanup runs first. The working directory is moved off the folder before the folder
		// and everything in it is deleted.
		base.Dispose();
		Environment.CurrentDirectory = oldDir;
		Environment.SetEnvironmentVariable("STEAM_STANDIN_DIR", oldSteam);
		Directory.Delete(folder, true);
	}

	protected static TrackDatabase.TrackEntry Track(int id)
	{
		// The scene name is "T0" plus the id: id 77 gives "T077" and id 13 gives "T013", the names
		// the tests pass to Play.
		return new TrackDatabase.TrackEntry { trackID = id, trackName = "Track " + id, trackSceneName = "T0" + id };
	}

	protected static TrackDatabase Boot(params TrackDatabase.TrackEntry[] tracks)
	{
		Camera();
		var db = new GameObject("TrackDatabase").AddComponent<TrackDatabase>();
		db.entries = tracks;
		// Registered as the TrackDatabase resource before the Platform is added, so it is in place
		// when the Platform starts during the next frame. The method returns whatever database the
		// Platform holds after that frame.
		EngineHost.SetResource("TrackDatabase", db.gameObject);
		var platform = new GameObject("Platform").AddComponent<Platform>();
		EngineHost.RunFrame();
		return platform.trackDatabase;
	}

	static void Camera()
	{
		new GameObject("Camera").AddComponent<Camera>().tag = "MainCamera";
	}

	protected static void Play(string scene)
	{
		// Registers Camera as this scene's setup so the loaded scene gets a main camera, then runs
		// three frames after the load.
		EngineHost.SetScene(scene, Camera);
		SceneManager.LoadScene(scene);
		EngineHost.RunFrames(3);
	}
}

public class OnlineTests : PlatformTest
{
	static string Cell(Image panel, int line, string field)
	{
		return panel.transform.Find("Line " + line + " - " + field).GetComponent<Text>().text;
	}

	[Fact]
	public void ACompletedTrackIsUploadedAndShownOnTheBoard()
	{
		Boot(Track(77));
		Play("T077");
		// Score 12345, accuracy 87 and 4 stars for the running track; the asserts below expect
		// them back as "12,345", "87%" and four active star objects.
		Platform.EVENT_TrackCompleted(12345, 87, 4);
		EngineHost.RunFrames(2);

		var panel = new GameObject("Board").AddComponent<Image>();
		var display = panel.gameObject.AddComponent<LeaderboardDisplay>();
		// One frame lets the display start before it is given a track; the twenty after give the
		// board time to arrive and be drawn.
		EngineHost.RunFrame();
		display.SetTrackID(77);
		EngineHost.RunFrames(20);

		Assert.Equal("1", Cell(panel, 0, "Rank"));
		Assert.Equal(SteamFriends.GetPersonaName(), Cell(panel, 0, "GamerTag"));
		Assert.Equal("12,345", Cell(panel, 0, "Score"));
		Assert.Equal("87%", Cell(panel, 0, "Accuracy"));
		// Counts which of Star0 to Star4 on row 0 are active; exactly four must be, one per star
		// reported.
		Assert.Equal(4, Enumerable.Range(0, 5).Count(i => panel.transform.Find("Line 0 - Star" + i).gameObject.activeSelf));
		// Row 1 has no entry, and an empty row shows "-" as its score.
		Assert.Equal("-", Cell(panel, 1, "Score"));
	}

	[Fact]
	public void TheSampleBoardFillsOneRowPerPlayer()
	{
		// The board should add filled copies of the sample row under this layout. The sample
		// itself is inactive, so the activeSelf filter below leaves it out.
		var layout = new GameObject("Layout", typeof(RectTransform));
		var sample = new GameObject("Row", typeof(RectTransform));
		sample.transform.SetParent(layout.transform);
		foreach (var field in new[] { "GamerTag", "Score", "Rank", "Collected", "Missed" })
		{
			var text = new GameObject(field).AddComponent<Text>();
			text.transform.SetParent(sample.transform);
		}
		sample.SetActive(false);
		new GameObject("Board").AddComponent<GameLeaderboard>().leaderboardRowLayout = sample;
		EngineHost.RunFrames(2);

		// Only active children count as rows; two rows means one copy per sample player.
		var rows = Enumerable.Range(0, layout.transform.childCount).Select(i => layout.transform.GetChild(i)).Where(r => r.gameObject.activeSelf).ToList();
		Func<int, string, string> cell = (row, field) => rows[row].Find(field).GetComponent<Text>().text;
		Assert.Equal(2, rows.Count);
		Assert.Equal(new[] { "Sample Player 1", "65542", "1", "2001", "101" }, new[] { cell(0, "GamerTag"), cell(0, "Score"), cell(0, "Rank"), cell(0, "Collected"), cell(0, "Missed") });
		Assert.Equal(new[] { "Sample Player 2", "2" }, new[] { cell(1, "GamerTag"), cell(1, "Rank") });
	}

	[Fact]
	public void ABoardKeepsTheTopThreeAndTheLatest32OtherRanks()
	{
		var board = Leaderboard.Create(5, GameDifficulty.normalDifficulty);
		// Ranks 1 to 40, each with score 1000 minus its rank. The asserts then show which ranks
		// the board still holds.
		for (int rank = 1; rank <= 40; rank++)
		{
			board.InsertEntry(rank, rank, "P" + rank, 1000 - rank, 3, 90, 0);
		}
		// Ranks 1 to 3 stay. Of the other 37, only the 32 inserted last (ranks 9 to 40) are kept,
		// so rank 8 is gone and reads "-".
		Assert.Equal("P1", board.FindFromRank(1).gamerTag);
		Assert.Equal("P9", board.FindFromRank(9).gamerTag);
		Assert.Equal("-", board.FindFromRank(8).gamerTag);
		// Track 3 maps to a name, while track 16 uses its number; the final letter is the
		// difficulty (M for master, A for advanced).
		Assert.Equal("LB_ALPHA_CENTAURI_M", Leaderboard.SteamLeaderboardID(3, GameDifficulty.masterDifficulty));
		Assert.Equal("LB_16_A", Leaderboard.SteamLeaderboardID(16, GameDifficulty.advancedDifficulty));
	}

	[Fact]
	public void AchievementsAreSetAndStoredOnTheNextFrame()
	{
		Boot(Track(10), Track(13));
		Play("T013");
		string stats = Path.Combine(folder, "stats.txt");
		Platform.SetCurrentDifficulty(GameDifficulty.chilloutDifficulty);
		Platform.EVENT_TrackCompleted(100, 50, 3);
		EngineHost.RunFrames(2);
		// A chillout completion leaves neither stats.txt nor leaderboards.txt after two frames.
		Assert.False(File.Exists(stats));
		Assert.False(File.Exists(Path.Combine(folder, "leaderboards.txt")));

		// Set before Play loads T010, so this completion counts on advanced; the achievement
		// expected for it, A_TRACK_10_A, ends in A.
		Platform.SetCurrentDifficulty(GameDifficulty.advancedDifficulty);
		Play("T010");
		Platform.EVENT_TrackCompleted(100, 50, 3);
		Platform.EVENT_BossDefeated();
		// With 50 and 60 passed, the 25 and 50 steps for both stars and secrets are stored, but
		// not A_70_NORMAL_STARS or A_100_SECRETS.
		Platform.EVENT_UpdateStarAndSecretTotals(50, 0, 0, 60);
		Platform.EVENT_CreditsWatched();
		// Nothing is written in the same frame as the events; the file appears only after the next
		// frame.
		Assert.False(File.Exists(stats));
		EngineHost.RunFrame();

		// Each stored achievement is a line made of "A", a tab, then its name.
		var stored = File.ReadAllLines(stats);
		foreach (var name in new[] { "A_TRACK_10_A", "A_KILL_WORM", "A_25_NORMAL_STARS", "A_50_NORMAL_STARS", "A_25_SECRETS", "A_50_SECRETS", "A_CREDITS" })
		{
			Assert.Contains("A\t" + name, stored);
		}
		Assert.DoesNotContain("A\tA_70_NORMAL_STARS", stored);
		Assert.DoesNotContain("A\tA_100_SECRETS", stored);
		// The chillout run of track 13 stored nothing under this name.
		Assert.DoesNotContain("A\tA_TRACK_13_INVALID", stored);
	}

	/// <summary>
	/// Writes a .DLC file holding one catalogue and one entry for track 16 in pack 2 under the
	/// given app id. It contains eight fixed header bytes, the serialised catalogue, the serialised
	/// track, then the long value 8 as eight bytes.
	/// </summary>
	static void WriteDLC(string path, uint appID)
	{
		var entry = new DLCTrack.DLCEntry { trackID = 16, trackName = "Extra", trackSceneName = "D016_EXTRA", previewImageName = "preview", offsetToSceneAssetBundle_Ex = 4, sizeOfSceneAssetBundle = 4 };
		var catalogue = new DLCCatalogue { numberOfEntries = 1, packageNumber = 2, steamAppID = appID };
		using (var fs = File.Create(path))
		{
			fs.Write(new byte[] { (byte)'H', 0, 0, 0, (byte)'S', 0, 0, 0 }, 0, 8);
			foreach (var block in new[] { catalogue.SerialiseToByteArray(), new DLCTrack { dlcEntry = entry }.SerialiseToByteArray(), BitConverter.GetBytes(8L) })
			{
				fs.Write(block, 0, block.Length);
			}
		}
	}

	// The start scans the working folder's .DLC files before any save is loaded.
	[Fact]
	public void AddOnTracksLoadAtTheStartOnlyWhenTheAddOnIsOwned()
	{
		// appID is the one written into the file. ship is installed first: it makes
		// CheckShipOwnership(ShipIDs.DLC01) true but does not load the track.
		var appID = new AppId_t(990016);
		var ship = new AppId_t(741470);
		WriteDLC(Path.Combine(folder, "Extra.DLC"), appID.m_AppId);
		// The bundle reader below serves this sprite as "preview", matching the entry's
		// previewImageName, so the loaded track's preview must be this same instance.
		var preview = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero);
		try
		{
			SteamApps.StandIn_SetDlcInstalled(ship, true);
			global::Boot.Start(AppDomain.CurrentDomain.BaseDirectory);
			Assert.Empty(EngineHost.Errors);
			// With only the ship installed, the file is skipped: no add-on tracks, no board for
			// track 16, and load progress stays 0.
			Assert.Equal(0, Platform.Get().trackDatabase.GetTotalDLCTracks());
			Assert.True(Platform.CheckShipOwnership(ShipIDs.DLC01));
			Assert.Null(Platform.GetLeaderboard(16, GameDifficulty.normalDifficulty, Leaderboard.Filter.global));
			Platform.LoadDLCTrackAssetBundle_Async(16);
			Assert.Equal(0, Platform.GetTrackAssetLoadedPercentage(16));

			// A second start after a reset, with the track's own app id installed and a reader
			// that serves the preview sprite.
			EngineHost.Reset();
			EngineHost.SetAssetBundleReader(bytes =>
			{
				var bundle = new AssetBundle();
				bundle.AddAsset("preview", preview);
				return bundle;
			});
			SteamApps.StandIn_SetDlcInstalled(appID, true);
			global::Boot.Start(AppDomain.CurrentDomain.BaseDirectory);
			Assert.Empty(EngineHost.Errors);
			// Scanning again right after the start reports false, since the start has already
			// loaded this file.
			Assert.False(Platform.ScanForTrackDLC());
		}
		finally
		{
			// Cleared in finally so a failing assert never leaves either add-on marked installed
			// for later tests.
			SteamApps.StandIn_SetDlcInstalled(appID, false);
			SteamApps.StandIn_SetDlcInstalled(ship, false);
		}
		var track = Platform.Get().trackDatabase.GetFirstDLCEntry();
		Assert.Equal(new object[] { 16, "Extra", 2, preview }, new object[] { track.trackID, track.trackName, track.packNumber, track.previewImage });
		Assert.Equal(1, Platform.Get().trackDatabase.GetTotalDLCTracks());
		// Loading the track also adds a record for track 16 to the save's normal-difficulty add-on
		// info.
		Assert.Contains(Platform.Get().saveGameInfo.normalDifficulty_DLC.trackInfo, info => info.trackID == 16);
		Assert.NotNull(Platform.GetLeaderboard(16, GameDifficulty.normalDifficulty, Leaderboard.Filter.global));
		Platform.LoadDLCTrackAssetBundle_Async(16);
		// Once the track is owned and loaded, progress reads 100 straight away.
		Assert.Equal(100, Platform.GetTrackAssetLoadedPercentage(16));
	}

	[Fact]
	public void AddOnSecretsAreFoundOnceAndSurviveTheSave()
	{
		// The second (16, 2) adds no entry, so there are 3 entries in all, 2 of them for track 16.
		// The true argument marks (16, 2) as already found.
		var secrets = new DLCSecretsFound();
		secrets.AddSecretEntry(16, 1);
		secrets.AddSecretEntry(16, 2, true);
		secrets.AddSecretEntry(17, 1);
		secrets.AddSecretEntry(16, 2);
		Assert.True(secrets.SecretFound(16, 1));
		// SecretFound reports true only the first time; after that the secret counts as
		// discovered.
		Assert.False(secrets.SecretFound(16, 1));
		// Track 16 has 2 discovered: (16, 2) was added as found and (16, 1) has just been found.
		// Track 17 has none.
		Assert.Equal(new[] { 3, 2, 2, 0 }, new[] { secrets.TotalSecrets(), secrets.TotalSecrets(16), secrets.NumSecretsDiscovered(16), secrets.NumSecretsDiscovered(17) });

		byte[] saved = secrets.SerialiseToByteArray();
		// 4 bytes plus 9 per entry: 4 + 3 × 9 = 31.
		Assert.Equal(4 + 3 * 9, saved.Length);
		var loaded = new DLCSecretsFound();
		int at = 0;
		Assert.True(loaded.ConstructFromByteArray(ref saved, ref at, saved.Length));
		Assert.Equal(new[] { 3, 2 }, new[] { loaded.TotalSecrets(), loaded.NumSecretsDiscovered() });
		at = 0;
		// A length one byte short of the 31 saved bytes is rejected.
		Assert.False(new DLCSecretsFound().ConstructFromByteArray(ref saved, ref at, saved.Length - 1));
	}

	[Fact]
	public void TheDebugLogKeepsTheLatest32Lines()
	{
		// Boot with no tracks still brings up the Platform and its default log.
		Boot();
		var log = Platform.GetDefaultLog();
		// Cleared so lines logged while booting do not count towards the 32.
		log.Clear();
		for (int i = 0; i < 40; i++)
		{
			Platform.Log("line {0}", i);
		}
		// LogAccess prints into the same default log, formatted like Platform.Log, in its own
		// colour.
		new LogAccess(null, Color.red).Print("via {0}", "access");
		Assert.Equal(32, log.NumItems);
		Assert.Equal("line 9", log.GetItem(0).entryText);
		Assert.Equal("via access", log.GetItem(31).entryText);
		Assert.Equal(Color.red, log.GetItem(31).colour);
	}

	// The track select scans again each time it opens, so an add-on bought while the game runs loads then.
	[Fact]
	public void AnAddOnBoughtWhileTheGameRunsLoadsAtTheNextScan()
	{
		var appID = new AppId_t(990016);
		WriteDLC(Path.Combine(folder, "Extra.DLC"), appID.m_AppId);
		try
		{
			global::Boot.Start(AppDomain.CurrentDomain.BaseDirectory);
			// Nothing is installed yet, so the first scan loads nothing.
			Assert.False(Platform.ScanForTrackDLC());
			// The reader is set before the scan that loads the bundle; an empty bundle is enough
			// here.
			EngineHost.SetAssetBundleReader(bytes => new AssetBundle());
			SteamApps.StandIn_SetDlcInstalled(appID, true);
			Assert.True(Platform.ScanForTrackDLC());
		}
		finally
		{
			SteamApps.StandIn_SetDlcInstalled(appID, false);
		}
		Assert.Equal(1, Platform.Get().trackDatabase.GetTotalDLCTracks());
	}
}
