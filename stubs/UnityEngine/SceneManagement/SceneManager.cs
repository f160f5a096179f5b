// Stand-in for the engine's UnityEngine.SceneManagement: scenes by name, loading (a load destroys what DontDestroyOnLoad did not keep),
// the scene-changed events. A scene's content is what the host registered for its name; a scene with none loads empty.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		internal string sceneName;

		public string name { get { return sceneName; } }

		public static bool operator ==(Scene a, Scene b) { return a.sceneName == b.sceneName; }
		public static bool operator !=(Scene a, Scene b) { return a.sceneName != b.sceneName; }
		public override bool Equals(object o) { return o is Scene && (Scene)o == this; }
		public override int GetHashCode() { return (sceneName ?? "").GetHashCode(); }
	}

	public static class SceneManager
	{
		internal static readonly Scene dontDestroyScene = new Scene { sceneName = "DontDestroyOnLoad" };
		static Scene active = new Scene { sceneName = "" };
		static readonly List<KeyValuePair<string, AsyncOperation>> pending = new List<KeyValuePair<string, AsyncOperation>>();

		public static event UnityAction<Scene, Scene> activeSceneChanged;
		public static Scene GetActiveScene() { return active; }

		public static void LoadScene(string sceneName) { LoadSceneAsync(sceneName).allowSceneActivation = true; }

		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			AsyncOperation op = new AsyncOperation();
			pending.Add(new KeyValuePair<string, AsyncOperation>(sceneName, op));
			return op;
		}

		// Loads advance one step a frame; one held back by allowSceneActivation stays at 0.9.
		internal static void RunPendingLoads()
		{
			foreach (var load in pending.ToList())
			{
				AsyncOperation op = load.Value;
				op.progressValue = Mathf.Min(0.9f, op.progressValue + 0.3f);
				if (op.progressValue < 0.9f || !op.allowSceneActivation) continue;
				pending.Remove(load);
				Load(load.Key);
				op.Complete();
			}
		}

		static void Load(string sceneName)
		{
			foreach (GameObject go in Object.live.OfType<GameObject>().Where(g => !g.destroyed && g.transform.parent == null && g.scene != dontDestroyScene).ToList())
				go.DestroyNow();
			Scene previous = active;
			active = new Scene { sceneName = sceneName };
			Time.LevelLoaded();
			Action build;
			if (EngineHost.scenes.TryGetValue(sceneName, out build)) build();
			// A handler's exception is logged and ends that event's call, as in the engine, not the frame.
			try { if (activeSceneChanged != null) activeSceneChanged(previous, active); } catch (Exception e) { EngineLoop.Report(e); }
		}

		internal static void Reset()
		{
			pending.Clear();
			active = new Scene { sceneName = "" };
			activeSceneChanged = null;
		}
	}
}
