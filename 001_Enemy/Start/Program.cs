// The game's start: builds the boot objects (Boot), then reads key names from standard input, one a line, presses each
// for a frame and runs half a second of frames after it, printing the selected button and the open menu. The engine's
// log goes to the console. It ends at the end of the input or when the game quits.
using System;
using UnityEngine;
using UnityEngine.EventSystems;

static class Program
{
	static void Main()
	{
		Boot.Start(AppDomain.CurrentDomain.BaseDirectory);
		Report("start");
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			KeyCode key;
			if (line.Trim().Length == 0)
			{
				continue;
			}
			if (!Boot.TryKey(line, out key))
			{
				Console.WriteLine("> unknown key name: " + line.Trim());
				continue;
			}
			EngineHost.TapKey(key);
			EngineHost.RunFrames(30);
			Report(key.ToString());
		}
	}

	static void Report(string after)
	{
		EventSystem events = EventSystem.current;
		GameObject selected = events != null ? events.currentSelectedGameObject : null;
		Menu.BaseMenu menu = Boot.OpenMenu();
		Console.WriteLine("> after {0}: selected {1}, menu {2}", after, selected != null ? selected.name : "none", menu != null ? menu.name : "none");
	}
}
