/*
 * These tests drive the front end with key presses, setting stars directly in the save between
 * presses. They check when the difficulties and tracks unlock, that a track load counts one
 * attempt, and how ship choice behaves for an add-on that may or may not be installed.
 */
using System;
using System.IO;
using System.Linq;
using Menu;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using ZenraVik;

public class SelectTests : FrontEndTest
{
	/// <summary>
	/// The "T00" + track form only builds the T00n_Track name for single-digit tracks; the score is
	/// stars × 1000.
	/// </summary>
	static void Stars(int track, GameDifficulty difficulty, int stars)
	{
		Platform.Get().saveGameInfo.UpdateScore("T00" + track + "_Track", difficulty, stars * 1000, stars);
	}

	// From the main menu: Play, then Down count times to a difficulty and Return.
	static BaseMenu Difficulty(int down)
	{
		Keys(KeyCode.UpArrow, KeyCode.Return);
		for (int i = 0; i < down; i++)
		{
			Keys(KeyCode.DownArrow);
		}
		return Keys(KeyCode.Return);
	}

	[Fact]
	public void AdvancedOpensAtNinetyPercentOfNormalStarsAndMasterAtAllOfBoth()
	{
		Start();
		Platform.TutorialPlayed();
		Assert.IsType<Aaero_DifficultySelect>(Difficulty(1));
		Assert.Equal("advancedDifficulty", Selected);
		// Normal stars of 5 + 5 + 3 = 13 out of 15 (about 87%) leave advanced locked, so Return
		// stays on the difficulty menu. Raising track 3 to 4 gives 14/15 (about 93%), and the same
		// Return then opens track select.
		Stars(1, GameDifficulty.normalDifficulty, 5);
		Stars(2, GameDifficulty.normalDifficulty, 5);
		Stars(3, GameDifficulty.normalDifficulty, 3);
		Assert.IsType<Aaero_DifficultySelect>(Keys(KeyCode.Return));
		Stars(3, GameDifficulty.normalDifficulty, 4);
		Assert.IsType<Aaero_TrackSelect>(Keys(KeyCode.Return));
		Assert.Equal(GameDifficulty.advancedDifficulty, Platform.GetCurrentDifficulty());

		Assert.IsType<Aaero_DifficultySelect>(Keys(KeyCode.Escape, KeyCode.DownArrow, KeyCode.DownArrow));
		Assert.Equal("masterDifficulty", Selected);
		// Master needs full stars on both difficulties: normal at 15/15 with advanced at 14/15 is
		// refused, and only advanced at 15/15 opens it.
		Stars(3, GameDifficulty.normalDifficulty, 5);
		Stars(1, GameDifficulty.advancedDifficulty, 5);
		Stars(2, GameDifficulty.advancedDifficulty, 5);
		Stars(3, GameDifficulty.advancedDifficulty, 4);
		Assert.IsType<Aaero_DifficultySelect>(Keys(KeyCode.Return));
		Stars(3, GameDifficulty.advancedDifficulty, 5);
		Assert.IsType<Aaero_TrackSelect>(Keys(KeyCode.Return));
		Assert.Equal(GameDifficulty.masterDifficulty, Platform.GetCurrentDifficulty());
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void TrackSelectListsTheDatabaseLocksByStarsAndLoadsTheTrackCountingTheAttempt()
	{
		Start();
		Platform.TutorialPlayed();
		var tracks = Assert.IsType<Aaero_TrackSelect>(Difficulty(0));
		Assert.Equal(new[] { "First Track", "Second Track", "Third Track" }, tracks.panelToAddButtonsTo.transform.Cast<Transform>().Select(t => t.name).Take(3));
		Assert.Equal("Placeholder Artist", tracks.panelToAddButtonsTo.transform.GetChild(1).Find("Artist").GetComponent<UnityEngine.UI.Text>().text);
		// With two normal stars on track one the second track stays locked even though track one
		// has three advanced stars. Return leaves the selection where it was and counts no
		// attempt.
		Stars(1, GameDifficulty.normalDifficulty, 2);
		Stars(1, GameDifficulty.advancedDifficulty, 3);
		Keys(KeyCode.DownArrow, KeyCode.Return);
		Assert.Equal("Second Track", Selected);
		Assert.Equal(0, Platform.GetTrackNumAttempts(2, GameDifficulty.normalDifficulty));
		Stars(1, GameDifficulty.normalDifficulty, 3);
		// Three normal stars unlock the second track. Keys then returns null because loading the
		// track scene leaves no menu open, and the attempt is counted on normal difficulty only.
		Assert.Null(Keys(KeyCode.Return));
		Assert.Equal("T002_Track", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		Assert.Equal(1, Platform.GetTrackNumAttempts(2, GameDifficulty.normalDifficulty));
		Assert.Equal(0, Platform.GetTrackNumAttempts(2, GameDifficulty.advancedDifficulty));
		Assert.Equal(2, Platform.GetLastTrackSelected());
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void OwnedShipsAreChosenAndSavedWhileAnAddOnShipStaysLockedUnlessInstalled()
	{
		var dlc01 = new Steamworks.AppId_t(741470);
		Start();
		var ships = Assert.IsType<Aaero_ShipSelectMenu>(Keys(KeyCode.DownArrow, KeyCode.Return));
		Assert.Equal("Original", Selected);
		// Choosing DLC01 while it is not installed moves the selection but leaves the current ship
		// as Original.
		Keys(KeyCode.DownArrow, KeyCode.Return);
		Assert.Equal("DLC01", Selected);
		Assert.Equal(ShipIDs.Original, Platform.GetCurrentShip());
		// The installed flag set through StandIn_SetDlcInstalled is global, so finally clears it
		// even when an assert fails and later tests would otherwise see it set.
		try
		{
			Steamworks.SteamApps.StandIn_SetDlcInstalled(dlc01, true);
			Assert.IsType<Aaero_MainMenu>(Keys(KeyCode.Escape));
			// Reopening the ship menu returns the same menu object as before.
			Assert.Same(ships, Keys(KeyCode.DownArrow, KeyCode.Return));
			Keys(KeyCode.DownArrow, KeyCode.Return, KeyCode.Escape);
			Assert.Equal(ShipIDs.DLC01, Platform.GetCurrentShip());
			EngineHost.Reset();
			Start();
			Assert.Equal(ShipIDs.DLC01, Platform.GetCurrentShip());
			Steamworks.SteamApps.StandIn_SetDlcInstalled(dlc01, false);
			EngineHost.Reset();
			// With DLC01 uninstalled after a restart, the current ship falls back to Original, yet
			// the saved ID still holds DLC01 because the save is not rewritten.
			Start();
			Assert.Equal(ShipIDs.Original, Platform.GetCurrentShip());
			Assert.Equal((int)ShipIDs.DLC01, Platform.Get().saveGameInfo.currentSelectedShipID);
		}
		finally
		{
			Steamworks.SteamApps.StandIn_SetDlcInstalled(dlc01, false);
		}
		Assert.Empty(EngineHost.Errors);
	}
}
