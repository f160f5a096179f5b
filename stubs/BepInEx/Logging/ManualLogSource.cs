// Stand-in for BepInEx's BepInEx.Logging.ManualLogSource: a named logger writing "[Level  :  Source] message" lines to the engine log.
using UnityEngine;

namespace BepInEx.Logging
{
	public class ManualLogSource
	{
		public string SourceName { get; }

		public ManualLogSource(string sourceName) { SourceName = sourceName; }

		public void LogInfo(object data) { Log("Info", data); }
		public void LogWarning(object data) { Log("Warning", data); }
		public void LogError(object data) { Log("Error", data); }
		void Log(string level, object data) { Debug.Log(string.Format("[{0,-7}:{1,10}] {2}", level, SourceName, data)); }
	}
}
