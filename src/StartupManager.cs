/*
 * Boots the game. Awake creates helper objects, initializes static managers, reads launch
 * arguments and stored launch history, and logs system details. It then instantiates the manager
 * prefabs and brings up a platform layer, falling back to a standalone offline platform when that
 * fails. Update advances a phase machine each frame, waiting for the platform to report ready and
 * for a CameraManager to exist before applying preferences. The last phase initializes render,
 * crafting, tutorial and campaign data, enables the GameManager, shows the welcome menu and
 * disables this component so Update stops running.
 */
using System;
using UnityEngine;
using System.Globalization;
using System.IO;

/// <summary>
/// This is the first script that runs
/// It is responsible for loading the Platform, the Camera, the highest level managers and the language. 
/// </summary>
public class StartupManager : MonoBehaviour
{
    public GameObject menuPrefab;
    public GameObject timeManagerPrefab;
    public GameObject prefabManagerPrefab;    
    public GameObject iconManagerPrefab;
    public GameObject materialManagerPrefab;
    public GameObject terrainManagerPrefab;
    public GameObject soundManagerPrefab;
    public GameObject tileHighlightManagerPrefab;

    public GameObject platformSteamPrefab;
    public GameObject platformGOGPrefab;
    public GameObject platformStandalonePrefab;

    public GameObject musicPlayerPrefab;
    public GameObject environmentalAudioPrefab;
    public GameObject localizationManagerPrefab;

    public Camera mainCamera;

    StartupPhase _startupPhase;
    /// <summary>
    /// Every assignment is logged, which traces the startup order in the log.
    /// </summary>
    public StartupPhase startupPhase
    {
        get
        {
            return _startupPhase;
        }
        set
        {
            _startupPhase = value;
            Debug.Log("Startup phase: "+_startupPhase);
        }
    }

    private static StartupManager _instance;
    public static StartupManager Instance
    {
        get
        {
            return _instance;
        }
    }
    OutlineManager outlineManager;
    GameUtility gameUtility;
    ResourceBalancer resourceBalancer;

    /// <summary>
    /// Set in Awake from the stored launch history and applied once in the
    /// LoadPreferencesAndLanguage phase; Awake never sets both delete flags.
    /// </summary>
    bool setDeleteControlFlagOff = false;
    bool setDeleteControlFlagOn = false;
    bool tryClearScreenEdgeScrolling = false;

    // Use this for initialization
    void Awake()
    {
        _instance = this;
        gameUtility = new GameUtility();
        resourceBalancer = new ResourceBalancer();

        startupPhase = StartupPhase.LoadManagers;

        outlineManager = new OutlineManager();

        TextDisplay.Init();
        BlockManager.Init();
        TargetManager.Init();
        Preferences.Init();
        LogicManager.Init();
        // The localization manager prefab is instantiated before LocalizationManager.Init is
        // called.
        GameObject.Instantiate(localizationManagerPrefab);
        LocalizationManager.Init();

        Debug.Log("CultureInfo: " + CultureInfo.CurrentCulture);
        Debug.Log("Startup Manager Awake v" + ChangeNotes.VersionString);
        Debug.Log("Last version launched: " + PlayerPrefs.GetFloat("LastLaunchedVersion"));
        Debug.Log("Quality Settings " + QualitySettings.GetQualityLevel() );
        Debug.Log("Quality Name " + QualitySettings.names[QualitySettings.GetQualityLevel()]);

        foreach (string argument in System.Environment.GetCommandLineArgs()) {
            Debug.Log("Launch arg:'" + argument + "'");
            // Arguments are upper-cased before comparison, so safe, Safe and SAFE all turn on safe
            // mode; ADMIN likewise turns on the admin panel.
            if (argument.ToUpper() == "SAFE") {
                Preferences.isSafeMode = true;
            }
            if (argument.ToUpper() == "ADMIN") {
                Preferences.shouldShowAdminPanel = true;
            }
        }

        if (Preferences.isSafeMode) {
            Debug.Log("!!!IS LAUNCHING IN SAFE MODE");
        }

        // A stored LastLaunchedVersion means an earlier launch. The welcome message is then marked
        // shown, the delete preference is queued on if it was never stored, and versions below 2.2
        // queue the screen edge check. With no stored version, the delete preference is queued off
        // instead.
        if (PlayerPrefs.HasKey("LastLaunchedVersion")) {
            // Player has already launched the game before - we don't want to show a welcome message guide for new players
            PlayerPrefs.SetInt("HasShownWelcomeMessage", 1);
            if (!PlayerPrefs.HasKey("PrefInterfaceKeySecondaryActionDelete"))
            {
                setDeleteControlFlagOn = true;
            }
            if (PlayerPrefs.GetFloat("LastLaunchedVersion") < 2.2f)
            {
                tryClearScreenEdgeScrolling = true;
            }
        } else {
            setDeleteControlFlagOff = true;
        }

        Debug.Log("-- System Info:");
        Debug.Log("operatingSystem: " + SystemInfo.operatingSystem);
        if (Environment.Is64BitOperatingSystem) {
            Debug.Log("Is 64 bit operating system");
        } else {
            Debug.Log("*** IS 32 BIT OPERATING SYSTEM");
        }        
        Debug.Log("graphicsDeviceName: "+SystemInfo.graphicsDeviceName);
        Debug.Log("graphicsDeviceVendor: " + SystemInfo.graphicsDeviceVendor);
        Debug.Log("graphicsDeviceVersion: " + SystemInfo.graphicsDeviceVersion);
        Debug.Log("supports instancing: " + SystemInfo.supportsInstancing);
        Debug.Log("supports compute shaders: " + SystemInfo.supportsComputeShaders);        
        Debug.Log("processorType: " + SystemInfo.processorType);
        Debug.Log("processorCount: " + SystemInfo.processorCount);
        Debug.Log("processorFrequency: " + SystemInfo.processorFrequency);
        Debug.Log("systemMemorySize:" + SystemInfo.systemMemorySize);
        Debug.Log("-- End System Info:");

        // Mesh instancing is turned off when either instancing or compute shader support is
        // missing.
        if (!SystemInfo.supportsInstancing || !SystemInfo.supportsComputeShaders)
        {
            Debug.Log("-----DISABLING MESH INSTANCING");
            Preferences.DisableMeshInstancing = true;
            Preferences.disableInstancingFromHardware = true;
        }
        // For this exact device name, only the hardware flag is set, and only when no mesh
        // instancing preference has been stored.
        if (SystemInfo.graphicsDeviceName == "Intel HD Graphics 4000" && !Preferences.HasKey("PrefVideoKeyMeshInstancing"))
        {
            Debug.Log("Force-disabling mesh instancing for Intel HD Graphics 4000");
            Preferences.disableInstancingFromHardware = true;
        }

        FileManager.MigrateOldFiles();

        // migrate starting maps from old directory to this directory
        string startingMapDir = Path.Combine(Application.persistentDataPath, FileManager.TagForType(FileType.StartingMap));
        FileManager.MigratePersistentLocalFiles(startingMapDir, FileType.StartingMap);

        GameObject.Instantiate(materialManagerPrefab);

        // Must be instantiated before prefab manager
        GameObject.Instantiate(iconManagerPrefab);
        GameObject.Instantiate(prefabManagerPrefab);

        // The menu is created at a height of 1000 units rather than at the origin.
        GameObject.Instantiate(menuPrefab, new Vector3(0, 1000f, 0f), Quaternion.identity);
        GameObject.Instantiate(tileHighlightManagerPrefab);
        GameObject.Instantiate(soundManagerPrefab);
        GameObject.Instantiate(musicPlayerPrefab);
        GameObject.Instantiate(environmentalAudioPrefab);
        GameObject.Instantiate(timeManagerPrefab);
        GameObject.Instantiate(terrainManagerPrefab);
        GameObject buildingManager = new GameObject();
        buildingManager.AddComponent<BuildingManager>();
        buildingManager.name = "Building Manager";

        startupPhase = StartupPhase.LoadPlatform;

        // Any exception while creating or initializing the platform counts as a failed load, as
        // does Init returning false.
        GameObject platformObject = null;
        bool loadResult;
        try {
            Debug.Log("Not Gog galaxy");
            string checkPath = Path.GetFullPath(".");
            string searchFile = Path.Combine(checkPath, "steam_appid.txt");
            string searchFile2 = Path.Combine(checkPath, "gog.txt");
            int hasSteamFile = 1;
            bool hasGogFile = false;
            Debug.Log("searchfile2: " + searchFile2 + " exists? "+File.Exists(searchFile2) );

            if (hasSteamFile != 0) {
                Debug.Log("Attempt init Steam");
                platformObject = GameObject.Instantiate(platformSteamPrefab);
            } else if (hasGogFile) {
                Debug.Log("Attempt init GOG");
                platformObject = GameObject.Instantiate(platformGOGPrefab);
            } else {
                Debug.Log("Attempt init Standalone");
                platformObject = GameObject.Instantiate(platformStandalonePrefab);
            }
            Debug.Log("Platform init: " + platformObject);
            // Platform.Instance is read right after instantiation, so the prefab's component must
            // have set it by then.
            loadResult = Platform.Instance.Init();
            Debug.Log("Platform init result: " + loadResult + " ready? " + Platform.Instance.IsReady);
        } catch (Exception e) {
            Debug.LogError("Error attempting to load platform: "+e);
            loadResult = false;
        }
        // On failure, any partly created platform object is destroyed before the standalone one is
        // created. The standalone Init result is not used, and the game is marked offline.
        if (!loadResult) {
            Debug.Log("Platform init failed - Editor is falling back to standalone platform");
            if (null != platformObject) {
                GameObject.Destroy(platformObject);
            }
            platformObject = GameObject.Instantiate(platformStandalonePrefab);  // fall back to standalone platform
            Platform.Instance.Init();
            Platform.isOfflineMode = true;
        }
        Debug.Log("Startup Manager Awake Complete");
    }

    void ShowDebugAlerts() {
        // Prints controllers only when the active platform is the Steam one; on other platforms it
        // does nothing.
        PlatformSteam platformSteam = Platform.Instance as PlatformSteam;
        if (null != platformSteam) {
            platformSteam.PrintControllers();
        }
    }

    private void Update () {
        // The phase checks are sequential ifs rather than else branches. Once the platform is
        // ready and a CameraManager already exists, a single frame can pass from LoadPlatform
        // through every phase to completion; until then, each frame simply rechecks.
        if (startupPhase == StartupPhase.LoadPlatform)
        {            
            if (null != Platform.Instance && Platform.Instance.IsReady)
            {
                startupPhase = StartupPhase.LoadCamera;
            }
        }
        if (startupPhase == StartupPhase.LoadCamera) {
            if (null != CameraManager.Instance) {
                startupPhase = StartupPhase.LoadBiomes;
            }
        }
        if (startupPhase == StartupPhase.LoadBiomes) {
            
            // LoadBiomes has no work and moves straight on.
            startupPhase = StartupPhase.LoadPreferencesAndLanguage;
        }
        if (startupPhase == StartupPhase.LoadPreferencesAndLanguage) {

            // Off is checked first; a delete preference is written only when Awake set one of the
            // flags.
            if (setDeleteControlFlagOff)
            {
                Preferences.SetBoolValue("PrefInterfaceKeySecondaryActionDelete", false);
            } else if (setDeleteControlFlagOn)
            {
                Preferences.SetBoolValue("PrefInterfaceKeySecondaryActionDelete", true);
            }

            // For players upgrading from before 2.2, screen edge scrolling is switched off only on
            // a Steam Deck; other platforms keep their setting.
            if (tryClearScreenEdgeScrolling)
            {
                PlatformSteam platformSteam = Platform.Instance as PlatformSteam;
                if (null != platformSteam && platformSteam.IsSteamDeck())
                {
                    Preferences.SetBoolValue("PrefInterfaceKeyScreenEdgeScrolling", false);
                }
            }
            // ApplyAll runs after the flagged values are written, so those values take effect
            // along with the rest.
            Preferences.ApplyAll ();
            
            CompleteStartupAndLaunchMainMenu();
        }
    }

    private void CompleteStartupAndLaunchMainMenu()
    {
        // Runs once: setting the phase to Complete and disabling the component stops further
        // Update calls.
        startupPhase = StartupPhase.Complete;

        enabled = false;
        Debug.Log("Startup complete, show welcome menu!");
        RenderManager.Instance.Init();
        Crafting.Init();
        TutorialData.Init();
        CampaignData.Init();

        // Music starts only when both master and music volume are above zero.
        if (Preferences.masterVolume > 0 && Preferences.musicVolume > 0)
        {
            MusicPlayer.Instance.BeginForGameLaunch();
        }
        
        Menu.Instance.ResetToDefaultDisplayState();
        Menu.Instance.isReady = true;
        GameManager.Instance.enabled = true;        // start the game manager, as we are finally ready to gameplay!
        GameManager.Instance.ConfirmCampaignStates();

        // technically at this point the game is ready and could handle a main game input command
        // the remaining code simply ready's the welcome menu and focuses on that
        Menu.Instance.ShowWelcome();
    }

    public static void DebugStructureTypes()
    {
        // Calls both structure lookups for every definition in Crafting.structureDefinitions and
        // discards the results.
        foreach (StructureDef def in Crafting.structureDefinitions.Values)
        {            
            Structure.GetCursorType(def.type);
            Structure.PlacementType(def.type);
        }
    }

    private void DebugCacheKeys() {
    }

    private void DebugNumberFormatting() {
        // Covers values from zero up to ten digits, plus the matching negatives from two to ten
        // digits.
        CompareNumberFormatting(0);
        CompareNumberFormatting(12);
        CompareNumberFormatting(123);
        CompareNumberFormatting(1234);
        CompareNumberFormatting(12345);
        CompareNumberFormatting(123456);
        CompareNumberFormatting(1234567);
        CompareNumberFormatting(12345678); 
        CompareNumberFormatting(123456789);
        CompareNumberFormatting(1234567890);

        CompareNumberFormatting(-12 );
        CompareNumberFormatting(-123);
        CompareNumberFormatting(-1234);
        CompareNumberFormatting(-12345);
        CompareNumberFormatting(-123456);
        CompareNumberFormatting(-1234567);
        CompareNumberFormatting(-12345678);
        CompareNumberFormatting(-123456789);
        CompareNumberFormatting(-1234567890);
    }

    private void CompareNumberFormatting(int value) {
        // Logs CompressedNumber next to LocalizedNumber with its flag set to true, and whether the
        // two strings are equal.
        string oldVal = TextDisplay.CompressedNumber(value);
        string newVal = TextDisplay.LocalizedNumber(value, true);
        Debug.Log("Old " + oldVal + " new " + newVal + " match? " + (oldVal == newVal));
    }
}
