// The host side of the engine stand-in, which no game file calls: it runs frames at a set step, presses and releases keys,
// and gives Resources, scenes and asset bundles their content. The start program and the tests use it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class EngineHost
	{
		internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
		internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		internal static Func<byte[], AssetBundle> assetBundleReader;

		public static float frameStep = 1f / 60f;

		/// <summary>Exceptions thrown by script messages and coroutines; the engine logs them and goes on.</summary>
		public static IList<Exception> Errors { get { return EngineLoop.errors; } }

		public static void RunFrame() { EngineLoop.Frame(frameStep); }

		public static void RunFrames(int count)
		{
			for (int i = 0; i < count; i++) EngineLoop.Frame(frameStep);
		}

		public static void RunSeconds(float seconds) { RunFrames(Mathf.CeilToInt(seconds / frameStep)); }

		public static void PressKey(KeyCode key) { Input.Press(key); }
		public static void ReleaseKey(KeyCode key) { Input.Release(key); }

		/// <summary>Presses a key for one frame, then releases it in the next.</summary>
		public static void TapKey(KeyCode key)
		{
			Input.Press(key);
			RunFrame();
			Input.Release(key);
			RunFrame();
		}

		public static void SetResource(string path, Object asset) { resources[path] = asset; }

		public static void SetScene(string name, Action build) { scenes[name] = build; }

		public static void SetQualityLevels(params string[] names) { QualitySettings.names = names; }
		public static void SetAssetBundleReader(Func<byte[], AssetBundle> reader) { assetBundleReader = reader; }

		/// <summary>Destroys every object and clears the engine's state, as a fresh start of the program would.</summary>
		public static void Reset()
		{
			EngineLoop.Reset();
			SceneManagement.SceneManager.Reset();
			Time.Reset();
			Input.Reset();
			resources.Clear();
			scenes.Clear();
			assetBundleReader = null;
		}
	}
}
