// Stands in for Unity's PlayerPrefs: small settings kept in PlayerPrefs.json in the program's data folder.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, int> ints;

		static string FilePath
		{
			get { return Path.Combine(Application.persistentFolder, "PlayerPrefs.json"); }
		}

		static Dictionary<string, int> Ints
		{
			get
			{
				if (PlayerPrefs.ints == null)
				{
					string path = PlayerPrefs.FilePath;
					PlayerPrefs.ints = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, int>>(File.ReadAllText(path)) : new Dictionary<string, int>();
				}
				return PlayerPrefs.ints;
			}
		}

		public static int GetInt(string key)
		{
			return PlayerPrefs.GetInt(key, 0);
		}

		public static int GetInt(string key, int defaultValue)
		{
			int v;
			return PlayerPrefs.Ints.TryGetValue(key, out v) ? v : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			PlayerPrefs.Ints[key] = value;
		}

		public static void Save()
		{
			File.WriteAllText(PlayerPrefs.FilePath, JsonSerializer.Serialize(PlayerPrefs.Ints));
		}
	}
}
