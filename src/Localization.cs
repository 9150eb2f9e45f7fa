using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's text in each language. Keys are the Chinese source text; each language's table
/// (Resources/Localization/&lt;lcId&gt;) maps keys to its text as "key&lt;TAB&gt;text" lines, and a key
/// with no entry shows as itself.
/// </summary>
public static class Localization
{
	public class Language
	{
		public int lcId;

		public string name;
	}

	public static Language[] Languages = new Language[0];

	public static event Action OnLanguageChange;

	private static int currentLanguageLCID;

	private static Dictionary<string, string> currentStrings = new Dictionary<string, string>();

	public static int LanguageCount
	{
		get
		{
			return Localization.Languages.Length;
		}
	}

	/// <summary>
	/// Setting it loads that language's table; listeners hear about it when the language
	/// actually changes.
	/// </summary>
	public static int CurrentLanguageLCID
	{
		get
		{
			return Localization.currentLanguageLCID;
		}
		set
		{
			bool changed = value != Localization.currentLanguageLCID;
			Localization.currentLanguageLCID = value;
			Localization.currentStrings = Localization.LoadTable(value);
			if (changed && Localization.OnLanguageChange != null)
			{
				Localization.OnLanguageChange();
			}
		}
	}

	public static bool isZHCN
	{
		get
		{
			return Localization.currentLanguageLCID == 2052;
		}
	}

	/// <summary>
	/// Chinese, Japanese and Korean text: wide glyphs and ten-thousand based number units.
	/// </summary>
	public static bool isCJK
	{
		get
		{
			int lcid = Localization.currentLanguageLCID;
			return lcid == 2052 || lcid == 1028 || lcid == 1041 || lcid == 1042;
		}
	}

	/// <summary>
	/// Large numbers are written with K, M and G.
	/// </summary>
	public static bool isKMG
	{
		get
		{
			return !Localization.isCJK;
		}
	}

	public static bool isFRFR
	{
		get
		{
			return Localization.currentLanguageLCID == 1036;
		}
	}

	/// <summary>
	/// Reads the list of languages ("lcId&lt;TAB&gt;name" lines of Resources/Localization/languages).
	/// </summary>
	public static void Load()
	{
		List<Language> list = new List<Language>();
		TextAsset asset = Resources.Load<TextAsset>("Localization/languages");
		if (asset != null)
		{
			foreach (string line in asset.text.Split('\n'))
			{
				string[] parts = line.TrimEnd('\r').Split('\t');
				int lcid;
				if (parts.Length >= 2 && int.TryParse(parts[0], out lcid))
				{
					list.Add(new Language
					{
						lcId = lcid,
						name = parts[1]
					});
				}
			}
		}
		Localization.Languages = list.ToArray();
	}

	private static Dictionary<string, string> LoadTable(int lcid)
	{
		Dictionary<string, string> table = new Dictionary<string, string>();
		TextAsset asset = Resources.Load<TextAsset>("Localization/" + lcid.ToString());
		if (asset != null)
		{
			foreach (string line in asset.text.Split('\n'))
			{
				string entry = line.TrimEnd('\r');
				int tab = entry.IndexOf('\t');
				if (tab > 0)
				{
					table[entry.Substring(0, tab)] = entry.Substring(tab + 1).Replace("\\n", "\n");
				}
			}
		}
		return table;
	}

	public static bool CanTranslate(string key)
	{
		return key != null && Localization.currentStrings.ContainsKey(key);
	}

	public static string Translate(this string key)
	{
		if (key == null)
		{
			return "";
		}
		string text;
		if (Localization.currentStrings.TryGetValue(key, out text))
		{
			return text;
		}
		return key;
	}
}
