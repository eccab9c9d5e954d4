// Stand-in for the Unity engine (UnityEngine): PlayerPrefs, kept in a JSON file under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	/// <summary>
	/// Unlike Unity's PlayerPrefs, there is no SetFloat, GetFloat or DeleteAll.
	/// </summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, object> s_Values;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		static Dictionary<string, object> Values
		{
			get
			{
				if (s_Values != null) return s_Values;
				s_Values = new Dictionary<string, object>();
				if (!File.Exists(FilePath)) return s_Values;
				try
				{
					PrefsFile f = JsonSerializer.Deserialize<PrefsFile>(File.ReadAllText(FilePath));
					foreach (KeyValuePair<string, int> kv in f.Ints) s_Values[kv.Key] = kv.Value;
					foreach (KeyValuePair<string, string> kv in f.Strings) s_Values[kv.Key] = kv.Value;
				}
				catch (JsonException e) { Debug.LogWarning("PlayerPrefs file unreadable: " + e.Message); }
				return s_Values;
			}
		}

		public static void SetInt(string key, int value) { Values[key] = value; }
		public static void SetString(string key, string value) { Values[key] = value; }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { object v; return Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { object v; return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue; }
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { Values.Remove(key); }

		public static void Save()
		{
			PrefsFile f = new PrefsFile();
			foreach (KeyValuePair<string, object> kv in Values)
			{
				if (kv.Value is int) f.Ints[kv.Key] = (int)kv.Value;
				else f.Strings[kv.Key] = (string)kv.Value;
			}
			File.WriteAllText(FilePath, JsonSerializer.Serialize(f));
		}

		class PrefsFile
		{
			public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
		}

		/// <summary>
		/// Not in Unity: empties the in-memory values without touching the file, which is not read
		/// again while s_Values stays non-null.
		/// </summary>
		internal static void ResetMemory() { s_Values = new Dictionary<string, object>(); }
	}
}
