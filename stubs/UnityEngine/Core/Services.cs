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
		public static float fixedDeltaTime = 0.02f;
		public static float smoothDeltaTime { get { return deltaTime; } }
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
		public static bool anyKey { get { return held.Count > 0; } }
		public static bool anyKeyDown { get { return down.Count > 0; } }
		public static Vector3 mousePosition { get { return Vector3.zero; } }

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
		public int refreshRate;
		public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
	}

	public static class Screen
	{
		public static int width = 1920;
		public static int height = 1080;
		public static bool fullScreen = true;
		public static int sleepTimeout;
		public static Resolution[] resolutions = {
			new Resolution { width = 1280, height = 720, refreshRate = 60 },
			new Resolution { width = 1600, height = 900, refreshRate = 60 },
			new Resolution { width = 1920, height = 1080, refreshRate = 60 },
			new Resolution { width = 2560, height = 1440, refreshRate = 60 } };
		public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }

		public static void SetResolution(int width, int height, bool fullscreen) { SetResolution(width, height, fullscreen, 0); }

		public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
		}
	}

	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, LinuxPlayer = 13, PS4 = 25, XboxOne = 27 }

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
		public static string persistentDataPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PersistentData");
		public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
		public static int targetFrameRate = -1;
		public static bool isPlaying = true;
		public static bool isEditor = false;
		public static bool runInBackground;
		public static SystemLanguage systemLanguage = SystemLanguage.English;
		public static RuntimePlatform platform = RuntimePlatform.WindowsPlayer;
		public static string version = "1.0";
		public static bool isQuitting { get; private set; }

		public static event Action quitting;

		public static void Quit()
		{
			if (isQuitting) return;
			isQuitting = true;
			foreach (Object o in Object.FindAll(typeof(MonoBehaviour))) EngineLoop.Call(o, "OnApplicationQuit", null);
			if (quitting != null) quitting();
		}

		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }

		internal static void Reset() { isQuitting = false; }
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, string> values;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.txt"); } }

		static Dictionary<string, string> Values
		{
			get
			{
				if (values == null)
				{
					values = new Dictionary<string, string>();
					if (File.Exists(FilePath))
						foreach (string line in File.ReadAllLines(FilePath))
						{
							int eq = line.IndexOf('=');
							if (eq > 0) values[line.Substring(0, eq)] = line.Substring(eq + 1);
						}
				}
				return values;
			}
		}

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { Values.Remove(key); }
		public static void DeleteAll() { Values.Clear(); Save(); }
		public static void SetInt(string key, int value) { Values[key] = value.ToString(); }
		public static void SetFloat(string key, float value) { Values[key] = value.ToString(System.Globalization.CultureInfo.InvariantCulture); }
		public static void SetString(string key, string value) { Values[key] = value; }
		public static int GetInt(string key, int defaultValue = 0) { string v; int i; return Values.TryGetValue(key, out v) && int.TryParse(v, out i) ? i : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0f) { string v; float f; return Values.TryGetValue(key, out v) && float.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out f) ? f : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { string v; return Values.TryGetValue(key, out v) ? v : defaultValue; }

		public static void Save()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllLines(FilePath, Values.Select(p => p.Key + "=" + p.Value).ToArray());
		}
	}

	public enum CursorLockMode { None, Locked, Confined }

	public static class Cursor
	{
		public static bool visible = true;
		public static CursorLockMode lockState;
	}

	public struct LayerMask
	{
		static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
		int mask;

		public int value { get { return mask; } set { mask = value; } }
		public static implicit operator int(LayerMask mask) { return mask.mask; }
		public static implicit operator LayerMask(int intVal) { return new LayerMask { mask = intVal }; }

		public static int NameToLayer(string layerName)
		{
			int i = Array.IndexOf(names, layerName);
			if (i >= 0 || string.IsNullOrEmpty(layerName)) return i;
			int extra = EngineHost.layers.IndexOf(layerName);
			if (extra < 0) { EngineHost.layers.Add(layerName); extra = EngineHost.layers.Count - 1; }
			return 8 + extra;
		}

		public static string LayerToName(int layer) { return layer < names.Length ? names[layer] : layer - 8 < EngineHost.layers.Count ? EngineHost.layers[layer - 8] : ""; }
		public static int GetMask(params string[] layerNames) { return layerNames.Aggregate(0, (m, n) => m | 1 << NameToLayer(n)); }
	}

	public static class QualitySettings
	{
		static int level;
		public static string[] names = { "Default" };
		public static int vSyncCount;
		public static int antiAliasing;

		public static int GetQualityLevel() { return level; }
		public static void SetQualityLevel(int index) { SetQualityLevel(index, true); }

		public static void SetQualityLevel(int index, bool applyExpensiveChanges)
		{
			level = Mathf.Clamp(index, 0, names.Length - 1);
			vSyncCount = names[level].Contains("VSync") ? 1 : 0;
		}
	}

	public static class Resources
	{
		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		public static Object Load(string path, Type systemTypeInstance)
		{
			Object o;
			return EngineHost.resources.TryGetValue(path, out o) && systemTypeInstance.IsInstanceOfType(o) ? o : null;
		}

		public static T GetBuiltinResource<T>(string path) where T : Object
		{
			Object o;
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
		public static AsyncOperation UnloadUnusedAssets() { AsyncOperation op = new AsyncOperation(); op.Complete(); return op; }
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
		public string[] GetAllAssetNames() { return assets.Keys.ToArray(); }
		public void Unload(bool unloadAllLoadedObjects) { Object.DestroyImmediate(this); }
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		public AssetBundle assetBundle { get { return bundle; } }
		internal AssetBundle bundle;
	}
}
