using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The player's settings, kept in PlayerPrefs. Option preferences are stored as strings (a
/// localization key or a number, "On"/"Off" for switches), the audio volumes as floats from 0 to
/// 100 as the sliders write them. Apply reads one stored value into the static state below and
/// passes it on to the part of the game it affects; ApplyAll does so for every preference.
/// </summary>
public static class Preferences
{
	public const string On = "On";
	public const string Off = "Off";

	public const string LanguageKey = "PrefInterfaceKeyLanguage";
	public const string ScalingKey = "PrefInterfaceKeyScaling";
	public const string AutosaveKey = "PrefInterfaceKeyAutosave";
	public const string TargetingKey = "PrefInterfaceKeyTargeting";
	public const string FramerateKey = "PrefVideoKeyFramerate";
	public const string MeshInstancingKey = "PrefVideoKeyMeshInstancing";
	public const string BeltAnimationKey = "PrefVideoKeyBeltAnimation";
	public const string WindKey = "PrefVideoKeyWind";

	public const string MasterVolumeKey = "PrefAudioMasterVolume";
	public const string MusicVolumeKey = "PrefAudioMusicVolume";
	public const string AmbientVolumeKey = "PrefAudioAmbientSoundVolume";
	public const string SoundEffectVolumeKey = "PrefAudioSoundEffectVolume";
	public const string InterfaceVolumeKey = "PrefAudioInterfaceVolume";

	public const string ScalingAuto = "PrefInterfaceOptionScalingAuto";
	public const string FramerateUnlimited = "PrefVideoOptionFramerateUnlimited";

	// Volumes from 0 to 1.
	public static float masterVolume = 1f;
	public static float musicVolume = 1f;
	public static float ambientVolume = 1f;
	public static float soundEffectVolume = 1f;
	public static float interfaceVolume = 1f;

	// Set from the launch arguments.
	public static bool isSafeMode;
	public static bool shouldShowAdminPanel;

	/// <summary>
	/// Set at startup when the graphics device cannot instance meshes, or is known to do it badly.
	/// </summary>
	public static bool disableInstancingFromHardware;
	public static bool DisableMeshInstancing;

	public static bool enableGamepad = true;
	public static bool IsSecondaryTargeting;
	public static bool secondaryActionDelete;
	public static bool IsTutorialEnabled = true;
	public static bool showObjectLabels = true;
	public static bool useGlobalHotbars;
	public static bool useParticles = true;
	public static bool IsShowingObjectLights = true;

	/// <summary>
	/// 0 stops belts, 1 moves every belt tier at one rate, 2 gives each tier its own rate.
	/// </summary>
	public static int BeltAnimationSpeed = 2;

	public static float windMultiplier = 1f;

	static readonly string[] boolOptions = { On, Off };

	static readonly string[] videoKeys =
	{
		FramerateKey,
		MeshInstancingKey,
		"PrefVideoKeyAnimateWorkers",
		"PrefVideoKeyParticles",
		"PrefVideoKeyObjectLights",
		BeltAnimationKey,
		WindKey
	};

	static readonly string[] interfaceKeys =
	{
		LanguageKey,
		ScalingKey,
		AutosaveKey,
		TargetingKey,
		"PrefInterfaceKeySecondaryActionDelete",
		"PrefInterfaceKeyScreenEdgeScrolling",
		"PrefInterfaceKeyTutorial",
		"PrefInterfaceKeyInformationalPopups",
		"PrefInterfaceKeyItemTooltips",
		"PrefInterfaceKeyAlertBubbles",
		"PrefInterfaceKeyObjectLabels",
		"PrefInterfaceKeyGlobalHotbars",
		"PrefInterfaceKeyBuildMultiple",
		"PrefInterfaceKeyContextCommands",
		"PrefInterfaceKeyInvertCameraX",
		"PrefInterfaceKeyInvertCameraY",
		"PrefInterfaceKeyInvertGamepadCameraX",
		"PrefInterfaceKeyInvertGamepadCameraY",
		"PrefInterfaceDisableGamepad"
	};

	static readonly string[] audioKeys =
	{
		MasterVolumeKey,
		MusicVolumeKey,
		AmbientVolumeKey,
		SoundEffectVolumeKey,
		InterfaceVolumeKey
	};

	/// <summary>
	/// Choices of the preferences that are not switches. Language choices come from the
	/// localization manager.
	/// </summary>
	static readonly Dictionary<string, string[]> options = new Dictionary<string, string[]>
	{
		{ FramerateKey, new[] { "30", "60", "120", "144", FramerateUnlimited } },
		{ BeltAnimationKey, new[] { Off, "PrefVideoOptionBeltAnimationUniform", "PrefVideoOptionBeltAnimationTiered" } },
		{ WindKey, new[] { Off, "PrefVideoOptionWindLow", "PrefVideoOptionWindNormal" } },
		{ ScalingKey, new[] { ScalingAuto, "75", "90", "100", "110", "125", "150", "175", "200" } },
		{ AutosaveKey, new[] { Off, "5", "10", "15", "30", "60" } },
		{ TargetingKey, new[] { "primary", "secondary" } }
	};

	/// <summary>
	/// Value of each preference the player has not set. Switches missing here default to On.
	/// </summary>
	static readonly Dictionary<string, string> defaults = new Dictionary<string, string>
	{
		{ FramerateKey, "60" },
		{ BeltAnimationKey, "PrefVideoOptionBeltAnimationTiered" },
		{ WindKey, "PrefVideoOptionWindNormal" },
		{ ScalingKey, ScalingAuto },
		{ AutosaveKey, "10" },
		{ TargetingKey, "primary" },
		{ "PrefInterfaceKeySecondaryActionDelete", Off },
		{ "PrefInterfaceKeyGlobalHotbars", Off },
		{ "PrefInterfaceKeyBuildMultiple", Off },
		{ "PrefInterfaceKeyInvertCameraX", Off },
		{ "PrefInterfaceKeyInvertCameraY", Off },
		{ "PrefInterfaceKeyInvertGamepadCameraX", Off },
		{ "PrefInterfaceKeyInvertGamepadCameraY", Off },
		{ "PrefInterfaceDisableGamepad", Off }
	};

	const float DefaultVolume = 100f;

	/// <summary>
	/// Runs first at startup: stores the volumes and the language that have no value yet, so the
	/// sliders and the language menu show them, and reads every stored value. Nothing is applied
	/// to the game yet; ApplyAll does that once the managers exist.
	/// </summary>
	public static void Init()
	{
		foreach (string key in audioKeys)
		{
			if (!PlayerPrefs.HasKey(key))
			{
				PlayerPrefs.SetFloat(key, DefaultVolume);
			}
		}
		if (!PlayerPrefs.HasKey(LanguageKey))
		{
			PlayerPrefs.SetString(LanguageKey, LocalizationManager.LanguageCode(LocalizationManager.LanguageForCulture(CultureInfo.CurrentUICulture)));
		}
		foreach (string key in AllKeys())
		{
			ReadValue(key);
		}
	}

	static IEnumerable<string> AllKeys()
	{
		foreach (string key in audioKeys)
		{
			yield return key;
		}
		foreach (string key in videoKeys)
		{
			yield return key;
		}
		foreach (string key in interfaceKeys)
		{
			yield return key;
		}
	}

	public static string[] VideoPreferenceKeys()
	{
		return (string[])videoKeys.Clone();
	}

	public static string[] InterfacePreferenceKeys()
	{
		return (string[])interfaceKeys.Clone();
	}

	public static string[] PreferenceOptionsForKey(string key)
	{
		if (key == LanguageKey)
		{
			UserLanguage[] languages = LocalizationManager.AvailableLanguages();
			var codes = new string[languages.Length];
			for (int i = 0; i < languages.Length; i++)
			{
				codes[i] = LocalizationManager.LanguageCode(languages[i]);
			}
			return codes;
		}
		if (options.TryGetValue(key, out string[] keyOptions))
		{
			return (string[])keyOptions.Clone();
		}
		return (string[])boolOptions.Clone();
	}

	public static bool HasKey(string key)
	{
		return PlayerPrefs.HasKey(key);
	}

	static string DefaultValueForKey(string key)
	{
		if (key == LanguageKey)
		{
			return LocalizationManager.LanguageCode(UserLanguage.DefaultEnglish);
		}
		if (key == MeshInstancingKey)
		{
			return StringValueForBool(!disableInstancingFromHardware);
		}
		if (defaults.TryGetValue(key, out string value))
		{
			return value;
		}
		return On;
	}

	public static string ValueForKey(string key)
	{
		return PlayerPrefs.GetString(key, DefaultValueForKey(key));
	}

	public static void SetValueForKey(string key, string value)
	{
		PlayerPrefs.SetString(key, value);
		Apply(key);
	}

	public static bool GetBoolValue(string key)
	{
		return ValueForKey(key) == On;
	}

	public static void SetBoolValue(string key, bool value)
	{
		SetValueForKey(key, StringValueForBool(value));
	}

	public static string StringValueForBool(bool value)
	{
		return value ? On : Off;
	}

	/// <summary>
	/// A stored name that is not a member of T gives defaultValue.
	/// </summary>
	public static T GetEnumPreference<T>(string key, T defaultValue) where T : struct
	{
		if (PlayerPrefs.HasKey(key) && Enum.TryParse(PlayerPrefs.GetString(key), out T value) && Enum.IsDefined(typeof(T), value))
		{
			return value;
		}
		return defaultValue;
	}

	public static void SetEnumPreference<T>(string key, T value) where T : struct
	{
		PlayerPrefs.SetString(key, value.ToString());
	}

	/// <summary>
	/// The quick build hotkey the player gave an object, or an empty string.
	/// </summary>
	public static string GetHotkey(EntityId entityId)
	{
		return PlayerPrefs.GetString("PrefHotkey" + entityId.type + entityId.intId, string.Empty);
	}

	/// <summary>
	/// A number option is a percentage, e.g. "125" gives 1.25; automatic scales with the screen
	/// height against 1080 lines, between 0.75 and 2.
	/// </summary>
	public static float ScalingForVideoOption(string option)
	{
		if (option == ScalingAuto || !int.TryParse(option, NumberStyles.Integer, CultureInfo.InvariantCulture, out int percent))
		{
			return Mathf.Clamp(Screen.height / 1080f, 0.75f, 2f);
		}
		return percent / 100f;
	}

	/// <summary>
	/// Minutes between autosaves; 0 for Off.
	/// </summary>
	public static int IntervalForAutosaveOption(string option)
	{
		if (int.TryParse(option, NumberStyles.Integer, CultureInfo.InvariantCulture, out int minutes))
		{
			return minutes;
		}
		return 0;
	}

	/// <summary>
	/// Frames a second; -1 for unlimited.
	/// </summary>
	public static int FrameRateFromOption(string option)
	{
		if (int.TryParse(option, NumberStyles.Integer, CultureInfo.InvariantCulture, out int frameRate))
		{
			return frameRate;
		}
		return -1;
	}

	public static void ApplyAll()
	{
		foreach (string key in AllKeys())
		{
			Apply(key);
		}
	}

	/// <summary>
	/// Reads the stored value and hands it to what it affects.
	/// </summary>
	public static void Apply(string key)
	{
		ReadValue(key);
		switch (key)
		{
			case MasterVolumeKey:
			case MusicVolumeKey:
				if (MusicPlayer.Instance != null)
				{
					MusicPlayer.Instance.UpdateVolume();
				}
				break;
			case LanguageKey:
				LocalizationManager.SetLanguage(LocalizationManager.LanguageForCode(ValueForKey(key)));
				// The preference names on the options screen are in the old language until rebuilt.
				if (Menu.Instance != null && Menu.Instance.videoPreferencesMenu != null)
				{
					Menu.Instance.videoPreferencesMenu.isStale = true;
				}
				break;
			case ScalingKey:
				if (Menu.Instance != null && Menu.Instance.canvas != null)
				{
					Menu.Instance.canvas.scaleFactor = ScalingForVideoOption(ValueForKey(key));
				}
				break;
			case "PrefInterfaceKeyScreenEdgeScrolling":
				if (CustomCursor.Instance != null && CustomCursor.Instance.userInput != null)
				{
					CustomCursor.Instance.userInput.allowScreenEdgeScrolling = GetBoolValue(key);
				}
				break;
			case AutosaveKey:
				TimeManager.autosaveIntervalSeconds = IntervalForAutosaveOption(ValueForKey(key)) * 60f;
				break;
			case FramerateKey:
				int frameRate = FrameRateFromOption(ValueForKey(key));
				// A set frame rate only holds with vertical sync off.
				QualitySettings.vSyncCount = frameRate > 0 ? 0 : 1;
				Application.targetFrameRate = frameRate;
				break;
		}
	}

	/// <summary>
	/// Copies one stored value into the static state.
	/// </summary>
	static void ReadValue(string key)
	{
		switch (key)
		{
			case MasterVolumeKey:
				masterVolume = VolumeForKey(key);
				break;
			case MusicVolumeKey:
				musicVolume = VolumeForKey(key);
				break;
			case AmbientVolumeKey:
				ambientVolume = VolumeForKey(key);
				break;
			case SoundEffectVolumeKey:
				soundEffectVolume = VolumeForKey(key);
				break;
			case InterfaceVolumeKey:
				interfaceVolume = VolumeForKey(key);
				break;
			case MeshInstancingKey:
				// The player's choice wins over the hardware default, except where the device
				// cannot instance at all.
				DisableMeshInstancing = !GetBoolValue(key) || !SystemInfo.supportsInstancing || !SystemInfo.supportsComputeShaders;
				break;
			case "PrefVideoKeyParticles":
				useParticles = GetBoolValue(key);
				break;
			case "PrefVideoKeyObjectLights":
				IsShowingObjectLights = GetBoolValue(key);
				break;
			case BeltAnimationKey:
				BeltAnimationSpeed = Math.Max(0, Array.IndexOf(options[BeltAnimationKey], ValueForKey(key)));
				break;
			case WindKey:
				string wind = ValueForKey(key);
				windMultiplier = wind == Off ? 0f : wind == "PrefVideoOptionWindLow" ? 0.5f : 1f;
				break;
			case TargetingKey:
				IsSecondaryTargeting = ValueForKey(key) == "secondary";
				break;
			case "PrefInterfaceKeySecondaryActionDelete":
				secondaryActionDelete = GetBoolValue(key);
				break;
			case "PrefInterfaceKeyTutorial":
				IsTutorialEnabled = GetBoolValue(key);
				break;
			case "PrefInterfaceKeyObjectLabels":
				showObjectLabels = GetBoolValue(key);
				break;
			case "PrefInterfaceKeyGlobalHotbars":
				useGlobalHotbars = GetBoolValue(key);
				break;
			case "PrefInterfaceDisableGamepad":
				enableGamepad = !GetBoolValue(key);
				break;
		}
	}

	/// <summary>
	/// Stored from 0 to 100; an unset volume is full.
	/// </summary>
	static float VolumeForKey(string key)
	{
		return Mathf.Clamp01(PlayerPrefs.GetFloat(key, DefaultVolume) / 100f);
	}
}
