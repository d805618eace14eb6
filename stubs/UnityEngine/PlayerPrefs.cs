// Stand-in for the Unity engine: PlayerPrefs, kept in playerprefs.json in the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static readonly object sync = new object();
		static Dictionary<string, int> ints;
		static Dictionary<string, string> strings;
		static readonly JsonSerializerOptions options = new JsonSerializerOptions { WriteIndented = true };

		sealed class Stored
		{
			public Dictionary<string, int> ints { get; set; }
			public Dictionary<string, string> strings { get; set; }
		}

		static string FilePath { get { return Path.Combine(Engine.DataPath, "playerprefs.json"); } }

		internal static void Reload()
		{
			lock (sync) {
				ints = null;
			}
		}

		static void Load()
		{
			if (ints != null) {
				return;
			}
			Stored stored = null;
			try {
				if (File.Exists(FilePath)) {
					stored = JsonSerializer.Deserialize<Stored>(File.ReadAllText(FilePath), options);
				}
			}
			catch (Exception e) {
				Debug.LogWarning("PlayerPrefs could not be read: " + e.Message);
			}
			ints = stored?.ints ?? new Dictionary<string, int>();
			strings = stored?.strings ?? new Dictionary<string, string>();
		}

		/// <summary>
		/// Each set and DeleteAll writes the whole file at once; Unity keeps changes in memory and
		/// writes them on Save or at quit.
		/// </summary>
		static void Write()
		{
			Directory.CreateDirectory(Engine.DataPath);
			Stored stored = new Stored { ints = ints, strings = strings };
			string temp = FilePath + ".tmp";
			File.WriteAllText(temp, JsonSerializer.Serialize(stored, options));
			File.Move(temp, FilePath, true);
		}

		static void Remove(string key)
		{
			ints.Remove(key);
			strings.Remove(key);
		}

		public static void SetInt(string key, int value)
		{
			lock (sync) {
				Load();
				Remove(key);
				ints[key] = value;
				Write();
			}
		}

		public static void SetString(string key, string value)
		{
			lock (sync) {
				Load();
				Remove(key);
				strings[key] = value ?? "";
				Write();
			}
		}

		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue)
		{
			lock (sync) {
				Load();
				return ints.TryGetValue(key, out int value) ? value : defaultValue;
			}
		}

		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue)
		{
			lock (sync) {
				Load();
				return strings.TryGetValue(key, out string value) ? value : defaultValue;
			}
		}

		public static bool HasKey(string key)
		{
			lock (sync) {
				Load();
				return ints.ContainsKey(key) || strings.ContainsKey(key);
			}
		}

		public static void DeleteAll()
		{
			lock (sync) {
				Load();
				ints.Clear();
				strings.Clear();
				Write();
			}
		}

		public static void Save()
		{
			lock (sync) {
				Load();
				Write();
			}
		}
	}
}
