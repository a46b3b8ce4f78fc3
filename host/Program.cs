// The start: does in code what the game's first scene does in Unity, and nothing else. It makes the
// camera object, the startup object (StartupManager) with the prefabs that StartupManager's fields
// name, each a prefab GameObject that carries its manager component, and the scene's other managers;
// fills every asset or child reference that the scene would have set and that is still empty with a
// blank placeholder, and runs the player loop. Usage: Host [frames]  (default 600 frames, or until the game quits).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class Program
{
    // StartupManager's prefab fields and the manager component each prefab carries.
    static readonly Dictionary<string, string> PrefabComponents = new Dictionary<string, string>
    {
        { "menuPrefab", "Menu" },
        { "timeManagerPrefab", "TimeManager" },
        { "prefabManagerPrefab", "PrefabManager" },
        { "iconManagerPrefab", "IconManager" },
        { "materialManagerPrefab", "MaterialManager" },
        { "terrainManagerPrefab", "TerrainManager" },
        { "soundManagerPrefab", "SoundManager" },
        { "tileHighlightManagerPrefab", "TileHighlightManager" },
        { "platformSteamPrefab", "PlatformSteam" },
        { "platformGOGPrefab", "PlatformGOG" },
        { "platformStandalonePrefab", "PlatformStandalone" },
        { "musicPlayerPrefab", "MusicPlayer" },
        { "environmentalAudioPrefab", "EnvironmentalAudioPlayer" },
        { "localizationManagerPrefab", "LocalizationManager" },
    };

    // The scene's other objects: managers reached through an Instance that their own Awake sets and
    // that nothing in the game creates. They wake after StartupManager, which makes the prefab
    // managers their Awake reads.
    static readonly string[] SceneManagers = { "RenderManager", "NavManager", "AgentManager", "GameManager", "CustomCursor" };

    // Parts the scene's prefabs set up beyond a blank placeholder, where the code relies on it: the
    // component a prefab field's asset carries when the code asks it only for a base class, and a
    // slider's range and the method of its owner that its changes call.
    static readonly Dictionary<string, string> PrefabFieldComponents = new Dictionary<string, string>
    {
        { "BuildMenu.categoryItemPrefab", "BuildMenuCategoryItem" },
        { "BuildMenu.spacerPrefab", "SpacerLabel" },
        { "CampaignSelectPanel.listItemPrefab", "CampaignSelectButton" },
        { "ContextTipMenu.listItemPrefab", "ContextMenuItem" },
        { "EconomyPanel.listItemPrefab", "EconomyListItem" },
        { "HouseHappinessPanel.listItemPrefab", "ConsumptionStatusItem" },
        { "ResearchPanel.listItemPrefab", "ResearchListItem" },
        { "VictoryConditionsPanel.listItemPrefab", "VictoryConditionListButton" },
        { "WorkerOverviewPanel.listItemPrefab", "WorkerOverviewItem" },
        { "Menu.inventorySlotItemPrefab", "InventoryGridItem" },
        { "Menu.keyValueItemPrefab", "KeyValueItem" },
        { "SelectionPanel.chargeProgressItemPrefab", "ChargeProgressItem" },
        { "SelectionPanel.triggerTypeGridItemPrefab", "TriggerTypeGridItem" },
        { "SelectionPanel.happinessSummaryItemPrefab", "HappinessSummaryItem" },
        { "EntityHighlightPanel.iconRowPrefab", "UnityEngine.UI.HorizontalLayoutGroup" },
        { "Menu.statusGroupPrefab", "UnityEngine.UI.VerticalLayoutGroup" },
        { "DebugPanel.textPrefab", "UnityEngine.UI.Text" },
        { "VideoPreferencesMenu.categoryItemPrefab", "PreferenceCategoryItem" },
    };
    static readonly Dictionary<string, (float maxValue, string onChanged)> Sliders = new Dictionary<string, (float, string)>
    {
        { "BasicSlider.slider", (100f, "OnSliderChanged") },
    };

    const int PlaceholderDepth = 4;

    public static int Main(string[] args)
    {
        int frames = args.Length > 0 ? int.Parse(args[0]) : 600;
        if (LoadScene() == null)
        {
            return 1;
        }
        for (int i = 0; i < frames && !PlayerLoopRunner.quitRequested; i++)
        {
            PlayerLoopRunner.RunFrame();
        }
        return 0;
    }

    /// <summary>
    /// Builds the first scene: the main camera, then the startup object with its prefabs. Each object
    /// is made inactive and switched on last, so its components wake up with their fields set. Null
    /// when the build has no StartupManager.
    /// </summary>
    public static GameObject LoadScene()
    {
        Assembly game = Assembly.Load("Game");
        PlayerLoopRunner.onPlaceholderComponent = component =>
        {
            FillPlaceholders(component.gameObject, game, 1);
            FillFields(component, component.gameObject, typeof(Component).Assembly, 1);
        };
        PlayerLoopRunner.onScriptableObjectCreated = asset => FillAssetReferences(asset, game);
        GameObject cameraObject = new GameObject("Main Camera");
        cameraObject.SetActive(false);
        cameraObject.tag = "MainCamera";
        Camera camera = cameraObject.AddComponent<Camera>();
        AddByName(cameraObject, game, "CameraManager");
        FillPlaceholders(cameraObject, game, 0);
        cameraObject.SetActive(true);

        GameObject startup = new GameObject("Startup");
        startup.SetActive(false);
        Component startupManager = AddByName(startup, game, "StartupManager");
        if (startupManager == null)
        {
            return null;
        }
        foreach (KeyValuePair<string, string> pair in PrefabComponents)
        {
            FieldInfo field = startupManager.GetType().GetField(pair.Key);
            GameObject prefab = PlayerLoopRunner.NewPrefab(pair.Key.Replace("Prefab", ""));
            prefab.AddComponent<RectTransform>();
            AddByName(prefab, game, pair.Value);
            FillPlaceholders(prefab, game, 0);
            field.SetValue(startupManager, prefab);
        }
        startupManager.GetType().GetField("mainCamera").SetValue(startupManager, camera);
        startup.SetActive(true);

        GameObject input = new GameObject("InControl");
        input.AddComponent<InControl.InControlManager>();
        foreach (string typeName in SceneManagers)
        {
            GameObject manager = new GameObject(typeName);
            manager.SetActive(false);
            AddByName(manager, game, typeName);
            FillPlaceholders(manager, game, 0);
            manager.SetActive(true);
        }
        return startup;
    }

    static Component AddByName(GameObject target, Assembly game, string typeName)
    {
        Type type = game.GetType(typeName) ?? typeof(Component).Assembly.GetType(typeName);
        if (type == null)
        {
            Debug.LogWarning("Scene: no class " + typeName + " in the build; " + target.name + " goes without it");
            return null;
        }
        return target.AddComponent(type);
    }

    /// <summary>
    /// Gives every empty serialized reference of the object's components what the scene would have
    /// set: a child object carrying the component, a blank asset, or an empty list.
    /// </summary>
    static void FillPlaceholders(GameObject target, Assembly game, int depth)
    {
        foreach (Component component in target.GetComponents<Component>())
        {
            if (component != null)
            {
                FillFields(component, target, game, depth);
            }
        }
    }

    /// <summary>Fills the empty serialized fields of one of the game's components or assets.</summary>
    static void FillFields(object target, GameObject owner, Assembly game, int depth)
    {
        for (Type type = target.GetType(); type != null && type.Assembly == game; type = type.BaseType)
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                bool serialized = field.IsPublic || field.IsDefined(typeof(SerializeField), true);
                if (!serialized || field.IsDefined(typeof(NonSerializedAttribute), false) || field.IsInitOnly || field.GetValue(target) != null)
                {
                    continue;
                }
                object value = Placeholder(field.FieldType, field.Name, owner, game, depth);
                if (value != null)
                {
                    field.SetValue(target, value);
                    string part = target.GetType().Name + "." + field.Name;
                    if (value is GameObject prefab && PrefabFieldComponents.TryGetValue(part, out string component))
                    {
                        AddByName(prefab, game, component);
                        FillPlaceholders(prefab, game, 1);
                    }
                    if (value is UnityEngine.UI.Slider slider && Sliders.TryGetValue(part, out var setup))
                    {
                        slider.maxValue = setup.maxValue;
                        slider.onValueChanged.AddPersistentListener((UnityEngine.Object)target, setup.onChanged);
                    }
                }
            }
        }
    }

    /// <summary>
    /// A ScriptableObject made at run time stands in for an asset file: its empty references to other
    /// assets (prefabs, meshes, materials, sprites) get blank placeholders; its data stays as made.
    /// </summary>
    static void FillAssetReferences(ScriptableObject asset, Assembly game)
    {
        for (Type type = asset.GetType(); type != null && type.Assembly == game; type = type.BaseType)
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                Type fieldType = field.FieldType;
                bool reference = typeof(UnityEngine.Object).IsAssignableFrom(fieldType) && !typeof(Component).IsAssignableFrom(fieldType) && !typeof(ScriptableObject).IsAssignableFrom(fieldType);
                if (!reference || field.IsInitOnly || field.GetValue(asset) != null)
                {
                    continue;
                }
                field.SetValue(asset, fieldType == typeof(GameObject) ? PlayerLoopRunner.NewPlaceholder(field.Name, null) : Placeholder(fieldType, field.Name, null, game, PlaceholderDepth - 1));
            }
        }
    }

    static object Placeholder(Type type, string name, GameObject owner, Assembly game, int depth)
    {
        if (type.IsArray)
        {
            return Array.CreateInstance(type.GetElementType(), 0);
        }
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
        {
            return Activator.CreateInstance(type);
        }
        if (type.IsAbstract && typeof(Component).IsAssignableFrom(type))
        {
            // An abstract component field holds one of its kinds; any concrete one will do.
            type = Array.Find(type.Assembly.GetTypes().OrderBy(t => t.Name).ToArray(), t => !t.IsAbstract && type.IsAssignableFrom(t)) ?? type;
        }
        if (!typeof(UnityEngine.Object).IsAssignableFrom(type) || type.IsAbstract || depth >= PlaceholderDepth)
        {
            return null;
        }
        if (type == typeof(GameObject))
        {
            // A GameObject reference is a prefab when its name says so or PrefabManager holds it,
            // else a part of the owner's hierarchy. Either carries what the code asks of it.
            // Placeholders take a RectTransform, which is still a Transform, so UI code finds one.
            bool prefab = name.EndsWith("Prefab") || Array.Exists(owner.GetComponents<Component>(), c => c.GetType().Name == "PrefabManager");
            GameObject placeholder = PlayerLoopRunner.NewPlaceholder(name, prefab ? null : owner.transform);
            placeholder.AddComponent<RectTransform>();
            return placeholder;
        }
        if (typeof(Component).IsAssignableFrom(type))
        {
            GameObject child = new GameObject(name);
            child.AddComponent<RectTransform>();
            child.transform.SetParent(owner.transform, false);
            Component added = type == typeof(Transform) ? child.transform : child.GetComponent(type) ?? child.AddComponent(type);
            FillPlaceholders(child, game, depth + 1);
            // An engine or UI component's own references (an input field's text, a scroll view's
            // content) are set in the scene too.
            FillFields(added, child, typeof(Component).Assembly, depth + 1);
            return added;
        }
        if (type == typeof(Shader))
        {
            return Shader.Find(name);
        }
        if (type == typeof(Material))
        {
            return new Material(Shader.Find(name)) { name = name };
        }
        if (type == typeof(Texture2D) || type == typeof(Texture))
        {
            return new Texture2D(1, 1) { name = name };
        }
        if (type == typeof(Sprite))
        {
            Sprite sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
            sprite.name = name;
            return sprite;
        }
        ConstructorInfo blank = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
        if (blank == null)
        {
            return null;
        }
        UnityEngine.Object asset = (UnityEngine.Object)blank.Invoke(null);
        asset.name = name;
        FillFields(asset, owner, game, depth + 1);
        return asset;
    }
}
