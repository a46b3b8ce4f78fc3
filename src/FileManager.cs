/*
 * Loads, saves and lists the game's JSON and XML data files through one lazily built
 * FullSerializer instance. File names go through ExtensionForType and FolderForType to get an
 * extension and a persistent-data folder, and writes are then handed to Platform as either
 * platform storage or a local directory. Loading runs in stages: ClearAndLoadCurrent clears the
 * map, workshop files may be downloaded first, then TryLoad awaits TryLoadSaveFileAsync, which
 * picks a Platform loader by file source. Results go back through the OnResult delegate. The
 * static isSaving flag and GameManager's current file fields are shared state that the save path
 * updates.
 */
using System;
using System.Collections.Generic;
using FullSerializer;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using UnityEngine;

public static class FileManager
{
	/// <summary>
	/// Adds the custom converters and the block-data processor to serializer on the first call
	/// only, and returns at once after that, so every public load and serialize method can call it
	/// first at little cost.
	/// </summary>
	public static void ConfigureProcessor()
	{
		if (FileManager.serializer != null)
		{
			return;
		}
		FileManager.serializer = new fsSerializer();
		FileManager.serializer.AddConverter(new ResourceGenDefConverter());
		FileManager.serializer.AddConverter(new ResourceGenDataConverter());
		FileManager.serializer.AddConverter(new GameSaveFileJson.CustomBlockDataConverter());
		FileManager.serializer.AddConverter(new GameSaveFileJson.ItemSourceConverter());
		FileManager.serializer.AddConverter(new GameSaveFileJson.ItemCountConverter());
		FileManager.serializer.AddConverter(new AgentDataConverter());
		FileManager.serializer.AddConverter(new StructureDataConverter());
		FileManager.serializer.AddConverter(new TerrainChunkDataConverter());
		FileManager.serializer.AddProcessor(new GameSaveFileJson.BlockDataPreProcessor());
		FileManager.serializer.AddConverter(new GameSaveFileJson.ItemSlotConverter());
		FileManager.serializer.AddConverter(new GameSaveFileJson.TargetDataConverter());
		FileManager.serializer.AddConverter(new GameSaveFileJson.ItemListConverter());
		FileManager.serializer.AddConverter(new RuleSetConverter());
		FileManager.serializer.AddConverter(new EntityOverrideConverter());
		FileManager.serializer.AddConverter(new RecipeInstanceConverter());
		FileManager.serializer.AddConverter(new BuildingDataConverter());
		FileManager.serializer.AddConverter(new VictoryConditionsConverter());
		FileManager.serializer.AddConverter(new FlexDataConverter());
	}

	/// <summary>
	/// Appends entries to targetList and never clears it. Local listing fills the list at once and
	/// then calls del. Workshop listing passes the list and del to PlatformSteam, which fills them.
	/// On any other platform nothing is added and del is not called.
	/// </summary>
	public static void FileNames(FileSource source, FileType fileType, List<FileMetadata> targetList, FileManager.OnCompleted del)
	{
		if (source == FileSource.LocalFiles)
		{
			// Cloud entries are added before persistent local ones, so a name stored in both
			// places shows up twice.
			List<FileMetadata> cloudFiles = Platform.Instance.CloudFiles(fileType);
			if (cloudFiles != null)
			{
				foreach (FileMetadata cloudFile in cloudFiles)
				{
					targetList.Add(cloudFile);
				}
			}
			if (Platform.Instance.IncludePersistentLocalStorage())
			{
				foreach (FileMetadata localFile in Platform.PersistentLocalFiles(fileType))
				{
					targetList.Add(localFile);
				}
			}
			if (del != null)
			{
				del.Invoke();
				return;
			}
		}
		else
		{
			if (source == FileSource.WorkshopSubscribed)
			{
				PlatformSteam platformSteam = Platform.Instance as PlatformSteam;
				if (platformSteam != null)
				{
					platformSteam.GetSubscribedFiles(targetList, fileType, del);
					return;
				}
			}
			else if (source == FileSource.UserCreatedWorkshopFiles)
			{
				PlatformSteam platformSteam = Platform.Instance as PlatformSteam;
				if (platformSteam != null)
				{
					platformSteam.GetMyFiles(targetList, fileType, del);
				}
			}
		}
	}

	/// <summary>
	/// Returns the backup folder under persistentDataPath and creates it first if needed, so
	/// callers can write into it straight away.
	/// </summary>
	public static string BackupDirectory()
	{
		string backupPath = Path.Combine(Application.persistentDataPath, "Backup Saved Games");
		if (!new DirectoryInfo(backupPath).Exists)
		{
			Debug.Log("Creating save game directory: " + backupPath);
			Directory.CreateDirectory(backupPath);
		}
		return backupPath;
	}

	/// <summary>
	/// Combines persistentDataPath with the type's folder name and makes sure that directory
	/// exists. With a type that has no folder, FolderForType returns null and Path.Combine then
	/// throws ArgumentNullException.
	/// </summary>
	public static string GetPersistentLocalDirectory(FileType fileType)
	{
		string folderName = FileManager.FolderForType(fileType);
		string directoryPath = Path.Combine(Application.persistentDataPath, folderName);
		FileManager.ConfirmDirectory(directoryPath);
		return directoryPath;
	}

	public static void ConfirmDirectory(string path)
	{
		if (!new DirectoryInfo(path).Exists)
		{
			Debug.Log("Creating directory: " + path);
			Directory.CreateDirectory(path);
		}
	}

	/// <summary>
	/// Moves files of this type's extension from oldPath into the type's current persistent folder.
	/// </summary>
	public static void MigratePersistentLocalFiles(string oldPath, FileType fileType)
	{
		string persistentLocalDirectory = FileManager.GetPersistentLocalDirectory(fileType);
		string extension = FileManager.ExtensionForType(fileType);
		FileManager.MigratePersistentLocalFiles(oldPath, persistentLocalDirectory, extension);
	}

	/// <summary>
	/// Does nothing if oldPath is missing. The final non-recursive Delete throws if any file with
	/// another extension or any subfolder is left behind.
	/// </summary>
	public static void MigratePersistentLocalFiles(string oldPath, string newPath, string extensionToMove)
	{
		DirectoryInfo directoryInfo = new DirectoryInfo(oldPath);
		if (!directoryInfo.Exists)
		{
			return;
		}
		// Matches on the extension alone, so ".json" moves every JSON file in the folder, whatever
		// its file type.
		FileInfo[] files = directoryInfo.GetFiles("*" + extensionToMove);
		Debug.Log("Files to move: " + files.Length);
		foreach (FileInfo fileInfo in files)
		{
			Debug.Log(" -moving file: " + fileInfo.Name + " to " + newPath);
			File.Move(fileInfo.FullName, Path.Combine(newPath, fileInfo.Name));
		}
		directoryInfo.Delete();
	}

	public static void MigrateOldFiles()
	{
		string persistentLocalDirectory = FileManager.GetPersistentLocalDirectory(FileType.SaveFile);
		DirectoryInfo directoryInfo = new DirectoryInfo(persistentLocalDirectory);
		if (directoryInfo == null)
		{
			Debug.LogWarning("No directory info at current path " + persistentLocalDirectory);
			return;
		}
		// Walks three levels up from the save folder and then into "DefaultCompany/Tower" to find
		// the legacy folder. Only its .xml files are moved, and the folder itself is kept.
		DirectoryInfo legacyDirectoryInfo = new DirectoryInfo(Path.Combine(Path.Combine(directoryInfo.Parent.Parent.Parent.FullName, "DefaultCompany"), "Tower"));
		if (!legacyDirectoryInfo.Exists)
		{
			return;
		}
		FileInfo[] files = legacyDirectoryInfo.GetFiles("*.xml");
		Debug.Log("Legacy files to move: " + files.Length);
		foreach (FileInfo fileInfo in files)
		{
			Debug.Log(" moving legacy file: " + fileInfo.Name);
			File.Move(fileInfo.FullName, Path.Combine(persistentLocalDirectory, fileInfo.Name));
		}
	}

	/// <summary>
	/// Saves over the current file name and type. With no current name it logs an error and saves
	/// nothing.
	/// </summary>
	public static void QuickSave()
	{
		if (GameManager.Instance.currentFileName == null)
		{
			Debug.LogError("Should pop up save menu");
			return;
		}
		FileManager.SaveGameFileAs(GameManager.Instance.currentFileName, GameManager.Instance.currentFileType, false);
	}

	/// <summary>
	/// Writes to the current name plus Data.AutosaveName. Passing true keeps currentFileName and
	/// the stale flag unchanged.
	/// </summary>
	public static void AutoSave()
	{
		FileManager.SaveGameFileAs(GameManager.Instance.currentFileName + Data.AutosaveName, GameManager.Instance.currentFileType, true);
	}

	/// <summary>
	/// Sets isSaving for the whole call and re-checks the menu pause state on entry and on every
	/// exit, so the pause state follows the flag. Returns false when the game state cannot be
	/// serialized or the write fails.
	/// </summary>
	public static bool SaveGameFileAs(string fileName, FileType fileType, bool useAutosaveProcess)
	{
		FileManager.isSaving = true;
		Menu.Instance.AssessMenuPauseState();
		Debug.Log("Saving as: " + fileName);
		Menu.ShowPlayerMessage("Saving as " + fileName);
		if (!useAutosaveProcess)
		{
			// A manual save changes currentFileName before the write, so the new name stays even
			// if the write then fails.
			GameManager.Instance.currentFileName = fileName;
		}
		FileSource fileSource = Platform.Instance.GetFileSource();
		string fileContents = GameSaveFileJson.GameStateAsString(useAutosaveProcess);
		if (fileContents == null)
		{
			FileManager.isSaving = false;
			Menu.Instance.AssessMenuPauseState();
			return false;
		}
		bool saved = FileManager.SaveFileContentsAs(fileName, fileType, fileSource, fileContents);
		if (saved)
		{
			PlayerPrefs.SetString("LastSavedGame", fileName);
			PlayerPrefs.SetString("LastSavedFileType", fileType.ToString());
			// The file source, the file type, the PlayerPrefs entries and the autosave timer are
			// updated only after a successful write.
			GameManager.Instance.currentFileSource = fileSource;
			GameManager.Instance.currentFileType = fileType;
			if (!useAutosaveProcess)
			{
				GameManager.Instance.isSaveFileStale = false;
			}
			TimeManager.timeSinceAutosave = 0f;
		}
		FileManager.isSaving = false;
		Menu.Instance.AssessMenuPauseState();
		return saved;
	}

	/// <summary>
	/// Adds the type's extension, for example "Map1" as a SaveFile becomes "Map1.sav".
	/// PlatformStorage goes to the platform writer and every other source to the persistent local
	/// folder. Any exception is caught, shown to the player and returned as false.
	/// </summary>
	public static bool SaveFileContentsAs(string fileName, FileType fileType, FileSource destinationFileSource, string fileContents)
	{
		bool result;
		try
		{
			string extension = FileManager.ExtensionForType(fileType);
			string filename = fileName + extension;
			if (destinationFileSource == FileSource.PlatformStorage)
			{
				Platform.Instance.WriteToPlatformFiles(filename, fileType, fileContents);
			}
			else
			{
				string persistentLocalDirectory = FileManager.GetPersistentLocalDirectory(fileType);
				Platform.Instance.WriteToDirectory(filename, persistentLocalDirectory, fileContents);
			}
			Menu.ShowTimedMessage(TextDisplay.FormattedString("FormattedSaveMessage", fileName));
			result = true;
		}
		catch (Exception ex)
		{
			Debug.Log("Save Failure " + ex);
			Menu.ShowTimedMessage(TextDisplay.FormattedString("FormattedSaveErrorMessage", ex.ToString()));
			result = false;
		}
		return result;
	}

	/// <summary>
	/// Parses the file's text and deserializes it as T. Returns null for missing or empty contents.
	/// The deserialize result is not checked, so a failed read gives whatever loadedObject holds.
	/// </summary>
	public static object TryLoadObject<T>(FileMetadata fileMetadata)
	{
		FileManager.ConfigureProcessor();
		string fileContents = Platform.ReadFromFileMetadata(fileMetadata);
		if (string.IsNullOrEmpty(fileContents))
		{
			return null;
		}
		fsData data = fsJsonParser.Parse(fileContents);
		object loadedObject = null;
		FileManager.serializer.TryDeserialize(data, typeof(T), ref loadedObject);
		return (T)loadedObject;
	}

	/// <summary>
	/// Copies by serializing to fsData and deserializing a new T with the same converters, so the
	/// copy holds only what the serializer writes. Null input and either failed step give
	/// default(T).
	/// </summary>
	public static T DeepCopy<T>(T objectToCopy)
	{
		if (objectToCopy == null)
		{
			return default(T);
		}
		FileManager.ConfigureProcessor();
		fsData serializedData;
		fsResult serializeResult = FileManager.serializer.TrySerialize(typeof(T), objectToCopy, out serializedData);
		if (serializeResult.Failed)
		{
			Debug.LogError("Could not deep copy " + objectToCopy);
			return default(T);
		}
		object copy = null;
		fsResult deserializeResult = FileManager.serializer.TryDeserialize(serializedData, typeof(T), ref copy);
		if (deserializeResult.Failed)
		{
			Debug.LogError("Could not deep copy deserialize " + objectToCopy);
			return default(T);
		}
		return (T)copy;
	}

	/// <summary>
	/// The 20 ms await makes everything after it run as a continuation and not inside the caller's
	/// call. BuiltIn files skip every branch and report OK without loading anything.
	/// </summary>
	private static async Task<LoadResult> TryLoadSaveFileAsync(FileMetadata file, LoadFlags loadFlags)
	{
		await Task.Delay(20);
		GameManager.Instance.loadErrorMessage = null;
		LoadResultStatus loadResultStatus = LoadResultStatus.OK;
		if (file.fileSource == FileSource.LegacyTowerFolder)
		{
			loadResultStatus = GameSaveFileXml.Load(file.name);
		}
		else if (file.fileSource == FileSource.ApplicationPersistentData)
		{
			loadResultStatus = Platform.Instance.TryLoadSaveFileFromPersistentLocalData(file, loadFlags);
		}
		else if (file.fileSource == FileSource.PlatformStorage)
		{
			loadResultStatus = Platform.Instance.TryLoadSaveFileFromPlatformStorage(file, loadFlags);
		}
		else if (file.fileSource == FileSource.UserCreatedWorkshopFiles || file.fileSource == FileSource.WorkshopSubscribed)
		{
			loadResultStatus = Platform.Instance.TryLoadSaveFileFromPath(file, loadFlags);
		}
		else if (file.fileSource != FileSource.BuiltIn)
		{
			if (file.fileSource == FileSource.StreamingCampaign || file.fileSource == FileSource.StreamingTutorial || file.fileSource == FileSource.Utility)
			{
				loadResultStatus = Platform.Instance.TryLoadSaveFileFromPath(file, loadFlags);
			}
			else
			{
				Debug.LogError("Invalid file source: " + file.fileSource);
				loadResultStatus = LoadResultStatus.Error;
			}
		}
		return new LoadResult(loadResultStatus, file.displayName, file.fileSource, file.fileType);
	}

	/// <summary>
	/// Since CorrectFileFlag is set true, the download step runs whenever the platform is
	/// PlatformSteam, even when workshopDirectory is already set. After that the file's full path
	/// is rebuilt from workshopDirectory, its name and the extension of its external type.
	/// </summary>
	public static async void LoadOrDownloadWorkshopFile(FileMetadata f, FileManager.OnResult resultDelegate, LoadFlags loadFlags)
	{
		bool CorrectFileFlag = true;
		PlatformSteam platformSteam;
		if (string.IsNullOrEmpty(f.workshopDirectory) || CorrectFileFlag)
		{
			platformSteam = (Platform.Instance as PlatformSteam);
			if (platformSteam != null)
			{
				Menu.Instance.modalMessagePanel.ShowMessage(TextDisplay.Ellipsis("Downloading"));
				// If the download reports failure, the modal message is hidden and resultDelegate
				// receives an error result.
				if (!await platformSteam.SubscribeDownloadAsync(f, null, 60))
				{
					Menu.Instance.modalMessagePanel.Hide();
					if (resultDelegate != null)
					{
						resultDelegate(new LoadResult(LoadResultStatus.Error, f.displayName, f.fileSource, f.fileType));
					}
					return;
				}
			}
		}
		FileType externalFileType = Platform.Instance.GetExternalFileType(f.linkedRemoteFile);
		string fileName = f.name + FileManager.ExtensionForType(externalFileType);
		f.fullName = Path.Combine(f.workshopDirectory, fileName);
		Menu.Instance.modalMessagePanel.ShowMessage(TextDisplay.Text("Loading"));
		FileManager.TryLoad(f, resultDelegate, loadFlags);
	}

	/// <summary>
	/// Async void, so callers cannot await it and learn the outcome only through resultDelegate.
	/// Campaign post-processing runs before the modal panel is hidden and before the delegate is
	/// called.
	/// </summary>
	public static async void TryLoad(FileMetadata file, FileManager.OnResult resultDelegate, LoadFlags loadFlags)
	{
		LoadResult loadResult = await FileManager.TryLoadSaveFileAsync(file, loadFlags);
		if (file.initializedCampaignNum > 0)
		{
			GameManager.Instance.PostProcessLoadedCampaign(file.initializedCampaignNum);
		}
		Menu.Instance.modalMessagePanel.Hide();
		if (resultDelegate != null)
		{
			resultDelegate(loadResult);
		}
	}

	/// <summary>
	/// Logs the outer exception and only the first inner one. Deeper inner exceptions are not
	/// written.
	/// </summary>
	public static void DumpException(Exception ex)
	{
		Debug.Log("---- ERROR WRITING BINARY ----");
		Debug.Log("Outer Exception Data:");
		FileManager.WriteExceptionInfo(ex);
		Exception innerException = ex.InnerException;
		if (innerException != null)
		{
			Debug.Log("Inner Exception Data:");
			FileManager.WriteExceptionInfo(innerException);
		}
		Debug.Log("---- END XML ERROR OUTPUT ----");
	}

	public static void WriteExceptionInfo(Exception ex)
	{
		Debug.Log("Message: " + ex.Message);
		Debug.Log("Exception Type: " + ex.GetType().FullName);
		Debug.Log("Source: " + ex.Source);
		Debug.Log("StrackTrace: " + ex.StackTrace);
		Debug.Log("TargetSite: " + ((ex.TargetSite != null) ? ex.TargetSite.ToString() : null));
	}

	/// <summary>
	/// Waits 100 ms and then clears the map. Only Scenario, StartingMap and SaveFile types clear
	/// it, and save files also cut the screen to black first. Workshop sources go through the
	/// download path and all other sources load directly.
	/// </summary>
	public static async void ClearAndLoadCurrent(FileMetadata f, FileManager.OnResult resultDelegate, LoadFlags loadFlags)
	{
		await Task.Delay(100);
		if (f.fileType == FileType.Scenario || f.fileType == FileType.StartingMap)
		{
			BlockManager.Instance.ClearTerrainGeneratorProperties();
			GameManager.ClearMap();
		}
		else if (f.fileType == FileType.SaveFile)
		{
			BlockManager.Instance.ClearTerrainGeneratorProperties();
			Menu.Instance.blackout.JumpToBlack();
			GameManager.ClearMap();
		}
		if (f.fileSource == FileSource.WorkshopSubscribed || f.fileSource == FileSource.UserCreatedWorkshopFiles)
		{
			FileManager.LoadOrDownloadWorkshopFile(f, resultDelegate, loadFlags);
		}
		else
		{
			FileManager.TryLoad(f, resultDelegate, loadFlags);
		}
	}

	/// <summary>
	/// Gives the folder name under persistentDataPath. Unlisted types log an error and return null.
	/// </summary>
	public static string FolderForType(FileType fileType)
	{
		switch (fileType)
		{
		case FileType.SaveFile:
			return "Saved Games";
		case FileType.StartingMap:
			return "Starting Maps";
		case FileType.ResourceConfig:
			return "Resource Configs";
		case FileType.Scenario:
			return "Scenarios";
		case FileType.Biome:
			return "Biomes";
		case FileType.RuleSet:
			return "Rule Sets";
		case FileType.StartState:
			return "Start States";
		case FileType.Blueprint:
			return "Blueprints";
		case FileType.PlayerData:
			return "Player Data";
		case FileType.MapGenSettings:
			return "Map Gen Settings";
		default:
			Debug.LogError("No folder specified for file type: " + fileType);
			return null;
		}
	}

	/// <summary>
	/// PlayerData has a folder but no tag here, so it falls to the default and returns null with an
	/// error.
	/// </summary>
	public static string TagForType(FileType fileType)
	{
		switch (fileType)
		{
		case FileType.SaveFile:
			return "Save File";
		case FileType.StartingMap:
			return "Starting Map";
		case FileType.ResourceConfig:
			return "Resource Config";
		case FileType.Scenario:
			return "Scenario";
		case FileType.Biome:
			return "Biome";
		case FileType.RuleSet:
			return "Rule Set";
		case FileType.StartState:
			return "Start State";
		case FileType.Blueprint:
			return "Blueprint";
		case FileType.MapGenSettings:
			return "Map Gen Settings";
		default:
			Debug.LogError("No tag specified for file type: " + fileType);
			return null;
		}
	}

	/// <summary>
	/// Save files, starting maps and scenarios share ".sav". Every other type, listed or not, gets
	/// ".json".
	/// </summary>
	public static string ExtensionForType(FileType fileType)
	{
		switch (fileType)
		{
		case FileType.SaveFile:
		case FileType.StartingMap:
		case FileType.Scenario:
			return FileManager.SaveFileExtension;
		case FileType.ResourceConfig:
			return ".json";
		case FileType.RuleSet:
			return ".json";
		case FileType.StartState:
			return ".json";
		case FileType.Biome:
			return ".json";
		case FileType.MapGenSettings:
			return ".json";
		default:
			return ".json";
		}
	}

	public static void WriteDataFile(string fileNameAndExtension, string parentFolder, string fileString)
	{
	}

	/// <summary>
	/// Parses the contents, deserializes them by file type and pushes the result into GameManager.
	/// Returns Error for parse failures, failed save deserialization and types with no branch.
	/// </summary>
	public static LoadResultStatus TryPushToGameState(FileMetadata file, string fileContents, LoadFlags loadFlags)
	{
		FileType fileType = file.fileType;
		GameManager gameManager = GameManager.Instance;
		FileManager.ConfigureProcessor();
		fsData fsData;
		try
		{
			fsData = fsJsonParser.Parse(fileContents);
		}
		catch (Exception ex)
		{
			Debug.LogError("Load Exception: " + ex);
			if (!ex.Message.Contains("when parsing a string"))
			{
				Debug.LogError("not a string error");
				return LoadResultStatus.Error;
			}
			Debug.Log("Attempting regex");
			// Retried only for string-parse errors. A digit, a comma, three digits and ".0" are
			// turned into a decimal, so "1,234.0" becomes "1.234".
			string repairedContents = Regex.Replace(fileContents, "([0-9]),([0-9]{3})\\.0", "$1.$2");
			try
			{
				fsData = fsJsonParser.Parse(repairedContents);
			}
			catch (Exception retryEx)
			{
				Debug.LogError("Failed again! Exception: " + retryEx);
				return LoadResultStatus.Error;
			}
		}
		object loadedObject = null;
		if (fileType == FileType.Scenario || fileType == FileType.StartingMap || fileType == FileType.SaveFile)
		{
			fsResult saveResult = FileManager.serializer.TryDeserialize(fsData, typeof(GameSaveFileJson), ref loadedObject);
			if (saveResult.Failed || loadedObject == null)
			{
				Debug.LogError("Load Exception: " + saveResult.FormattedMessages);
				return LoadResultStatus.Error;
			}
			GameSaveFileJson gameSaveFileJson = (GameSaveFileJson)loadedObject;
			// Campaign rules are preprocessed before PushToGameState, so the game state gets the
			// adjusted rule set.
			if (file.initializedCampaignNum > 0)
			{
				CampaignData.PreprocessCampaignRules(gameSaveFileJson.ruleSet, file.initializedCampaignNum);
			}
			gameSaveFileJson.PushToGameState(loadFlags);
			return LoadResultStatus.OK;
		}
		if (fileType == FileType.RuleSet)
		{
			// For rule sets, start states and map generation settings the deserialize result is
			// not checked. The loaded object is merged into GameManager's existing instance
			// through LoadFromData.
			FileManager.serializer.TryDeserialize(fsData, typeof(RuleSet), ref loadedObject);
			RuleSet rules = (RuleSet)loadedObject;
			gameManager.ruleSet.LoadFromData(rules);
			// The rule set's localization key is overwritten with the file's display name.
			gameManager.ruleSet.localizationKey = file.displayName;
			return LoadResultStatus.OK;
		}
		if (fileType == FileType.StartState)
		{
			FileManager.serializer.TryDeserialize(fsData, typeof(StartConditions), ref loadedObject);
			StartConditions startData = (StartConditions)loadedObject;
			gameManager.startConditions.LoadFromData(startData);
			return LoadResultStatus.OK;
		}
		if (fileType == FileType.MapGenSettings)
		{
			FileManager.serializer.TryDeserialize(fsData, typeof(MapGenSettings), ref loadedObject);
			MapGenSettings mapGenerationSettings = (MapGenSettings)loadedObject;
			gameManager.mapGenSettings.LoadFromData(mapGenerationSettings);
			return LoadResultStatus.OK;
		}
		Debug.LogError("No load behavior specified for " + fileType);
		return LoadResultStatus.Error;
	}

	/// <summary>
	/// Deletes the folder's files, then its direct subfolders, then the folder. Each subfolder
	/// Delete is non-recursive and throws if that subfolder is not empty.
	/// </summary>
	public static void CleanUp(string folderName)
	{
		DirectoryInfo directoryInfo = new DirectoryInfo(folderName);
		if (directoryInfo.Exists)
		{
			foreach (FileInfo fileInfo in directoryInfo.GetFiles())
			{
				fileInfo.Delete();
			}
			foreach (DirectoryInfo subdirectoryInfo in directoryInfo.GetDirectories())
			{
				subdirectoryInfo.Delete();
			}
			directoryInfo.Delete();
		}
	}

	/// <summary>
	/// Returns null and logs the input text when parsing fails.
	/// </summary>
	public static fsData FromFileContents(string s)
	{
		FileManager.ConfigureProcessor();
		fsData fsData;
		fsResult fsResult = fsJsonParser.Parse(s, out fsData);
		if (fsResult.Failed)
		{
			Debug.LogError(string.Concat(new object[]
			{
				"ERROR PARSING STRING: ",
				s,
				":",
				fsResult.FormattedMessages
			}));
			return null;
		}
		return fsData;
	}

	/// <summary>
	/// Serializes using the object's runtime type and returns indented JSON, or null if
	/// serialization fails. A null obj throws on GetType.
	/// </summary>
	public static string AsFileContents(object obj)
	{
		FileManager.ConfigureProcessor();
		fsData fsData;
		fsResult fsResult = FileManager.serializer.TrySerialize(obj.GetType(), obj, out fsData);
		if (fsResult.Failed)
		{
			Debug.LogError(string.Concat(new object[]
			{
				"ERROR SAVING FILE: ",
				obj,
				":",
				fsResult.FormattedMessages
			}));
			return null;
		}
		return fsJsonPrinter.PrettyJson(fsData);
	}

	/// <summary>
	/// Campaign, tutorial and utility maps sit under StreamingAssets/Maps, one subfolder each.
	/// </summary>
	public static string PathForStreamingCampaign(string fileName)
	{
		return Path.Combine(new string[]
		{
			Application.streamingAssetsPath,
			"Maps",
			"Campaign",
			fileName
		});
	}

	public static string PathForStreamingTutorials(string fileName)
	{
		return Path.Combine(new string[]
		{
			Application.streamingAssetsPath,
			"Maps",
			"Tutorial",
			fileName
		});
	}

	public static string PathForUtilityMaps(string fileName)
	{
		return Path.Combine(new string[]
		{
			Application.streamingAssetsPath,
			"Maps",
			"Utility",
			fileName
		});
	}

	/// <summary>
	/// Sets linkedRemoteFile to a path relative to the type folder, for example "Saved Games/Map1",
	/// and sets fullName to the absolute path in the persistent folder. Neither adds an extension.
	/// </summary>
	public static void FillOutMetadata(FileMetadata f)
	{
		string folderName = FileManager.FolderForType(f.fileType);
		f.linkedRemoteFile = Path.Combine(folderName, f.name);
		f.fullName = Path.Combine(FileManager.GetPersistentLocalDirectory(f.fileType), f.name);
	}

	public static bool useJsonSaving = true;

	public static bool useBinarySaving = false;

	/// <summary>
	/// True only while SaveGameFileAs runs.
	/// </summary>
	public static bool isSaving;

	public static string TempFileName = "_temp.sav";

	public const string SaveFileExtension = ".sav";

	public const string ResourceConfigExtension = ".json";

	public const string RuleSetExtension = ".json";

	public const string StartStateExtension = ".json";

	public const string BiomeExtension = ".json";

	public const string JsonExtension = ".json";

	public const string MapGenSettingsExtension = ".json";

	/// <summary>
	/// Null until ConfigureProcessor first runs.
	/// </summary>
	public static fsSerializer serializer;

	/// <summary>
	/// Used by FileNames once listing has finished.
	/// </summary>
	public delegate void OnCompleted();

	public delegate void OnResult(LoadResult loadResult);
}
