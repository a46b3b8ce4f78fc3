/*
 * Connects the game to the GOG Galaxy SDK for sign-in, achievements, stats, cloud save files and
 * the game language. Init starts Galaxy, registers the listeners and requests sign-in. Update
 * pumps Galaxy every frame, so the auth listener's success callback later creates the stats
 * component. Achievements earned before that component is ready are queued, and Update flushes the
 * queue once it is ready. Save files are UTF-8 strings stored under a per-type folder, and loads
 * fall back to local persistent data when no cloud copy exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Galaxy.Api;
using Helpers;
using UnityEngine;

public class PlatformGOG : Platform 
{
	/// <summary>
	/// Singleton set by the first Awake; the nested listeners reach the platform through it, so it
	/// must be set before any auth callback runs.
	/// </summary>
	public static PlatformGOG PlatformGOGInstance;

	/// <summary>
	/// Static so the nested AuthenticationListener can assign it on auth success; it stays unset
	/// until then.
	/// </summary>
	private static GalaxyID myGalaxyID;

	public GalaxyID MyGalaxyID => myGalaxyID;
	
	private readonly ulong productID = 0;
	private readonly string clientID = "YOUR_CLIENT_ID";
	private readonly string clientSecret = "YOUR_CLIENT_SECRET";

	public GalaxyStatsAndAchievements statsAndAchievements;
	public GalaxyStorage storage;
	
	public AuthenticationListener authListener;
	public GogServicesConnectionStateListener gogServicesConnectionStateListener;
	
	private List<string> achievementQueue;

	/// <summary>
	/// Maps each counted stat to the achievement it unlocks; filled by LoadStatAchievements and
	/// read by TestStatAchievement.
	/// </summary>
	public Dictionary<StatType, AchievementType> statAchievements;

	protected override void Awake()
	{
		// The queue and dictionaries are created before the singleton check, so a duplicate
		// instance also builds them before destroying itself.
		achievementQueue = new List<string>();

		achievementKeys = new Dictionary<AchievementType, string>(new AchievementEqualityComparer());
		statKeys = new Dictionary<StatType, string>(new StatEqualityComparer());
		statAchievements = new Dictionary<StatType, AchievementType>(new StatEqualityComparer());

		if (PlatformGOGInstance == null) 
		{
			PlatformGOGInstance = this;
			DontDestroyOnLoad(gameObject);

			base.Awake();
		}
		else
		{
			// Destroy(this) removes only this component, and base.Awake is not run for it.
			Destroy(this);
		}
	}
	
	public override bool Init()
	{
		// Init GOG's API
		var initParams = new InitParams(clientID, clientSecret);

		// The stat-to-achievement map is filled first, so it is ready whether or not the Galaxy
		// calls below throw.
		LoadStatAchievements();

		try
		{
			GalaxyInstance.Init(initParams);
			// Listeners are created before the sign-in request so the auth result callback has a
			// receiver.
			ListenersInit();
			SignInGalaxy();
		}
		catch (GalaxyInstance.Error error)
		{
			Debug.LogWarning("Init failed for reason " + error);
		}

		// Reached whether or not Galaxy threw, so the platform reports ready and storage starts
		// even when Galaxy failed to start.
		isReady = true;
		StartStorage();

		return true;
	}

	private const string DirectorySeparator = "/";

	/// <summary>
	/// Secret stuffs for stats.
	/// </summary>
	void LoadStatAchievements()
	{
		// Match the stats to the appropriate goals.
		statAchievements[StatType.OmnistonesCreated] = AchievementType.Omnistone1;
		statAchievements[StatType.FireCrystalsCreated] = AchievementType.FireCrystals1;
		statAchievements[StatType.WaterCrystalsCreated] = AchievementType.WaterCrystals1;
		statAchievements[StatType.EarthCrystalsCreated] = AchievementType.EarthCrystals1;
		statAchievements[StatType.AirCrystalsCreated] = AchievementType.AirCrystals1;
		statAchievements[StatType.ManaCrystalsCreated] = AchievementType.ManaCrystals1;
		statAchievements[StatType.BerryCakesCreated] = AchievementType.BerryCakes1;
		statAchievements[StatType.FishStewsCreated] = AchievementType.FishStews1;
		statAchievements[StatType.MeatStewsCreated] = AchievementType.MeatStews1;
		statAchievements[StatType.VeggieStewsCreated] = AchievementType.VeggieStews1;
		statAchievements[StatType.WarmCoatsCreated] = AchievementType.WarmCoats1;
		statAchievements[StatType.MagicCloaksCreated] = AchievementType.MagicCloaks1;
		statAchievements[StatType.ElixirsCreated] = AchievementType.Elixirs1;
		statAchievements[StatType.CrownsCreated] = AchievementType.Crowns1;
		statAchievements[StatType.NecklacesCreated] = AchievementType.Necklaces1;
		statAchievements[StatType.FireRingsCreated] = AchievementType.FireRings1;
		statAchievements[StatType.WaterRingsCreated] = AchievementType.WaterRings1;
		statAchievements[StatType.IronPlatesCreated] = AchievementType.IronPlates1;
		statAchievements[StatType.YellowCoinsEarned] = AchievementType.YellowCoins1;
		statAchievements[StatType.RedCoinsEarned] = AchievementType.RedCoins1;
		statAchievements[StatType.BlueCoinsEarned] = AchievementType.BlueCoins1;
		statAchievements[StatType.PurpleCoinsEarned] = AchievementType.PurpleCoins1;
		statAchievements[StatType.ResearchCompleted] = AchievementType.Research1;
		// MaxBaseLevel is special-cased in TestStatAchievement, which earns BaseLevel10 only when
		// the value is exactly 10.
		statAchievements[StatType.MaxBaseLevel] = AchievementType.BaseLevel10;
	}
	
	void Update()
	{
		// Achievements are submitted only once a stats component exists and reports it is ready;
		// until then EarnAchievement keeps adding keys here, duplicates included.
		if (achievementQueue.Count > 0 && null != statsAndAchievements && statsAndAchievements.IsReadyToSubmitAchievements()) 
		{
			foreach (var queuedAchievement in achievementQueue) 
			{
				statsAndAchievements.SetAchievement(queuedAchievement);
			}

			achievementQueue.Clear();
		}

		// Called every frame; Galaxy dispatches listener callbacks such as OnAuthSuccess from this
		// call.
		GalaxyInstance.ProcessData();
	}

	void OnDisable()
	{
		// Destroys the stats and storage components and disposes the listeners, so a later Init is
		// needed before Galaxy callbacks arrive again.
		ShutdownAllFeatureClasses();
		ListenersDispose();
	}

	void OnApplicationQuit()
	{
		// Shuts Galaxy down and clears the singleton so a later Awake can claim it.
		GalaxyInstance.Shutdown(true);
		PlatformGOGInstance = null;
		Destroy(this);
	}

	void ListenersInit()
	{
		Listener.Create(ref authListener);
		Listener.Create(ref gogServicesConnectionStateListener);
	}

	void ListenersDispose()
	{
		Listener.Dispose(ref authListener);
		Listener.Dispose(ref gogServicesConnectionStateListener);
	}
	
	public void StartStatsAndAchievements()
	{
		if (statsAndAchievements == null)
		{
			// Created lazily from OnAuthSuccess, so stats and achievements exist only after a
			// successful sign-in.
			statsAndAchievements = gameObject.AddComponent<GalaxyStatsAndAchievements>();
		}
	}

	public void ShutdownStatsAndAchievements()
	{
		if (statsAndAchievements != null)
		{
			Destroy(statsAndAchievements);
		}
	}

	public void StartStorage()
	{
		if (storage == null)
		{
			// Started from Init right after the Galaxy calls, whether or not sign-in has
			// succeeded.
			storage = gameObject.AddComponent<GalaxyStorage>();
		}
	}

	public void ShutdownStorage()
	{
		if (storage != null)
		{
			Destroy(storage);
		}
	}

	public void ShutdownAllFeatureClasses()
	{
		ShutdownStatsAndAchievements();
		ShutdownStorage();
	}

	// Signing in section
	public void SignInGalaxy()
	{
		Debug.Log("Galaxy - Signing user in using Galaxy client...");

		try
		{
			// Only requests sign-in; the outcome arrives later through AuthenticationListener
			// while Update calls ProcessData.
			GalaxyInstance.User().SignInGalaxy();
		}
		catch (GalaxyInstance.Error error)
		{
			Debug.LogWarning("SignInGalaxy failed for reason " + error);
		}
	}

	public void SignOut()
	{
		Debug.Log("Singing user out...");

		try
		{
			GalaxyInstance.User().SignOut();
		}
		catch (GalaxyInstance.Error error)
		{
			Debug.LogWarning("SignOut failed for reason " + error);
		}
	}

	public bool IsSignedIn(bool silent = false)
	{
		// Stays false when the Galaxy call throws, so callers treat an error as not signed in.
		bool isSignedIn = false;

		if (!silent)
		{
			Debug.Log("Checking SignedIn status...");
		}

		try
		{
			isSignedIn = GalaxyInstance.User().SignedIn();

			if (!silent)
			{
				Debug.Log("User SignedIn: " + isSignedIn);
			}
		}
		catch (GalaxyInstance.Error error)
		{
			if (!silent)
			{
				Debug.LogWarning("Could not check user signed in status for reason " + error);
			}
		}

		// With silent set, both the status and any error go unlogged.
		return isSignedIn;
	}

	public bool IsLoggedOn(bool silent = false)
	{
		bool isLoggedOn = false;

		if (!silent)
		{
			Debug.Log("Checking LoggedOn status...");
		}
		
		try
		{
			isLoggedOn = GalaxyInstance.User().IsLoggedOn();
			if (!silent)
			{
				Debug.Log("User logged on: " + isLoggedOn);
			}
		}
		catch (GalaxyInstance.Error error)
		{
			if (!silent)
			{
				Debug.LogWarning("Could not check user logged on status for reason " + error);
			}
		}

		return isLoggedOn;
	}
	
	public string GetCurrentGameLanguage()
	{
		string language = null;

		// This IsLoggedOn call is not silent, so it adds its own log lines.
		Debug.Log("Checking current game language. Logged on? " + IsLoggedOn());
		try
		{
			// Returns null when Galaxy throws, which callers read as "no language known".
			language = GalaxyInstance.Apps().GetCurrentGameLanguage(productID);
			Debug.Log("Current game language is " + language);
		}
		catch (GalaxyInstance.Error error)
		{
			Debug.Log("Could not check current game language for reason: " + error);
		}

		return language;
	}

	public override void WriteToPlatformFiles(string fileNameAndExtension, FileType fileType, string fileString) 
	{
		// Determine the path for this filetype.
		var path = PathForFile(fileType, fileNameAndExtension);

		// Create the file array.
		var fileArray = Encoding.UTF8.GetBytes(fileString);
		// Galaxy takes the byte count as an unsigned length; it is the UTF-8 size, not the string
		// length.
		var length = (uint)fileArray.Length;

		// Write to the cloud.
		GalaxyInstance.Storage().FileWrite(path, fileArray, length);
	}

	public override void EarnAchievement(AchievementType type)
	{
		if (achievementKeys == null)
		{
			achievementKeys = new Dictionary<AchievementType, string>();
		}

		// Keys are resolved once through IdentifierForAchievement and cached, including a null
		// result, which makes the type a permanent no-op.
		if (!achievementKeys.TryGetValue(type, out var achievementKey))
		{
			achievementKey = IdentifierForAchievement(type);
			achievementKeys[type] = achievementKey;
		}

		if (achievementKey == null)
		{
			return;
		}

		// When not signed in or not ready, the key is queued and Update submits it later.
		if (IsSignedIn() && null != statsAndAchievements && statsAndAchievements.IsReadyToSubmitAchievements()) 
		{
			statsAndAchievements.SetAchievement(achievementKey);
		}
		else
		{
			achievementQueue.Add(achievementKey);
		}
	}

	public override void SetStat(StatType statType, int setValue)
	{
		var statKey = CachedStatIdentifier(statType);
		if (statKey == null)
		{
			return;
		}
		
		// Stats are dropped entirely when not signed in; unlike achievements they are not queued.
		if (!IsSignedIn()) 
		{
			return;
		}
		
		if (null != statsAndAchievements) 
		{
			statsAndAchievements.SetStatInt(statKey, setValue);
		}
		
		// Runs even when the stats component is missing, so a mapped achievement can still be
		// earned or queued.
		TestStatAchievement(statType, setValue);
	}

	public override void AddStat(StatType statType, int incrementValue)
	{
		var statKey = CachedStatIdentifier(statType);
		if (statKey == null)
		{
			return;
		}
		
		if (!IsSignedIn()) 
		{
			return;
		}

		if (null != statsAndAchievements) 
		{
			// Reads the current Galaxy value and writes back the sum; for example a stored 4 plus
			// an increment of 1 writes 5 and tests the achievement with 5.
			var statValue = statsAndAchievements.GetStatInt(statKey);
			statValue += incrementValue;
			statsAndAchievements.SetStatInt(CachedStatIdentifier(statType), statValue);
			
			TestStatAchievement(statType, statValue);
		}
	}
	
	/// <summary>
	/// Secret stuffs for stats.
	/// </summary>
	/// <param name="statType"></param>
	/// <param name="value"></param>
	void TestStatAchievement(StatType statType, int value)
	{
		// See how much this stat is worth to earn achievements for.
		if(statType == StatType.MaxBaseLevel)
		{
			// Only an exact 10 earns the achievement; a jump from 9 to 11 does not.
			if(value == 10)
			{
				EarnAchievement(AchievementType.BaseLevel10);
			}		
		} else if (statAchievements.TryGetValue(statType, out var achievementValue))
		{
			// Mapped stats earn their achievement on any set or add, whatever the value; for
			// example AddStat(FireCrystalsCreated, 1) earns FireCrystals1, and stats not in the
			// map earn nothing.
			EarnAchievement(achievementValue);
		}
	}
	
	public override void DeleteFile(FileMetadata fileMetadata)
	{
		// Cloud-listed files carry their remote name in linkedRemoteFile; they are removed through
		// the storage component and the link is cleared, while other files go to the base
		// deletion.
		if (fileMetadata.fileSource == FileSource.PlatformStorage && fileMetadata.linkedRemoteFile != null)
		{
			// Try from linked remote.
			storage.RemoveFileFromLocalStorage(fileMetadata.linkedRemoteFile);
		    fileMetadata.linkedRemoteFile = null;
		}
		else
		{
			base.DeleteFile(fileMetadata);
		}
	}

	public override LoadResultStatus TryLoadSaveFileFromPlatformStorage(FileMetadata file, LoadFlags loadFlags)
	{
		// CloudFiles sets localFilePath to the cloud name, so that name is checked in Galaxy
		// storage first.
		if (GalaxyFileExists(file.localFilePath))
		{
			var content = ReadFromGalaxyStorage(file.localFilePath);
			return FileManager.TryPushToGameState(file, content, loadFlags);
		}
		else
		{
			return TryLoadSaveFileFromPersistentLocalData(file, loadFlags);
		}
	}
	
	public string ReadFromGalaxyStorage(string fileNameAndExtension)
	{
		if (GalaxyFileExists(fileNameAndExtension))
		{
			var fileSize = GalaxyInstance.Storage().GetFileSize(fileNameAndExtension);
			// The buffer is sized from Galaxy's reported file size, and the whole buffer is
			// decoded as UTF-8.
			var fileArray = new byte[fileSize];
			GalaxyInstance.Storage().FileRead(fileNameAndExtension, fileArray, fileSize);

			return Encoding.UTF8.GetString(fileArray);
		}

		// A missing file yields null instead of an empty string.
		return null;
	}
	
	public override FileSource GetFileSource()
	{
		return FileSource.PlatformStorage;
	}
	
	public bool GalaxyFileExists(string fileName)
	{
		return GalaxyInstance.Storage().FileExists(fileName);
	}

	public override List<FileMetadata> CloudFiles(FileType fileType)
	{
		var cloudFilesList = new List<FileMetadata>();

		string[] allFiles = null;
		if (null != storage)
		{
		    allFiles = storage.ListAllFilesFromOnlineStorage();
		}

		if(allFiles != null)
		{
			foreach(var fileName in allFiles)
			{
				var validForListing = false;
				// A file is listed only when its directory equals the folder for the requested
				// type exactly; for example "X/a.json" matches folder "X", but "X/sub/a.json" and
				// root-level "a.json" do not.
				var expectFolder = FileManager.FolderForType(fileType);

				// Only add our files to this list.
				if (Path.GetDirectoryName(fileName) == expectFolder)
				{
					validForListing = true;
				}
				
				if(validForListing)
				{
					var fileMeta = new FileMetadata(fileName, FileSource.PlatformStorage, fileType);
					fileMeta.linkedRemoteFile = fileName;

					// Get date.
					var posixTime = GalaxyInstance.Storage().GetFileTimestamp(fileName);
					var epochTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
					// The timestamp is read as seconds after the Unix epoch; for example 86400
					// gives one day after it.
					fileMeta.dateLastWritten = epochTime.AddSeconds(Convert.ToDouble(posixTime));
					
					fileMeta.localFilePath = fileName;
					cloudFilesList.Add(fileMeta);
				}
			}
		}

		return cloudFilesList;
	}
	
	public override bool IncludePersistentLocalStorage()
	{
		// Returning false leaves Galaxy storage as the source for save listings.
		return false;
	}
	
	public override UserLanguage GetUserLanguage()
	{
		// Get language from Gog!
		var language = GetCurrentGameLanguage();

		if (language == null)
		{
			// A missing language and any name not listed below both fall back to DefaultEnglish.
			return UserLanguage.DefaultEnglish;
		}
		
		switch(language)
		{
			case "english":
				return UserLanguage.DefaultEnglish;
			case "german":
				return UserLanguage.German;
			case "russian":
				return UserLanguage.Russian;
			case "french":
				return UserLanguage.French;
			case "schinese":
				return UserLanguage.SimplifiedChinese;
			case "tchinese":
				return UserLanguage.TraditionalChinese;
			case "polish":
				return UserLanguage.Polish;
			case "japanese":
				return UserLanguage.Japanese;
			case "brazilian":
				return UserLanguage.PortugueseBrazilian;
			case "portuguese":
				return UserLanguage.PortugueseEuropean;
			case "spanish":
				return UserLanguage.Spanish;
			case "dutch":
				return UserLanguage.Dutch;
			case "swedish":
				return UserLanguage.Swedish;
			case "czech":
				return UserLanguage.Czech;
			case "ukrainian":
				return UserLanguage.Ukrainian;
			default:
				return UserLanguage.DefaultEnglish;
		}
	}
	
	void ConfirmLanguageOverride()
	{
		var gameLanguage  = GetCurrentGameLanguage();

		if (gameLanguage == null)
		{
			return;
		}

		// The last Galaxy language seen is stored separately, so the interface language is
		// overwritten only when Galaxy reports a different language than last time.
		var lastSpecifiedLanguage = PlayerPrefs.GetString("PrefLastSpecifiedLanguageGalaxy");
		if(gameLanguage == lastSpecifiedLanguage)
		{
			return;
		}
		else
		{
			PlayerPrefs.SetString("PrefLastSpecifiedLanguageGalaxy", gameLanguage);

			// GetUserLanguage queries Galaxy a second time and maps the name, so an unlisted
			// language writes the English code.
			var gameLanguageCode = LocalizationManager.LanguageCode(GetUserLanguage());
			PlayerPrefs.SetString("PrefInterfaceKeyLanguage", gameLanguageCode);
		}
	}
	
	public override string PathForFile (FileType fileType, string fileNameAndExtension)
	{
		// Make sure # directories are accounted for.
		return Path.Combine(FileManager.FolderForType(fileType) + DirectorySeparator, fileNameAndExtension);
	}
	
	public override bool ShowSteamLink()
	{
		return false;
	}
	
	public override string ToString()
	{
		return "Platform GOG";
	}

	public class AuthenticationListener : GlobalAuthListener
	{
		public override void OnAuthSuccess()
		{
			// Runs from ProcessData once sign-in succeeds; the ID is stored before the stats
			// component is created.
			myGalaxyID = GalaxyInstance.User().GetGalaxyID();
			
			PlatformGOGInstance.StartStatsAndAchievements();
            PlatformGOGInstance.IsLoggedOn(false);
			
            // Failure also sets isReady, so the game proceeds in both cases; only success creates
            // stats and applies the language.
            PlatformGOGInstance.isReady = true;
            PlatformGOGInstance.ConfirmLanguageOverride();
		}

		public override void OnAuthFailure(IAuthListener.FailureReason failureReason)
		{
			Debug.LogWarning("Galaxy - Failed to sign in for reason: " + failureReason);
			PlatformGOGInstance.isReady = true;
		}

		public override void OnAuthLost()
		{
			Debug.LogWarning("Authorization lost");
		}
	}

	public class GogServicesConnectionStateListener : GlobalGogServicesConnectionStateListener
	{
		public override void OnConnectionStateChange(GogServicesConnectionState connected)
		{
			Debug.Log("Connection state to GOG services changed to " + connected);
		}
	}
}
