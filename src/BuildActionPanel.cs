/*
 * Builds and drives the in-game action bar: a row of notification icons, the main grid of player
 * action buttons, a strip of overlay view buttons, a strip of alternate cursor actions, and the
 * cursor size buttons. Init creates every fixed button from one prefab and files it in the lists
 * that later passes walk. Other game code marks notifications stale through the static flag word,
 * and UpdateNotificationDisplay refreshes only the flagged icons. UpdateLayout rebuilds the
 * overlay, alternate and size strips from the cursor's primary action and the current overlay, and
 * UpdateHighlights restyles each button afterwards. Every button press routes through
 * PerformAction, which maps an EntityId or PlayerActionMode onto a cursor tool, an overlay or a
 * panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using InControl;

public class BuildActionPanel : MenuPanel {
	public ActionStatusBar actionStatusBar;
	public BounceEffect statusBarBounceEffect;
	public GameObject playerActionButtonPrefab;

	public HorizontalLayoutGroup notificationGrid;
	public GridLayoutGroup buttonGrid;
	public GameObject rightSideLayout;
	public HorizontalLayoutGroup altButtonGrid;
	public HorizontalLayoutGroup pipeModeGrid;
	public HorizontalLayoutGroup additionalButtonGrid;

	/// <summary>
	/// Order of the sections that TryNavigateTab steps through. Init fills it, and a section's
	/// index here decides which sections come before or after it.
	/// </summary>
	readonly List<Transform> tabNavigationList = new List<Transform>(4);

	private static CustomCursor cursor { get { return CustomCursor.Instance; } }
	/// <summary>
	/// Each of these three is set back to false by its own Update method (UpdateHighlights,
	/// UpdateLayout, UpdateHiddenState). UpdateLayout and PerformAction set isHighlightStale to
	/// true.
	/// </summary>
	[System.NonSerialized] public bool isHighlightStale;
	[System.NonSerialized] public bool isLayoutStale;
	[System.NonSerialized] public bool isHiddenStateStale;
	/// <summary>
	/// Holds every button made by AddActionButton and AddAltActionButton. Notification buttons live
	/// only in notificationButtons, so the highlight, alert and tutorial passes over this list
	/// never touch them.
	/// </summary>
	public List<ActionCategoryButton> actionButtons;
	/// <summary>
	/// Only buttons parented to buttonGrid go here. ButtonAtIndex and RemoveAllSelections use this
	/// list, so overlay and alternate buttons stay out of index-based category navigation.
	/// </summary>
	public List<ActionCategoryButton> mainActionButtons;
	public List<ActionCategoryButton> pipeActionButtons;

	//All buttons that are present when multiple ActionButtons are connected to a single IAction
	public List<ActionCategoryButton> altActionButtons;
	/// <summary>
	/// Its actionList is cleared and refilled in place by ConfigureAltButtonGrid. CycleAltActions
	/// indexes into that same list.
	/// </summary>
	AltActionSet<EntityId> altActionSet;
	Dictionary<PlayerActionMode, ActionCategoryButton> notificationButtons;

	//Static flags for determining at the end of each update whether certain UI elements need
	//To have their state updated to the current game state
	static int notificationStaleFlags = int.MaxValue;
	/// <summary>
	/// Each flag is a single bit: 1, 2 and 4.
	/// </summary>
	public const int staleFlagIdleWorkers = 1;
	public const int staleFlagResearchAvailable = 1 << 1;
	public const int staleFlagTutorial = 1 << 2;

	/// <summary>
	/// Must run before Show and before any update, because those index notificationButtons and the
	/// button lists that are only created here.
	/// </summary>
	public void Init() {
		notificationButtons = new Dictionary<PlayerActionMode, ActionCategoryButton>(new PlayerActionModeComparer());

		AddNotificationButton(PlayerActionMode.ShowIdleWorkers, notificationGrid);
		AddNotificationButton(PlayerActionMode.NewResearchAvailable, notificationGrid);
		AddNotificationButton(PlayerActionMode.ShowTutorial, notificationGrid);

		actionButtons = new List<ActionCategoryButton>();
		mainActionButtons = new List<ActionCategoryButton>();
		pipeActionButtons = new List<ActionCategoryButton>();
		altActionButtons = new List<ActionCategoryButton>();
		altActionSet = new AltActionSet<EntityId>();

		AddActionButton(PlayerActionMode.Select, buttonGrid);
		AddActionButton(PlayerActionMode.Build, buttonGrid);
		AddActionButton(PlayerActionMode.Remove, buttonGrid);
		AddActionButton(PlayerActionMode.Tools, buttonGrid);
		AddActionButton(PlayerActionMode.ToggleGridView, buttonGrid);

		AddActionButton(PlayerActionMode.Workers, buttonGrid);
		AddActionButton(PlayerActionMode.WorldData, buttonGrid);
		AddActionButton(PlayerActionMode.Menu, buttonGrid);
		AddActionButton(PlayerActionMode.Research, buttonGrid);
		AddActionButton(PlayerActionMode.Status, buttonGrid);
		AddActionButton(PlayerActionMode.Economy, buttonGrid);
		AddActionButton(PlayerActionMode.GoodsSupply, buttonGrid);
		AddActionButton(PlayerActionMode.Production, buttonGrid);
		AddActionButton(PlayerActionMode.Inventory, buttonGrid);
		AddActionButton(PlayerActionMode.VictoryConditions, buttonGrid);
		AddActionButton(PlayerActionMode.Pause, buttonGrid);

		AddActionButton(PlayerActionMode.ViewGrid, pipeModeGrid);
		AddActionButton(PlayerActionMode.ViewMining, pipeModeGrid);
		AddActionButton(PlayerActionMode.ViewWater, pipeModeGrid);
		AddActionButton(PlayerActionMode.ViewSteam, pipeModeGrid);
		AddActionButton(PlayerActionMode.ViewMana, 	pipeModeGrid);
		AddActionButton(PlayerActionMode.ViewOmni, 	pipeModeGrid);
		// The overlay strip starts hidden; ConfigurePipeButtonGrid decides whether it appears.
		pipeModeGrid.gameObject.SetActive(false);

		altButtonGrid.gameObject.SetActive(false);
		additionalButtonGrid.gameObject.SetActive(false);

		// Resetting to all bits set makes the next UpdateNotificationDisplay recheck every
		// notification, not just ones flagged since the last refresh.
		notificationStaleFlags = int.MaxValue;
		actionStatusBar.gameObject.SetActive(false);
		notificationGrid.gameObject.SetActive(false);

		// Navigation order is notifications, main grid, overlay strip, alternate strip, cursor
		// size strip.
		tabNavigationList.Add(notificationGrid.transform);
		tabNavigationList.Add(buttonGrid.transform);
		tabNavigationList.Add(pipeModeGrid.transform);
		tabNavigationList.Add(altButtonGrid.transform);
		tabNavigationList.Add(additionalButtonGrid.transform);
	}

	/// <summary>
	/// Marks all three notifications stale and refreshes them before the base Show, so the panel
	/// never appears with stale icons.
	/// </summary>
	public override void Show () {
		SetStale(staleFlagIdleWorkers);
		SetStale(staleFlagResearchAvailable);
		SetStale(staleFlagTutorial);
		UpdateNotificationDisplay();
		base.Show();
	}

	/// <summary>
	/// Notification buttons start inactive. Only UpdateNotificationDisplay turns them on, and
	/// CalcNotificationVisibility then shows the grid if any of them is active.
	/// </summary>
	void AddNotificationButton(PlayerActionMode buttonType, LayoutGroup layoutGroup) {
		GameObject blt = Instantiate(playerActionButtonPrefab, layoutGroup.transform);
		ActionCategoryButton bl = blt.GetComponent<ActionCategoryButton>();
		bl.LoadAction(EntityId.FromPlayerAction(buttonType));
		notificationButtons[buttonType] = bl;
		bl.gameObject.SetActive(false);
	}

	void AddMiscButton(EntityId entityToLoad) {

	}

	/// <summary>
	/// Unlike TryAddAltAction, this still creates a button for an entity locked by requirements,
	/// but shows it as disabled.
	/// </summary>
	void AddAltActionButton(EntityId entityToLoad) {
		GameObject btl = Instantiate(playerActionButtonPrefab, altButtonGrid.transform);
		ActionCategoryButton bl = btl.GetComponent<ActionCategoryButton>();
		bl.LoadAction(entityToLoad);

		BuildObjectAvailability availability = UnlockManager.GetAvailability(entityToLoad);
		bl.SetDisabledState(availability == BuildObjectAvailability.LockedByRequirements);

		actionButtons.Add(bl);
		altActionButtons.Add(bl);

		// The size actions keep their own hotkeys. Every other alternate entry, whether or not it
		// is a player action, shares the AltCursor hotkey.
		if (entityToLoad.TryAsPlayerAction(out PlayerActionMode action)) {
			if (action == PlayerActionMode.IncreaseCursorToolSize || action == PlayerActionMode.DecreaseCursorToolSize) {
				bl.hotkeyAction = action;
			} else {
				bl.hotkeyAction = PlayerActionMode.AltCursor;
			}
		} else {
			bl.hotkeyAction = PlayerActionMode.AltCursor;
		}
	}

	/// <summary>
	/// Buttons sent to additionalButtonGrid go only into actionButtons, so they take part in
	/// highlighting but not in category navigation.
	/// </summary>
	void AddActionButton(PlayerActionMode mode, LayoutGroup parentLayoutGroup) {
		GameObject btl = Instantiate(playerActionButtonPrefab, parentLayoutGroup.transform);
		ActionCategoryButton bl = btl.GetComponent<ActionCategoryButton>();
		bl.LoadAction(EntityId.FromPlayerAction(mode));

		actionButtons.Add(bl);
		if (parentLayoutGroup == buttonGrid) {
			mainActionButtons.Add(bl);
		} else if (parentLayoutGroup == pipeModeGrid) {
			pipeActionButtons.Add(bl);
		}
	}

	/// <summary>
	/// Only sets bits. The bits are cleared all at once at the end of UpdateNotificationDisplay.
	/// </summary>
	public static void SetStale(int flag) {
		GameUtility.SetFlag(ref notificationStaleFlags, flag, true);
	}

	public void UpdateNotificationDisplay() {
		// No bits set means nothing changed since the last refresh, so the agent and research
		// lookups are skipped.
		if (notificationStaleFlags == 0) return;
		if (GameUtility.IsFlagSet(notificationStaleFlags, staleFlagIdleWorkers)) {
			//Show warning if there are unassigned workers
			ItemAgent agent = AgentManager.NextIdleWorker();
			notificationButtons[PlayerActionMode.ShowIdleWorkers].gameObject.SetActive(agent != null);
		}
		if (GameUtility.IsFlagSet(notificationStaleFlags, staleFlagResearchAvailable)) {
			ActionCategoryButton researchActionButton = notificationButtons[PlayerActionMode.NewResearchAvailable];
			// Acting only when the shown state differs from the computed one makes the timed
			// message appear once, when research goes from unavailable to available, and not on
			// every refresh.
			bool previouslyActive = researchActionButton.gameObject.activeSelf;
			bool availableResearch = Research.IsAnyResearchAvailableAndAffordable();
			if (previouslyActive != availableResearch) {
				researchActionButton.gameObject.SetActive(availableResearch);
				researchActionButton.SetAlertState(availableResearch);
				if (availableResearch) Menu.ShowTimedMessage(TextDisplay.Text("UnlockNotificationNewResearch"));
			}
		}
		if (GameUtility.IsFlagSet(notificationStaleFlags, staleFlagTutorial)) {
			// The tutorial icon shows only while a tutorial runs and its panel is hidden. Once the
			// panel opens, the next refresh hides the icon.
			bool tutorialPanelWarningActive = TutorialManager.Instance != null && TutorialManager.IsRunningTutorial
				&& !Menu.Instance.tutorialPanel.IsVisible();
			notificationButtons[PlayerActionMode.ShowTutorial].gameObject.SetActive(tutorialPanelWarningActive);
		}
		// Recomputed before the bits are cleared, so the grid matches the icons just toggled.
		CalcNotificationVisibility();
		notificationStaleFlags = 0;
	}

	/// <summary>
	/// Only buttons loaded with the Build action lose their alert; other buttons keep theirs.
	/// </summary>
	public void ClearAlerts() {
		foreach (ActionCategoryButton actionButton in actionButtons) {
			if (actionButton.loadedEntity.TryAsPlayerAction(out PlayerActionMode action) && action == PlayerActionMode.Build) {
				actionButton.SetAlertState(false);
			}
		}
	}

	/// <summary>
	/// Selection state comes from the cursor for every button except Select. Overlay buttons are
	/// then enabled or disabled against the layer of the structure the cursor previews.
	/// </summary>
	void UpdateHighlight(ActionCategoryButton b) {
		EntityId entityId = b.loadedEntity;
		//Highlight if currently on cursor
		if (!entityId.TryAsPlayerAction(out PlayerActionMode action) || action != PlayerActionMode.Select) {
			b.SetSelectionState(c.IsActiveOnCursor(entityId));
		}

        // Layer of the structure type on the cursor. None means nothing with an overlay is being
        // previewed.
        StructureOverlayLayer cursorOverlayLayer = cursor.cursorStructureType.OverlayLayer();
        if (entityId.TryAsPlayerAction(out PlayerActionMode mode)) {
            // Example: previewing a water pipe gives the Water layer, so the ViewSteam button is
            // disabled and ViewWater stays enabled. With no preview, the layer is None and every
            // listed view button is enabled.
            foreach (OverlayLayerConfig config in Data.Instance.visibleOverlayLayers) {
                if (mode == config.actionMode) {
                    //Disable View Grid if preview a pipe
                    b.SetDisabledState(cursorOverlayLayer != StructureOverlayLayer.None && cursorOverlayLayer != config.layer);
                }
            }
            //Grid doesn't have own layer. Only disabled previewing water or steam pipes
            if (mode == PlayerActionMode.ViewGrid) {
                // Runs after the loop, so for ViewGrid this result replaces any state the loop
                // set. ViewGrid stays enabled only for None or Grid previews.
                b.SetDisabledState(cursorOverlayLayer != StructureOverlayLayer.None 
					&& cursorOverlayLayer != StructureOverlayLayer.Grid);
            }
        }
		// Applied last so the animation reflects both the selection and the disabled state set
		// above.
		b.ApplyStateAnimation();
	}

	//Call anytime that we want to update the selected state for the Build Actions
	//Do not call every frame, or mouse button release events may be missed.
	public void UpdateHighlights () {
		// The notification grid is rechecked here too, because the primary action may now show or
		// hide the status bar.
		isHighlightStale = false;
		CalcNotificationVisibility();
		foreach (ActionCategoryButton b in actionButtons) {
			UpdateHighlight(b);
		}
	}

	public void UpdateHiddenState () {
		isHiddenStateStale = false;
		// The right side layout is hidden while a selection of world entities is assigned and
		// shown otherwise.
		var showMainPanels = !c.selectedWorldEntities.isAssigned;
		rightSideLayout.gameObject.SetActive(showMainPanels);
	}

	public void UpdateLayout() {
		isLayoutStale = false;
		// The strips below may create or replace buttons, so highlights are marked for a refresh
		// afterwards.
		isHighlightStale = true;
		CursorAction action = cursor.primaryAction;

		ConfigurePipeButtonGrid(action);
		ConfigureAltButtonGrid(action);
		ConfigureAdditionalActions(action);
	}

	/// <summary>
	/// Linear search of actionButtons by loaded action. It returns the first match, or false with a
	/// null button.
	/// </summary>
	bool TryGetActionButton(PlayerActionMode mode, out ActionCategoryButton button) {
		foreach (ActionCategoryButton b in actionButtons) {
			if (b.loadedEntity.TryAsPlayerAction(out PlayerActionMode bAction) && bAction == mode) {
				button = b;
				return true;
			}
		}
		button = null;
		return false;
	}

	public void UpdatePauseIcon () {
		// One button holds either Pause or Unpause, depending on what was last loaded, so both are
		// searched for before reloading it to match the manual pause state.
		if (TryGetActionButton(PlayerActionMode.Pause, out ActionCategoryButton button)
			|| TryGetActionButton(PlayerActionMode.Unpause, out button)) {

			if (TimeManager.isManuallyPaused) {
				button.LoadAction(EntityId.FromPlayerAction(PlayerActionMode.Unpause));
			} else {
				button.LoadAction(EntityId.FromPlayerAction(PlayerActionMode.Pause));
			}
			// Re-running the hover handler keeps the hover display in step with the action just
			// loaded into the highlighted button.
			if (CustomCursor.Instance.highlightedMenuElement == button) {
				button.OnCursorHover();
			}
		}
	}

	//Load strip of buttons that toggle between different types of pipe structure overlays
	void ConfigurePipeButtonGrid(CursorAction action) {
        // Returns early when no CustomCursor instance exists, because the preview layer below is
        // read from it.
        if (null == CustomCursor.Instance) {
            return;
        }

		bool showPipeActions = false;
		StructureOverlayLayer currentLayer = Menu.Instance.OverlayState();
		StructureOverlayLayer previewLayer = CustomCursor.Instance.cursorStructureType.OverlayLayer();
		// An active overlay always shows the strip. Otherwise, a cursor preview on any layer
		// except None or Terrain shows it. Example: no overlay and a steam pipe on the cursor
		// gives the Steam layer, so the strip is shown.
		if(currentLayer != StructureOverlayLayer.None) {
			showPipeActions = true;
		} else {
			switch (previewLayer) {
			case StructureOverlayLayer.None:
			case StructureOverlayLayer.Terrain:
				break;
			default:
				showPipeActions = true;
				break;
			}
		}
        if (showPipeActions) {
            pipeModeGrid.gameObject.SetActive(true);
        } else {
            pipeModeGrid.gameObject.SetActive(false);
        }
	}

	void ConfigureAdditionalActions(CursorAction action) {
		if (action != null && action.UsesCursorRadius()) {
			// The two size buttons are created once, the first time a radius tool appears, then
			// only shown or hidden after that.
			if (additionalButtonGrid.transform.childCount == 0) {
				AddActionButton(PlayerActionMode.IncreaseCursorToolSize, additionalButtonGrid);
				AddActionButton(PlayerActionMode.DecreaseCursorToolSize, additionalButtonGrid);
			}
			additionalButtonGrid.gameObject.SetActive(true);
		} else {
			additionalButtonGrid.gameObject.SetActive(false);
		}
	}

	void ConfigureAltButtonGrid (CursorAction action) {
		// With no primary action, the alternate strip is hidden and the existing buttons stay in
		// place.
		if (action == null) {
			altButtonGrid.gameObject.SetActive(false);
			return;
		}

		//If the only cursor option is select, avoid showing any icons
		foreach (EntityId testId in altActionSet.actionList) {
			if (c.IsActiveOnCursor(testId)) {
				EntityId selectId = EntityId.FromCursorTool(CursorTool.Select);
				if (!testId.Equals(selectId)) {
					return;
				}
			}
		}

		// This is the set's own list, so clearing and filling it here changes altActionSet
		// directly.
		List<EntityId> list = altActionSet.actionList;
		list.Clear();
        StructureOverlayLayer overlayLayer = Menu.Instance.OverlayState();
        if (overlayLayer == StructureOverlayLayer.Water) {
			TryAddAltAction(EntityId.FromStructure(StructureType.WaterPipe), list);
			TryAddAltAction(EntityId.FromStructure(StructureType.WaterConnector), list);
		}
		else if (overlayLayer == StructureOverlayLayer.Steam) {
			TryAddAltAction(EntityId.FromStructure(StructureType.SteamPipe), list);
			TryAddAltAction(EntityId.FromStructure(StructureType.SteamConnector), list);
		} else if (overlayLayer == StructureOverlayLayer.Mana) {
			TryAddAltAction(EntityId.FromStructure(StructureType.ManaPipe), list);
			TryAddAltAction(EntityId.FromStructure(StructureType.ManaConsumer), list);
		} else if (overlayLayer == StructureOverlayLayer.Omni) {
			TryAddAltAction(EntityId.FromStructure(StructureType.OmniPipe), list);
			TryAddAltAction(EntityId.FromStructure(StructureType.OmniConnector), list);
		} else if (overlayLayer == StructureOverlayLayer.Mining) {
			TryAddAltAction(EntityId.FromStructure(StructureType.MineShaft), list);
		} else {
			// When no pipe or mining overlay is active, the primary action fills the set itself,
			// and those entries skip the availability filter in TryAddAltAction.
			action.LoadAltActions(altActionSet);
		}

		// An empty set hides the strip and returns before the old buttons are removed.
		if (altActionSet.actionList.Count == 0) {
			altButtonGrid.gameObject.SetActive(false);
			return;
		}
		altButtonGrid.gameObject.SetActive(true);

		// The old alternate buttons are removed from actionButtons, as well as from the grid,
		// before new ones are added, so the highlight and tutorial passes do not keep reaching
		// buttons from an earlier layout.
		Menu.ClearGrid(altButtonGrid);
		foreach (var button in altActionButtons) {
			actionButtons.Remove(button);
		}
		altActionButtons.Clear();
		foreach (EntityId altAction in altActionSet.actionList) {
			AddAltActionButton(altAction);
		}
	}

	/// <summary>
	/// Hidden or Disabled entities are left out entirely. Those locked by requirements are kept and
	/// later shown as disabled buttons.
	/// </summary>
	void TryAddAltAction(EntityId id, List<EntityId> targetList) {
		BuildObjectAvailability availability = UnlockManager.GetAvailability(id);
		if (availability == BuildObjectAvailability.Hidden || availability == BuildObjectAvailability.Disabled) return;
		targetList.Add(id);
	}

	public void CycleAltActions(bool reverse) {
		// Cycles from the first listed entry that is active on the cursor. GetCycledFromIndex
		// picks the neighbour in the chosen direction.
		for (int i = 0; i < altActionSet.actionList.Count; i++) {
			if (c.IsActiveOnCursor(altActionSet.actionList[i])) {
				EntityId newAction = altActionSet.GetCycledFromIndex(i, reverse);
				PerformAction(newAction);
				return;
			}
		}
		//No valid option found to cycle from
		int count = altActionSet.actionList.Count;
		// With nothing active, forward starts at the first entry and reverse at the last. Example:
		// with 3 entries, reverse picks index 2. An empty list does nothing.
		if (count > 0) {
			if (reverse) {
				PerformAction(altActionSet.actionList[count - 1]);
			} else {
				PerformAction(altActionSet.actionList[0]);
			}
		}
	}

	void CalcNotificationVisibility () {
		//Hide Notification icons while status bar is visible
		if (c.primaryAction != null && c.primaryAction.ShowsActionStatusBar()) {
			notificationGrid.gameObject.SetActive(false);
			return;
		}
		// The grid is shown as soon as one notification button is active, and hidden when none
		// are.
		foreach (KeyValuePair<PlayerActionMode, ActionCategoryButton> pair in notificationButtons) {
			if (pair.Value.gameObject.activeSelf) {
				notificationGrid.gameObject.SetActive(true);
				return;
			}
		}
		notificationGrid.gameObject.SetActive(false);
	}

	/// <summary>
	/// Dispatch order is player action, then terrain (sets the paint texture), then access type
	/// (sets the create-structure access and signals a primary action change). Anything else
	/// becomes the cursor's primary action and focus leaves the menu.
	/// </summary>
	public void PerformAction(EntityId entityId) {
		//Handle non-action type PlayerActionModes
		if (entityId.TryAsPlayerAction(out PlayerActionMode mode)) {
			PerformAction(mode);
		} else if (entityId.TryAsTerrain(out TerrainType terrainType)) {
			CustomCursor.Instance.paintTextureTool.textureType = terrainType;
		} else if (entityId.TryAsAccessType(out AccessType accessType)) {
			CustomCursor.Instance.cursorActionCreateStructure.accessType = accessType;
			CustomCursor.Instance.OnPrimaryActionChanged();
		} else {
			CustomCursor.Instance.AssignPrimaryActionFromObject(entityId);
			RemoveFocus();
		}		
		// Every path marks highlights stale and hides the vertical hover panel, so the next
		// highlight pass shows the new cursor state.
		isHighlightStale = true;
		Menu.HideVerticalHoverPanel();
	}

	/// <summary>
	/// Modes with no case here do nothing. Most panel modes call OnSelectPressed instead of Show
	/// when their panel is already visible.
	/// </summary>
	public void PerformAction(PlayerActionMode mode) {
		switch (mode) {
			case PlayerActionMode.Select:
				OnSelectPressed();
				break;
			case PlayerActionMode.BlockSelect:
				CustomCursor.Instance.AssignPrimaryActionFromObject(EntityId.FromCursorTool(CursorTool.SelectBlock));
				RemoveFocus();
				break;
			case PlayerActionMode.ColumnSelect:
				CustomCursor.Instance.AssignPrimaryActionFromObject(EntityId.FromCursorTool(CursorTool.SelectColumn));
				RemoveFocus();
				break;
			case PlayerActionMode.Build:
				OnBuildPressed();
				break;
            case PlayerActionMode.QuickBuild:
                Menu.Instance.quickBuildPanel.Show();
                break;
            case PlayerActionMode.Remove:
				CustomCursor.Instance.AssignPrimaryActionFromObject(EntityId.FromCursorTool(CursorTool.RemoveBlockFilter));
				RemoveFocus();
				break;
			case PlayerActionMode.RemoveResource:
				CustomCursor.Instance.AssignPrimaryActionFromObject(EntityId.FromCursorTool(CursorTool.RemoveResource));
				RemoveFocus();
				break;
			case PlayerActionMode.Move:
				CustomCursor.Instance.AssignPrimaryActionFromObject(EntityId.FromCursorTool(CursorTool.Move));
				RemoveFocus();
				break;
			case PlayerActionMode.IncreaseCursorToolSize:
				// The size changes by one step in either direction, and only for primary actions
				// whose cursor size is not a height.
				if(CustomCursor.Instance.primaryAction != null && !CustomCursor.Instance.primaryAction.IsCursorSizeHeight()) {
					CustomCursor.Instance.ModifyToolSize(1);
				}
				break;
			case PlayerActionMode.DecreaseCursorToolSize:
				if(CustomCursor.Instance.primaryAction != null && !CustomCursor.Instance.primaryAction.IsCursorSizeHeight()) {
					CustomCursor.Instance.ModifyToolSize(-1);
				}
				break;
			case PlayerActionMode.WorldData:
				if (Menu.Instance.dataOverlayPanel.IsVisible()) {
					OnSelectPressed();
				} else {
					Menu.Instance.dataOverlayPanel.Show();
				}
				break;
			case PlayerActionMode.Economy:
				if(Menu.Instance.economyPanel.IsVisible()) {
					OnSelectPressed();
				} else {
					Menu.Instance.economyPanel.Show();
				}
				break;
			case PlayerActionMode.Status:
				Menu.Instance.ShowStatusOnCurrent();
				break;
			case PlayerActionMode.Tools:
				c.isNavigatingActionMenu = false;	//Workaround to avoid deactivating menu
				Menu.Instance.buildMenu.Show();
				Menu.Instance.buildMenu.SelectCategory(BuildCategoryType.Tools);
				break;
			case PlayerActionMode.PickUpItem:
				CustomCursor.Instance.AssignPrimaryActionFromObject(EntityId.FromCursorTool(CursorTool.PickUpItem));
				RemoveFocus();
				break;
			case PlayerActionMode.GoodsSupply:
				if (Menu.Instance.goodsSupplyPanel.IsVisible()) {
					OnSelectPressed();
				} else {
					Menu.Instance.goodsSupplyPanel.ShowOverall();
				}
				break;
			case PlayerActionMode.ToggleGridView:
				// Toggles the overlay using the view last used, not a fixed layer.
				Menu.Instance.ToggleLogicPlane(Menu.Instance.lastOverlayView);
				break;
			case PlayerActionMode.ViewDefault:
				// Toggling with None turns the logic plane back to the default view.
				Menu.Instance.ToggleLogicPlane(StructureOverlayLayer.None);
				break;
			case PlayerActionMode.ViewGrid:
				// The View cases set the target overlay and leave the toggle state to Menu.
				Menu.Instance.SetTargetOverlayState(StructureOverlayLayer.Grid);
				break;
			case PlayerActionMode.ViewSteam:
				Menu.Instance.SetTargetOverlayState(StructureOverlayLayer.Steam);
				break;
			case PlayerActionMode.ViewWater:
				Menu.Instance.SetTargetOverlayState(StructureOverlayLayer.Water);
				break;
			case PlayerActionMode.ViewMana:
				Menu.Instance.SetTargetOverlayState(StructureOverlayLayer.Mana);
				break;
			case PlayerActionMode.ViewOmni:
				Menu.Instance.SetTargetOverlayState(StructureOverlayLayer.Omni);				
				break;
			case PlayerActionMode.ViewMining:
				Menu.Instance.SetTargetOverlayState(StructureOverlayLayer.Mining);
				break;
			case PlayerActionMode.Production:
				if (Menu.Instance.productionChartPanel.IsVisible()) {
					OnSelectPressed();
				} else {
					Menu.Instance.productionChartPanel.Show();
				}
				break;
			case PlayerActionMode.Inventory:
				if (Menu.Instance.playerInventoryPanel.IsVisible()) {
					OnSelectPressed();
				} else {
					Menu.Instance.playerInventoryPanel.Show();
				}
				break;
			case PlayerActionMode.VictoryConditions:
				if (Menu.Instance.victoryConditionsPanel.IsVisible()) {
					OnSelectPressed();
				} else {
					Menu.Instance.victoryConditionsPanel.Show();
				}
				break;
			case PlayerActionMode.ShowTutorial:
				Menu.Instance.tutorialPanel.Show();
				break;
			case PlayerActionMode.Pause:
				// Pause and Unpause both toggle, so the result depends on the current time state,
				// not on which icon was pressed.
				TimeManager.TogglePause();
				break;
			case PlayerActionMode.Unpause:
				TimeManager.TogglePause();
				break;
			case PlayerActionMode.Workers:
				if(Menu.Instance.workerOverviewPanel.IsVisible()) {
					OnSelectPressed();
				} else {
					Menu.Instance.workerOverviewPanel.Show();
				}
				break;
			case PlayerActionMode.Research:
				if (Menu.Instance.researchPanel.IsVisible()) {
					OnSelectPressed();
				} else {
					Menu.Instance.researchPanel.Show();
				}
				break;
			case PlayerActionMode.NewResearchAvailable:
				Menu.Instance.researchPanel.Show();
				break;
			case PlayerActionMode.Menu:
				Menu.Instance.ShowGameMenu();
				break;
			case PlayerActionMode.ShowIdleWorkers:
				Menu.Instance.JumpToIdleWorker();
				break;
			// Each plane passes the axis it does not contain: XY uses Z, XZ uses Y, YZ uses X.
			case PlayerActionMode.SetAxisXY:
				CustomCursor.Instance.SetVerticalSelectionAxis(StructureDragDirection.Z);
				break;
			case PlayerActionMode.SetAxisXZ:
				CustomCursor.Instance.SetVerticalSelectionAxis(StructureDragDirection.Y);
				break;
			case PlayerActionMode.SetAxisYZ:
				CustomCursor.Instance.SetVerticalSelectionAxis(StructureDragDirection.X);
				break;
		}
	}

	//Replace the current cursor action with the data object from the button
	public void OnActionPressed (EntityId entityId) {
		PerformAction(entityId);
	}

	/// <summary>
	/// Puts the cursor back on select and drops menu focus.
	/// </summary>
	public void OnSelectPressed() {
		cursor.RevertToSelect();
		RemoveFocus();
	}

	/// <summary>
	/// Clears both the navigation flag and the focused panel, so controller input goes back to the
	/// world.
	/// </summary>
	void RemoveFocus() {
		cursor.isNavigatingActionMenu = false;
		cursor.menuPanelWithFocus = null;
	}

	public void OnBuildPressed() {
		c.isNavigatingActionMenu = false;	//Workaround to avoid deactivating menu
		Menu.Instance.buildMenu.Show();
	}

	//Check the tutorial manager status and update any buttons that require attention
	public void CalcTutorialHighlightState () {
		// Does nothing while the tutorial assessment countdown is positive. Otherwise the first
		// unmet tutorial step, in the order below, decides which single button is highlighted.
		if (GameManager.Instance.tutorialAssessCountdown > 0) return;
		TutorialManager manager = TutorialManager.Instance;
		if (manager.currentState == TutorialState.OpenVictoryConditions && !manager.hasOpenedVictoryConditionsPanel) {
			HighlightPlayerAction(PlayerActionMode.VictoryConditions);
			return;
		}
		if (manager.currentState == TutorialState.OpenResearchPanel && !manager.hasOpenedResearchPanel) {
			HighlightPlayerAction(PlayerActionMode.Research);
			return;
		}
		if (manager.currentState == TutorialState.ViewPipes && !manager.hasViewedPipes) {
			HighlightPlayerAction(PlayerActionMode.ToggleGridView);
			return;
		}
		// When no listed step is pending, None is passed, which clears the highlight on buttons
		// loaded with any other action.
		HighlightPlayerAction(PlayerActionMode.None);
	}

	/// <summary>
	/// Sets the highlight on the buttons matching mode and clears it on every other button in
	/// actionButtons. Notification buttons are not affected.
	/// </summary>
	public void HighlightPlayerAction (PlayerActionMode mode) {
		foreach (ActionCategoryButton button in actionButtons){
			bool highlight = button.loadedEntity.TryAsPlayerAction(out PlayerActionMode buttonAction) && buttonAction == mode;
			button.SetTutorialHighlightState(highlight);
		}
	}

	public void ClearResearchAlert () {
		// Only clears the alert style. The icon's visibility is left to UpdateNotificationDisplay.
		notificationButtons[PlayerActionMode.NewResearchAvailable].SetAlertState(false);
	}

	public override InteractiveMenuElement ButtonAtIndex(int index) {
		//Don't include pipe actions in main category navigation
		if (mainActionButtons != null && index < mainActionButtons.Count) {
			return mainActionButtons[index];
		}
		return null;
	}

	public override void RemoveAllSelections () {
		base.RemoveAllSelections();
		// Only main grid buttons are deselected, matching the set that ButtonAtIndex exposes.
		foreach (ActionCategoryButton actionButton in mainActionButtons) {
			actionButton.SetSelectionState(false);
		}
	}

	// Navigate to appropriate element when pressing LButton or RButton
	public override bool TryNavigateTab (int dir) {
		Menu menu = Menu.Instance;
		// Finds the section that holds the currently selected element. Sections are searched in
		// tabNavigationList order.
		foreach (var section in tabNavigationList) {
			if (null != c.selectedMenuElement && c.selectedMenuElement.transform.IsChildOf(section)){
				int sectionIndex = tabNavigationList.IndexOf(section);
				// Moving back tries each earlier section, nearest first. If none can take focus,
				// focus jumps to the milestone panel behind this one.
				if (dir == -1) {
					for (int i = sectionIndex - 1; i >= 0; i--) {
						if (TryNavigateSection(tabNavigationList[i])) return true;
					}
					menu.JumpIntoBackgroundMenu(menu.milestonePanel);
					return true;
				} else if (dir == 1) {
					// Moving forward tries each later section. If none qualifies, the selection
					// stays where it is.
					for (int i = sectionIndex + 1; i < tabNavigationList.Count; i++) {
						if (TryNavigateSection(tabNavigationList[i])) return true;
					}
				}
			}
		}
		// True is returned whether or not the selection moved.
		return true;
	}

	//Go to the first controllable element in a given section of Notification Grid, Button Grid, Pipe Grid or Alt Button Grid
	bool TryNavigateSection(Transform t) {
		// A section counts only if it is active in the hierarchy and has at least one active
		// child. Example: the overlay strip is skipped while it is hidden.
		if (!t.gameObject.activeInHierarchy) return false;
		foreach (Transform child in t) {
			if (child.gameObject.activeInHierarchy){
				// Hands the whole section to NavigationUtility, which picks the element to select.
				NavigationUtility.NavigateToDefaultInList(t);
				return true;
			}
		}
		return false;
	}
}
