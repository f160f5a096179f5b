/*
 * Loads the resolution plugin from the run folder's BepInEx plugins directory and checks that its
 * Harmony patches hold both the screen and the render size at 1920x1080. A plain boot from an
 * 800x600 window first shows the game choosing 2560x1440 full screen. The second boot, with the
 * plugin loaded, must show three patched methods and keep 1920x1080 after graphics quality is set
 * to 10% and then 100%.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using HarmonyLib;
using UnityEngine;
using Xunit;

public class PluginTests : EngineTest
{
	[Fact]
	public void TheLoadedPluginPinsScreenAndRenderSizeTo1920x1080()
	{
		string dir = AppDomain.CurrentDomain.BaseDirectory;
		Screen.SetResolution(800, 600, false);
		Boot.Start(dir);
		Assert.Equal(new[] { 2560, 1440, 1 }, new[] { Screen.width, Screen.height, Screen.fullScreen ? 1 : 0 });
		EngineHost.Reset();
		Chainloader.LoadPlugins(Path.Combine(dir, "../../../run/BepInEx/plugins"));
		try
		{
			Boot.Start(dir);
			Assert.Equal(3, new Harmony("welvinor.AaeroResolutionUnlocker").GetPatchedMethods().Count());
			Assert.Equal(new[] { 1920, 1080, 1 }, new[] { Screen.width, Screen.height, Screen.fullScreen ? 1 : 0 });
			DynamicRenderSize renderSize = UnityEngine.Object.FindObjectOfType<DynamicRenderSize>();
			foreach (int percentage in new[] { 10, 100 })
			{
				Screen.SetResolution(800, 600, false);
				ZenraVik.Platform.GraphicsPercentage = percentage;
				ZenraVik.Platform.UpdateGraphicalQuality();
				Assert.Equal(new[] { 1920, 1080, 1 }, new[] { Screen.width, Screen.height, Screen.fullScreen ? 1 : 0 });
				Assert.Equal(new[] { 1920, 1080 }, new[] { renderSize.width, renderSize.height });
			}
		}
		finally
		{
			// Unpatching this id and clearing the plugin list lets later tests boot unpatched,
			// even if an assert failed.
			new Harmony("welvinor.AaeroResolutionUnlocker").UnpatchAll("welvinor.AaeroResolutionUnlocker");
			Chainloader.Plugins.Clear();
		}
	}
}
