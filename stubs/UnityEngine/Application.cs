// Stand-in for the Unity engine (UnityEngine): Application; a level is only a name: loading one destroys what is not kept.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		static List<string> s_Levels = new List<string> { "" };
		static string s_LoadedLevelName = "";

		public static string loadedLevelName { get { return s_LoadedLevelName; } }

		public static string persistentDataPath
		{
			get
			{
				// Unity gives a fixed per-platform folder; this stub uses the
				// UNITY_PERSISTENT_DATA_PATH variable or a SpeedRunning folder under the temp
				// path, and creates it on each read.
				string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(path)) path = Path.Combine(Path.GetTempPath(), "SpeedRunning");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		/// <summary>
		/// Unity answers whether the level is in the build; this stub accepts any non-empty name.
		/// </summary>
		public static bool CanStreamedLevelBeLoaded(string levelName) { return !string.IsNullOrEmpty(levelName); }

		public static void LoadLevel(string name) { EngineLoop.RequestLevel(name, false, null); }
		public static void LoadLevelAdditive(string name) { EngineLoop.RequestLevel(name, true, null); }
		public static AsyncOperation LoadLevelAsync(string name) { return RequestAsync(name, false); }
		public static AsyncOperation LoadLevelAdditiveAsync(string name) { return RequestAsync(name, true); }
		static AsyncOperation RequestAsync(string name, bool additive)
		{
			AsyncOperation op = new AsyncOperation();
			EngineLoop.RequestLevel(name, additive, op);
			return op;
		}

		internal static int SetLoadedLevel(string name)
		{
			int index = s_Levels.IndexOf(name);
			if (index < 0) { s_Levels.Add(name); index = s_Levels.Count - 1; }
			s_LoadedLevelName = name;
			return index;
		}

		internal static void ResetLevel()
		{
			s_LoadedLevelName = "";
		}

		public static void Quit()
		{
			if (EngineLoop.QuitRequested) return;
			EngineLoop.QuitRequested = true;
			EngineLoop.SendToAll("OnApplicationQuit", null);
			PlayerPrefs.Save();
		}

		/// <summary>
		/// Unity opens the address in the system browser; this stub only logs it.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
	}
}
