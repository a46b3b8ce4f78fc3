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
    // components a prefab or part field's object carries (several parted by spaces, the engine's by
    // their full name; a component the code probes for and can do without is left out), and a
    // slider's range and the method of its owner that its changes call.
    static readonly Dictionary<string, string> PrefabFieldComponents = new Dictionary<string, string>
    {
        { "ActionButtonPanel.buttonGroupPrefab", "UnityEngine.UI.HorizontalLayoutGroup" },
        { "ActionButtonPanel.craftButtonPrefab", "CraftButton" },
        { "ActionButtonPanel.genericButtonPrefab", "ListButton" },
        { "ActionButtonPanel.logicConnectionSummaryButtonPrefab", "LogicConnectionGroupListItem" },
        { "ActionButtonPanel.productionModifierRowPrefab", "ProductionModifierRow" },
        { "ActionButtonPanel.progressDisplayPrefab", "ProgressDisplay" },
        { "ActionButtonPanel.railsControlPrefab", "RailControlsButton" },
        { "ActionButtonPanel.switchControlPrefab", "SwitchControlsButton" },
        { "ActionButtonPanel.upgradeButtonPrefab", "UpgradeButton" },
        { "ActionButtonPanel.workerAssignmentButtonPrefab", "WorkerAssignmentButton" },
        { "BackgroundStatusPanel.playerInventoryHeaderPrefab", "PlayerInventoryHeaderItem" },
        { "BasicMenu.headerPrefab", "BasicHeader" },
        { "BasicMenu.labelPrefab", "UnityEngine.UI.Text" },
        { "BasicMenu.listItemPrefab", "BasicMenuListItem" },
        { "BuildActionPanel.playerActionButtonPrefab", "ActionCategoryButton" },
        { "BuildMenu.categoryItemPrefab", "BuildMenuCategoryItem" },
        { "BuildMenu.listItemPrefab", "BuildButton" },
        { "BuildMenu.spacerPrefab", "SpacerLabel" },
        { "CameraOverride.followNodePrefab", "CameraTransformNode" },
        { "CameraOverride.targetNodePrefab", "CameraTransformNode" },
        { "CampaignSelectButton.scaleAnimator", "UnityEngine.UI.Image" },
        { "CampaignSelectPanel.listItemPrefab", "CampaignSelectButton" },
        { "ContextTipMenu.listItemPrefab", "ContextMenuItem" },
        { "ControlsMenu.listItemPrefab", "ControlsListItem" },
        { "CreateGameMenu.categoryItemPrefab", "CreateGameCategoryItem" },
        { "CreateGameMenu.dropDownPrefab", "ListButton" },
        { "CreateGameMenu.headerButtonRegion", "LayoutGroupContainer" },
        { "CreateGameMenu.listItemPrefab", "ListButton" },
        { "CreateGameMenu.resourceSliderPrefab", "ListSliderResourceConfig" },
        { "CursorPreview.blockCubePrefab", "UnityEngine.MeshFilter" },
        { "DataOverlayPanel.listItemPrefab", "DataOverlayListItem" },
        { "DebugPanel.textPrefab", "UnityEngine.UI.Text" },
        { "EconomyPanel.listItemPrefab", "EconomyListItem" },
        { "EditRulesMenu.categoryItemPrefab", "CreateGameCategoryItem" },
        { "EditRulesMenu.listItemPrefab", "ListButton" },
        { "EditVictoryConditionsMenu.categoryItemPrefab", "CreateGameCategoryItem" },
        { "EditVictoryConditionsMenu.listItemPrefab", "ListButton" },
        { "EntityHighlightPanel.headerLabelPrefab", "ItemLabelButton" },
        { "EntityHighlightPanel.iconRowPrefab", "UnityEngine.UI.HorizontalLayoutGroup" },
        { "EntityHighlightPanel.numberedIconPrefab", "ItemLabelButton" },
        { "FileMenu.listItemPrefab", "ListButton" },
        { "GuideMenu.tutorialMapButtonPrefab", "ListButton" },
        { "HappinessBoostPanel.boostSummaryPrefab", "BoostSummaryItem" },
        { "HappinessBoostPanel.listItemPrefab", "BoostDetailsItem" },
        { "HotbarPanel.listItemPrefab", "HotbarGridItem" },
        { "HouseHappinessPanel.categorySelectionButtonPrefab", "SatisfactionCategorySelectButton" },
        { "HouseHappinessPanel.listItemPrefab", "ConsumptionStatusItem" },
        { "ItemFilterPanel.listItemPrefab", "ItemFilterListItem" },
        { "ItemTooltipPanel.gridItemPrefab", "ItemTooltipListItem UnityEngine.UI.GridLayoutGroup" },
        { "ItemTooltipPanel.headerPrefab", "ItemTooltipListItem" },
        { "ItemTooltipPanel.listItemPrefab", "ItemTooltipListItem" },
        { "LogicConnectionGroupListItem.linkItemPrefab", "LogicConnectionListItem" },
        { "LogicConnectionsPanel.genericButtonPrefab", "ListButton" },
        { "LogicConnectionsPanel.listItemPrefab", "LogicConnectionGroupListItem" },
        { "Menu.blankImagePrefab", "UnityEngine.UI.Image" },
        { "Menu.buttonAlertPrefab", "ButtonAlert" },
        { "Menu.checkboxItemPrefab", "CheckboxListItem" },
        { "Menu.costIconPrefab", "CostIcon" },
        { "Menu.cursorTooltipListItemPrefab", "CursorTooltipListItem" },
        { "Menu.dynamicItemIconPrefab", "DynamicItemIcon" },
        { "Menu.entityAlertPrefab", "EntityAlert" },
        { "Menu.entityHighlightIconPrefab", "EntityHighlightIcon" },
        { "Menu.entityHighlightPanelPrefab", "EntityHighlightPanel" },
        { "Menu.expandButtonPrefab", "ExpandButton" },
        { "Menu.goodsSupplyListItemConsumption", "GoodsSupplyItem" },
        { "Menu.happinessAlertPrefab", "HappinessAlert" },
        { "Menu.inventorySlotItemPrefab", "InventoryGridItem" },
        { "Menu.itemIconPrefab", "ItemIcon" },
        { "Menu.keyValueItemPrefab", "KeyValueItem" },
        { "Menu.labelListItemPrefab", "LabelListItem" },
        { "Menu.listButtonIconPrefab", "ListButton" },
        { "Menu.listButtonPrefab", "LabelButton" },
        { "Menu.listSliderPrefab", "ListSlider" },
        { "Menu.listSpacerButtonPrefab", "SpacerButton" },
        { "Menu.listSpacerPrefab", "SpacerLabel" },
        { "Menu.lockedIconPrefab", "LockedIcon" },
        { "Menu.playerInventoryGridItemPrefab", "PlayerInventoryGridItem" },
        { "Menu.statusGroupPrefab", "StatusGroup UnityEngine.UI.VerticalLayoutGroup" },
        { "Menu.temporaryAlertPrefab", "TemporaryAlert" },
        { "Menu.textInputIconPrefab", "TextElement" },
        { "Menu.textInputPrefab", "TextElement" },
        { "Menu.toggleButtonPrefab", "ToggleButton" },
        { "Menu.triggerTypeGridItemPrefab", "TriggerTypeGridItem" },
        { "MenuTabItem.tabButtonPrefab", "MenuTabButton" },
        { "MilestonePanel.milestonePrefab", "VictoryConditionListButton" },
        { "PrefabManager.areaOfEffectCubePrefab", "AreaOfEffect" },
        { "PrefabManager.areaOfEffectPrefab", "AreaOfEffect" },
        { "PrefabManager.buildTerrainPreview", "PreviewTile UnityEngine.MeshFilter" },
        { "PrefabManager.columnSelectionCube", "GroupSelectionCube" },
        { "PrefabManager.groupSelectionCube", "GroupSelectionCube UnityEngine.MeshRenderer" },
        { "PrefabManager.horizontalSelectionGridPrefab", "SelectionGrid" },
        { "PrefabManager.itemCoal", "PhysicalItemRender" },
        { "PrefabManager.itemGoldOre", "PhysicalItemRender" },
        { "PrefabManager.itemGrain", "PhysicalItemRender" },
        { "PrefabManager.itemIronOre", "PhysicalItemRender" },
        { "PrefabManager.itemPackage", "PhysicalItemRender" },
        { "PrefabManager.itemPlank", "PhysicalItemRender" },
        { "PrefabManager.itemStone", "PhysicalItemRender" },
        { "PrefabManager.itemStoneAqua", "PhysicalItemRender" },
        { "PrefabManager.itemStonePurple", "PhysicalItemRender" },
        { "PrefabManager.itemStoneRed", "PhysicalItemRender" },
        { "PrefabManager.itemStoneSlab", "PhysicalItemRender" },
        { "PrefabManager.itemStoneYellow", "PhysicalItemRender" },
        { "PrefabManager.itemWood", "PhysicalItemRender" },
        { "PrefabManager.logicTransmissionEffect", "LogicTransmissionEffect" },
        { "PrefabManager.manaPipeItem", "PipeItemComponent" },
        { "PrefabManager.physicalItemMover", "PhysicalItemRender" },
        { "PrefabManager.previewLinePrefab", "PreviewLine" },
        { "PrefabManager.previewTileVertexLit", "DynamicMesh" },
        { "PrefabManager.speedBoostTrail", "PooledParticleSystem" },
        { "PrefabManager.tempOutlinePrefab", "TempOutline" },
        { "PrefabManager.verticalSelectionGridPrefab", "SelectionGrid" },
        { "ProductionChartPanel.rowPrefab", "KeyValueItem" },
        { "RecipeSelectPanel.listItemPrefab", "RecipeSelectItem" },
        { "ResearchPanel.listItemPrefab", "ResearchListItem" },
        { "ResearchPanel.researchPointItemPrefab", "PlayerInventoryItem" },
        { "SelectionPanel.basicButtonPrefab", "GridItem" },
        { "SelectionPanel.chargeProgressItemPrefab", "ChargeProgressItem" },
        { "SelectionPanel.configurableLabelGridItemPrefab", "TriggerTypeGridItem" },
        { "SelectionPanel.happinessSummaryItemPrefab", "HappinessSummaryItem" },
        { "SelectionPanel.labelGridItemPrefab", "GridItem" },
        { "SelectionPanel.triggerTypeGridItemPrefab", "TriggerTypeGridItem" },
        { "TargetInventoryPanel.targetItemIconPrefab", "TargetItemIcon" },
        { "VictoryConditionsPanel.listItemPrefab", "VictoryConditionListButton" },
        { "VideoPreferencesMenu.categoryItemPrefab", "PreferenceCategoryItem" },
        { "VideoPreferencesMenu.listItemPrefab", "ListButton" },
        { "WorkerCustomizationPanel.listItemPrefab", "ListButton" },
        { "WorkerOverviewPanel.listItemPrefab", "WorkerOverviewItem" },
        { "WorkerTasksPanel.listItemPrefab", "WorkerTaskListItem" },
    };
    // The menu elements whose prefabs are not clickable: labels, headers and icons that only show
    // something. Every other menu element the scene's prefabs make is clickable.
    static readonly string[] Unclickable = { "CostIcon", "ItemIcon", "KeyValueItem", "LabelListItem", "LayoutGroupContainer", "LockedIcon", "PlayerInventoryHeaderItem", "PlayerInventoryItem", "SpacerLabel", "StatusGroup" };
    // The method of its owner that a button's click, or an input field's edit, calls as the scene wires it.
    static readonly Dictionary<string, string> Handlers = new Dictionary<string, string>
    {
        { "AudioControlsPanel.confirmButton", "OnBackButtonPressed" },
        { "CampaignSelectPanel.backButton", "OnBackPressed" },
        { "CampaignSelectPanel.confirmButton", "OnConfirmPressed" },
        { "CreateGameMenu.confirmButton", "OnConfirmButtonPressed" },
        { "CreateGameMenu.editButton", "OnEditButtonPressed" },
        { "CreateGameMenu.loadButton", "OnLoadButtonPressed" },
        { "ExportMenu.fileIdButton", "OnFileIdPressed" },
        { "ExportMenu.fileTypeButton", "OnFileTypePressed" },
        { "ExportMenu.viewButton", "OnViewFilePressed" },
        { "FileMenu.actionButton", "OnActionButtonPressed" },
        { "FileMenu.cancelButton", "OnCancelButtonPressed" },
        { "FileMenu.deleteButton", "OnDeleteButtonPressed" },
        { "FileMenu.exportButton", "OnExportPressed" },
        { "FileMenu.fileTypeButton", "OnFileTypeButtonPressed" },
        { "FileMenu.sortButton", "OnSortButtonPressed" },
        { "FileMenu.sourceButton", "OnSourceButtonPressed" },
        { "SearchFilterInput.searchInputField", "OnSearchTextChanged" },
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
        PlayerLoopRunner.onPlaceholderComponent = component => FillComponent(component, game);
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
                    GameObject carrier = value as GameObject ?? (value as Component)?.gameObject;
                    if (carrier != null && PrefabFieldComponents.TryGetValue(part, out string components))
                    {
                        foreach (string component in components.Split(' '))
                        {
                            FillComponent(AddByName(carrier, game, component), game);
                        }
                    }
                    if (Handlers.TryGetValue(part, out string handler))
                    {
                        UnityEngine.Events.UnityEventBase wired = value is UnityEngine.UI.Button button ? button.onClick : ((TMPro.TMP_InputField)value).onValueChanged;
                        wired.AddPersistentListener((UnityEngine.Object)target, handler);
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

    /// <summary>A component a placeholder carries: its own references and its object's other parts are filled, and a menu element is clickable as its prefab is.</summary>
    static void FillComponent(Component component, Assembly game)
    {
        FillPlaceholders(component.gameObject, game, 1);
        FillFields(component, component.gameObject, typeof(Component).Assembly, 1);
        SetClickable(component);
    }

    static void SetClickable(Component component)
    {
        if (component is InteractiveMenuElement element)
        {
            element.isClickable = !Unclickable.Contains(element.GetType().Name);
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
        if (type == typeof(AnimationCurve))
        {
            // A scene's serialized curve is never null: the serializer gives an empty one.
            return new AnimationCurve();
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
            SetClickable(added);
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
