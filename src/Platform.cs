using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// The platform the game runs on: where files are kept, the user's language, achievements and
/// stats, and workshop items. This base keeps everything on the local machine under
/// Application.persistentDataPath; Steam and GOG override what their services do differently.
/// Only one platform is live at a time, through Instance.
/// </summary>
public class Platform : MonoBehaviour
{
	static private Platform instance;
	public static Platform Instance { get { return instance; } }

	/// <summary>
	/// Set by StartupManager when the chosen platform failed and the standalone one took over.
	/// </summary>
	public static bool isOfflineMode;

	/// <summary>
	/// StartupManager waits for this before it moves past the platform phase.
	/// </summary>
	public bool isReady;

	public bool IsReady { get { return isReady; } }

	protected Dictionary<AchievementType, string> achievementKeys;
	protected Dictionary<StatType, string> statKeys;

	const string StatPrefix = "PlatformStat";
	const string AchievementPrefix = "PlatformAchievement";

	/// <summary>
	/// The latest platform to wake up becomes the instance.
	/// </summary>
	protected virtual void Awake()
	{
		instance = this;
		if (achievementKeys == null)
		{
			achievementKeys = new Dictionary<AchievementType, string>(new AchievementEqualityComparer());
		}
		if (statKeys == null)
		{
			statKeys = new Dictionary<StatType, string>(new StatEqualityComparer());
		}
	}

	/// <summary>
	/// A platform destroyed after another took over (the failed one in a fallback) leaves the
	/// instance alone.
	/// </summary>
	protected virtual void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	/// <summary>
	/// False means the platform could not start, and StartupManager falls back to standalone. The
	/// local platform needs nothing to start.
	/// </summary>
	public virtual bool Init()
	{
		isReady = true;
		return true;
	}

	// ---------------------------------------------------------------- files

	public virtual FileSource GetFileSource()
	{
		return FileSource.ApplicationPersistentData;
	}

	/// <summary>
	/// Files kept by the platform's cloud; the local platform has none.
	/// </summary>
	public virtual List<FileMetadata> CloudFiles(FileType fileType)
	{
		return new List<FileMetadata>();
	}

	public virtual bool IncludePersistentLocalStorage()
	{
		return true;
	}

	/// <summary>
	/// Relative path of a file of this type, e.g. "Saved Games/Town.sav".
	/// </summary>
	public virtual string PathForFile(FileType fileType, string fileNameAndExtension)
	{
		return Path.Combine(FileManager.FolderForType(fileType), fileNameAndExtension);
	}

	/// <summary>
	/// The local platform keeps platform files in the local folder for the type.
	/// </summary>
	public virtual void WriteToPlatformFiles(string fileNameAndExtension, FileType fileType, string fileString)
	{
		WriteToDirectory(fileNameAndExtension, FileManager.GetPersistentLocalDirectory(fileType), fileString);
	}

	/// <summary>
	/// Writes to a temporary file first and then moves it into place, so a failed write never
	/// leaves half a file under the real name. Errors are thrown to the caller.
	/// </summary>
	public virtual void WriteToDirectory(string fileNameAndExtension, string directory, string fileString)
	{
		FileManager.ConfirmDirectory(directory);
		string path = Path.Combine(directory, fileNameAndExtension);
		string tempPath = path + ".tmp";
		File.WriteAllText(tempPath, fileString);
		if (File.Exists(path))
		{
			File.Delete(path);
		}
		File.Move(tempPath, path);
	}

	public virtual void DeleteFile(FileMetadata fileMetadata)
	{
		string path = LocalPathForMetadata(fileMetadata);
		if (path != null && File.Exists(path))
		{
			Debug.Log("Deleting file: " + path);
			File.Delete(path);
		}
		else
		{
			Debug.LogWarning("No file to delete for " + fileMetadata);
		}
	}

	/// <summary>
	/// The local platform has no separate storage, so this reads the local copy.
	/// </summary>
	public virtual LoadResultStatus TryLoadSaveFileFromPlatformStorage(FileMetadata file, LoadFlags loadFlags)
	{
		return TryLoadSaveFileFromPersistentLocalData(file, loadFlags);
	}

	public LoadResultStatus TryLoadSaveFileFromPersistentLocalData(FileMetadata file, LoadFlags loadFlags)
	{
		return TryLoadFromLocalPath(file, LocalPathForMetadata(file), loadFlags);
	}

	/// <summary>
	/// Loads a file named by its full path: workshop downloads, bundled campaign, tutorial and
	/// utility maps.
	/// </summary>
	public virtual LoadResultStatus TryLoadSaveFileFromPath(FileMetadata file, LoadFlags loadFlags)
	{
		return TryLoadFromLocalPath(file, file.fullName, loadFlags);
	}

	LoadResultStatus TryLoadFromLocalPath(FileMetadata file, string path, LoadFlags loadFlags)
	{
		if (string.IsNullOrEmpty(path) || !File.Exists(path))
		{
			Debug.LogWarning("No save file found at " + path);
			return LoadResultStatus.NoSaveFileFound;
		}
		string contents = File.ReadAllText(path);
		return FileManager.TryPushToGameState(file, contents, loadFlags);
	}

	/// <summary>
	/// The file's full name when set, otherwise its name inside the local folder for its type.
	/// </summary>
	static string LocalPathForMetadata(FileMetadata fileMetadata)
	{
		if (!string.IsNullOrEmpty(fileMetadata.fullName))
		{
			return fileMetadata.fullName;
		}
		if (string.IsNullOrEmpty(fileMetadata.name) || FileManager.FolderForType(fileMetadata.fileType) == null)
		{
			return null;
		}
		return Path.Combine(FileManager.GetPersistentLocalDirectory(fileMetadata.fileType), Path.GetFileName(fileMetadata.name));
	}

	/// <summary>
	/// Every file of the type in its local folder, newest write time recorded for sorting.
	/// </summary>
	public static List<FileMetadata> PersistentLocalFiles(FileType fileType)
	{
		var files = new List<FileMetadata>();
		string directory = FileManager.GetPersistentLocalDirectory(fileType);
		string extension = FileManager.ExtensionForType(fileType);
		foreach (FileInfo fileInfo in new DirectoryInfo(directory).GetFiles("*" + extension))
		{
			// Leftovers of an interrupted write are not listed.
			if (fileInfo.Name.EndsWith(".tmp", StringComparison.Ordinal))
			{
				continue;
			}
			var metadata = new FileMetadata(fileInfo.Name, FileSource.ApplicationPersistentData, fileType);
			metadata.fullName = fileInfo.FullName;
			metadata.localFilePath = fileInfo.FullName;
			metadata.dateLastWritten = fileInfo.LastWriteTime;
			files.Add(metadata);
		}
		return files;
	}

	/// <summary>
	/// The file's text, or null when it cannot be found.
	/// </summary>
	public static string ReadFromFileMetadata(FileMetadata fileMetadata)
	{
		string path = LocalPathForMetadata(fileMetadata);
		if (path == null || !File.Exists(path))
		{
			return null;
		}
		return File.ReadAllText(path);
	}

	/// <summary>
	/// Folder for plain text exports, created on first use.
	/// </summary>
	public static string TextFileExportFolder()
	{
		string folder = Path.Combine(Application.persistentDataPath, "Exports");
		FileManager.ConfirmDirectory(folder);
		return folder;
	}

	/// <summary>
	/// The player log is written next to the persistent data.
	/// </summary>
	public static void OpenOutputLogFolder()
	{
		Application.OpenURL("file://" + Application.persistentDataPath);
	}

	/// <summary>
	/// Saves the current view as a PNG in the Screenshots folder, named by the time it was taken.
	/// </summary>
	public static void TakeScreenshot()
	{
		string folder = Path.Combine(Application.persistentDataPath, "Screenshots");
		FileManager.ConfirmDirectory(folder);
		string fileName = "Screenshot " + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss", CultureInfo.InvariantCulture) + ".png";
		string path = Path.Combine(folder, fileName);
		CameraManager.Instance.SaveThumbnail(path);
		Debug.Log("Screenshot saved: " + path);
	}

	// ---------------------------------------------------------------- workshop

	/// <summary>
	/// Workshop items exist only on platforms with a workshop.
	/// </summary>
	public virtual FileType GetExternalFileType(string externalFileId)
	{
		return FileType.None;
	}

	public virtual bool HasLoadedExternalFile(string externalFileId)
	{
		return false;
	}

	public virtual string GetExternalFileUrl(string externalFileId)
	{
		return null;
	}

	public virtual string GetExternalFileTitle(string externalFileId)
	{
		return null;
	}

	public virtual string GetExternalFileDescription(string externalFileId)
	{
		return null;
	}

	public virtual WorkshopVisibility GetExternalFileVisibility(string externalFileId)
	{
		return WorkshopVisibility.Public;
	}

	public virtual string GetThumbnail(string externalFileId)
	{
		return null;
	}

	public virtual bool ShowSteamLink()
	{
		return true;
	}

	// ---------------------------------------------------------------- input

	/// <summary>
	/// Platforms whose players have no physical keyboard show the on-screen one for every text
	/// field.
	/// </summary>
	public virtual bool AlwaysShowKeyboard()
	{
		return false;
	}

	public virtual bool IsInKeyboardMode()
	{
		return false;
	}

	/// <summary>
	/// Opens the platform's on-screen keyboard; false when the platform has none.
	/// </summary>
	public virtual bool TryShowGamepadTextInput(bool multiLine, string title, string existingText)
	{
		return false;
	}

	// ---------------------------------------------------------------- language

	/// <summary>
	/// The language of the operating system's interface, or English when it is not one the game
	/// has.
	/// </summary>
	public virtual UserLanguage GetUserLanguage()
	{
		return LocalizationManager.LanguageForCulture(CultureInfo.CurrentUICulture);
	}

	// ---------------------------------------------------------------- achievements and stats

	/// <summary>
	/// The name an achievement is known by on the platform; null for None.
	/// </summary>
	protected string IdentifierForAchievement(AchievementType type)
	{
		if (type == AchievementType.None)
		{
			return null;
		}
		return "ACH_" + type.ToString().ToUpperInvariant();
	}

	protected string CachedStatIdentifier(StatType statType)
	{
		if (statKeys == null)
		{
			statKeys = new Dictionary<StatType, string>(new StatEqualityComparer());
		}
		if (!statKeys.TryGetValue(statType, out string statKey))
		{
			statKey = statType == StatType.None ? null : "STAT_" + statType.ToString().ToUpperInvariant();
			statKeys[statType] = statKey;
		}
		return statKey;
	}

	/// <summary>
	/// The local platform records earned achievements in the player preferences, once each.
	/// </summary>
	public virtual void EarnAchievement(AchievementType type)
	{
		if (achievementKeys == null)
		{
			achievementKeys = new Dictionary<AchievementType, string>(new AchievementEqualityComparer());
		}
		if (!achievementKeys.TryGetValue(type, out string achievementKey))
		{
			achievementKey = IdentifierForAchievement(type);
			achievementKeys[type] = achievementKey;
		}
		if (achievementKey == null || HasEarnedAchievement(type))
		{
			return;
		}
		PlayerPrefs.SetInt(AchievementPrefix + achievementKey, 1);
		Debug.Log("Achievement earned: " + achievementKey);
	}

	public bool HasEarnedAchievement(AchievementType type)
	{
		string achievementKey = IdentifierForAchievement(type);
		return achievementKey != null && PlayerPrefs.GetInt(AchievementPrefix + achievementKey, 0) == 1;
	}

	public virtual void SetStat(StatType statType, int setValue)
	{
		string statKey = CachedStatIdentifier(statType);
		if (statKey == null)
		{
			return;
		}
		PlayerPrefs.SetInt(StatPrefix + statKey, setValue);
	}

	public virtual void AddStat(StatType statType, int incrementValue)
	{
		string statKey = CachedStatIdentifier(statType);
		if (statKey == null)
		{
			return;
		}
		PlayerPrefs.SetInt(StatPrefix + statKey, GetStat(statType) + incrementValue);
	}

	public int GetStat(StatType statType)
	{
		string statKey = CachedStatIdentifier(statType);
		return statKey == null ? 0 : PlayerPrefs.GetInt(StatPrefix + statKey, 0);
	}

	/// <summary>
	/// Called when a game is closed: the local platform writes its stats and achievements to
	/// disk.
	/// </summary>
	public virtual void PerformFinalUploads()
	{
		PlayerPrefs.Save();
	}

	public override string ToString()
	{
		return "Platform";
	}
}
