using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// Holds the language table and the current language. The table ships as Data/Localization.json
/// beside the game's assembly: a LocalizationMasterRows object whose rows give each key's text in
/// every language, optionally completed by one LocalizationItems file per language. Text is looked
/// up by key through TextDisplay.Text.
/// </summary>
public class LocalizationManager : MonoBehaviour
{
	static private LocalizationManager instance;
	public static LocalizationManager Instance { get { return instance; } }

	public const string TableFolder = "Data";
	public const string TableFileName = "Localization.json";

	/// <summary>
	/// Copied from the static state when the manager wakes and whenever the language changes.
	/// </summary>
	public UserLanguage currentLanguage = UserLanguage.DefaultEnglish;
	public CultureInfo cultureInfo = CultureInfo.InvariantCulture;

	static UserLanguage activeLanguage = UserLanguage.DefaultEnglish;
	static CultureInfo activeCulture = CultureInfo.InvariantCulture;

	static LocalizationMasterRow[] rows;
	static Dictionary<string, string> englishValues;
	static Dictionary<string, string> localizedValues;

	static readonly UserLanguage[] languages =
	{
		UserLanguage.DefaultEnglish,
		UserLanguage.French,
		UserLanguage.Italian,
		UserLanguage.German,
		UserLanguage.Spanish,
		UserLanguage.SimplifiedChinese,
		UserLanguage.Russian,
		UserLanguage.Polish,
		UserLanguage.PortugueseBrazilian,
		UserLanguage.PortugueseEuropean,
		UserLanguage.Swedish,
		UserLanguage.Dutch,
		UserLanguage.TraditionalChinese,
		UserLanguage.Japanese,
		UserLanguage.Czech,
		UserLanguage.Ukrainian
	};

	void Awake()
	{
		instance = this;
		currentLanguage = activeLanguage;
		cultureInfo = activeCulture;
	}

	/// <summary>
	/// Loads the table once and switches to the language stored in the preferences.
	/// </summary>
	public static void Init()
	{
		if (rows == null)
		{
			LoadTable();
		}
		SetLanguage(LanguageForCode(Preferences.ValueForKey("PrefInterfaceKeyLanguage")));
	}

	/// <summary>
	/// A missing or unreadable table leaves every lookup empty, so texts fall back to the built-in
	/// English and then to their keys.
	/// </summary>
	static void LoadTable()
	{
		rows = new LocalizationMasterRow[0];
		englishValues = new Dictionary<string, string>();
		string path = Path.Combine(AppContext.BaseDirectory, TableFolder, TableFileName);
		if (!File.Exists(path))
		{
			Debug.LogWarning("No language table at " + path);
			return;
		}
		try
		{
			LocalizationMasterRows table = JsonUtility.FromJson<LocalizationMasterRows>(File.ReadAllText(path));
			if (table != null && table.items != null)
			{
				rows = table.items;
			}
		}
		catch (Exception e)
		{
			Debug.LogError("Could not read language table " + path + ": " + e.Message);
		}
		englishValues = ValuesForLanguage(UserLanguage.DefaultEnglish);
		Debug.Log("Language table loaded: " + rows.Length + " keys");
	}

	/// <summary>
	/// Later rows with the same key replace earlier ones; empty entries are left out.
	/// </summary>
	static Dictionary<string, string> ValuesForLanguage(UserLanguage language)
	{
		var values = new Dictionary<string, string>();
		foreach (LocalizationMasterRow row in rows)
		{
			if (row == null || string.IsNullOrEmpty(row.Key))
			{
				continue;
			}
			string value = row.ValueForLanguage(language);
			if (!string.IsNullOrEmpty(value))
			{
				values[row.Key] = value;
			}
		}
		return values;
	}

	public static void SetLanguage(UserLanguage language)
	{
		if (rows == null)
		{
			LoadTable();
		}
		if (language == UserLanguage.None)
		{
			language = UserLanguage.DefaultEnglish;
		}
		activeLanguage = language;
		activeCulture = CultureForLanguage(language);
		localizedValues = language == UserLanguage.DefaultEnglish ? englishValues : ValuesForLanguage(language);
		AddLanguageFile(language);
		if (instance != null)
		{
			instance.currentLanguage = activeLanguage;
			instance.cultureInfo = activeCulture;
		}
		Debug.Log("Language: " + language + " culture " + activeCulture.Name);
	}

	/// <summary>
	/// A language may also ship its texts as a LocalizationItems file of its own, e.g.
	/// Data/Localization_fr.json; its entries replace the table's for that language.
	/// </summary>
	static void AddLanguageFile(UserLanguage language)
	{
		string path = Path.Combine(AppContext.BaseDirectory, TableFolder, "Localization_" + LanguageCode(language) + ".json");
		if (!File.Exists(path))
		{
			return;
		}
		try
		{
			LocalizationItems file = JsonUtility.FromJson<LocalizationItems>(File.ReadAllText(path));
			if (file == null || file.items == null)
			{
				return;
			}
			if (localizedValues == englishValues)
			{
				localizedValues = new Dictionary<string, string>(englishValues);
			}
			foreach (LocalizationItem item in file.items)
			{
				if (item != null && !string.IsNullOrEmpty(item.Key) && !string.IsNullOrEmpty(item.GetValue()))
				{
					localizedValues[item.Key] = item.GetValue();
				}
			}
		}
		catch (Exception e)
		{
			Debug.LogError("Could not read language file " + path + ": " + e.Message);
		}
	}

	/// <summary>
	/// Null when the current language has no text for the key.
	/// </summary>
	public static string LocalizedValueForKey(string key)
	{
		if (localizedValues == null || key == null)
		{
			return null;
		}
		localizedValues.TryGetValue(key, out string value);
		return value;
	}

	public static string EnglishValueForKey(string key)
	{
		if (englishValues == null || key == null)
		{
			return null;
		}
		englishValues.TryGetValue(key, out string value);
		return value;
	}

	public static bool HasLocalizedValueForKey(string key)
	{
		return LocalizedValueForKey(key) != null;
	}

	public static bool IsEnglish()
	{
		return activeLanguage == UserLanguage.DefaultEnglish;
	}

	/// <summary>
	/// Every language the game can be set to, in menu order.
	/// </summary>
	public static UserLanguage[] AvailableLanguages()
	{
		return (UserLanguage[])languages.Clone();
	}

	/// <summary>
	/// The code a language is stored under in the preferences.
	/// </summary>
	public static string LanguageCode(UserLanguage language)
	{
		switch (language)
		{
			case UserLanguage.French:
				return "fr";
			case UserLanguage.Italian:
				return "it";
			case UserLanguage.German:
				return "de";
			case UserLanguage.Spanish:
				return "es";
			case UserLanguage.SimplifiedChinese:
				return "zh-Hans";
			case UserLanguage.Russian:
				return "ru";
			case UserLanguage.Polish:
				return "pl";
			case UserLanguage.PortugueseBrazilian:
				return "pt-BR";
			case UserLanguage.PortugueseEuropean:
				return "pt-PT";
			case UserLanguage.Swedish:
				return "sv";
			case UserLanguage.Dutch:
				return "nl";
			case UserLanguage.TraditionalChinese:
				return "zh-Hant";
			case UserLanguage.Japanese:
				return "ja";
			case UserLanguage.Czech:
				return "cs";
			case UserLanguage.Ukrainian:
				return "uk";
			case UserLanguage.InvariantCulture:
				return "invariant";
			default:
				return "en";
		}
	}

	/// <summary>
	/// An unknown or empty code reads as English.
	/// </summary>
	public static UserLanguage LanguageForCode(string code)
	{
		if (code == LanguageCode(UserLanguage.InvariantCulture))
		{
			return UserLanguage.InvariantCulture;
		}
		foreach (UserLanguage language in languages)
		{
			if (LanguageCode(language) == code)
			{
				return language;
			}
		}
		return UserLanguage.DefaultEnglish;
	}

	/// <summary>
	/// The game's language for an operating system culture, English when the game does not have
	/// it.
	/// </summary>
	public static UserLanguage LanguageForCulture(CultureInfo culture)
	{
		string name = culture.Name;
		switch (culture.TwoLetterISOLanguageName)
		{
			case "fr":
				return UserLanguage.French;
			case "it":
				return UserLanguage.Italian;
			case "de":
				return UserLanguage.German;
			case "es":
				return UserLanguage.Spanish;
			case "zh":
				return name.Contains("Hant") || name.EndsWith("TW", StringComparison.Ordinal) || name.EndsWith("HK", StringComparison.Ordinal) || name.EndsWith("MO", StringComparison.Ordinal) ? UserLanguage.TraditionalChinese : UserLanguage.SimplifiedChinese;
			case "ru":
				return UserLanguage.Russian;
			case "pl":
				return UserLanguage.Polish;
			case "pt":
				return name.EndsWith("BR", StringComparison.Ordinal) ? UserLanguage.PortugueseBrazilian : UserLanguage.PortugueseEuropean;
			case "sv":
				return UserLanguage.Swedish;
			case "nl":
				return UserLanguage.Dutch;
			case "ja":
				return UserLanguage.Japanese;
			case "cs":
				return UserLanguage.Czech;
			case "uk":
				return UserLanguage.Ukrainian;
			default:
				return UserLanguage.DefaultEnglish;
		}
	}

	/// <summary>
	/// Numbers and dates are shown in the culture of the chosen language.
	/// </summary>
	static CultureInfo CultureForLanguage(UserLanguage language)
	{
		if (language == UserLanguage.InvariantCulture)
		{
			return CultureInfo.InvariantCulture;
		}
		string code = LanguageCode(language);
		try
		{
			return CultureInfo.GetCultureInfo(code);
		}
		catch (CultureNotFoundException)
		{
			return CultureInfo.InvariantCulture;
		}
	}

	/// <summary>
	/// Position of value in source, ignoring case and accents in the current culture; -1 when it
	/// is not found.
	/// </summary>
	public static int LocalizedIndexOf(string source, string value)
	{
		if (source == null || value == null)
		{
			return -1;
		}
		return activeCulture.CompareInfo.IndexOf(source, value, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace);
	}

	public static bool Contains(string source, string value)
	{
		return LocalizedIndexOf(source, value) >= 0;
	}

	/// <summary>
	/// Reads a whole number as the player types it in the current language, e.g. "1.500" in
	/// German; plain invariant digits are accepted too.
	/// </summary>
	public static bool TryParseIntLocalized(string text, out int value)
	{
		if (text == null)
		{
			value = 0;
			return false;
		}
		text = text.Trim();
		return int.TryParse(text, NumberStyles.Integer | NumberStyles.AllowThousands, activeCulture, out value)
			|| int.TryParse(text, NumberStyles.Integer | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value);
	}
}
