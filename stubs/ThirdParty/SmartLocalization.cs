// Stand-in for the SmartLocalization library: LanguageManager reads <code>.txt files (one KEY=text per line, '#' starts a comment, \n in text is a line break) from GAME_LANGUAGE_DIR, else the "Languages" folder beside the program. A language with no file leaves the current one loaded; GetTextValue gives null for a key it lacks.
using System;
using System.Collections.Generic;
using System.IO;

namespace SmartLocalization
{
	public class LanguageManager
	{
		static LanguageManager s_instance;
		readonly Dictionary<string, string> texts = new Dictionary<string, string>();

		public static LanguageManager Instance
		{
			get
			{
				if (s_instance == null)
				{
					s_instance = new LanguageManager();
					s_instance.ChangeLanguage("en");
				}
				return s_instance;
			}
		}

		// The manager is a plain object here, so it already outlives scene loads.
		public static void SetDontDestroyOnLoad()
		{
		}

		static string Folder
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("GAME_LANGUAGE_DIR");
				return string.IsNullOrEmpty(dir) ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Languages") : dir;
			}
		}

		public void ChangeLanguage(string languageCode)
		{
			string path = Path.Combine(Folder, languageCode + ".txt");
			if (!File.Exists(path))
			{
				return;
			}
			texts.Clear();
			foreach (string line in File.ReadAllLines(path))
			{
				int eq = line.IndexOf('=');
				if (eq > 0 && !line.StartsWith("#"))
				{
					texts[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Replace("\\n", "\n");
				}
			}
		}

		public string GetTextValue(string key)
		{
			string text;
			return key != null && texts.TryGetValue(key, out text) ? text : null;
		}
	}
}
