// Stand-in for BepInEx's BepInEx.Bootstrap.Chainloader: at the game's start it creates each plugin of the plugins folder on a GameObject of its own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace BepInEx.Bootstrap
{
	public static class Chainloader
	{
		public static readonly List<BaseUnityPlugin> Plugins = new List<BaseUnityPlugin>();

		public static void LoadPlugins(string pluginsFolder)
		{
			if (!Directory.Exists(pluginsFolder)) return;
			foreach (string file in Directory.GetFiles(pluginsFolder, "*.dll", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
			{
				Type[] types;
				try { types = Assembly.LoadFrom(file).GetTypes(); }
				catch (Exception e) { Debug.LogError("Could not load " + file + ": " + e.Message); continue; }
				// This stub skips the BepInProcess and dependency checks BepInEx makes, and loads
				// in file-path order rather than dependency order.
				foreach (Type t in types.Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract && t.IsDefined(typeof(BepInPlugin), false)))
				{
					var info = (BepInPlugin)Attribute.GetCustomAttribute(t, typeof(BepInPlugin));
					Debug.Log(string.Format("Loading [{0} {1}]", info.Name, info.Version));
					var go = new GameObject(info.GUID);
					UnityEngine.Object.DontDestroyOnLoad(go);
					Plugins.Add((BaseUnityPlugin)go.AddComponent(t));
				}
			}
		}
	}
}
