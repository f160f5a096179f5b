/*
 * Checks the game's data layer: tuning settings that SettingsManager writes to XML and reads back,
 * track lookups and ordering in TrackDatabase, the packing of secret codes, and the byte
 * serialisation of found secrets. NewSettings and Database build fresh inputs for each test, so a
 * value that is read back can only come from what was stored. The settings tests expect their file
 * in the folder dir that the base class DataFolderTest supplies.
 */
using System;
using System.IO;
using System.Linq;
using MIDITools;
using UnityEngine;
using Xunit;
using ZenraVik;
using TS = TrackDatabase.TrackSecret;

public class DataTests : DataFolderTest
{
	/// <summary>
	/// The component is added to an inactive object, so its Awake and OnEnable don't run before
	/// every category below is filled in. Each category is a new instance, so a loaded Settings
	/// shares nothing with a saved one.
	/// </summary>
	static Settings NewSettings()
	{
		var host = new GameObject("settings");
		host.SetActive(false);
		var s = host.AddComponent<Settings>();
		s.targetSettings = new TargetSettings();
		s.scoreSettings = new ScoreSettings();
		s.enemySettings = new EnemySettings();
		s.ribbonSettings = new RibbonSettings { masterTimings = new RibbonSettings.RibbonSettingsTimings() };
		// Two entries are needed so that index 1 can be set and checked.
		s.playFieldSettings = new[] { new PlayfieldSettings(), new PlayfieldSettings() };
		s.hazardSettings = new HazardSettings();
		s.playerOne = new PlayerSettings { hitRumble = new Rumblage() };
		s.playerTwo = new PlayerSettings();
		return s;
	}

	[Fact]
	public void TuningSettingsStoredToXmlLoadBackIntoEveryCategory()
	{
		var saved = NewSettings();
		// Every value below differs from its default and comes from a separate category, so each
		// assert on the loaded side proves that one category made the round trip.
		saved.visibilityRange = 321f;
		saved.debugLogVisible = true;
		saved.debugLogScreenPos = new Vector2(0.1f, 0.2f);
		saved.trackStatisticsScreenPos = new Vector2(0.3f, 0.4f);
		saved.targetSettings.damageFlashDuration = 0.7f;
		saved.scoreSettings.fiveStarThreshold = 9f;
		saved.scoreSettings.advancedFourStarThreshold = 6.5f;
		saved.scoreSettings.multiplierBonusThreshold = 777;
		saved.enemySettings.baseHitScoreImperfect = 42;
		saved.enemySettings.webEntanglementWidth = 2.5f;
		saved.ribbonSettings.masterTimings.offRibbonShieldLossTime = 3.25f;
		saved.playFieldSettings[1].shipMovementRadius = 1.75f;
		saved.hazardSettings.hazardAlertFrequency = EBarFraction.thirtysecond;
		saved.playerOne.hitRumble.frames = 12;
		saved.playerTwo.laserWidth = 0.33f;
		var manager = new GameObject("manager").AddComponent<SettingsManager>();
		manager.StoreSettings(saved);
		Assert.True(File.Exists(Path.Combine(dir, "globalSettings.xml")));

		// A second fresh Settings, so any matching value must have come from globalSettings.xml.
		var loaded = NewSettings();
		manager.LoadSettings(loaded);
		Assert.Equal(321f, loaded.visibilityRange);
		Assert.True(loaded.debugLogVisible);
		Assert.Equal(new Vector2(0.1f, 0.2f), loaded.debugLogScreenPos);
		Assert.Equal(new Vector2(0.3f, 0.4f), loaded.trackStatisticsScreenPos);
		Assert.Equal(0.7f, loaded.targetSettings.damageFlashDuration);
		// multiplierBonusThreshold holds the integer 777, which goes into the float array to be
		// compared alongside the two thresholds.
		Assert.Equal(new[] { 9f, 6.5f, 777f }, new[] { loaded.scoreSettings.fiveStarThreshold, loaded.scoreSettings.advancedFourStarThreshold, loaded.scoreSettings.multiplierBonusThreshold });
		Assert.Equal(42, loaded.enemySettings.baseHitScoreImperfect);
		Assert.Equal(2.5f, loaded.enemySettings.webEntanglementWidth);
		Assert.Equal(3.25f, loaded.ribbonSettings.masterTimings.offRibbonShieldLossTime);
		Assert.Equal(1.75f, loaded.playFieldSettings[1].shipMovementRadius);
		Assert.Equal(EBarFraction.thirtysecond, loaded.hazardSettings.hazardAlertFrequency);
		Assert.Equal(12, loaded.playerOne.hitRumble.frames);
		Assert.Equal(0.33f, loaded.playerTwo.laserWidth);
	}

	/// <summary>
	/// The two base tracks have running orders opposite to their IDs, which the sort test needs.
	/// Track 16 goes in through AddDLCTrack rather than entries. extraSecrets are appended to track
	/// 2's list, so a caller can build a newer database with more secrets.
	/// </summary>
	static TrackDatabase Database(params TS[] extraSecrets)
	{
		var db = new GameObject("tracks").AddComponent<TrackDatabase>();
		db.entries = new[] {
			new TrackDatabase.TrackEntry { trackID = 1, trackName = "One", trackArtist = "A", trackSceneName = "T001_One", runningOrderNumber = 2, starsForAdvanced = 10,
				secrets = new[] { TS.T001_Secret1, TS.T001_Secret2 } },
			new TrackDatabase.TrackEntry { trackID = 2, trackName = "Two", trackArtist = "B", trackSceneName = "T002_Two", runningOrderNumber = 1,
				secrets = new[] { TS.T002_Secret5, TS.invalid }.Concat(extraSecrets).ToArray() } };
		db.AddDLCTrack(new TrackDatabase.TrackEntry { trackID = 16, trackName = "Sixteen", trackArtist = "C", trackSceneName = "D016_Sixteen", packNumber = 1, starsForMaster = 30 });
		return db;
	}

	[Fact]
	public void TheTrackDatabaseLooksUpBaseThenDLCTracksByIdAndScene()
	{
		var db = Database();
		// An unknown scene name gives -1, and a DLC scene is found as well as base ones.
		Assert.Equal(new[] { 2, 16, -1 }, new[] { db.GetTrackIDFromSceneName("T002_Two"), db.GetTrackIDFromSceneName("D016_Sixteen"), db.GetTrackIDFromSceneName("Menu") });
		// Names can be looked up by scene or by ID; the unknown ID 99 gives an empty string.
		Assert.Equal(new[] { "Sixteen", "A", "T002_Two", "" }, new[] { db.GetTrackName("D016_Sixteen"), db.GetTrackArtist(1), db.GetTrackSceneName(2), db.GetTrackName(99) });
		// A difficulty with no requirement set, chillout on track 16, gives 0.
		Assert.Equal(new[] { 10, 30, 0 }, new[] { db.GetStarsRequirement(1, GameDifficulty.advancedDifficulty), db.GetStarsRequirement(16, GameDifficulty.masterDifficulty), db.GetStarsRequirement(16, GameDifficulty.chilloutDifficulty) });
		// "D123_x" counts as a track although no entry has that scene, while "D123x" without the
		// underscore does not. Track 16 is DLC, so it is not a base track.
		Assert.Equal(new[] { true, true, false, false }, new[] { db.IsSceneATrack("T001_One"), db.IsSceneATrack("D123_x"), db.IsSceneATrack("D123x"), db.IsBaseTrack(16) });
		// The 4 secrets are track 1's two plus both array entries of track 2, TS.invalid included;
		// track 1 alone has 2.
		Assert.Equal(new[] { 3, 4, 2 }, new[] { db.GetTotalAllTracks(), db.GetTotalSecrets(), db.GetTotalSecrets(1) });

		// After sorting, track 2 (running order 1) leads track 1 (order 2). GetNextBaseEntry walks
		// on from the last entry returned and gives null past the end.
		db.SortEntries();
		Assert.Equal(2, db.GetFirstBaseEntry().trackID);
		Assert.Equal(1, db.GetNextBaseEntry().trackID);
		Assert.Null(db.GetNextBaseEntry());
		Assert.Equal(1, db.GetTrackIndexFromID(1));
		Assert.Equal(16, db.GetFirstDLCEntry().trackID);
		Assert.Null(db.GetNextDLCEntry());
	}

	[Fact]
	public void SecretCodesPackTrackSecretAndFoundFlag()
	{
		Assert.Equal(new[] { 15, 20 }, new[] { TrackDatabase.GetTrackIDFromSecret(TS.T015_Secret20), TrackDatabase.GetSecretIDFromSecret(TS.T015_Secret20) });
		Assert.Equal(TS.T002_Secret5, TrackDatabase.GetSecretFromTrackAndSecretIDs(2, 5));
		// Setting the lowest bit marks a secret as found. Decoding ignores that bit, so the track
		// and secret IDs stay 1 and 2, and the plain code has it clear.
		short found = (short)((int)TS.T001_Secret2 | 1);
		Assert.Equal(TS.T001_Secret2, TrackDatabase.GetSecretFromShort(found));
		Assert.Equal(new[] { 1, 2 }, new[] { TrackDatabase.GetTrackIDFromSecret(found), TrackDatabase.GetSecretIDFromSecret(found) });
		Assert.True(TrackDatabase.WasSecretFound(found));
		Assert.False(TrackDatabase.WasSecretFound((short)TS.T001_Secret2));
	}

	[Fact]
	public void FoundSecretsSurviveASaveAndANewerDatabaseButNotCorruption()
	{
		// A null second argument means there are no earlier found states to carry over.
		var secrets = new SecretsFound(Database(), null);
		secrets.SecretFound(TS.T001_Secret2);
		// Reporting TS.invalid adds nothing: the totals below stay at one found secret, on track
		// 1.
		secrets.SecretFound(TS.invalid);
		Assert.Equal(new[] { 1, 1, 0 }, new[] { secrets.NumSecretsDiscovered(), secrets.NumSecretsDiscovered(1), secrets.NumSecretsDiscovered(2) });

		byte[] bytes = secrets.SerialiseToByteArray();
		// The first four bytes hold the entry count, so reading starts at index 4. A complete read
		// must leave index at the end of the array.
		int count = BitConverter.ToInt32(bytes, 0), index = 4;
		short[] states = new SecretsFound(Database(), null).DeserialiseFromByteArray(bytes, ref index, count);
		Assert.Equal(bytes.Length, index);
		// The newer database adds one secret to track 2, giving 5 entries. The found state of
		// T001_Secret2 still lands on that secret.
		var reloaded = new SecretsFound(Database(TS.T002_Secret6), states);
		Assert.Equal(5, reloaded.secretArray.Length);
		Assert.Equal(new[] { 1, 1 }, new[] { reloaded.NumSecretsDiscovered(), reloaded.NumSecretsDiscovered(1) });

		// Flipping one bit of the last byte makes the read refuse the data, and so does a count
		// one too large.
		bytes[bytes.Length - 1] ^= 0x10;
		index = 4;
		Assert.Null(secrets.DeserialiseFromByteArray(bytes, ref index, count));
		index = 4;
		Assert.Null(secrets.DeserialiseFromByteArray(bytes, ref index, count + 1));
	}

	[Fact]
	public void LoadingBeforeAnySettingsAreStoredKeepsTheSettings()
	{
		var settings = NewSettings();
		settings.visibilityRange = 321f;
		// No globalSettings.xml has been stored yet, so loading must leave the in-memory value 321
		// alone.
		new GameObject("manager").AddComponent<SettingsManager>().LoadSettings(settings);
		Assert.Equal(321f, settings.visibilityRange);
	}
}
