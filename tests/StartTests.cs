/*
 * Boot runs against a fresh temp directory given through STEAM_STANDIN_DIR and must reach the main
 * menu with the platform ready and at least one file written there; finally clears the variable
 * and deletes the directory.
 */
using System;
using System.IO;
using Menu;
using UnityEngine;
using Xunit;

public class StartTests : EngineTest
{
	[Fact]
	public void StartReachesTheMainMenuWithASaveCreated()
	{
		string steam = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		Environment.SetEnvironmentVariable("STEAM_STANDIN_DIR", steam);
		try
		{
			Assert.IsType<Aaero_MainMenu>(Boot.Start(AppDomain.CurrentDomain.BaseDirectory));
			Assert.True(ZenraVik.Platform.IsReady());
			Assert.NotEmpty(Directory.GetFiles(steam));
			Assert.Empty(EngineHost.Errors);
		}
		finally
		{
			Environment.SetEnvironmentVariable("STEAM_STANDIN_DIR", null);
			Directory.Delete(steam, true);
		}
	}
}
