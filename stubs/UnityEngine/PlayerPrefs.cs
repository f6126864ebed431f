// Stand-in for UnityEngine.PlayerPrefs: key/value strings kept in PlayerPrefs.json in the data folder.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, string> cache;
		static string File => Path.Combine(Host.DataPath, "PlayerPrefs.json");
		static Dictionary<string, string> Prefs => cache ??= System.IO.File.Exists(File)
			? JsonSerializer.Deserialize<Dictionary<string, string>>(System.IO.File.ReadAllText(File)) : new Dictionary<string, string>();
		internal static void Clear() { cache = null; }

		public static bool HasKey(string key) => Prefs.ContainsKey(key);
		public static string GetString(string key, string defaultValue = "") => Prefs.TryGetValue(key, out string v) ? v : defaultValue;
		/// <summary>
		/// Unlike Unity, which writes prefs to disk only on Save or on quitting, this stub writes
		/// the file on every set.
		/// </summary>
		public static void SetString(string key, string value) { Prefs[key] = value; Save(); }
		public static void DeleteKey(string key) { if (Prefs.Remove(key)) Save(); }
		public static void Save() { Directory.CreateDirectory(Host.DataPath); System.IO.File.WriteAllText(File, JsonSerializer.Serialize(Prefs)); }
	}
}
