using System;
using System.IO;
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
		Chainloader.LoadPlugins(Path.Combine(dir, "../../../run/BepInEx/plugins"));
		try
		{
			Boot.Start(dir);
			DynamicRenderSize renderSize = UnityEngine.Object.FindObjectOfType<DynamicRenderSize>();
			foreach (int percentage in new[] { 10, 100 })
			{
				Screen.SetResolution(800, 600, false);
				ZenraVik.Platform.GraphicsPercentage = percentage;
				ZenraVik.Platform.UpdateGraphicalQuality();
				Assert.Equal(new[] { 1920, 1080, 1 }, new[] { Screen.width, Screen.height, Screen.fullScreen ? 1 : 0 });
				Assert.Equal(new[] { 1920, 1080 }, new[] { renderSize.width, renderSize.height });
			}
			new GameObject("ScreenResolution").AddComponent<ScreenResolution>();
			EngineHost.RunFrame();
			Assert.Equal(new[] { 1920, 1080, 1 }, new[] { Screen.width, Screen.height, Screen.fullScreen ? 1 : 0 });
		}
		finally
		{
			new Harmony("welvinor.AaeroResolutionUnlocker").UnpatchAll("welvinor.AaeroResolutionUnlocker");
			Chainloader.Plugins.Clear();
		}
	}
}
