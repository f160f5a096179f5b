// Stand-in for the engine's services: Time, Input and KeyCode, Screen, Application, PlayerPrefs, Cursor, LayerMask, QualitySettings, Resources, AssetBundle.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float time { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }
		public static float timeScale = 1f;
		public static int frameCount { get; private set; }
		static float levelLoadTime;

		internal static void Advance(float dt)
		{
			frameCount++;
			unscaledDeltaTime = dt;
			deltaTime = dt * timeScale;
			time += deltaTime;
			unscaledTime += dt;
			// Grows only by the step the host passes in, so it follows game frames here; the
			// engine reads a real clock for it, whatever the frames do.
			realtimeSinceStartup += dt;
		}

		internal static void LevelLoaded() { levelLoadTime = time; }

		internal static void Reset()
		{
			deltaTime = unscaledDeltaTime = time = unscaledTime = realtimeSinceStartup = levelLoadTime = 0f;
			timeScale = 1f;
			frameCount = 0;
		}
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> toPress = new HashSet<KeyCode>(), toRelease = new HashSet<KeyCode>();

		public static bool GetKey(KeyCode key) { return held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }

		internal static void Press(KeyCode key) { toPress.Add(key); }
		internal static void Release(KeyCode key) { toRelease.Add(key); }

		internal static void NextFrame()
		{
			down.Clear();
			up.Clear();
			foreach (KeyCode k in toPress) if (held.Add(k)) down.Add(k);
			foreach (KeyCode k in toRelease) if (held.Remove(k)) up.Add(k);
			toPress.Clear();
			toRelease.Clear();
		}

		internal static void Reset() { held.Clear(); down.Clear(); up.Clear(); toPress.Clear(); toRelease.Clear(); }
	}

	public struct Resolution
	{
		public int width;
		public int height;
	}

	public static class Screen
	{
		public static int width = 1920;
		public static int height = 1080;
		public static bool fullScreen = true;
		public static Resolution[] resolutions = {
			new Resolution { width = 1280, height = 720 },
			new Resolution { width = 1600, height = 900 },
			new Resolution { width = 1920, height = 1080 },
			new Resolution { width = 2560, height = 1440 } };

		public static void SetResolution(int width, int height, bool fullscreen) { SetResolution(width, height, fullscreen, 0); }

		public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
		{
			Screen.width = width;
			Screen.height = height;
			// The new size is seen at once here and preferredRefreshRate is ignored; the engine
			// applies a resolution switch only when the current frame ends.
			fullScreen = fullscreen;
		}
	}

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French,
		German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese,
		Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified,
		ChineseTraditional, Unknown
	}

	public static class Application
	{
		public static string dataPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");
		// The engine makes the persistent data folder before the game can use it.
		static string persistent = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PersistentData");
		public static string persistentDataPath { get { Directory.CreateDirectory(persistent); return persistent; } set { persistent = value; } }
		public static int targetFrameRate = -1;
		public static bool isPlaying = true;
		public static bool isEditor = false;
		public static SystemLanguage systemLanguage = SystemLanguage.English;
	}

	// The game only ever clears its preferences and stores none, so there is nothing to keep.
	public static class PlayerPrefs
	{
		public static void DeleteAll() { }
	}

	public static class Cursor
	{
		public static bool visible = true;
	}

	public static class LayerMask
	{
		static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

		/// <summary>
		/// Only the built-in layers are known here, so a layer the project names itself gives -1
		/// where the engine would find it.
		/// </summary>
		public static int NameToLayer(string layerName) { return Array.IndexOf(names, layerName); }
	}

	public static class QualitySettings
	{
		static int level;
		public static string[] names = { "Default" };

		public static int GetQualityLevel() { return level; }
		public static void SetQualityLevel(int index) { SetQualityLevel(index, true); }

		public static void SetQualityLevel(int index, bool applyExpensiveChanges)
		{
			level = Mathf.Clamp(index, 0, names.Length - 1);
		}
	}

	public static class Resources
	{
		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static Object Load(string path, Type systemTypeInstance)
		{
			Object o;
			return EngineHost.resources.TryGetValue(path, out o) && systemTypeInstance.IsInstanceOfType(o) ? o : null;
		}

		public static T GetBuiltinResource<T>(string path) where T : Object
		{
			Object o;
			// A missing built-in is made here as a new empty object of T and kept, so later calls
			// return that same object; the engine returns its real asset.
			if (!EngineHost.resources.TryGetValue("builtin:" + path, out o))
				EngineHost.resources["builtin:" + path] = o = (Object)Activator.CreateInstance(typeof(T), true);
			o.name = Path.GetFileNameWithoutExtension(path);
			return (T)o;
		}

		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			Object[] all = Object.FindAll(type);
			Array typed = Array.CreateInstance(type, all.Length);
			Array.Copy(all, typed, all.Length);
			return (Object[])typed;
		}

		public static T[] FindObjectsOfTypeAll<T>() where T : Object { return Object.FindAll(typeof(T)).Cast<T>().ToArray(); }
	}

	public class AssetBundle : Object
	{
		internal readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

		// A bundle's content is given by the host for the bytes it was made from; unknown bytes give no bundle, as a bad file does.
		public static AssetBundle LoadFromMemory(byte[] binary)
		{
			Func<byte[], AssetBundle> reader = EngineHost.assetBundleReader;
			return reader != null ? reader(binary) : null;
		}

		public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary)
		{
			AssetBundleCreateRequest request = new AssetBundleCreateRequest { bundle = LoadFromMemory(binary) };
			// Finished before returning here, unlike the engine, which loads in the background.
			request.Complete();
			return request;
		}

		public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
		public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }

		public Object LoadAsset(string name, Type type)
		{
			Object o;
			return assets.TryGetValue(name, out o) && type.IsInstanceOfType(o) ? o : null;
		}

		public void AddAsset(string name, Object asset) { assets[name] = asset; }
		/// <summary>
		/// The flag is ignored here: the bundle is destroyed either way, while the engine with true
		/// also destroys the assets loaded from it.
		/// </summary>
		public void Unload(bool unloadAllLoadedObjects) { Object.DestroyImmediate(this); }
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		public AssetBundle assetBundle { get { return bundle; } }
		internal AssetBundle bundle;
	}
}
