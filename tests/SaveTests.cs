/*
 * These tests write progress and settings through the platform and then call Start again to load
 * them back from the save file in the temp directory held in steam. One test flips single bytes of
 * that file to check how blocks with a failed checksum are handled, and another changes its first
 * byte to check what happens on a version mismatch.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;
using ZenraVik;

public class SaveTests : FrontEndTest
{
	[Fact]
	public void ProgressAndSettingsAreKeptInRemoteStorageAndComeBackAfterARestart()
	{
		// Start runs twice with nothing cleared between the runs, so everything checked after the
		// second Start has to come from the file.
		Start();
		SaveGameInfo save = Platform.Get().saveGameInfo;
		// One UpdateAttempts call is where the expected attempt count of 1 comes from; the score
		// of 5000 and 4 stars come from UpdateScore.
		save.UpdateAttempts("T002_Track", GameDifficulty.masterDifficulty);
		save.UpdateScore("T002_Track", GameDifficulty.masterDifficulty, 5000, 4);
		Platform.SetLanguage("it");
		Platform.MasterRumbleIntensity = 0.25f;
		Platform.GraphicsPercentage = 40;
		Platform.GraphicsNativeResolution = true;
		Platform.SaveGraphicsQuality();
		Start();
		// A different object shows the save was loaded again rather than kept in memory.
		Assert.NotSame(save, Platform.Get().saveGameInfo);
		Assert.Equal(new[] { 5000, 4, 1 }, new[] { Platform.GetTrackBestScore(2, GameDifficulty.masterDifficulty),
			Platform.GetTrackBestStars(2, GameDifficulty.masterDifficulty), Platform.GetTrackNumAttempts(2, GameDifficulty.masterDifficulty) });
		Assert.Equal(GameDifficulty.masterDifficulty, Platform.GetCurrentDifficulty());
		// GraphicsVSync is never set, so its expected false is the value that comes back when
		// nothing was changed.
		Assert.Equal(new object[] { "it", 0.25f, 40, true, false },
			new object[] { Platform.GetCurrentLanguage(), Platform.MasterRumbleIntensity, Platform.GraphicsPercentage, Platform.GraphicsNativeResolution, Platform.GraphicsVSync });
	}

	// The file: version, checksum, nine settings, then a block for each of normal, advanced and master tracks:
	// count, checksum and 16 bytes a track (id, best score, stars, attempts). A failed block and those after it are
	// not taken; those before it are.
	[Fact]
	public void ATrackBlockWhoseChecksumFailsIsNotTaken()
	{
		Start();
		Platform.Get().saveGameInfo.UpdateScore("T001_Track", GameDifficulty.normalDifficulty, 1234, 3);
		Platform.Get().saveGameInfo.UpdateScore("T001_Track", GameDifficulty.masterDifficulty, 4321, 3);
		string file = Path.Combine(steam, "savegame.dat");
		byte[] bytes = File.ReadAllBytes(file);
		Assert.Equal(new[] { 1234, 4321 }, new[] { BitConverter.ToInt32(bytes, 56), BitConverter.ToInt32(bytes, 168) });
		// The same bytes array is reused, so the flip at 169 is still there on the second pass.
		// Pass one (169, inside the master score) gives 1234 and 0. Pass two adds 57, which fails
		// the normal block and drops every block after it too, giving 0 and 0.
		foreach (int at in new[] { 169, 57 })
		{
			bytes[at] ^= 1;
			File.WriteAllBytes(file, bytes);
			Start();
			Assert.Equal(new[] { at == 57 ? 0 : 1234, 0 }, new[] { Platform.GetTrackBestScore(1, GameDifficulty.normalDifficulty), Platform.GetTrackBestScore(1, GameDifficulty.masterDifficulty) });
		}
	}

	[Fact]
	public void ASaveOfAnotherVersionIsNotRead()
	{
		Start();
		Platform.SetLanguage("fr");
		Platform.Get().saveGameInfo.UpdateScore("T001_Track", GameDifficulty.normalDifficulty, 1234, 3);
		string file = Path.Combine(steam, "savegame.dat");
		byte[] bytes = File.ReadAllBytes(file);
		// Changing only the first byte is enough to reject the whole file, so the language falls
		// back to "default" and the score to 0.
		bytes[0] = 1;
		File.WriteAllBytes(file, bytes);
		Start();
		Assert.Equal(new object[] { "default", 0 }, new object[] { Platform.GetCurrentLanguage(), Platform.GetTrackBestScore(1, GameDifficulty.normalDifficulty) });
	}
}
