/*
 * Central interface controller: one scene object registers itself as the static Instance on Awake,
 * and other systems and the static helpers below reach its panels, prefabs and state through it.
 * Panels report being shown and hidden to OnPanelShown and OnPanelHidden, which keep an ordered
 * list of modal panels. That list decides the top panel, what a dismissal closes, whether the
 * world cursor is blocked, whether the hotbar shows, and the menu pause, which applies only during
 * a game. A per-frame UpdateInterface pass moves the overlay layer fades along, rebuilds stale
 * parts of the build action panel and runs any default-button selection queued earlier. The rest
 * builds menu elements from prefabs, pools inventory cells, keeps world highlight panels keyed by
 * entity, and routes tooltips, messages and focus through CustomCursor.Instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Root of the interface, on the menu prefab. Holds every panel and the prefabs menu elements are
/// made from, keeps the stack of modal panels, the overlay layer state, the world highlight panels
/// and the tooltip, and pauses the game while an exclusive menu is open.
/// </summary>
public class Menu : MonoBehaviour
{
    /// <summary>
    /// Parameterless void callback signatures nested in Menu, referred to from outside as
    /// Menu.OnSelected and Menu.OnCompleted.
    /// </summary>
    public delegate void OnSelected();
    public delegate void OnCompleted();

    /// <summary>
    /// Assigned in Awake and cleared in OnDestroy only while it still refers to that same object,
    /// so destroying an older Menu never wipes a newer one's registration. AddItemIcon, GetAlert
    /// and AddPlayerInventoryGridItem read it directly, so they require a live Menu.
    /// </summary>
    static private Menu instance;
    public static Menu Instance { get { return instance; } }

    // Panels
    public ActionButtonPanel actionButtonPanel;
    /// <summary>
    /// Inspector-assigned panels. AllPanels skips any left unset, but most methods below call
    /// specific panels directly, so those panels must be assigned.
    /// </summary>
    public AudioControlsPanel audioControlsPanel;
    public BackgroundStatusPanel backgroundStatusPanel;
    public BaseLevelPanel baseLevelPanel;
    public BasicMenu basicMenu;
    public BlackoutPanel blackout;
    public BuildActionPanel buildActionPanel;
    public BuildMenu buildMenu;
    public CampaignSelectPanel campaignSelectPanel;
    public ContextInventoryPanel contextInventoryPanel;
    public ContextTipMenu contextTipMenu;
    public ControlsMenu controlsMenu;
    public CreateGameMenu createGameMenu;
    public CreditsPanel creditsPanel;
    public CursorDisplay cursorDisplay;
    public DataOverlayPanel dataOverlayPanel;
    public DebugPanel debugPanel;
    public EconomyPanel economyPanel;
    public EditRulesMenu editRulesMenu;
    public EditVictoryConditionsMenu editVictoryConditionsMenu;
    public ExportMenu exportMenu;
    public FileMenu fileMenu;
    public FilterConfigPanel filterConfigPanel;
    public FloatingCursorTooltipPanel floatingCursorTooltipPanel;
    public GameStatusPanel gameStatusPanel;
    public GoodsSupplyPanel goodsSupplyPanel;
    public GuideMenu guideMenu;
    public HappinessBoostPanel happinessBoostPanel;
    public HomePanel homePanel;
    public HotbarPanel hotbarPanel;
    public HouseHappinessPanel houseHappinessPanel;
    public InventoryPanel inventoryPanel;
    public ItemFilterPanel itemFilterPanel;
    public ItemHelpPanel itemHelpPanel;
    public ItemSlotDetailPanel itemSlotDetailPanel;
    public ItemTooltipPanel itemTooltipPanel;
    public LinkedResourcePanel linkedResourcePanel;
    public LogicConnectionsPanel logicConnectionsPanel;
    public MilestonePanel milestonePanel;
    public ModalMessagePanel modalMessagePanel;
    public NotificationPanel notificationPanel;
    public NumberInputPanel numberInputPanel;
    public PlayerInventoryPanel playerInventoryPanel;
    public PlayerMessagePanel playerMessagePanel;
    public PopupMenu popupMenu;
    public ProductionChartPanel productionChartPanel;
    public QuickBuildPanel quickBuildPanel;
    public RecipeSelectPanel recipeSelectPanel;
    public ResearchPanel researchPanel;
    public SelectionPanel selectionPanel;
    public TargetInventoryPanel targetInventoryPanel;
    public TerrainGenMenu terrainGenMenu;
    public TerrainPurchasePanel terrainPurchasePanel;
    public TextDetailPanel textDetailPanel;
    public TextInputPanel textInputPanel;
    public TutorialPanel tutorialPanel;
    public VerticalHoverPanel verticalHoverPanel;
    public VictoryConditionsPanel victoryConditionsPanel;
    public VictoryPanel victoryPanel;
    public VideoPreferencesMenu videoPreferencesMenu;
    public WorkerCustomizationPanel workerCustomizationPanel;
    public WorkerOverviewPanel workerOverviewPanel;
    public WorkerTasksPanel workerTasksPanel;

    // Scene parts
    public Canvas canvas;
    public AudioSource audioSource;
    public GameObject backgroundPanelRoot;
    /// <summary>
    /// Parent of the world-following alerts, labels and highlight panels.
    /// </summary>
    public RectTransform worldspaceRoot;
    /// <summary>
    /// Hidden in Awake and shown only by ShowTooltip with non-empty text.
    /// </summary>
    public TextTooltip tooltip;
    /// <summary>
    /// Its submit event is wired to OnDebugInputSubmitted in Awake, and the field starts hidden.
    /// </summary>
    public TMP_InputField debugInput;
    /// <summary>
    /// Switched off in Awake when assigned.
    /// </summary>
    public GameObject listenInterruptOverlay;
    public TextMeshProUGUI listenTargetActionLabel;
    /// <summary>
    /// Disabled in Awake, so the selection cursor image starts hidden.
    /// </summary>
    public Image selectionCursorImage;
    public RectTransform selectionCursorRect;

    // Prefabs
    public GameObject blankImagePrefab;
    public GameObject buttonAlertPrefab;
    public GameObject buttonHighlightPrefab;
    public GameObject checkboxItemPrefab;
    public GameObject costIconPrefab;
    public GameObject costGridSpacerPrefab;
    public GameObject craftArrowPrefab;
    public GameObject cursorTooltipListItemPrefab;
    public GameObject dynamicItemIconPrefab;
    public GameObject entityAlertPrefab;
    public GameObject entityHighlightIconPrefab;
    public GameObject entityHighlightPanelPrefab;
    public GameObject expandButtonPrefab;
    public GameObject goodsSupplyListItemConsumption;
    public GameObject happinessAlertPrefab;
    public GameObject inventorySlotItemPrefab;
    public GameObject itemIconPrefab;
    public GameObject keyValueItemPrefab;
    public GameObject labelListItemPrefab;
    public GameObject listButtonIconPrefab;
    public GameObject listButtonPrefab;
    public GameObject listSliderPrefab;
    public GameObject listSpacerButtonPrefab;
    public GameObject listSpacerPrefab;
    public GameObject lockedIconPrefab;
    public GameObject playerInventoryGridItemPrefab;
    public GameObject statusGroupPrefab;
    public GameObject temporaryAlertPrefab;
    public GameObject textInputIconPrefab;
    public GameObject textInputPrefab;
    public GameObject toggleButtonPrefab;
    public GameObject triggerTypeGridItemPrefab;

    // State
    [NonSerialized]
    public bool isReady;
    /// <summary>
    /// The data overlay panel is the alt menu: while it is open, entities show their data.
    /// </summary>
    public bool isAltMenuVisible => dataOverlayPanel.IsVisible();
    /// <summary>
    /// NonSerialized fields are runtime state that Unity does not save into the prefab. When this
    /// is set, TestHotbarVisibility keeps the hotbar shown during play even if the hotbar's own
    /// visibility state is off, unless an exclusive panel is on top.
    /// </summary>
    [NonSerialized]
    public bool hideHotbarOnDragEnd;
    /// <summary>
    /// 0 in the normal view, 1 once the camera has moved overhead; world labels fade with it.
    /// </summary>
    [NonSerialized]
    public float overheadCameraTransition;
    /// <summary>
    /// Reset to null by Clear when a game closes.
    /// </summary>
    [NonSerialized]
    public PlayerInventoryItem draggedInventoryItem;
    /// <summary>
    /// SetTargetOverlayState records every non-None layer here, so ToggleLogicPlane can turn the
    /// overlay back on at that layer. Before any overlay has been chosen it holds Grid.
    /// </summary>
    [NonSerialized]
    public StructureOverlayLayer lastOverlayView = StructureOverlayLayer.Grid;
    /// <summary>
    /// Written by CalcInvertedPipes from the cursor's structure type and reset to None by Clear.
    /// </summary>
    [NonSerialized]
    public StructureOverlayLayer invertedStructureLayer;

    /// <summary>
    /// The reference is readonly but its contents can change. IsShowingData returns true only while
    /// the data overlay panel is open and the attribute is in this set.
    /// </summary>
    public readonly HashSet<DataOverlayAttribute> displayedOverlayAttributes = new HashSet<DataOverlayAttribute>();
    /// <summary>
    /// Holds one highlight panel per entity. DestroyEntityMenus removes single entries and destroys
    /// their objects; Clear does this for all of them. A stored value can be a Unity object that
    /// was already destroyed, so every read checks it for null.
    /// </summary>
    public readonly Dictionary<WorldEntity, EntityHighlightPanel> entityHighlightPanels = new Dictionary<WorldEntity, EntityHighlightPanel>();

    /// <summary>
    /// One animated state for each overlay layer that fades. Awake collects them into layerStates
    /// in a fixed order, and UpdateInterface steps through them in that order each frame.
    /// </summary>
    public readonly OverlayLayerState manaLayerState = new OverlayLayerState(StructureOverlayLayer.Mana);
    public readonly OverlayLayerState steamLayerState = new OverlayLayerState(StructureOverlayLayer.Steam);
    public readonly OverlayLayerState omniLayerState = new OverlayLayerState(StructureOverlayLayer.Omni);
    public readonly OverlayLayerState waterLayerState = new OverlayLayerState(StructureOverlayLayer.Water);
    public readonly OverlayLayerState miningLayerState = new OverlayLayerState(StructureOverlayLayer.Mining);
    OverlayLayerState[] layerStates;

    [NonSerialized]
    public DynamicPool<TemporaryAlert> temporaryAlertPool;

    /// <summary>
    /// The layer the overlay fades toward, not necessarily what is fully shown yet. None means no
    /// overlay.
    /// </summary>
    StructureOverlayLayer targetOverlayLayer;
    /// <summary>
    /// True only for GameState.InGame and Victory. It gates the menu pause, the hotbar, the game UI
    /// and the default selection on the action bar.
    /// </summary>
    bool isInGameState;
    /// <summary>
    /// Static, so the static QueueDefaultButtonSelect can raise it. The next UpdateInterface
    /// consumes it.
    /// </summary>
    static bool isDefaultButtonSelectQueued;

    /// <summary>
    /// Modal panels in the order they were shown; the last visible one is on top.
    /// </summary>
    readonly List<MenuPanel> modalPanels = new List<MenuPanel>();
    /// <summary>
    /// Spare inventory cells, parked under inventoryItemPoolRoot until AddPlayerInventoryGridItem
    /// hands them out again.
    /// </summary>
    readonly Stack<PlayerInventoryGridItem> inventoryItemPool = new Stack<PlayerInventoryGridItem>();
    Transform inventoryItemPoolRoot;

    /// <summary>
    /// Null whenever no CustomCursor exists, so callers only need one null check.
    /// </summary>
    public GameObject selectedMenuElement
    {
        get { return null == CustomCursor.Instance ? null : CustomCursor.Instance.selectedMenuElement; }
    }

    public UserInput userInput
    {
        get { return null == CustomCursor.Instance ? null : CustomCursor.Instance.userInput; }
    }

    /// <summary>
    /// Shorthand for CustomCursor.Instance. It is null when no cursor exists; several methods below
    /// call it without checking, so they require a cursor.
    /// </summary>
    static CustomCursor c { get { return CustomCursor.Instance; } }

    void Awake()
    {
        instance = this;
        // The array's order is the order in which UpdateInterface advances the layer fades.
        layerStates = new OverlayLayerState[] { manaLayerState, steamLayerState, omniLayerState, waterLayerState, miningLayerState };

        // The pool root is switched off, so every cell parked under it is inactive in the
        // hierarchy and stops rendering and updating without each cell being switched off.
        GameObject poolRoot = new GameObject("Inventory Item Pool");
        poolRoot.SetActive(false);
        poolRoot.transform.SetParent(transform, false);
        inventoryItemPoolRoot = poolRoot.transform;

        // Without the prefab the pool is never made and temporaryAlertPool stays null.
        if (null != temporaryAlertPrefab)
        {
            temporaryAlertPool = new DynamicPool<TemporaryAlert>(temporaryAlertPrefab, 0, WorldspaceParent());
        }

        // Runs in Awake, before Start switches the panels off, so buildActionPanel must be
        // assigned.
        buildActionPanel.Init();

        if (null != tooltip)
        {
            tooltip.gameObject.SetActive(false);
        }
        if (null != listenInterruptOverlay)
        {
            listenInterruptOverlay.SetActive(false);
        }
        if (null != selectionCursorImage)
        {
            selectionCursorImage.enabled = false;
        }
        if (null != debugInput)
        {
            // The listener is added once. OnDebugInputSubmitted later hides the field again after
            // each command.
            debugInput.onSubmit.AddListener(OnDebugInputSubmitted);
            debugInput.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The console runs the typed line, then empties and closes, leaving text input.
    /// </summary>
    void OnDebugInputSubmitted(string command)
    {
        DebugCommands.ExecuteCommand(command);
        debugInput.text = string.Empty;
        debugInput.gameObject.SetActive(false);
        UserInput.DidExitTextInput = true;
    }

    void Start()
    {
        // Panels start closed once each has woken; each is opened when needed.
        foreach (MenuPanel panel in AllPanels())
        {
            panel.gameObject.SetActive(false);
        }
        // The admin panel (the ADMIN launch argument) stays open from the start.
        if (Preferences.shouldShowAdminPanel)
        {
            // Runs after the close-all loop, so the admin panel is not switched off again.
            debugPanel.Show();
        }
    }

    void OnDestroy()
    {
        // The identity check keeps a newer Menu registered when an older one is destroyed later.
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// Every panel field that is set.
    /// </summary>
    IEnumerable<MenuPanel> AllPanels()
    {
        // A new array is built each time this is enumerated. A panel added as a field must also be
        // listed here, or Start will not close it at launch.
        MenuPanel[] panels = new MenuPanel[]
        {
            actionButtonPanel, audioControlsPanel, backgroundStatusPanel, basicMenu, blackout, buildActionPanel,
            buildMenu, campaignSelectPanel, contextInventoryPanel, contextTipMenu, controlsMenu, createGameMenu,
            creditsPanel, dataOverlayPanel, debugPanel, economyPanel, editRulesMenu, editVictoryConditionsMenu, exportMenu,
            fileMenu, filterConfigPanel, floatingCursorTooltipPanel, gameStatusPanel, goodsSupplyPanel, guideMenu,
            happinessBoostPanel, homePanel, hotbarPanel, houseHappinessPanel, inventoryPanel, itemFilterPanel,
            itemHelpPanel, itemSlotDetailPanel, itemTooltipPanel, linkedResourcePanel, logicConnectionsPanel,
            milestonePanel, modalMessagePanel, notificationPanel, numberInputPanel, playerInventoryPanel,
            playerMessagePanel, popupMenu, productionChartPanel, quickBuildPanel, recipeSelectPanel, researchPanel,
            selectionPanel, targetInventoryPanel, terrainGenMenu, terrainPurchasePanel, textDetailPanel,
            textInputPanel, tutorialPanel, verticalHoverPanel, victoryConditionsPanel, victoryPanel,
            videoPreferencesMenu, workerCustomizationPanel, workerOverviewPanel, workerTasksPanel,
        };
        // Lazily yields only the assigned entries, so unset inspector slots are skipped silently.
        foreach (MenuPanel panel in panels)
        {
            if (null != panel)
            {
                yield return panel;
            }
        }
    }

    Transform WorldspaceParent()
    {
        // Falls back to the Menu's own transform when worldspaceRoot is unset, so alerts and
        // highlight panels still get a parent.
        return null != worldspaceRoot ? (Transform)worldspaceRoot : transform;
    }

    #region Panel stack

    /// <summary>
    /// Depends on the declaration order of MenuClassification: ModalOverlay and every value
    /// declared after it count as modal. A new classification has to be placed with that in mind.
    /// </summary>
    static bool IsModalClass(MenuClassification classification)
    {
        return classification >= MenuClassification.ModalOverlay;
    }

    static bool IsExclusiveClass(MenuClassification classification)
    {
        // Exclusive panels close other exclusive panels when shown, pause the game, block the
        // world cursor and hide the hotbar.
        return classification == MenuClassification.ModalExclusiveDismissable
            || classification == MenuClassification.ModalExclusivePermanent;
    }

    static bool IsPermanentClass(MenuClassification classification)
    {
        // Permanent panels are not closed by DismissTopModal(false) or HideDismissableModalMenus.
        return classification == MenuClassification.ModalOverlayPermanent
            || classification == MenuClassification.ModalExclusivePermanent;
    }

    /// <summary>
    /// MenuPanel.Show reports here. A modal panel goes on top of the stack; an exclusive one closes
    /// the other exclusive panels first.
    /// </summary>
    public void OnPanelShown(MenuPanel panel)
    {
        // IsModal returns a classification, not a flag.
        MenuClassification classification = panel.IsModal();
        // Non-modal panels are never put in the list, so they never affect the pause, the hotbar
        // or dismissal.
        if (!IsModalClass(classification))
        {
            return;
        }
        if (IsExclusiveClass(classification))
        {
            // Iterates over a copy, because hiding other panels can change modalPanels
            // (OnPanelHidden removes from it). Pinned exclusive panels, such as a won game's
            // victory panel, stay open.
            foreach (MenuPanel other in modalPanels.ToArray())
            {
                if (other != panel && !other.isPinned && other.IsVisible() && IsExclusiveClass(other.IsModal()))
                {
                    other.Hide();
                }
            }
        }
        // Remove followed by Add moves a panel that is shown again to the end without duplicating
        // it. For example, with [A, B], showing A again gives [B, A], so A becomes the top.
        modalPanels.Remove(panel);
        modalPanels.Add(panel);
        // The pause and the hotbar are checked again only after the list is updated, because both
        // read it.
        HideTooltip();
        AssessMenuPauseState();
        TestHotbarVisibility();
    }

    public void OnPanelHidden(MenuPanel panel)
    {
        // Remove returns false for panels that were never tracked, such as non-modal ones, and
        // then nothing else happens.
        if (!modalPanels.Remove(panel))
        {
            return;
        }
        AssessMenuPauseState();
        TestHotbarVisibility();
        // With directional navigation, if nothing is selected or the selection now sits in an
        // inactive object, the default selection is queued for the next UpdateInterface pass
        // instead of being done here.
        if (null != c && null != c.userInput && c.userInput.menuNavigationMode == MenuNavigationMode.DirectionalNavigation
            && (null == c.selectedMenuElement || !c.selectedMenuElement.activeInHierarchy))
        {
            QueueDefaultButtonSelect();
        }
    }

    public MenuPanel TopModalPanel()
    {
        // Scans from the most recently shown panel back. Null or invisible entries are skipped, so
        // with [A visible, B hidden] the result is A.
        for (int i = modalPanels.Count - 1; i >= 0; i--)
        {
            MenuPanel panel = modalPanels[i];
            if (null != panel && panel.IsVisible())
            {
                return panel;
            }
        }
        return null;
    }

    /// <summary>
    /// Closes the top modal panel. Without includePermanent only dismissable panels close, as for
    /// a click into the world. False when nothing closed.
    /// </summary>
    public bool DismissTopModal(bool includePermanent)
    {
        MenuPanel top = TopModalPanel();
        if (null == top)
        {
            return false;
        }
        // A permanent panel on top blocks the dismissal even when dismissable panels lie under it.
        // The result is then whatever TryDismiss reports.
        if (!includePermanent && IsPermanentClass(top.IsModal()))
        {
            return false;
        }
        return top.TryDismiss();
    }

    public bool IsShowingModalMenu()
    {
        return null != TopModalPanel();
    }

    public bool IsModalBlockingWorldCursor()
    {
        // Looks at every visible tracked panel, not only the top one. Exclusive panels always
        // block; other panels block only through blocksWorldCursor.
        foreach (MenuPanel panel in modalPanels)
        {
            if (null != panel && panel.IsVisible() && (panel.blocksWorldCursor || IsExclusiveClass(panel.IsModal())))
            {
                return true;
            }
        }
        return false;
    }

    public bool IsGameMenuVisible()
    {
        return basicMenu.IsVisible();
    }

    /// <summary>
    /// Hides every modal panel, the game menu too (as Return to Game does); pinned ones (a won
    /// game's victory panel) only with includePinned, when the display is reset.
    /// </summary>
    public void HideAllModalPanels(bool includePinned)
    {
        // Iterates over a copy because Hide can change the list. Panels already invisible are left
        // alone.
        foreach (MenuPanel panel in modalPanels.ToArray())
        {
            if (null == panel || (panel.isPinned && !includePinned))
            {
                continue;
            }
            if (panel.IsVisible())
            {
                panel.Hide();
            }
        }
        // The popup menu is closed separately, because it may not be in the modal list.
        HidePopupMenu();
    }

    /// <summary>
    /// Hides the modal panels a click into the world would dismiss: not permanent, not pinned.
    /// </summary>
    public void HideDismissableModalMenus()
    {
        foreach (MenuPanel panel in modalPanels.ToArray())
        {
            // The checks run in the order pinned, then permanent, then visible, so any panel that
            // is either pinned or permanent survives.
            if (null != panel && !panel.isPinned && !IsPermanentClass(panel.IsModal()) && panel.IsVisible())
            {
                panel.Hide();
            }
        }
        HidePopupMenu();
    }

    /// <summary>
    /// The game stands still while an exclusive menu is open during play.
    /// </summary>
    public void AssessMenuPauseState()
    {
        // Outside a game this stays false, so leaving a game always lifts a menu pause.
        bool shouldPause = false;
        if (isInGameState)
        {
            foreach (MenuPanel panel in modalPanels)
            {
                if (null != panel && panel.IsVisible() && IsExclusiveClass(panel.IsModal()))
                {
                    shouldPause = true;
                    break;
                }
            }
        }
        // Does nothing when the state is unchanged, so ResumeFromMenu runs only on a real change
        // from paused to running.
        if (shouldPause == TimeManager.isMenuPaused)
        {
            return;
        }
        if (shouldPause)
        {
            // Sets the flag first, then refreshes the pause icon with the player's own pause
            // state.
            TimeManager.isMenuPaused = true;
            DisplayPause(TimeManager.isPaused);
        }
        else
        {
            TimeManager.ResumeFromMenu();
        }
    }

    public static void DisplayPause(bool isPaused)
    {
        // Returns quietly when no Menu or build action panel exists. Otherwise it only refreshes
        // the build action panel's pause icon.
        if (null == instance || null == instance.buildActionPanel)
        {
            return;
        }
        instance.buildActionPanel.UpdatePauseIcon();
    }

    #endregion

    #region Showing menus

    /// <summary>
    /// The end of startup: the home panel and the welcome screen, with the cursor on its first
    /// button when navigating by controller.
    /// </summary>
    public void ShowWelcome()
    {
        // includePinned is true, so a pinned victory panel from a finished game is cleared too.
        HideAllModalPanels(true);
        homePanel.Show();
        basicMenu.ShowMenu(MenuFunction.Welcome);
        // Runs after the panels are shown, so the default selection lands on the newest top panel.
        SelectDefaultButton();
    }

    public void ShowGameMenu()
    {
        // The popup is closed first, so it does not stay over the game menu.
        HidePopupMenu();
        basicMenu.ShowMenu(MenuFunction.GameMenu);
        SelectDefaultButton();
    }

    /// <summary>
    /// Back to the first screen: the game menu in a game, else the welcome screen.
    /// </summary>
    public static void BackToRoot()
    {
        // Static, so it can be called without a reference; it returns quietly when no Menu exists.
        if (null == instance)
        {
            return;
        }
        if (instance.isInGameState)
        {
            instance.ShowGameMenu();
        }
        else
        {
            instance.ShowWelcome();
        }
    }

    /// <summary>
    /// Back from the in-game rule and victory editors: the game menu's editor functions.
    /// </summary>
    public void ShowEditorFunctions()
    {
        basicMenu.ShowMenu(MenuFunction.Editor);
    }

    public void ShowCampaignSelect()
    {
        // The basic menu is hidden before the campaign panel opens, so they are never open
        // together.
        basicMenu.Hide();
        campaignSelectPanel.Show();
    }

    public void ShowQuickBuildMenu()
    {
        // Works as a toggle: a second press acts like the panel's back button instead of reopening
        // it.
        if (quickBuildPanel.IsVisible())
        {
            quickBuildPanel.OnBackButtonPressed();
        }
        else
        {
            quickBuildPanel.Show();
        }
    }

    public void ShowVictory()
    {
        // Non-pinned panels close first. isPinned is then set before Show, so the exclusive sweep
        // in OnPanelShown, HideAllModalPanels(false) and HideDismissableModalMenus all leave the
        // victory panel open. Only calls with includePinned close it.
        HideAllModalPanels(false);
        victoryPanel.isPinned = true;
        victoryPanel.Show();
    }

    /// <summary>
    /// Moves the tutorial on when its step is done; false when there is nothing to confirm.
    /// </summary>
    public bool AdvanceTutorial()
    {
        // All three conditions must hold: the panel exists, it is visible and its step is done.
        // Otherwise nothing is pressed.
        if (null == tutorialPanel || !tutorialPanel.IsVisible() || !tutorialPanel.isReadyToAdvance)
        {
            return false;
        }
        tutorialPanel.OnAdvancePressed(null);
        return true;
    }

    public void ShowStatusOnCurrent()
    {
        // The entity under the cursor comes first; the single selection is used only when nothing
        // is highlighted. Requires a cursor with a non-null highlightedTarget.
        WorldEntity e = c.highlightedTarget.worldEntity;
        if (null == e)
        {
            e = c.selectedWorldEntities.SingleSelectedEntity();
        }
        if (null != e)
        {
            actionButtonPanel.ShowTarget(e);
        }
    }

    public void JumpToIdleWorker()
    {
        // When there is no idle worker, the idle-agent alert label is shown as a timed message.
        // Otherwise the worker is selected and opened in the action button panel.
        ItemAgent agent = AgentManager.NextIdleWorker();
        if (null == agent)
        {
            ShowTimedMessage(TextDisplay.LabelForEntityAlert(EntityAlertType.AgentIsIdle));
            return;
        }
        c.SetSelection(agent);
        actionButtonPanel.ShowTarget(agent);
    }

    public void ShowChuteItems()
    {
        // Opens the item tooltip for the Chute structure's entity id.
        itemTooltipPanel.ShowEntity(EntityId.FromStructure(StructureType.Chute));
    }

    #endregion

    #region Game interface

    public void SetInGameState(GameState state)
    {
        // The create-game screen (MapEditor) shows only its preview map behind the menu, no game UI.
        bool nextState = state == GameState.InGame || state == GameState.Victory;
        // Returns early when nothing changed, so repeated calls do not show or hide the UI again.
        if (nextState == isInGameState)
        {
            return;
        }
        isInGameState = nextState;
        if (isInGameState)
        {
            PresentGameUI();
        }
        else
        {
            HideGameUI();
        }
        // isInGameState gates the menu pause, so the pause is checked again after every change.
        AssessMenuPauseState();
    }

    /// <summary>
    /// Shows the panels that stay on screen during play and closes the launch menus.
    /// </summary>
    public void PresentGameUI()
    {
        // The home panel is hidden unconditionally; the basic menu only when it is visible.
        homePanel.Hide();
        if (basicMenu.IsVisible())
        {
            basicMenu.Hide();
        }
        backgroundStatusPanel.Show();
        buildActionPanel.Show();
        milestonePanel.Show();
        inventoryPanel.Show();
        // Runs last, after the persistent panels are up, so the hotbar reflects the current
        // in-game state.
        TestHotbarVisibility();
    }

    void HideGameUI()
    {
        // Also closes the panels that follow the selection (action buttons, selection, context and
        // target inventories), so none of them outlast the game.
        backgroundStatusPanel.Hide();
        buildActionPanel.Hide();
        milestonePanel.Hide();
        inventoryPanel.Hide();
        hotbarPanel.Hide();
        actionButtonPanel.Hide();
        selectionPanel.Hide();
        contextInventoryPanel.Hide();
        targetInventoryPanel.Hide();
    }

    public void InitDefaultDisplay()
    {
        ResetToDefaultDisplayState();
        // Reset closes everything, so the game panels have to be presented again when a game is
        // running.
        if (isInGameState)
        {
            PresentGameUI();
        }
    }

    /// <summary>
    /// Closes every menu that is not part of the resting display.
    /// </summary>
    public void ResetToDefaultDisplayState()
    {
        HideAllModalPanels(true);
        HideTooltip();
        ShowPlayerMessage(null);
        // Each panel is hidden only when it is visible, so no Hide call is made on a panel that is
        // already closed.
        if (itemTooltipPanel.IsVisible())
        {
            itemTooltipPanel.Hide();
        }
        if (filterConfigPanel.IsVisible())
        {
            filterConfigPanel.Hide();
        }
        if (targetInventoryPanel.IsVisible())
        {
            targetInventoryPanel.Hide();
        }
        if (dataOverlayPanel.IsVisible())
        {
            dataOverlayPanel.Hide();
        }
    }

    /// <summary>
    /// Forgets everything tied to the game being closed.
    /// </summary>
    public void Clear()
    {
        // Each panel's object is destroyed before the dictionary is emptied, so no highlight panel
        // is left in the scene without an entry.
        foreach (EntityHighlightPanel panel in entityHighlightPanels.Values)
        {
            if (null != panel)
            {
                Destroy(panel.gameObject);
            }
        }
        entityHighlightPanels.Clear();
        // Written directly rather than through SetTargetOverlayState, so lastOverlayView is kept
        // and the build layout is not marked stale. The layer states fade toward None on the
        // following UpdateInterface passes.
        targetOverlayLayer = StructureOverlayLayer.None;
        invertedStructureLayer = StructureOverlayLayer.None;
        draggedInventoryItem = null;
        // The next map's goods are listed afresh.
        economyPanel.Clear();
        // Popup and tooltip are closed so nothing from the old map stays on screen.
        HidePopupMenu();
        HideTooltip();
    }

    /// <summary>
    /// Called every frame by TimeManager.
    /// </summary>
    public void UpdateInterface()
    {
        foreach (OverlayLayerState state in layerStates)
        {
            // Structure visibility is pushed only when UpdateAnimation returns true, so layers
            // that have settled cost nothing per frame.
            if (state.UpdateAnimation(targetOverlayLayer))
            {
                UpdateOverlayStructureVisibility(state.layer, state.currentVisibilityState);
            }
        }
        TileHighlightManager.Instance.UpdateInterface();
        // The build action panel only raises stale flags; the rebuilds happen here, at most once
        // each per frame, however often they were flagged.
        if (buildActionPanel.isLayoutStale)
        {
            buildActionPanel.UpdateLayout();
        }
        if (buildActionPanel.isHighlightStale)
        {
            buildActionPanel.UpdateHighlights();
        }
        if (buildActionPanel.isHiddenStateStale)
        {
            buildActionPanel.UpdateHiddenState();
        }
        buildActionPanel.UpdateNotificationDisplay();
        if (debugPanel.IsVisible())
        {
            UpdateDebugPanel();
        }
        // The flag is cleared before the selection runs, so a request raised during the selection
        // waits for the next frame.
        if (isDefaultButtonSelectQueued)
        {
            isDefaultButtonSelectQueued = false;
            SelectDefaultButton();
        }
    }

    /// <summary>
    /// The admin panel lists what the selected agent's behaviours tell of themselves.
    /// </summary>
    void UpdateDebugPanel()
    {
        // The list is emptied and refilled each frame. The pattern match fails for no selection or
        // a non-agent, which leaves the panel blank.
        debugPanel.ClearPanel();
        if (c.selectedWorldEntities.SingleSelectedEntity() is ItemAgent agent)
        {
            // Default behaviours are listed before command behaviours.
            foreach (Behavior b in agent.defaultBehaviors)
            {
                debugPanel.AddDebugText(b.DebugText());
            }
            foreach (Behavior b in agent.commandBehaviors)
            {
                debugPanel.AddDebugText(b.DebugText());
            }
        }
    }

    public void TestHotbarVisibility()
    {
        // For example, in a game with the hotbar's visibility state off but hideHotbarOnDragEnd
        // set, shouldShow is true. An exclusive panel on top then turns it back to false.
        bool shouldShow = isInGameState && (hotbarPanel.visibilityState || hideHotbarOnDragEnd);
        MenuPanel top = TopModalPanel();
        if (null != top && IsExclusiveClass(top.IsModal()))
        {
            shouldShow = false;
        }
        // Show or Hide is called only when the result differs from what is on screen.
        if (shouldShow && !hotbarPanel.IsVisible())
        {
            hotbarPanel.Show();
        }
        else if (!shouldShow && hotbarPanel.IsVisible())
        {
            hotbarPanel.Hide();
        }
    }

    /// <summary>
    /// Keeps the entity panels in step with the cursor's selection.
    /// </summary>
    public void TestMenuPanels()
    {
        // Does nothing outside a game or without a cursor.
        if (!isInGameState || null == c)
        {
            return;
        }
        WorldEntity selected = c.selectedWorldEntities.SingleSelectedEntity();
        if (null != selected)
        {
            // ShowTarget is called on every pass while a single entity is selected, even if that
            // entity is already shown. Any other selection state closes the panel.
            actionButtonPanel.ShowTarget(selected);
        }
        else if (actionButtonPanel.IsVisible())
        {
            actionButtonPanel.Hide();
        }
        // The target inventory closes once its entity starts being removed.
        if (null != targetInventoryPanel.displayedTarget && targetInventoryPanel.displayedTarget.isBeingRemoved)
        {
            targetInventoryPanel.Hide();
        }
        // The tip menu is marked stale here and rebuilt elsewhere.
        contextTipMenu.isStale = true;
    }

    /// <summary>
    /// Debug: 1 resets the display, 2 puts the cursor back on the default button.
    /// </summary>
    public void TestMenuFix(int test)
    {
        // Test 1 also calls InitDefaultDisplay, which resets once more and then presents the game
        // UI again if a game is running.
        if (test == 1)
        {
            ResetToDefaultDisplayState();
            InitDefaultDisplay();
        }
        else if (test == 2)
        {
            SelectDefaultButton();
        }
    }

    public void TestForStateDisplayChange(WorldEntity e, bool forceRebuild = false)
    {
        if (null == e)
        {
            return;
        }
        // forceRebuild chooses a full rebuild of the action button panel; otherwise it only
        // refreshes for the entity.
        if (forceRebuild)
        {
            actionButtonPanel.TestForDisplayRebuild(e);
        }
        else
        {
            actionButtonPanel.TestForDisplayRefresh(e);
        }
        if (selectionPanel.IsShowing(e))
        {
            selectionPanel.SetLayoutStale();
        }
        // The entity's highlight panel, if it has one, is marked stale as well.
        SetHighlightPanelStale(e);
    }

    public void OnMainInventoryChanged()
    {
        // Only stale flags are raised, except for the hotbar icons, which reload at once while the
        // inventory panel is visible.
        playerInventoryPanel.isStale = true;
        contextInventoryPanel.isStale = true;
        backgroundStatusPanel.isStale = true;
        buildActionPanel.actionStatusBar.isStale = true;
        if (inventoryPanel.IsVisible())
        {
            inventoryPanel.LoadHotbarIcons();
        }
    }

    public void OnResearchAdded()
    {
        // The research and build layouts are rebuilt later; milestones are rebuilt now, and only
        // when shown.
        researchPanel.isLayoutStale = true;
        buildActionPanel.isLayoutStale = true;
        backgroundStatusPanel.isStale = true;
        if (milestonePanel.IsVisible())
        {
            milestonePanel.RebuildTechMilestones();
        }
    }

    public static void OnConditionStateChanged()
    {
        // Static and null-tolerant, so condition tracking can call it when no Menu exists.
        if (null == instance)
        {
            return;
        }
        if (instance.milestonePanel.IsVisible())
        {
            instance.milestonePanel.UpdateAllConditionProgressDisplays();
        }
        if (instance.tutorialPanel.IsVisible())
        {
            instance.tutorialPanel.UpdateDisplayForConditions();
        }
        // The victory conditions layout is marked stale even when that panel is closed, so it is
        // rebuilt before it is next shown.
        instance.victoryConditionsPanel.isLayoutStale = true;
    }

    public static void OnTutorialConditionsChanged()
    {
        if (null == instance)
        {
            return;
        }
        // Rebuilds both panels whether or not they are visible. Requires a Menu; a missing one
        // makes this return early.
        instance.milestonePanel.RebuildTutorialConditions();
        instance.tutorialPanel.RebuildVictoryConditions();
    }

    #endregion

    #region Overlay layers

    public StructureOverlayLayer OverlayState()
    {
        // Returns the layer being faded toward, which may not be fully shown yet.
        return targetOverlayLayer;
    }

    public bool IsInOverlayState()
    {
        return targetOverlayLayer != StructureOverlayLayer.None;
    }

    public void SetTargetOverlayState(StructureOverlayLayer layer)
    {
        // lastOverlayView and the tutorial check are updated even when the layer is unchanged, so
        // they run on every non-None request.
        if (layer != StructureOverlayLayer.None)
        {
            lastOverlayView = layer;
            TutorialManager.TryViewPipes();
        }
        // A repeated request for the current layer stops here, before any stale flags are raised.
        if (layer == targetOverlayLayer)
        {
            return;
        }
        targetOverlayLayer = layer;
        buildActionPanel.isLayoutStale = true;
        TileHighlightManager.Instance.areStaticHighlightsStale = true;
        // The build layout and static highlights are marked stale and the inverted pipe layer is
        // recomputed for the new layer.
        CalcInvertedPipes();
    }

    /// <summary>
    /// Switches the overlay off, or back on at the layer last viewed.
    /// </summary>
    public void ToggleLogicPlane()
    {
        if (IsInOverlayState())
        {
            SetTargetOverlayState(StructureOverlayLayer.None);
        }
        else
        {
            SetTargetOverlayState(lastOverlayView);
        }
    }

    public void ToggleLogicPlane(StructureOverlayLayer layer)
    {
        // The same layer switches the overlay off, any other layer switches to it. For example,
        // Mana while showing Mana gives None; Steam while showing Mana gives Steam.
        SetTargetOverlayState(targetOverlayLayer == layer ? StructureOverlayLayer.None : layer);
    }

    /// <summary>
    /// Shows or hides the structures drawn only on the given overlay layer.
    /// </summary>
    public void UpdateOverlayStructureVisibility(StructureOverlayLayer layer, bool isVisible)
    {
        // Passes every StructureType value, leaving BuildingManager to decide which types belong
        // to the layer.
        foreach (StructureType t in Enum.GetValues(typeof(StructureType)))
        {
            BuildingManager.TestOverlayVisbility(t, layer, isVisible);
        }
    }

    /// <summary>
    /// Pipe items of the layer the cursor is building on are drawn inverted.
    /// </summary>
    public void CalcInvertedPipes()
    {
        // With no cursor or no structure on it, the result is None.
        StructureType cursorType = null == c ? StructureType.None : c.cursorStructureType;
        invertedStructureLayer = cursorType == StructureType.None ? StructureOverlayLayer.None : Structure.OverlayLayerForStructure(cursorType);
    }

    /// <summary>
    /// A mana consumer on the cursor shows the mana layer, where its supply can be seen.
    /// </summary>
    public void DisplayManaConsumerHighlight(StructureType cursorType, GridPos position)
    {
        // Only switches the overlay on, and only for ManaConsumer; it never turns an overlay off.
        if (cursorType == StructureType.ManaConsumer && targetOverlayLayer != StructureOverlayLayer.Mana)
        {
            SetTargetOverlayState(StructureOverlayLayer.Mana);
        }
    }

    public bool IsShowingData(DataOverlayAttribute attribute)
    {
        // Attributes in the set count only while the alt menu is open.
        return isAltMenuVisible && displayedOverlayAttributes.Contains(attribute);
    }

    #endregion

    #region Entity panels and alerts

    public EntityHighlightPanel AddHighlightPanel(WorldEntity e)
    {
        // The panel is parented under the worldspace root and stored by entity key, so a second
        // call for the same entity replaces the stored panel reference.
        EntityHighlightPanel panel = InstantiatedMenuObject(entityHighlightPanelPrefab, WorldspaceParent()).GetComponent<EntityHighlightPanel>();
        entityHighlightPanels[e] = panel;
        return panel;
    }

    public void DestroyEntityMenus(WorldEntity e)
    {
        EntityHighlightPanel panel;
        // The entry is removed before its object is destroyed, so nothing later reads a panel that
        // is being destroyed.
        if (entityHighlightPanels.TryGetValue(e, out panel))
        {
            entityHighlightPanels.Remove(e);
            if (null != panel)
            {
                Destroy(panel.gameObject);
            }
        }
        // Any panel still showing this entity is closed too.
        if (targetInventoryPanel.displayedTarget == e)
        {
            targetInventoryPanel.Hide();
        }
        if (actionButtonPanel.target == e)
        {
            actionButtonPanel.Hide();
        }
    }

    public static void SetHighlightPanelStale(WorldEntity e)
    {
        EntityHighlightPanel panel;
        // Static and null-tolerant: without a Menu, an entity or a stored panel it does nothing.
        if (null != instance && null != e && instance.entityHighlightPanels.TryGetValue(e, out panel) && null != panel)
        {
            panel.isStale = true;
        }
    }

    public void SetAllActiveHighlightPanelsStale()
    {
        // Only raises flags; each panel rebuilds itself on its own update.
        foreach (EntityHighlightPanel panel in entityHighlightPanels.Values)
        {
            if (null != panel)
            {
                panel.isStale = true;
            }
        }
    }

    /// <summary>
    /// Every entity with a panel, the selected ones, and every building and labelled structure (which
    /// the open data overlay gives a panel) work out again whether they need one.
    /// </summary>
    public void CalcEntityMenuDisplayStates()
    {
        // Works on a separate set, so CalcEntityPanelState can add or remove highlight panels
        // without disturbing this enumeration. The set also removes duplicates, so an entity that
        // is both selected and a building is processed once.
        HashSet<WorldEntity> entities = new HashSet<WorldEntity>(entityHighlightPanels.Keys);
        if (null != c)
        {
            entities.UnionWith(c.selectedWorldEntities.worldEntities);
        }
        foreach (HashSet<Building> buildings in BuildingManager.Instance.buildings.dictionary.Values)
        {
            entities.UnionWith(buildings);
        }
        foreach (HashSet<Structure> structures in BuildingManager.Instance.structures.dictionary.Values)
        {
            foreach (Structure s in structures)
            {
                // Structures that are not ILabelStructure are left out of the set.
                if (s is ILabelStructure)
                {
                    entities.Add(s);
                }
            }
        }
        foreach (WorldEntity e in entities)
        {
            if (null != e)
            {
                e.CalcEntityPanelState();
            }
        }
    }

    /// <summary>
    /// An entity open in the action button panel, or one carrying its own label, needs no extra
    /// highlight panel.
    /// </summary>
    public static bool ShouldShowWorldspaceLabel(WorldEntity e)
    {
        if (null == instance)
        {
            return false;
        }
        // True for the entity open in a visible action button panel. Otherwise only a label
        // structure with a non-empty label qualifies; for example, a plain structure that is not
        // the target gives false.
        if (instance.actionButtonPanel.IsVisible() && instance.actionButtonPanel.target == e)
        {
            return true;
        }
        ILabelStructure labelStructure = e as ILabelStructure;
        return null != labelStructure && labelStructure.HasNonEmptyLabel();
    }

    public static T GetAlert<T>(GameObject prefab) where T : WorldspaceAlert
    {
        // Requires a live Menu. Unity's GetComponent returns null when the prefab's root lacks a
        // T.
        return InstantiatedMenuObject(prefab, instance.WorldspaceParent()).GetComponent<T>();
    }

    public static Vector3 GetScreenPosition(Vector3 worldPosition)
    {
        Camera cam = StartupManager.Instance.mainCamera;
        Vector3 screen = cam.WorldToScreenPoint(worldPosition);
        // Screen pixels are divided by the canvas scale to give canvas units. For example, with a
        // scale of 2, a screen point (800, 600) becomes (400, 300). A missing canvas or a
        // non-positive scale counts as 1. z keeps the camera depth from WorldToScreenPoint.
        float scale = null != instance && null != instance.canvas && instance.canvas.scaleFactor > 0f ? instance.canvas.scaleFactor : 1f;
        return new Vector3(screen.x / scale, screen.y / scale, screen.z);
    }

    /// <summary>
    /// How many screen pixels a length of worldSize at the position covers.
    /// </summary>
    public static float GetScreenSize(Vector3 worldPosition, float worldSize)
    {
        Camera cam = StartupManager.Instance.mainCamera;
        Vector3 a = cam.WorldToScreenPoint(worldPosition);
        // The length is laid out along the camera's right axis, so it faces the view. Depth is
        // dropped before the two screen points are measured.
        Vector3 b = cam.WorldToScreenPoint(worldPosition + cam.transform.rotation * Vector3.right * worldSize);
        return Vector3.Distance(new Vector3(a.x, a.y, 0f), new Vector3(b.x, b.y, 0f));
    }

    public Rect GetScreenSpaceRect(RectTransform rt)
    {
        Vector3[] corners = new Vector3[4];
        rt.GetWorldCorners(corners);
        Camera cam = StartupManager.Instance.mainCamera;
        // Unity's GetWorldCorners gives bottom-left at index 0 and top-right at index 2. Min and
        // Abs keep the rect's size positive even if the projection flips an axis.
        Vector3 min = cam.WorldToScreenPoint(corners[0]);
        Vector3 max = cam.WorldToScreenPoint(corners[2]);
        return new Rect(Mathf.Min(min.x, max.x), Mathf.Min(min.y, max.y), Mathf.Abs(max.x - min.x), Mathf.Abs(max.y - min.y));
    }

    #endregion

    #region Tooltips, messages and popups

    public void ShowTooltip(string text)
    {
        // Empty or null text is ignored, leaving any earlier tooltip as it was.
        if (null == tooltip || string.IsNullOrEmpty(text))
        {
            return;
        }
        tooltip.label.text = text;
        tooltip.gameObject.SetActive(true);
        GameObject selected = selectedMenuElement;
        // selectedMenuElement is null whenever the cursor is missing, so reaching c.userInput here
        // implies c exists. With mouse navigation the position is left to the tooltip.
        if (null != selected && null != c.userInput && c.userInput.menuNavigationMode == MenuNavigationMode.DirectionalNavigation)
        {
            RectTransform rt = selected.transform as RectTransform;
            if (null != rt)
            {
                tooltip.SetPosition(rt, true);
            }
        }
    }

    public void HideTooltip()
    {
        // activeSelf is checked so an already hidden tooltip is not set inactive again.
        if (null != tooltip && tooltip.gameObject.activeSelf)
        {
            tooltip.gameObject.SetActive(false);
        }
    }

    public void ShowGridItemTooltip(InteractiveMenuElement sender)
    {
        ChargeProgressItem progressItem = sender as ChargeProgressItem;
        // A progress item takes priority. A list button opens the tooltip only when its loaded
        // object is an ItemType; any other sender shows nothing.
        if (null != progressItem)
        {
            itemTooltipPanel.ShowItem(progressItem.displayedItem);
            return;
        }
        ListButton button = sender as ListButton;
        if (null != button && button.loadedObject is ItemType)
        {
            itemTooltipPanel.ShowItem((ItemType)button.loadedObject);
        }
    }

    public void OnHoverHappiness(InteractiveMenuElement sender)
    {
        itemTooltipPanel.ShowHappinessDetails();
    }

    public void CalcHappinessDisplayState(InteractiveMenuElement sender)
    {
        // The tooltip closes and the house happiness panel is flagged for a rebuild.
        itemTooltipPanel.Hide();
        houseHappinessPanel.isStale = true;
    }

    public static void ShowPlayerMessage(string message)
    {
        if (null != instance && null != instance.playerMessagePanel)
        {
            instance.playerMessagePanel.ShowMessage(message);
        }
    }

    public static void ShowTimedMessage(string message)
    {
        if (null != instance && null != instance.playerMessagePanel)
        {
            instance.playerMessagePanel.ShowTimedMessage(message);
        }
    }

    public static void ShowTimedMessage(InvalidReason reason)
    {
        // The reason is turned into its display label first.
        ShowTimedMessage(TextDisplay.LabelForInvalidReason(reason));
    }

    public static void ShowTimedMessage(CraftProgressState state)
    {
        ShowTimedMessage(TextDisplay.LabelForCraftProgressState(state));
    }

    public PopupMenu ShowPopupMenu()
    {
        // The popup opens at the cursor and is returned so the caller can fill it.
        popupMenu.ShowAtCursor();
        return popupMenu;
    }

    public void HidePopupMenu()
    {
        if (null != popupMenu && popupMenu.IsVisible())
        {
            popupMenu.Hide();
        }
    }

    /// <summary>
    /// A click on the menus outside the popup closes it.
    /// </summary>
    public static void DismissPopupMenu()
    {
        if (null == instance || null == instance.popupMenu || !instance.popupMenu.IsVisible())
        {
            return;
        }
        // IsChildOf is also true for the popup's own transform, so a highlight on the popup or
        // anything under it keeps it open. Requires a cursor once the popup is visible.
        GameObject highlighted = null == c.highlightedMenuElement ? null : c.highlightedMenuElement.gameObject;
        if (null == highlighted || !highlighted.transform.IsChildOf(instance.popupMenu.transform))
        {
            instance.HidePopupMenu();
        }
    }

    public static void HideVerticalHoverPanel()
    {
        if (null != instance && null != instance.verticalHoverPanel && instance.verticalHoverPanel.IsVisible())
        {
            instance.verticalHoverPanel.Hide();
        }
    }

    #endregion

    #region Cursor focus

    public void SetSelectedMenuElement(GameObject element)
    {
        c.SetSelectedMenuElement(element);
    }

    /// <summary>
    /// Puts the cursor on the top modal panel, or on the game's action bar when none is open.
    /// </summary>
    public void SelectDefaultButton()
    {
        // Acts only with directional navigation; mouse users keep their current state.
        if (null == c || null == c.userInput || c.userInput.menuNavigationMode != MenuNavigationMode.DirectionalNavigation)
        {
            return;
        }
        MenuPanel top = TopModalPanel();
        if (null != top)
        {
            // Outside a game, with no modal panel open, nothing is selected.
            top.SelectDefaultButtonFallback();
        }
        else if (isInGameState)
        {
            JumpCursorToGameMenu();
        }
    }

    public static void QueueDefaultButtonSelect()
    {
        // Only raises the flag; the selection runs in UpdateInterface.
        isDefaultButtonSelectQueued = true;
    }

    public void JumpCursorToGameMenu()
    {
        // Focus moves to the build action panel before its default button is chosen.
        c.SetFocusedMenuPanel(buildActionPanel);
        buildActionPanel.SelectDefaultButtonFallback();
    }

    public void JumpIntoBackgroundMenu(MenuPanel panel)
    {
        // Hidden or missing panels are ignored, so the focus never moves to something that cannot
        // be seen.
        if (null == panel || !panel.IsVisible())
        {
            return;
        }
        c.SetFocusedMenuPanel(panel);
        panel.SelectDefaultButtonFallback();
    }

    public void OnMenuNavigationChanged()
    {
        HideTooltip();
        // A switch to directional navigation with nothing selected gives the cursor a default
        // button at once.
        if (c.userInput.menuNavigationMode == MenuNavigationMode.DirectionalNavigation && null == c.selectedMenuElement)
        {
            SelectDefaultButton();
        }
    }

    public static void SetFocusOnInputField(TMP_InputField inputField, bool jumpToEnd)
    {
        if (null == inputField)
        {
            return;
        }
        // The field becomes the selected element before it is activated. MoveTextEnd(false) puts
        // the caret at the end without selecting text.
        c.SetSelectedMenuElement(inputField.gameObject);
        inputField.ActivateInputField();
        if (jumpToEnd)
        {
            inputField.MoveTextEnd(false);
        }
    }

    #endregion

    #region Making menu elements

    public static GameObject InstantiatedMenuObject(GameObject prefab, Transform parent)
    {
        // Local scale is forced to one whatever the prefab stores.
        GameObject g = Instantiate(prefab, parent);
        g.transform.localScale = Vector3.one;
        return g;
    }

    /// <summary>
    /// A grid item in a status group: in its grid, or with forDetails false as a full row under
    /// the group's header.
    /// </summary>
    public static InteractiveMenuElement InstantiatedGridItem(GameObject prefab, StatusGroup group, bool forDetails = true)
    {
        // forDetails puts the item in the group's grid; without a grid, or with forDetails false,
        // it goes directly under the group.
        Transform parent = forDetails && null != group.gridGroup ? group.gridGroup.transform : group.transform;
        return InstantiatedMenuObject(prefab, parent).GetComponent<InteractiveMenuElement>();
    }

    public static ItemIcon AddItemIcon(Transform parent)
    {
        // Static, so it reads the prefab through the instance.
        return InstantiatedMenuObject(instance.itemIconPrefab, parent).GetComponent<ItemIcon>();
    }

    public CostIcon AddCostIcon(Transform parent)
    {
        return InstantiatedMenuObject(costIconPrefab, parent).GetComponent<CostIcon>();
    }

    public CostIcon AddCostIcon(Transform parent, ItemCount cost)
    {
        // Makes the icon and fills it with the cost in one step.
        CostIcon icon = AddCostIcon(parent);
        icon.LoadCost(cost);
        return icon;
    }

    /// <summary>
    /// A cost icon for the work a recipe takes.
    /// </summary>
    public CostIcon AddWorkUnitsIcon(Transform parent, float workUnits)
    {
        // The work amount is rounded to a whole count with Mathf.RoundToInt; for example, 3.4
        // gives 3.
        return AddCostIcon(parent, new ItemCount(ItemType.UtilityWorkUnits, Mathf.RoundToInt(workUnits)));
    }

    public Image GetModifierImage(Transform parent)
    {
        // Returns the Image on a blank image made under the parent.
        return InstantiatedMenuObject(blankImagePrefab, parent).GetComponent<Image>();
    }

    /// <summary>
    /// An inventory cell from the pool, or a new one when the pool is empty.
    /// </summary>
    public static PlayerInventoryGridItem AddPlayerInventoryGridItem(LayoutGroup parent)
    {
        PlayerInventoryGridItem item;
        if (instance.inventoryItemPool.Count > 0)
        {
            // A reused cell is moved to the end of its new parent's children, so it lands last in
            // the layout just as a new one would.
            item = instance.inventoryItemPool.Pop();
            item.transform.SetParent(parent.transform, false);
            item.transform.SetAsLastSibling();
        }
        else
        {
            item = InstantiatedMenuObject(instance.playerInventoryGridItemPrefab, parent.transform).GetComponent<PlayerInventoryGridItem>();
        }
        // Every cell handed out here is marked as pooled, whether new or reused, so all of them
        // may come back through ReturnPooledPlayerInventoryItem.
        item.isFromPool = true;
        // Activated here because parked cells sit under the inactive pool root.
        item.gameObject.SetActive(true);
        return item;
    }

    /// <summary>
    /// Takes a pooled cell back: its handlers and contents are cleared so the next user starts
    /// clean.
    /// </summary>
    public static void ReturnPooledPlayerInventoryItem(PlayerInventoryItem item)
    {
        PlayerInventoryGridItem gridItem = item as PlayerInventoryGridItem;
        // Anything other than a grid cell, or a missing Menu, is ignored.
        if (null == gridItem || null == instance)
        {
            return;
        }
        gridItem.onSelectedDelegate = null;
        gridItem.onHoverDelegate = null;
        gridItem.onHoverOutDelegate = null;
        gridItem.secondaryClickDelegate = null;
        gridItem.displayedSlot = null;
        gridItem.ResetHighlights();
        gridItem.transform.SetParent(instance.inventoryItemPoolRoot, false);
        // The Contains guard stops a cell returned twice from being pushed twice and later handed
        // to two grids at once.
        if (!instance.inventoryItemPool.Contains(gridItem))
        {
            instance.inventoryItemPool.Push(gridItem);
        }
    }

    public static void ClearGrid(LayoutGroup grid)
    {
        // Passing null for keep means every child is destroyed.
        ClearGridExcept(grid, null);
    }

    /// <summary>
    /// Destroys the grid's children, except the one given. They are switched off first, so the
    /// layout drops them this frame although Destroy waits for the frame end.
    /// </summary>
    public static void ClearGridExcept(LayoutGroup grid, GameObject keep)
    {
        if (null == grid)
        {
            return;
        }
        Transform t = grid.transform;
        // Children are walked from the last to the first. The keep object is skipped and stays
        // active.
        for (int i = t.childCount - 1; i >= 0; i--)
        {
            GameObject child = t.GetChild(i).gameObject;
            if (child == keep)
            {
                continue;
            }
            child.SetActive(false);
            Destroy(child);
        }
    }

    public static void SetOrHideSprite(Image image, Sprite sprite)
    {
        // Forwards to the Image extension of the same name.
        image.SetOrHideSprite(sprite);
    }

    #endregion
}
