// Stand-in for BepInEx's BaseUnityPlugin and its BepInPlugin and BepInProcess attributes.
using System;
using UnityEngine;
using BepInEx.Logging;

namespace BepInEx
{
	[AttributeUsage(AttributeTargets.Class)]
	public class BepInPlugin : Attribute
	{
		public string GUID { get; }
		public string Name { get; }
		public Version Version { get; }

		public BepInPlugin(string GUID, string Name, string Version)
		{
			this.GUID = GUID;
			this.Name = Name;
			this.Version = new Version(Version);
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class BepInProcess : Attribute
	{
		public string ProcessName { get; }

		public BepInProcess(string ProcessName) { this.ProcessName = ProcessName; }
	}

	public abstract class BaseUnityPlugin : MonoBehaviour
	{
		protected ManualLogSource Logger { get; }

		protected BaseUnityPlugin()
		{
			var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
			// Without a BepInPlugin attribute this stub names the logger after the type, whereas
			// BepInEx throws.
			Logger = new ManualLogSource(info != null ? info.Name : GetType().Name);
		}
	}
}
