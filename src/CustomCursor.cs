/*
 * Drives the player's cursor in both the world and the menus. Each frame it works out what the
 * mouse or controller cursor is over and turns that into a highlighted target. It then checks the
 * assigned primary and secondary cursor actions against that target and sends press, hold and
 * release input to those actions or to menu elements. Update runs highlighting, input and the
 * preview, and LateUpdate consumes the ignore-next-selection flag. Many methods only raise stale
 * flags (highlight, preview, tile highlights) that later refreshes act on, so a state change must
 * raise the matching flag. It also builds agent command targets and placement link previews, and
 * saves the controller cursor position.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections.Generic;
using System.Linq;
using InControl;
using UnityEngine.EventSystems;
using System.Text;

/// <summary>
/// Scene singleton that owns every cursor action instance and target object; Awake allocates them
/// once and the rest of the class reuses and copies into them instead of replacing them.
/// </summary>
public class CustomCursor : MonoBehaviour
{
	public GameObject debugBehaviorStartTargetObject;
	public Building debugBehaviorStartTargetBuilding;

	/// <summary>
	/// Assigned in Awake; static helpers such as IsCurrentlySelected read it and return false until
	/// it is set.
	/// </summary>
	static CustomCursor instance;
	public static CustomCursor Instance { get { return instance; } }

	/// <summary>
	/// Recomputed by UpdateCursor from GetIsOverMenus, and forced to false while a region drag is
	/// active, after a command is confirmed, and when a menu action icon ends targeting.
	/// </summary>
	public bool isOverMenus;
	public UserInput userInput;
	public LayerMask currentSelectionMask;

	/// <summary>
	/// When set, releasing the action with a queued target ends targeting at the current highlight
	/// without first loading the highlight as the end target.
	/// </summary>
	public bool isAssigningSingleTarget;

	/// <summary>
	/// Set by QueueTargetFromHighlighted or a secondary press during a Move preview, and consumed
	/// on release by OnActionRelease or TryAssignFromQueuedTargeting; camera look mode cancels it.
	/// </summary>
	public bool isListeningForTargetingActionUp;
	/// <summary>
	/// Set when a queued start target is promoted on action up, and cleared on every action
	/// release.
	/// </summary>
	public bool assignEndTargetOnActionUp;
	/// <summary>
	/// Set by SetBehaviorStartTarget so EndTargetAtCurrent also assigns a behavior for the start
	/// target; cleared once that assignment has been made.
	/// </summary>
	public bool assignStartTargetOnActionUp;

	/// <summary>
	/// These CursorTarget instances are created once in Awake and never reassigned, so callers copy
	/// into them (CopyFrom, SetTarget) rather than storing references to their own targets.
	/// </summary>
	public CursorTarget highlightedTarget;
	public CursorTarget behaviorStartTarget;
	public CursorTarget queuedStartTarget;

	/// <summary>
	/// Target captured right after a confirmed command; while the cursor stays on it
	/// SetHighlightFromCursorHit skips highlighting, so the click that ended targeting does not
	/// start a new one.
	/// </summary>
	public CursorTarget ignoreTarget;

	/// <summary>
	/// Scratch target that ClearBehaviorStartTarget uses to notify the old start target after the
	/// real one has been emptied.
	/// </summary>
	public CursorTarget previousTarget;
	/// <summary>
	/// Resolved start and end of the agent command being previewed, rebuilt on every highlight
	/// change by CalcActualStartAndEnd and consumed by EndTargetAtCurrent.
	/// </summary>
	public TargetData actualStartTarget;
	public TargetData actualEndTarget;

	/// <summary>
	/// True while further commands are appended to the selected agents' queues instead of
	/// finishing; EndTargetAtCurrent keeps the selection and the Select tool state alive while it
	/// is set.
	/// </summary>
	public bool isAppendingToExistingCommands;
	/// <summary>
	/// When true, assigning a new command keeps the agents' existing command behaviors instead of
	/// clearing them first.
	/// </summary>
	public bool preserveCommandsOnBehaviorAssign;
	/// <summary>
	/// Preview type of the action currently under the cursor, recalculated in OnHighlightChanged
	/// from TargetingAction; it is position-specific and reset to None after each confirmed
	/// command.
	/// </summary>
	public PreviewType displayedPreviewType;
	public SelectionResult debugPrimarySelectionResult;
	public SelectionResult debugSecondarySelectionResult;

	/// <summary>
	/// Item types an agent should carry for the current pickup, harvest or dropoff, built by
	/// CalcActualItemTransferList and passed to AddDropoffBehavior.
	/// </summary>
	public List<ItemType> transferItemTypes;

	public CursorPreview cursorPreview;

	public RemoveResourceTool removeResourceTool;
	public RemoveBlockTool removeBlockTool;
	public FarmingActionTool farmingActionTool;
	public CursorActionCreateBuilding cursorActionCreateBuilding;
	public CursorActionCreateStructure cursorActionCreateStructure;
	public CursorActionPlaceWorker cursorActionPlaceWorker;
	public CursorActionPlaceAdminResources cursorActionPlaceAdminResources;
	public CursorActionTool cursorActionTool;
	public CursorActionTool secondaryCursorActionTool;
	public CursorActionFarming cursorActionFarming;
	public TerrainModificationTool terrainModificationTool;
	public PlaceResourceTool placeResourceTool;
	public CopyPropertiesTool copyPropertiesTool;
	public SelectionTool selectionTool;
	public ClearPathTool clearPathTool;
	public MoveTool moveTool;
	public PaintTextureTool paintTextureTool;
	public PaintAffinityTool paintAffinityTool;


	public float targetCreateTerrainHeight;
	public float targetRemoveTerrainHeight;

	public float debugWorldCornerAvg;

	public Vector3 cursorHitVector;
	public Vector3 cursorHitNormal;
	public GridPos cursorHitOffset;
	public GameObject cursorHitObject;
	public GameObject cursorHitMenuObject;
	public GameObject highlightedMenuObject;
	public Selectable cursorHitSelectable;
	public InteractiveMenuElement cursorHitMenuElement;
	public InteractiveMenuElement highlightedMenuElement;
	public MenuPanel highlightedMenuPanel;
	public MenuPanel menuPanelWithFocus;
	public GameObject debugElementWithFocus;
	public bool preserveWorldEntityHighlight;

	public int cursorHitDir;
	public int cursorHitGridHeight;

	public SelectionGrid horizontalSelectionGrid;
	public SelectionGrid verticalSelectionGrid;

	public CursorTargetGroup highlightedWorldEntities;
	public CursorTargetGroup selectedWorldEntities;

	/// <summary>
	/// The effective primary action is overrideAction when one is set, otherwise _primaryAction;
	/// DeriveSecondaryAction sets the override only while a structure is on the cursor and Alt is
	/// held.
	/// </summary>
	public CursorAction overrideAction;
	public CursorAction _primaryAction;
	public CursorAction primaryAction { get { return overrideAction ?? _primaryAction; } }
	public CursorAction secondaryAction;

	/// <summary>
	/// Cleared on every primary action change.
	/// </summary>
	public bool canRotateToAltAction;
	public bool lastApplicationFocusState;

    /// <summary>
    /// Created as a fresh EntityId in Awake and excluded from Unity serialization.
    /// </summary>
    [NonSerialized]
    public EntityId draggedItem;
    [NonSerialized]
    public InteractiveMenuElement draggedMenuElement;

    private bool requiresHighlightRefresh;
	private List<RaycastResult> raycastResultList;
	private EntityId toggleBuildType;

	public bool isNavigatingBack;
	/// <summary>
	/// Both event data objects are created once in Awake and reused for every submit and move event
	/// so navigation does not allocate per input.
	/// </summary>
	BaseEventData currentEventData;
	AxisEventData currentAxisData;
    [NonSerialized]
	public bool isNavigatingActionMenu;
    /// <summary>
    /// Each cursor* property below reads primaryAction, which includes overrideAction, and returns
    /// its enum's None value when the action is of a different kind.
    /// </summary>
    public StructureCursorType cursorStructureCursorType
	{
		get
		{
			if (primaryAction != null && primaryAction is CursorActionCreateStructure)
			{
				return ((CursorActionCreateStructure)primaryAction).structureCursorType;
			}
			return StructureCursorType.None;
		}
	}

	public BuildingType cursorBuildingType 
	{ 
		get 
		{
			if (primaryAction != null && primaryAction is CursorActionCreateBuilding)
			{
				return ((CursorActionCreateBuilding)primaryAction).buildingType;
			}
			return BuildingType.None; 
		} 
	}

	public StructureType cursorStructureType 
	{ 
		get 
		{
			CursorActionCreateStructure cAction = primaryAction as CursorActionCreateStructure;
			if (cAction != null)
			{
				return cAction.structureType;
			}
			return StructureType.None;
		}
	}

    /// <summary>
    /// Reads and writes the EventSystem's selected object directly; the setter also mirrors the
    /// value into debugElementWithFocus but, unlike SetSelectedMenuElement, does not update panel
    /// focus.
    /// </summary>
    public GameObject selectedMenuElement
	{
		get
		{
			return EventSystem.current.currentSelectedGameObject;
		}
		set
		{
			EventSystem.current.SetSelectedGameObject(value);
            debugElementWithFocus = value;
        }
    }

	FarmingAction cursorFarmingAction
	{
		get
		{
			CursorActionFarming cAction = primaryAction as CursorActionFarming;
			if (cAction != null) return cAction.farmingAction;
			return FarmingAction.None;
		}
	}

	ItemType cursorPlaceWorkerType
	{
		get
		{
			CursorActionPlaceWorker cAction = primaryAction as CursorActionPlaceWorker;
			if (cAction != null) return cAction.itemType;
			return ItemType.None;
		}
	}

	ItemType cursorPlaceAdminResourceType
	{
		get
		{
			CursorActionPlaceAdminResources cAction = primaryAction as CursorActionPlaceAdminResources;
			if (cAction != null) return cAction.itemType;
			return ItemType.None;
		}
	}

	public CursorTool cursorTool
	{
		get
		{
			CursorActionTool cAction = primaryAction as CursorActionTool;
			if (cAction != null) return cAction.cursorTool;
			return CursorTool.None;
		}
	}

	/// <summary>
	/// Requires primaryAction to be assigned; it reads the selection result computed by
	/// CalculateHighlightActions.
	/// </summary>
	public SelectionResult primarySelectionResult
	{
		get { return primaryAction.selectionResult; }
	}

	BlockManager blockManager { get { return BlockManager.Instance; } }
	static Menu menu { get { return Menu.Instance; } }

    /// <summary>
    /// Path planner items are owned by the shared create-structure action, so they are reachable
    /// even while another action is on the cursor.
    /// </summary>
    public List<PathPlannerItem> pathPlannerItems { get { return cursorActionCreateStructure.pathPlannerItems; } }


	/// <summary>
	/// Always drops the preserve flag, so the next assignment clears agent commands unless Shift
	/// re-enables it.
	/// </summary>
	public void ClearBehaviorStartTarget()
	{
		preserveCommandsOnBehaviorAssign = false;

		if (behaviorStartTarget.isAssigned)
		{
			// The old target is copied out and behaviorStartTarget is cleared before
			// OnBehaviorStartRemoved runs, so the callback already sees no start target;
			// previousTarget is then emptied again.
			previousTarget.CopyFrom(behaviorStartTarget);

			behaviorStartTarget.Clear();

			previousTarget.OnBehaviorStartRemoved();
			previousTarget.Clear();
		}
	}
	
	/// <summary>
	/// Full reset of targeting state: start target, the item transfer list and the valid dropoff
	/// highlights built for it.
	/// </summary>
	public void ResetTarget()
	{
		ClearBehaviorStartTarget();

		transferItemTypes.Clear();

		TileHighlightManager.Instance.validDropoffTargets.Clear();
	}
	
	public ItemAgent selectedAgent
	{
		get { return selectedWorldEntities.GetAnyAgent(); }
	}
	
	public BehaviorTarget highlightedBehaviorTarget
	{
		get { return highlightedTarget.behaviorTarget; }
	}
	
	static GameManager gm { get { return GameManager.Instance; } }


	/// <summary>
	/// OnSelectionChanged only runs when something was actually selected, but the action cache,
	/// append mode, preview debug values and logic-link tool state are reset on every call.
	/// </summary>
	public void ClearSelection()
	{
		if (selectedWorldEntities.isAssigned)
		{
			selectedWorldEntities.Clear();
			OnSelectionChanged();
		}

		ClearActionCache();

		isAppendingToExistingCommands = false;
		displayedPreviewType = PreviewType.None;
		debugPrimarySelectionResult = SelectionResult.None;
		debugSecondarySelectionResult = SelectionResult.None;

		selectionTool.currentOutputFunction = LogicOutputFunction.None;
		selectionTool.isWaitingForLogicTarget = false;
		selectionTool.selectedLogicTarget = null;
	}
	
	/// <summary>
	/// A null entity is treated as a request to clear the selection.
	/// </summary>
	public void SetSelection(WorldEntity next)
	{
		if (next == null)
		{
			ClearSelection();
			return;
		}

		selectedWorldEntities.SetTarget(next);
		OnSelectionChanged();
	}

	/// <summary>
	/// Only acts when the highlight is on a primary highlight object, so hovering empty ground
	/// leaves the selection untouched.
	/// </summary>
	public void ToggleSelectionFromHighlight()
	{
		if (highlightedTarget.IsTargetingPrimaryHighlightObject())
		{
			selectedWorldEntities.ToggleFromTarget(highlightedTarget);
			OnSelectionChanged();
		}
	}

	/// <summary>
	/// Conveyors are gathered into a separate list first because the recursive overload adds to
	/// worldEntities, and adding to a list while a foreach walks it would throw.
	/// </summary>
	public void SelectChildMoversRecursively()
	{
		List<ItemConveyor> convList = new List<ItemConveyor>();
		foreach (WorldEntity entity in selectedWorldEntities.worldEntities)
        {
			if (entity is ItemConveyor)
            {
				convList.Add( (ItemConveyor)entity);
            }
        }
		foreach (ItemConveyor conv in convList)
		{
			SelectChildMoversRecursively(conv.childMover);
		}
		// Entities are added straight to the worldEntities list, so the group flags are
		// recalculated once after all chains are walked.
		selectedWorldEntities.RecalcAllFlags();
	}

	/// <summary>
	/// Follows the childMover chain from c down to the last mover, adding each link; a null start
	/// or the end of the chain stops it.
	/// </summary>
	public void SelectChildMoversRecursively(ItemConveyor c)
    {
		if (c == null) return;

		selectedWorldEntities.worldEntities.Add(c);
		SelectChildMoversRecursively(c.childMover);
	}

	/// <summary>
	/// With exactly one selected entity the double click goes to that entity and releases the held
	/// selection; otherwise the camera animates to the highlighted action position.
	/// </summary>
	public void OnDoubleClick()
	{
		WorldEntity selectedEntity = selectedWorldEntities.SingleSelectedEntity();
		if (selectedEntity != null)
		{
			selectedWorldEntities.SingleSelectedEntity().OnDoubleClick();
			selectionTool.isSelectionHeld = false;
		}
		else
		{
			CameraManager.Instance.AnimateTo(highlightedActionPos.WorldVector);
		}
	}
	
	
	/// <summary>
	/// A double click on a rail cart selects its whole train; any other primary highlight copies
	/// the highlighted group into the selection.
	/// </summary>
	public void SetSelectionFromHighlight()
	{
		if (highlightedTarget.IsTargetingPrimaryHighlightObject())
		{
			if (userInput.isDoubleClick && highlightedBehaviorTarget is RailCart)
            {
				RailCart targetCart = (RailCart)highlightedBehaviorTarget;
				selectedWorldEntities.SetTrainSelected(targetCart, true);
            }
            else
            {
				selectedWorldEntities.CopyFromGroup(highlightedWorldEntities);
			}
		}
        else
        {
			// With the Move tool a click off a primary object still copies the highlight group, so
			// picked-up entities are kept; other tools clear the selection.
			if (cursorTool == CursorTool.Move)
			{
				selectedWorldEntities.CopyFromGroup(highlightedWorldEntities);
			}
			else
			{
				selectedWorldEntities.Clear();
			}
		}

		// In Move mode, moving a conveyor also picks up every child mover trailing it.
		if (cursorTool == CursorTool.Move)
		{
			SelectChildMoversRecursively();
		}


		// Arms the double-click timer so a second click soon after can reach OnDoubleClick.
		userInput.queueDoubleClickTimer = true;
		OnSelectionChanged();
	}


	/// <summary>
	/// Secondary targeting is a mouse-only preference; a controller always targets with the primary
	/// action.
	/// </summary>
	bool IsSecondaryTargeting()
	{
		return Preferences.IsSecondaryTargeting && !userInput.isUsingController;
	}
	

	/// <summary>
	/// Nothing is recalculated while no primary action is assigned.
	/// </summary>
	public void OnSelectionChanged()
	{
		if (primaryAction == null) return;
		
		TileHighlightManager.Instance.areStaticHighlightsStale = true;

		selectionTool.specifiedPreviewType = PreviewType.None;

		selectionTool.logicLinkBeingModified = null;

		// When secondary targeting is on, the primary action never targets; DeriveSecondaryAction
		// then moves targeting to a secondary Select tool.
		bool isTargeting = primaryAction.IsTargeting();
		primaryAction.isTargetingAction = isTargeting && !IsSecondaryTargeting();
		
		DeriveSecondaryAction();
		ResetTarget();
		
		if (null != Menu.Instance)
		{
			Menu.Instance.filterConfigPanel.Hide();
			Menu.ShowPlayerMessage(null);
			Menu.Instance.TestMenuPanels();

			Menu.Instance.contextTipMenu.isStale = true;
			Menu.Instance.workerOverviewPanel.TestForDisplayStateChange();

			// A selected entity that wants the action button panel gets it reopened as a first
			// appearance for that entity.
			WorldEntity e;
			if (selectedWorldEntities.TryGetPrimaryEntity(out e))
			{
				if (e.ShouldShowActionButtonPanel())
				{
					Menu.Instance.actionButtonPanel.isFirstApperanceForEntity = true;
					Menu.Instance.actionButtonPanel.ShowTarget(e);
				}
			}
		}
		
		// Marks the preview stale and recalculates the input context, since available inputs
		// depend on what is selected.
		SetPreviewStale();
		userInput.CalcInputContext();

		Menu.Instance.buildActionPanel.isHiddenStateStale = true;
	}

	public GridPos highlightedActionPos { get { return highlightedTarget.actionPosition; } }
	
	
	/// <summary>
	/// Pass false to clear without the refresh chain, for callers that will recalculate the
	/// highlight themselves.
	/// </summary>
	public void ClearHighlight(bool triggerRecalculation = true)
	{
		if (highlightedWorldEntities.isAssigned)
		{
			highlightedWorldEntities.Clear();
			if (triggerRecalculation)
			{
				OnHighlightChanged();
				SetTileHighlightsStale();
			}
		}
	}

	public void SetTileHighlightsStale()
	{
		TileHighlightManager.Instance.isHighlightStale = true;
	}


	public void SetPreviewStale()
	{
		cursorPreview.isHighlightStale = true;
	}

	/// <summary>
	/// Append mode on the cursor icon is only shown while a worker command preview is active; any
	/// other state turns it off before the icon refreshes.
	/// </summary>
	public void OnShiftStateChanged()
	{
		var cursorDisplay = Menu.Instance.cursorDisplay;

		cursorDisplay.isInAppendMode = false;
		if (IsAssigningWorkerBehavior())
		{
			cursorDisplay.isInAppendMode = userInput.isShiftButtonDown;
		}
		cursorDisplay.UpdateCursorState();
	}

    [UnityEngine.SerializeField]
    private PreviewType _previewType;

	public List<AltActionSet<EntityId>> altStructureActions;


	/// <summary>
	/// forceTargetRefresh and forceHighlightRefresh make the next SetHighlightFromCursorHit run in
	/// full even if the cursor is still over the same target.
	/// </summary>
	public void SetHighlightStale()
	{
		forceTargetRefresh = true;
		forceHighlightRefresh = true;
	}

	public void ScanForRefresh()
	{
		TriggerPreviewRefresh();
	}

    [NonSerialized]
	public GridPos controllerCursorGridPos;

	public Vector3 cameraAnchorPoint;
	GameObject prevSelectedMenuElement;
    public GameObject debugSelectedMenuElement;

	public bool isBuildPlacementWaterAdjacent;

	public GameObject _selectedEntity;

    public int cursorDir;

    public void TriggerPreviewRefresh()
	{
		SetHighlightStale();
	}

	/// <summary>
	/// Over menus a hit is a duplicate when it is the same menu object; in the world it is a
	/// duplicate when the highlighted target already matches what the cursor now reports.
	/// </summary>
	bool IsDuplicateCursorHit()
	{
		if (isOverMenus)
		{
			return cursorHitMenuObject == highlightedMenuObject;
		}
		else
		{
			return highlightedTarget.MatchesPotentialTarget(this);
		}
	}

    /// <summary>
    /// Placement direction used for building footprints and water-adjacency tests; ApplyDir sets it
    /// together with cursorDir.
    /// </summary>
    public int derivedPlacementDir;

    public bool forceTargetRefresh;
    public bool forceHighlightRefresh;

    GameObject lastCursorWorldEntity;

	/// <summary>
	/// verticalSelectionPlane is the axis the selection grid is locked to; plannerLockedAxis copies
	/// it while a drag uses the vertical planner and is reset to None on release.
	/// </summary>
	public StructureDragDirection verticalSelectionPlane;
	public StructureDragDirection plannerLockedAxis;
	public TargetDragDirection targetDragDirection;

	/// <summary>
	/// The three restrictSelection flags limit drag targets relative to firstBlockPosition in
	/// CalculateHighlightActions, and OnActionRelease clears them all.
	/// </summary>
	[NonSerialized]
	public float holdHeightRestriction;
	/// <summary>
	/// Block where the current press started; OnActionDown sets it to the action position.
	/// </summary>
	[NonSerialized]
	public GridPos firstBlockPosition;
	/// <summary>
	/// Anchor for the locked coordinate of the selection plane while dragging; set on press and
	/// when the axis changes during a region drag.
	/// </summary>
	[NonSerialized]
	GridPos lastWaypointPosition;
	[NonSerialized]
	public bool restrictSelectionDepth;
	[NonSerialized]
	public bool restrictSelectionAxis;
	[NonSerialized]
	public bool restrictSelectionStraightLine;

	float clickCountdown;
	Vector3 lockNormal;

	/// <summary>
	/// Compile-time constant.
	/// </summary>
	public const bool ClearSelectionAfterCommand = true;

	/// <summary>
	/// All of these sets are filled by CalcPotentialCursorLinks for the building being placed and
	/// emptied together by ClearPotentialLinks on every highlight change.
	/// </summary>
	public HashSet<GridPos> potentialWaterLinks;
	public HashSet<GridPos> potentialHydratedPositions;
	public HashSet<GridPos> highlightedPositions;
	public HashSet<GridPos> highlightedBorderEffectPositions;
	public HashSet<GridPos> highlightedTotalTownRoadPositions;
	public HashSet<GridPos> highlightedTotalTownBorders;
	public HashSet<GridPos> highlightedFootprintPositions;
	public HashSet<GridPos> highlightedInfluenceNetworkPositions;
	public HashSet<GridPos> potentialLinkedPositions;
	public DictionarySet<BuildingType, Building> potentialLinkedBuildings;
	public HashSet<Structure> potentialLinkedStructures;
	public ItemList potentialLinkedResources;

	public Vector3 debugControllerCursorGridPos;
	public Vector3 debugActionPos;

	/// <summary>
	/// Reset to null on every press and release; ConfirmTargetingAction compares the selection
	/// against it.
	/// </summary>
	public BehaviorTarget mouseDownTarget;

	/// <summary>
	/// Runs once the cursor hit info has been loaded; it skips all work when the hit matches the
	/// current highlight and no refresh has been forced.
	/// </summary>
	public void SetHighlightFromCursorHit()
	{
		bool isDuplicate = IsDuplicateCursorHit();
		if ( (!forceTargetRefresh && !forceHighlightRefresh) && isDuplicate)
		{
			return;
		}

		// Tile highlights are only marked stale when the target moved or a highlight refresh was
		// forced; a target-only refresh over the same spot leaves them alone.
		if (!isDuplicate || forceHighlightRefresh)
		{
			SetTileHighlightsStale();
		}

		// Both force flags are consumed here, so a single SetHighlightStale causes exactly one
		// full refresh.
		forceHighlightRefresh = false;
		forceTargetRefresh = false;

		/// If ignored, do custom ignore functions
		if (ignoreTarget.isAssigned && ignoreTarget.MatchesPotentialTarget(this))
		{
			ClearActionCache();
			return;
		}

		// Once the cursor leaves the ignored target the ignore is dropped for good, so coming back
		// to it later highlights normally.
		ignoreTarget.Clear();
		
		// While the camera is rotating or panning the highlight is frozen, but the force flags
		// above are already consumed.
		if (userInput.isInCameraLookMode || userInput.isInCameraPanMode)
		{
			return;
		}
		
		// Nothing under the cursor: the world highlight, the menu hover state and the action
		// results are all cleared so no stale preview or validity remains.
		if (null == cursorHitObject)
		{
			ClearHighlight();
			HoverOutHighlightedMenuElement();
			highlightedMenuObject = null;
			highlightedMenuElement = null;
			ClearActionCache();
			displayedPreviewType = PreviewType.None;
			debugPrimarySelectionResult = SelectionResult.None;
			debugSecondarySelectionResult = SelectionResult.None;
			return;
		}


		// Hover-out runs on the old element before hover-in on the new one, so at most one element
		// shows a hover state at a time.
		if (highlightedMenuElement != cursorHitMenuElement)
		{
			HoverOutHighlightedMenuElement();

			if (null != cursorHitMenuElement)
			{
				cursorHitMenuElement.OnCursorHover();
			}

			highlightedMenuElement = cursorHitMenuElement;

		}

		highlightedMenuObject = cursorHitMenuObject;
		preserveWorldEntityHighlight = false;


		// Hovering the selection panel keeps the world highlight as it is, so entities listed
		// there stay highlighted while the panel is used.
		if (isOverMenus && null != cursorHitMenuObject)
		{
			highlightedMenuPanel = cursorHitMenuObject.GetComponentInParent<MenuPanel>();
			if (highlightedMenuPanel == Menu.Instance.selectionPanel)
			{
				preserveWorldEntityHighlight = true;
			}
		}
		else
		{
			highlightedMenuPanel = null;
		}
		
		
		// With the world highlight preserved, only the cursor icons and preview are refreshed, and
		// the highlighted target is left unchanged.
		if (preserveWorldEntityHighlight)
		{
			Menu.Instance.cursorDisplay.UpdateCursorIcons();

			cursorPreview.isHighlightStale = true;
			return;
		}


		// While the logic tool holds a chosen target, that target stays highlighted wherever the
		// cursor goes.
		if (selectionTool.selectedLogicTarget != null)
		{
			highlightedTarget.SetTarget(selectionTool.selectedLogicTarget);
		}
		else
		{
			highlightedTarget.SetFromCursor(this);
		}


		// When the mouse or camera drives the world cursor, the controller grid position follows
		// the highlight so switching to grid navigation starts from the same block.
		if (userInput.isCameraControllingWorldCursor || userInput.worldCursorMode == WorldCursorMode.FreeSelection)
		{
			controllerCursorGridPos = highlightedTarget.actionPosition;
		}

		// The entity group is set after the target so it hovers the entities of the new target.
		highlightedWorldEntities.SetFromCursorHover(this);

		OnHighlightChanged();
		menu.CalcInvertedPipes();
	}

	private void HoverOutHighlightedMenuElement()
	{
		if (null != highlightedMenuElement)
		{
			highlightedMenuElement.OnCursorHoverOut();
		}
	}
	
	/// <summary>
	/// Picked up means the Move tool is active and the entity is part of the selection.
	/// </summary>
	public bool IsPickedUp(WorldEntity testEntity)
	{
		return cursorTool == CursorTool.Move && selectedWorldEntities.worldEntities.Contains(testEntity);
	}

	public WorldEntity SinglePickedUpTarget()
	{
		if (cursorTool == CursorTool.Move)
		{
			return selectedWorldEntities.SingleSelectedEntity();
		}
		return null;
	}


	/// <summary>
	/// A null target clears the highlight; otherwise the target and its entity group are replaced
	/// and all highlight dependents recalculated, without the duplicate checks of
	/// SetHighlightFromCursorHit.
	/// </summary>
	public void SetHighlight(BehaviorTarget next)
	{
		if (next == null)
		{
			ClearHighlight();
			return;
		}
		else
		{
			highlightedTarget.SetTarget(next);
		}

		highlightedWorldEntities.SetFromTarget(highlightedTarget);
		
		OnHighlightChanged();
		SetTileHighlightsStale();
	}

	public bool didClickOnInventoryItem;

	/// <summary>
	/// Entity alert icons stop taking raycasts whenever a non-Select tool is active or a target
	/// drag is in progress, so they cannot intercept those clicks.
	/// </summary>
	void CalcEntityAlertRaycasts()
	{
		IgnoreEntityAlertRaycasts = cursorTool != CursorTool.Select || targetDragDirection != TargetDragDirection.None;
	}
	
	/// <summary>
	/// Central recalculation after the highlight moves; it is skipped on launch menus, in the map
	/// editor, and before the game state is set.
	/// </summary>
	void OnHighlightChanged()
	{
		GameManager gm = GameManager.Instance;

		if (gm.gameState == GameState.LaunchMenus || gm.gameState == GameState.None || gm.gameState == GameState.MapEditor)
		{
			return;
		}
		
		if (drawPipeGrid)
		{
			UpdateSelectionPlane();
		}
		
		// Height for raising terrain is half a unit above the block's world position; if that
		// vector's y is 2.0 the target becomes 2.5.
		targetCreateTerrainHeight = BlockManager.CreateVectorForPos(highlightedActionPos).y + 0.5f;

		// Removal height is half of the hit point's y; a hit at y 3.0 gives 1.5.
		targetRemoveTerrainHeight = highlightedTarget.hitPos.y * 0.5f;

		BlockValidator.InitAdditional();

		// Each action clears its derived data before recomputing its preview type and action
		// position, so nothing from the previous highlight leaks into validity checks.
		if (primaryAction != null)
		{
			primaryAction.DerivedDataClear();
			primaryAction.CalcPreviewType();
			primaryAction.CalcPrimaryActionPos(highlightedTarget);
		}

		if (secondaryAction != null)
		{
			secondaryAction.DerivedDataClear();
			secondaryAction.CalcPreviewType();
			secondaryAction.CalcSecondaryActionPos(highlightedTarget);
		}

		if (null != Menu.Instance)
		{
			menu.contextTipMenu.CalcVisibility();
		}

		// Preview type and drag direction are derived before the start and end targets, which both
		// read them.
		displayedPreviewType = CalcDerivedPreviewType();
		targetDragDirection = CalcTargetDragDirection();

		// Start and end targets are cleared every time and only rebuilt for an agent selection
		// under the Select tool with an active preview; otherwise the transfer list is emptied.
		actualStartTarget.Clear();
		actualEndTarget.Clear();

		CalcEntityAlertRaycasts();

		cursorPreview.previewPath.Clear();
		if (IsAgentSelected() && cursorTool == CursorTool.Select && displayedPreviewType != PreviewType.None)
		{
			CalcActualStartAndEnd();
			CalcActualItemTransferList();
			CalcPreviewPath();
		} else 
		{
			transferItemTypes.Clear();
		}

		// Preview nodes and potential links from the previous position are dropped before the
		// actions' OnHighlightChanged, which can refill them via CalcPotentialCursorLinks.
		NavManager.ClearActivePreviewNodes();
		ClearPotentialLinks();

		if (primaryAction != null)
		{
			primaryAction.OnHighlightChanged();
		}
		
		if (secondaryAction != null)
		{
			secondaryAction.OnHighlightChanged();
		}

		SetPreviewStale();
		

		// Validity runs after the actions have updated their positions and links, and the cursor
		// icons, panels and messages below read the results it stores.
		CalculateHighlightActions();
		
		Menu.Instance.cursorDisplay.UpdateCursorIcons();
		Menu.Instance.TestMenuPanels();
		Menu.Instance.contextInventoryPanel.ShowItemList(primaryAction.totalBuildCost);
		Menu.Instance.DisplayManaConsumerHighlight(cursorStructureType, highlightedTarget.actionPosition);

		Menu.Instance.buildActionPanel.actionStatusBar.isStale = true;
		
		DisplayPotentialCursorLinks();

		// Over a menu the menu element owns the tooltip, so the world tooltip is only shown when
		// the cursor is in the world.
		if (!isOverMenus)
		{
			Menu.Instance.ShowTooltip(HighlightTooltip());
		}
		Menu.ShowPlayerMessage(HighlightMessage());

		// The selection plane is repositioned again at the end because the actions may have moved
		// their action position during this pass.
		if (drawPipeGrid)
		{
			UpdateSelectionPlanePosition();
		}

		SetPreviewStale();
	}

    public bool isBuildOverlappingSelection;

	/// <summary>
	/// Both selection grid colliders follow the primary action's wish, and are disabled when no
	/// action is assigned; raycasts can only hit the grid while its collider is on.
	/// </summary>
	public void TestSelectionGridColliderState()
    {
		bool newGridState = primaryAction != null && primaryAction.ShouldEnableSelectionGridCollider();

		if (null != horizontalSelectionGrid)
		{
			horizontalSelectionGrid.boxCollider.enabled = newGridState;
		}

		if (null != verticalSelectionGrid)
		{
			verticalSelectionGrid.boxCollider.enabled = newGridState;
		}
	}

	/// <summary>
	/// Called on press when the action shows the vertical planner, so a drag stays on the plane
	/// chosen before the press.
	/// </summary>
	void AssignVerticalPlannerLockedAxis()
	{
		plannerLockedAxis = verticalSelectionPlane;
	}
	
	void ClearVerticalPlanner()
	{
		plannerLockedAxis = StructureDragDirection.None;
	}

	/// <summary>
	/// Empties every potential-link collection in one place so each highlight pass starts from
	/// nothing.
	/// </summary>
	void ClearPotentialLinks()
	{
		potentialLinkedPositions.Clear();
		potentialWaterLinks.Clear();
		potentialHydratedPositions.Clear();
		potentialLinkedBuildings.EmptyLists();
		potentialLinkedStructures.Clear();
		potentialLinkedResources.Clear();
		highlightedPositions.Clear();
		highlightedFootprintPositions.Clear();
		highlightedBorderEffectPositions.Clear();
		highlightedTotalTownRoadPositions.Clear();
		highlightedInfluenceNetworkPositions.Clear();
		highlightedTotalTownBorders.Clear();
	}

	/// <summary>
	/// Shows what the building on the cursor would link to, either one being created or one being
	/// moved by a tool; over menus the panel is left as it is.
	/// </summary>
	void DisplayPotentialCursorLinks()
	{
		if (isOverMenus)
		{
			return;
		}

		BuildingType currentBuildingType = BuildingType.None;

		CursorActionCreateBuilding createAction = primaryAction as CursorActionCreateBuilding;
		if (createAction != null)
		{
			currentBuildingType = createAction.buildingType;
		} else
		{
			CursorActionTool toolAction = primaryAction as CursorActionTool;
			if (toolAction != null)
			{
				currentBuildingType = toolAction.MovedBuildingType();
			}
		}

		LinkedResourcePanel panel = Menu.Instance.linkedResourcePanel;
		Transform t = panel.costGrid.transform;
		panel.costGrid.Clear();

		panel.ShowBuildingLinks(currentBuildingType, potentialLinkedBuildings);
		panel.ShowLinkedResources(currentBuildingType, potentialLinkedResources);

		// The Show calls add icons to the cost grid, so an empty grid means nothing would link and
		// the panel is hidden.
		if (t.childCount == 0)
		{
			Menu.Instance.linkedResourcePanel.Hide();
		} else
		{
			panel.buildingIcon.sprite = IconManager.SpriteForBuilding(currentBuildingType);

			panel.label.text = TextDisplay.Text("LinkedTo");
			panel.costGrid.SetRaycastState(false);

			panel.Show();
		}
	}

    /// <summary>
    /// A market links either way round: its footprint inside the new base's influence, or its own
    /// influence network reaching the base footprint.
    /// </summary>
    private void TryLinkMarketsFromBaseInfluence()
    {
		foreach (Market cachedMarket in BuildingManager.Instance.cachedMarkets)
		{
			if (GridPos.IsSetInSet(highlightedInfluenceNetworkPositions, cachedMarket.cachedFootprint) ||
				GridPos.IsSetInSet(cachedMarket.cachedInfluenceNetwork, highlightedFootprintPositions))
			{
				potentialLinkedBuildings.Add(cachedMarket.type, cachedMarket);
			}
		}
	}

    /// <summary>
    /// Each linked house also adds its town border effect to highlightedTotalTownBorders, which
    /// TryLinkProductionFromTownBorders then tests against, so it must run first.
    /// </summary>
    private void TryLinkHousesFromTownRoadNetwork()
    {
		foreach (House cachedHouse in BuildingManager.Instance.cachedHouses)
		{
			if (GridPos.IsSetInSet(highlightedInfluenceNetworkPositions, cachedHouse.cachedFootprint))
			{
				potentialLinkedBuildings.Add(cachedHouse.type, cachedHouse);
				highlightedTotalTownBorders.UnionWith(cachedHouse.cachedTownBorderEffect);
			}
		}
	}

	/// <summary>
	/// Only production town building types are scanned, and any whose footprint falls inside the
	/// accumulated town borders is linked.
	/// </summary>
	private void TryLinkProductionFromTownBorders()
    {
		foreach (KeyValuePair<BuildingType, HashSet<Building>> kvp in BuildingManager.Instance.buildings.dictionary)
		{
			if (kvp.Key.IsProductionTownBuilding())
			{
				foreach (Building entry in kvp.Value)
				{
					if (GridPos.IsSetInSet(highlightedTotalTownBorders, entry.cachedFootprint))
					{
						potentialLinkedBuildings.Add(entry.type, entry);
					}
				}
			}
		}
	}

    /// <summary>
    /// Among bases whose influence reaches the footprint the nearest wins; with &lt;= a later base
    /// at equal distance replaces an earlier one, so ties go to the last in cachedBases.
    /// </summary>
    private void TryLinkToBaseRoads(GridPos centerPos)
    {
		int minDistance = int.MaxValue;
		Base closestBase = null;

		foreach (Base cachedBase in BuildingManager.Instance.cachedBases)
		{
			if (GridPos.IsSetInSet(cachedBase.cachedInfluenceNetwork, highlightedFootprintPositions))
			{
				int dist = Base.TownLinkDistance(cachedBase.block.Position, centerPos);
				if (dist <= minDistance)
				{
					closestBase = cachedBase;
					minDistance = dist;
				}
			}
		}

		if (closestBase != null)
		{
			closestBase.townNetwork.LoadBaseInto(potentialLinkedBuildings);
			closestBase.townNetwork.LoadHousesInto(potentialLinkedBuildings);
		}
	}

    /// <summary>
    /// Same nearest-base choice, but it tests the base's town road positions and loads that base's
    /// markets and production buildings instead of its houses.
    /// </summary>
    private void TryLinkToTownRoads(GridPos centerPos)
	{
		int minDistance = int.MaxValue;
		Base closestBase = null;

		foreach (Base cachedBase in BuildingManager.Instance.cachedBases)
		{
			if (GridPos.IsSetInSet(cachedBase.townRoadPositions, highlightedFootprintPositions))
			{
				int dist = Base.TownLinkDistance(cachedBase.block.Position, centerPos);
				if (dist <= minDistance)
				{
					closestBase = cachedBase;
					minDistance = dist;
				}
			}
		}

		if (closestBase != null)
		{
			closestBase.townNetwork.LoadBaseInto(potentialLinkedBuildings);
			closestBase.townNetwork.LoadMarketsInto(potentialLinkedBuildings);
			closestBase.townNetwork.LoadProductionBuildingsInto(potentialLinkedBuildings);
		}
	}

    /// <summary>
    /// Markets already under the base loaded above are skipped, so only markets from other networks
    /// whose influence reaches the footprint are added.
    /// </summary>
    private void TryLinkMarketsFromHouseFootprint()
    {
		Building existingBase = potentialLinkedBuildings.AnyEntryOfType(BuildingType.Base);

		foreach (Market market in BuildingManager.Instance.cachedMarkets)
		{
			if (market.parentBaseBuilding == null || market.parentBaseBuilding != existingBase)
			{
				if (GridPos.IsSetInSet(market.cachedInfluenceNetwork, highlightedFootprintPositions))
				{
					potentialLinkedBuildings.Add(market.type, market);
				}
			}
		}

	}

    /// <summary>
    /// Houses already under the linked base are skipped; others inside the new market's influence
    /// network are added.
    /// </summary>
    private void TryLinkHouseFromMarketInfluence()
    {
		Building existingBase = potentialLinkedBuildings.AnyEntryOfType(BuildingType.Base);

		foreach (House house in BuildingManager.Instance.cachedHouses)
		{
			if (house.parentBaseBuilding == null || house.parentBaseBuilding  != existingBase)
			{
				if (GridPos.IsSetInSet(highlightedInfluenceNetworkPositions, house.cachedFootprint))
				{
					potentialLinkedBuildings.Add(house.type, house);
				}
			}
		}
	}

    /// <summary>
    /// Only houses whose borders exist independently of a town are checked against the footprint.
    /// </summary>
    private void TryLinkToSoloHouseBorders()
    {
		foreach (House testHouse in BuildingManager.Instance.cachedHouses)
		{
			if (testHouse.HasBordersIndependentOfTown() &&
				GridPos.IsSetInSet(testHouse.cachedTownBorderEffect, highlightedFootprintPositions))
			{
				potentialLinkedBuildings.Add(testHouse.type, (Building)testHouse);
			}
		}
    }

    /// <summary>
    /// Links production buildings inside the new lodge's border effect, skipping those already
    /// under the base linked earlier.
    /// </summary>
    private void TryLinkHouseToLocallyBorderedBuildings()
    {
		var existingBase = potentialLinkedBuildings.AnyEntryOfType(BuildingType.Base);

		foreach (KeyValuePair<BuildingType, HashSet<Building>> kvp in BuildingManager.Instance.buildings.dictionary)
		{
			if (kvp.Key.IsProductionTownBuilding())
			{
				foreach (Building building in kvp.Value)
				{
					if (building.parentBaseBuilding == null || building.parentBaseBuilding != existingBase)
					{
						if (GridPos.IsSetInSet(highlightedBorderEffectPositions, building.cachedFootprint))
						{
							potentialLinkedBuildings.Add(building.type, building);
						}
					}
				}
			}
		}
	}

    /// <summary>
    /// Nearest base whose actual town positions cover the footprint supplies its base and houses,
    /// with ties going to the later base as above.
    /// </summary>
    private void TryLinkToTownBorders(GridPos centerPos)
    {
		int minDistance = int.MaxValue;
		Base closestBase = null;

		foreach (Base cachedBase in BuildingManager.Instance.cachedBases)
		{
			if (GridPos.IsSetInSet(cachedBase.actualTownPositions, highlightedFootprintPositions))
			{
				int dist = Base.TownLinkDistance(cachedBase.block.Position, centerPos);
				if (dist <= minDistance)
				{
					closestBase = cachedBase;
					minDistance = dist;
				}
			}
		}

		if (closestBase != null)
		{
			closestBase.townNetwork.LoadBaseInto(potentialLinkedBuildings);
			closestBase.townNetwork.LoadHousesInto(potentialLinkedBuildings);
		}
	}

	/// <summary>
	/// Brush radius for tools; most action changes reset it to 0, the smoothing tools start at 5,
	/// and ModifyToolSize keeps it within 0 to 4 unless a path tool is being dragged.
	/// </summary>
	public int cursorToolRadius;

    /// <summary>
    /// Fills the potential-link collections for placing buildingType at centerPos; callers must
    /// clear them first (ClearPotentialLinks), since every branch only adds.
    /// </summary>
    public void CalcPotentialCursorLinks(BuildingType buildingType, GridPos centerPos, int dir, int upgradeCount = 0)
	{
		// Fisheries count only connected water blocks whose resource is fish; five such blocks add
		// 5 fish and mark those five positions as linked.
		if (buildingType == BuildingType.Fishery)
        {
			Building.LoadConnectedWater(buildingType, potentialWaterLinks, centerPos);

			int fishCount = 0;
            foreach (GridPos pos in potentialWaterLinks)
            {
				Block block;
				if (BlockManager.TryGetBlock(pos, out block) && block.itemSource != null && block.itemSource.item == ItemType.Fish)
                {
					fishCount++;
					potentialLinkedPositions.Add(pos);
                }
			}
			potentialLinkedResources.AddItem(ItemType.Fish, fishCount);
        }

		// Water-connecting buildings show their hydrated area and report the connected water tile
		// count as a utility resource; with no water no entry is added.
		if (Building.CanConnectToWater(buildingType))
		{
			Building.LoadHydratedPositions(buildingType, potentialHydratedPositions, centerPos);
			Building.LoadConnectedWater(buildingType, potentialWaterLinks, centerPos);

			if (potentialWaterLinks.Count > 0)
			{
				potentialLinkedResources.AddItem(ItemType.UtilityNearbyWater, potentialWaterLinks.Count);
			}
		}
		
		// The footprint uses derivedPlacementDir, not the dir argument, so it follows the cursor's
		// rotation.
		Building.LoadBuildingFootprint(buildingType, highlightedFootprintPositions, centerPos, derivedPlacementDir);
		
		// A new base links markets by influence, then lays out its town with the radius for zero
		// upgrades and links houses and production buildings in that order, because each step
		// reads sets the previous one filled.
		if (buildingType == BuildingType.Base)
		{
			Base.LoadBaseInfluenceGrid(highlightedInfluenceNetworkPositions, centerPos, upgradeCount);
			TryLinkMarketsFromBaseInfluence();

			int townRadius = Base.TownRadiusForNumUpgrades(0);
			int roadRadiusSqr = Base.MaxInfluenceRadiusSqr(0);
			NavManager.Instance.LoadTownPositions(centerPos, townRadius, roadRadiusSqr, highlightedInfluenceNetworkPositions, highlightedTotalTownBorders);
			TryLinkHousesFromTownRoadNetwork();
			TryLinkProductionFromTownBorders();
		}
        else if (buildingType.IsMarket())
        {
			// A market loads its influence grid first, because both link steps below test against
			// it.
			Market.LoadMarketInfluenceGrid(highlightedInfluenceNetworkPositions, centerPos);

			TryLinkToBaseRoads(centerPos);
			TryLinkHouseFromMarketInfluence();
		}
		else if (buildingType == BuildingType.Lodge)
		{
			// A lodge uses its border effect to pick up bordered production buildings after the
			// road and market links have chosen the base to exclude.
			Building.LoadBuildingBorderEffect(buildingType, highlightedBorderEffectPositions, centerPos);
			TryLinkToTownRoads(centerPos);

			TryLinkMarketsFromHouseFootprint();
			TryLinkHouseToLocallyBorderedBuildings();
		}
		else if (buildingType.IsTownBuilding())
		{
			// Solo house borders are only considered when the game allows solo house bonuses.
			TryLinkToTownBorders(centerPos);

			if (GameManager.allowSoloHouseBonuses)
			{
				TryLinkToSoloHouseBorders();
			}
		}
		
		// All remaining building types also show linked positions; Base, markets and Lodge are
		// excluded because their links come from the town logic above.
		if (buildingType != BuildingType.Base &&
		    !buildingType.IsMarket() &&
		    buildingType != BuildingType.Lodge)
		{
			if (buildingType == BuildingType.Mine)
			{
				Building.LoadPotentialLinkedPositions(highlightedPositions, buildingType, centerPos, dir, upgradeCount);
                // The shared temporary set on GameManager is cleared before use because other code
                // reuses it; each qualifying mine output adds one of its item.
                gm.tempReusablePositionSet.Clear();
				Mine.LoadMiningLinkedPositions(gm.tempReusablePositionSet, centerPos, highlightedPositions);

				foreach (GridPos mineOutput in gm.tempReusablePositionSet)
				{
					Block b = BlockManager.Instance.GetBlock(mineOutput);

					if (b?.itemSource != null)
					{
						if (b.itemSource.item.MatchesFilterCache(ItemType.FilterMineOutput))
						{
							potentialLinkedPositions.Add(mineOutput);
							potentialLinkedResources.AddItem(b.itemSource.item, 1);
						}						
					}
				}
			}
			else if (buildingType == BuildingType.PowerGear)
            {
				// Power gears link to path structures at qualifying positions instead of to
				// resources.
				Building.LoadPotentialLinkedPositions(highlightedPositions, buildingType, centerPos, dir, upgradeCount);

				foreach (GridPos testPos in highlightedPositions)
				{
					if (Building.ShouldLinkPosition(testPos, buildingType, centerPos))
					{
						potentialLinkedPositions.Add(testPos);

						Block b = blockManager.GetBlock(testPos);
						if (b?.pathStructure != null)
                        {
							potentialLinkedStructures.Add(b.pathStructure);
						}
					}
				}
			}
            else
            {
				// For other buildings each qualifying block adds one of its resource item, or,
				// when the block has no resource, the building obstructing it.
				Building.LoadPotentialLinkedPositions(highlightedPositions, buildingType, centerPos, dir, upgradeCount);

				foreach (GridPos testPos in highlightedPositions)
				{
					if (Building.ShouldLinkPosition(testPos, buildingType, centerPos))
					{
						potentialLinkedPositions.Add(testPos);

						Block b = blockManager.GetBlock(testPos);
						if (b != null)
						{
							if (b.itemSource != null)
							{
								potentialLinkedResources.AddItem(b.itemSource.item, 1);
							}
							else if (b.obstructingBuilding != null)
							{
								potentialLinkedBuildings.Add(b.obstructingBuilding.type, b.obstructingBuilding);
							}
						}
					}
				}
			}
		}
	}

    /// <summary>
    /// Adds each existing lodge whose footprint lies inside highlightedInfluenceNetworkPositions.
    /// </summary>
    private void LoadPotentialHouseLinks()
    {
		HashSet<Building> houseBuildings;
		if (BuildingManager.TryGetBuildingsOfType(BuildingType.Lodge, out houseBuildings))
		{
			foreach (Building actualHouse in houseBuildings)
			{
				if (GridPos.IsSetInSet(highlightedInfluenceNetworkPositions, actualHouse.cachedFootprint))
				{
					potentialLinkedBuildings.Add(actualHouse.type, actualHouse);
				}
			}
		}
	}

    /// <summary>
    /// For each building of type t whose influence network covers the footprint and that has a
    /// parent base, that base's whole town network is loaded.
    /// </summary>
    private void LoadPotentialTownLinksToParent(BuildingType t)
    {
		HashSet<Building> existingBuildings;
		if (BuildingManager.TryGetBuildingsOfType(t, out existingBuildings))
		{
			foreach (Building actualTown in existingBuildings)
			{
				if (GridPos.IsSetInSet(highlightedFootprintPositions, actualTown.cachedInfluenceNetwork) && actualTown.parentBaseBuilding != null)
				{
					actualTown.parentBaseBuilding.townNetwork.LoadNetworkInto(potentialLinkedBuildings);
				}
			}
		}
	}


	/// <summary>
	/// The path preview only exists while dragging from a start target; without one both nodes stay
	/// null and the equality check returns.
	/// </summary>
	void CalcPreviewPath()
	{
		if (IsAgentSelected() && displayedPreviewType != PreviewType.None)
		{
			NavData nodeStart = null;
			NavData nodeEnd = null;

			if (behaviorStartTarget.isAssigned)
			{
				nodeStart = actualStartTarget.TargetNavNode();
				nodeEnd = actualEndTarget.TargetNavNode();
			}


			// Equal nodes, including both null, mean nothing to route.
			if (nodeStart == nodeEnd)
			{
				return;
			}

			if (nodeStart != null && nodeEnd != null)
			{
				// The shared preview search condition is reconfigured on each call, so its target,
				// walkability filter and origin must all be set before the search.
				NavSearchCondition condition = NavManager.Instance.searchConditionPreviewPath;
				condition.targetNode = nodeEnd;

				ItemAgent overrideAgent = selectedWorldEntities.GetAnyAgent();
				if (overrideAgent != null)
				{
					condition.agentWalkabilityFilter = overrideAgent.type;

					condition.origin = nodeStart.position;

					// The found nodes are written into cursorPreview.previewNodes; only a result
					// of None copies their positions into the drawn path.
					PathErrorType result = NavManager.Instance.NavPathWithCondition(nodeStart, condition, overrideAgent, cursorPreview.previewNodes);

					if (result == PathErrorType.None)
					{
						foreach (NavData nodeData in cursorPreview.previewNodes)
						{
							if (nodeData != null)
							{
								cursorPreview.previewPath.Add(nodeData.position);
							}
						}
					}
				}


			}
		}
	}

	
	/// <summary>
	/// All reusable state is created here, so nothing else in the class may run before Awake.
	/// </summary>
	void Awake()
	{
		instance = this;
		
		// The event data objects are bound to the EventSystem that is current at Awake.
		currentEventData = new BaseEventData(EventSystem.current);
		currentAxisData = new AxisEventData(EventSystem.current);


		highlightedTarget = new CursorTarget();
		behaviorStartTarget = new CursorTarget();
		queuedStartTarget = new CursorTarget();

		ignoreTarget = new CursorTarget();
		previousTarget = new CursorTarget();
		
		actualStartTarget = new TargetData();
		actualEndTarget = new TargetData();
		transferItemTypes = new List<ItemType>();
		
		highlightedPositions = new HashSet<GridPos>();
		highlightedFootprintPositions = new HashSet<GridPos>();
		highlightedBorderEffectPositions = new HashSet<GridPos>();
		highlightedTotalTownRoadPositions = new HashSet<GridPos>();
		highlightedTotalTownBorders = new HashSet<GridPos>();
		highlightedInfluenceNetworkPositions = new HashSet<GridPos>();

		potentialWaterLinks = new HashSet<GridPos>();
		potentialHydratedPositions = new HashSet<GridPos>();
		potentialLinkedBuildings = new DictionarySet<BuildingType, Building>();
		potentialLinkedStructures = new HashSet<Structure>();
		potentialLinkedPositions = new HashSet<GridPos>();
		potentialLinkedResources = new ItemList();
		draggedItem = new EntityId();

		// One pointer event object reused by UIEntityAtCursor for every UI raycast.
		sharedPointerEventData = new PointerEventData(null);
		
		highlightedWorldEntities = new CursorTargetGroup();
		// Each group is wired to its own change delegates, highlight handlers for the hover group
		// and selection handlers for the selected group.
		highlightedWorldEntities.onEntityStateChanged += highlightedWorldEntities.HighlightChangeDelegate;
		highlightedWorldEntities.onGroupStateChanged += highlightedWorldEntities.OnGroupHighlightChanged;

		selectedWorldEntities = new CursorTargetGroup();
		selectedWorldEntities.onEntityStateChanged += selectedWorldEntities.SelectionChangeDelegate;
		selectedWorldEntities.onGroupStateChanged += selectedWorldEntities.OnGroupSelectionChanged;
		selectedWorldEntities.debug = true;

		removeResourceTool = new RemoveResourceTool();
		removeBlockTool = new RemoveBlockTool();
		terrainModificationTool = new TerrainModificationTool();
		placeResourceTool = new PlaceResourceTool();
		farmingActionTool = new FarmingActionTool();
		copyPropertiesTool = new CopyPropertiesTool();
		selectionTool = new SelectionTool();
		clearPathTool = new ClearPathTool();
		moveTool = new MoveTool();
		paintTextureTool = new PaintTextureTool();
		paintAffinityTool = new PaintAffinityTool();
		
		cursorActionCreateBuilding = new CursorActionCreateBuilding();
		cursorActionCreateStructure = new CursorActionCreateStructure();
		cursorActionPlaceWorker = new CursorActionPlaceWorker();
		cursorActionPlaceAdminResources = new CursorActionPlaceAdminResources();
		cursorActionTool = new CursorActionTool();
		secondaryCursorActionTool = new CursorActionTool();
		cursorActionFarming = new CursorActionFarming();
		
		// Both selection grids are created hidden with colliders off;
		// UpdateSelectionPlaneActiveState and TestSelectionGridColliderState switch them on when
		// an action needs them.
		GameObject selectionGridObj = GameObject.Instantiate(PrefabManager.Instance.verticalSelectionGridPrefab, Vector3.zero, Quaternion.identity);
		verticalSelectionGrid = selectionGridObj.GetComponent<SelectionGrid>();
		verticalSelectionGrid.boxCollider.enabled = false;
		selectionGridObj.SetActive(false);

		GameObject selectionGridObj2 = GameObject.Instantiate(PrefabManager.Instance.horizontalSelectionGridPrefab, Vector3.zero, Quaternion.identity);
		horizontalSelectionGrid = selectionGridObj2.GetComponent<SelectionGrid>();
		horizontalSelectionGrid.boxCollider.enabled = false;
		selectionGridObj2.SetActive(false);

		// Each set lists actions that the alt-cycle key rotates through; the explicit pairs come
		// first, then one set per support material.
		altStructureActions = new List<AltActionSet<EntityId>>();

		// Alternating sets of items
		altStructureActions.Add( new AltActionSet<EntityId>(EntityId.FromStructure(StructureType.SupportHalf), EntityId.FromStructure(StructureType.HalfSupportRamp) ) );
		altStructureActions.Add( new AltActionSet<EntityId>(EntityId.FromStructure(StructureType.SupportWalkable), EntityId.FromStructure(StructureType.PillarScaffold) ) );
		altStructureActions.Add( new AltActionSet<EntityId>(EntityId.FromStructure(StructureType.StoneScaffoldBlock), EntityId.FromStructure(StructureType.StoneScaffoldRamp) ) );
		altStructureActions.Add( new AltActionSet<EntityId>(EntityId.FromStructure(StructureType.StoneArch), EntityId.FromStructure(StructureType.PillarScaffoldStone) ) );
		altStructureActions.Add( new AltActionSet<EntityId>(EntityId.FromCursorTool(CursorTool.Select), EntityId.FromCursorTool(CursorTool.SelectColumn) ) );
		altStructureActions.Add( new AltActionSet<EntityId>(EntityId.FromCursorTool(CursorTool.BlockUp), EntityId.FromCursorTool(CursorTool.BlockDown) ) );
		altStructureActions.Add( new AltActionSet<EntityId>(EntityId.FromCursorTool(CursorTool.FlattenUp), EntityId.FromCursorTool(CursorTool.FlattenDown)));
		altStructureActions.Add( new AltActionSet<EntityId>(EntityId.FromCursorTool(CursorTool.GrowGrass), EntityId.FromCursorTool(CursorTool.CutGrass)));

		// Adds one set per material value of the enum.
		foreach (SupportStructureMaterial material in Enum.GetValues(typeof(SupportStructureMaterial)))
		{
			AddAltStructures(material);
		}
	}

	/// <summary>
	/// Adds the material's scaffold models first, then the solid models, so cycling follows that
	/// order; models without a structure for the material are left out and the set is added even if
	/// empty.
	/// </summary>
	void AddAltStructures(SupportStructureMaterial material)
    {
		AltActionSet<EntityId> newSet = new AltActionSet<EntityId>();
		List<EntityId> targetList = newSet.actionList;

		TryAddAltStructure(material, SupportStructureModel.ScaffoldBlock, targetList);
		TryAddAltStructure(material, SupportStructureModel.ScaffoldRamp, targetList);
		TryAddAltStructure(material, SupportStructureModel.ScaffoldArch, targetList);

		TryAddAltStructure(material, SupportStructureModel.Block, targetList);
		TryAddAltStructure(material, SupportStructureModel.Ramp, targetList);
		TryAddAltStructure(material, SupportStructureModel.Pillar, targetList);
		TryAddAltStructure(material, SupportStructureModel.Platform, targetList);
		TryAddAltStructure(material, SupportStructureModel.Stairs, targetList);
		TryAddAltStructure(material, SupportStructureModel.Wall, targetList);
		TryAddAltStructure(material, SupportStructureModel.Fence, targetList);

		altStructureActions.Add(newSet);
	}
	
	/// <summary>
	/// A structure is added only when the data table has an entry for the material and model pair.
	/// </summary>
	void TryAddAltStructure(SupportStructureMaterial material, SupportStructureModel model, List<EntityId> target)
    {
		StructureType type;
		if (Data.Instance.supportStructures.TryGetValue((material, model), out type ))
        {
			target.Add(EntityId.FromStructure(type));
        }
    }

    /// <summary>
    /// Returns the first set containing searchId; because the explicit pairs were added first, an
    /// id present in both a pair and a material set resolves to the pair.
    /// </summary>
    public bool CurrentAltActionSet(EntityId searchId, out AltActionSet<EntityId> result)
    {
        foreach (AltActionSet<EntityId> set in altStructureActions)
        {
            foreach (EntityId testId in set.actionList)
            {
                if (testId.Equals(searchId))
                {
                    result = set;
                    return true;
                }
            }
        }

        result = null;
        return false;
    }

    /// <summary>
    /// Starts the cursor in Select mode with a clean selection.
    /// </summary>
    public void Initialize()
	{
		RevertToSelect();
	}

	/// <summary>
	/// Holding Shift keeps existing agent commands; otherwise the previous start target is cleared
	/// before the new one is copied in.
	/// </summary>
	public void SetBehaviorStartTarget(CursorTarget target)
	{
		if (userInput.isShiftButtonDown)
		{
			preserveCommandsOnBehaviorAssign = true;
		}

		if (!preserveCommandsOnBehaviorAssign)
		{
			ClearBehaviorStartTarget();
		}

		// The old behavior target is captured before the copy so its menu display can be
		// recalculated after it stops being the start target.
		BehaviorTarget previousBehaviorTarget = behaviorStartTarget.behaviorTarget;
		behaviorStartTarget.CopyFrom(target);

		if (previousBehaviorTarget != null)
		{
			previousBehaviorTarget.CalcMenuDisplayState();
		}

		if (behaviorStartTarget.behaviorTarget != null)
		{
			behaviorStartTarget.behaviorTarget.CalcOutlineDisplay();
		}

		// Valid dropoff targets depend on the new start target, so they are recomputed here and
		// the highlight forced to refresh.
		BuildingManager.CalcValidDropoffTargets();
		SetHighlightStale();

		// Right after assignment the cursor is on the origin, so the drag direction starts as
		// TargetingOrigin until the highlight moves.
		targetDragDirection = TargetDragDirection.TargetingOrigin;
		CalcEntityAlertRaycasts();
		assignStartTargetOnActionUp = true;

		Menu.Instance.TestMenuPanels();
		BlockManager.Instance.PlayTargetingParticles(behaviorStartTarget.behaviorTarget, 0f);

		if (userInput.isShiftButtonDown)
		{
			isAppendingToExistingCommands = true;
		}
	}

	/// <summary>
	/// Resource targeting means the start target has an item source.
	/// </summary>
	public bool isResourceTargeting { get { return behaviorStartTarget.itemSource != null; } }

	/// <summary>
	/// True for any build, farming, placement or structure action, or any tool other than the three
	/// Select variants.
	/// </summary>
	public bool IsAnyActionAssigned()
    {
        return cursorStructureType != StructureType.None
			|| (cursorTool != CursorTool.None && cursorTool != CursorTool.Select && cursorTool != CursorTool.SelectBlock && cursorTool != CursorTool.SelectColumn)
			|| cursorBuildingType != BuildingType.None || cursorFarmingAction != FarmingAction.None || cursorPlaceAdminResourceType != ItemType.None || cursorPlaceWorkerType != ItemType.None;
    }

	/// <summary>
	/// One shared CursorActionTool instance is reassigned for every secondary tool.
	/// </summary>
	CursorAction CachedSecondaryAction(CursorTool ct)
    {
		secondaryCursorActionTool.Assign(ct);
		return secondaryCursorActionTool;
    }

	/// <summary>
	/// Maps an entity id to the matching cached action, reassigning it; the checks run in order, so
	/// the first interpretation the id accepts wins.
	/// </summary>
	CursorAction CachedPrimaryAction(EntityId entity)
    {
		BuildingType building;


		if (entity.TryAsBuilding(out building))
        {
			cursorActionCreateBuilding.Assign(building);
			return cursorActionCreateBuilding;
        }

		StructureType structType;
		if (entity.TryAsStructure(out structType))
        {
			cursorActionCreateStructure.Assign(structType);
			return cursorActionCreateStructure;
        }

		ItemType conveyorType;
		// Conveyor ids and item ids that are conveyors or item agents both use the place-worker
		// action; other items place admin resources.
		if (entity.TryAsConveyor(out conveyorType))
        {
			cursorActionPlaceWorker.Assign(conveyorType);
			return cursorActionPlaceWorker;
		}

		ItemType itemType;
		if (entity.TryAsItem(out itemType))
		{
			if (itemType.IsConveyor() || itemType.IsItemAgent())
			{
				cursorActionPlaceWorker.Assign(itemType);
				return cursorActionPlaceWorker;
			}
			else
			{
				cursorActionPlaceAdminResources.Assign(itemType);
				return cursorActionPlaceAdminResources;
			}
		}

		NaturalResource nature;
		// Natural resources are placed as the item they yield through the admin resource action.
		if (entity.TryAsNaturalResource(out nature))
		{
			ItemType assignedType = Item.ItemFromNaturalResource(nature);

			cursorActionPlaceAdminResources.Assign(assignedType);
			return cursorActionPlaceAdminResources;
		}

		CursorTool ct;
		if (entity.TryAsCursorTool(out ct))
		{
			cursorActionTool.Assign(ct);
			return cursorActionTool;
        }

		FarmingAction farm;
		if (entity.TryAsFarmingAction(out farm))
		{
			cursorActionFarming.Assign(farm);
			return cursorActionFarming;
		}

		// No matching kind leaves the caller with a null primary action, which most cursor code
		// then skips.
		UnityEngine.Debug.LogWarning($"No primary action for entity: {entity}");
		return null;
	}

	/// <summary>
	/// Resets cursor state for a new primary action; it assumes the caller has already unassigned
	/// the old action.
	/// </summary>
	public void OnPrimaryActionChanged()
	{
		SetHighlightStale();
		SetPreviewStale();
		ClearActionCache();
		ResetSpecifiedHeight();
		
		// Radius is reset here after ResetSpecifiedHeight, and the two smoothing tools start at 5.
		cursorToolRadius = 0;

		if (cursorTool == CursorTool.SmoothDown || cursorTool == CursorTool.SmoothUp)
		{
			cursorToolRadius = 5;
		}
		
		didClickOnInventoryItem = false;
		
		BlockValidator.InitIgnored();
		ClearHighlight();
		
		// Select variants and Move keep the current selection; every other action starts with an
		// empty one.
		if (cursorTool != CursorTool.Select 
			&& cursorTool != CursorTool.SelectBlock 
			&& cursorTool != CursorTool.SelectColumn
			&& cursorTool != CursorTool.Move
		    )
		{
			ClearSelection();
		}

		SetSelectedMenuElement(null);
		
		// Leaving the Move tool while entities are being carried cancels the move.
		if (cursorTool != CursorTool.Move && moveTool.isMovingEntities)
		{
			moveTool.ClearMoveAction();
		}
		
		selectionTool.activeSelectionTool = cursorTool;
		
		if (null != menu)
		{
			menu.hotbarPanel.DeselectAll();
			menu.buildActionPanel.isLayoutStale = true;
			menu.buildActionPanel.isHighlightStale = true;
			Menu.Instance.buildActionPanel.actionStatusBar.isStale = true;
			menu.itemTooltipPanel.Hide();
			menu.contextTipMenu.isStale = true;

			StructureOverlayLayer derivedType = DeriveSpecifiedOverlayLayer();
			StructureOverlayLayer currentType = Menu.Instance.OverlayState();


			// With no overlay shown, only a Mining need switches one on; with an overlay shown,
			// any specific layer the action asks for replaces it, except a terrain action over the
			// Grid overlay.
			if (currentType == StructureOverlayLayer.None)
			{
				//If we're in no overlay, but need a Mining Overlay, switch to that
				if (derivedType == StructureOverlayLayer.Mining)
				{
					Menu.Instance.SetTargetOverlayState(derivedType);
				}
			} 
			else
			{
				if (derivedType != StructureOverlayLayer.None)
				{
					if (derivedType == StructureOverlayLayer.Terrain && currentType == StructureOverlayLayer.Grid)
					{
						//Do no animate if both derived type and current type are focused on the terrain
					}
					else
					{
						Menu.Instance.SetTargetOverlayState(derivedType);
					}
				}
			}

			// The drag plane is re-locked to suit the current camera angle whenever the action
			// changes.
			SetVerticalSelectionAxis(LockedAxisForCurrentCamera());
		}
		
		TestSelectionGridColliderState();
		TileHighlightManager.Instance.areStaticHighlightsStale = true;
		
		DeriveSecondaryAction();
		CalcEntityAlertRaycasts();

		canRotateToAltAction = false;

		userInput.CalcInputContext();

		menu.CalcInvertedPipes();
	}
	
	/// <summary>
	/// Works from _primaryAction rather than primaryAction, because the override is reset further
	/// down.
	/// </summary>
	public void DeriveSecondaryAction()
	{
		// Secondary targeting gives right-click a Select tool that carries the targeting.
		if (_primaryAction != null && _primaryAction.IsTargeting() && IsSecondaryTargeting())
		{
			AssignSecondaryActionFromObject(CursorTool.Select);
			secondaryAction.isTargetingAction = true;
		}
		else
		{
			// With a structure on the cursor and the delete preference on, the secondary action
			// becomes the block-removal tool; otherwise any secondary action is unassigned and
			// dropped.
			CursorActionCreateStructure structAction = _primaryAction as CursorActionCreateStructure;
			if (structAction != null && structAction.structureType != StructureType.None && Preferences.secondaryActionDelete)
			{
				AssignSecondaryActionFromObject(CursorTool.RemoveBlockFilter);
			}
			else
			{
				secondaryAction?.Unassign();
				secondaryAction = null;
			}
		}

		// The override is cleared before cursorStructureType is read, so that test sees the real
		// primary action; holding Alt with a structure selected then swaps in the removal tool.
		overrideAction?.Unassign();
		overrideAction = null;
		if (cursorStructureType != StructureType.None && userInput.isAltButtonDown)
		{
			overrideAction = CachedPrimaryAction(EntityId.FromCursorTool(CursorTool.RemoveBlockFilter));
		} else
		{
			overrideAction = null;
		}
	}

	public void OnAltStateChanged(bool nextState)
    {
        DeriveSecondaryAction();
		Menu.Instance.buildActionPanel.isLayoutStale = true;
		SetHighlightStale();
	}

	/// <summary>
	/// A structure's own overlay layer takes priority; farming actions map to Mining for
	/// prospecting and Terrain otherwise, buildings to Terrain, everything else to None.
	/// </summary>
	StructureOverlayLayer DeriveSpecifiedOverlayLayer()
	{
		if (cursorStructureType != StructureType.None)
		{
			return Data.GetStructureDefDefault(cursorStructureType).overlayLayer;
		}
			
		if (cursorStructureType == StructureType.MineShaft || cursorFarmingAction == FarmingAction.ApplyPickaxe)
		{
			return StructureOverlayLayer.Mining;
		}
			
		if (cursorFarmingAction == FarmingAction.ApplyFertilizer || cursorFarmingAction == FarmingAction.ApplyWater)
		{
			return StructureOverlayLayer.Terrain;
		}

		if (cursorFarmingAction != FarmingAction.None)
		{
			if (FarmingActionTool.GetFarmingCategory(cursorFarmingAction) == FarmingCategory.Prospecting)
			{
				return StructureOverlayLayer.Mining;
			}
			
			return StructureOverlayLayer.Terrain;
		}

		if (cursorBuildingType != BuildingType.None)
		{
			return StructureOverlayLayer.Terrain;
		}

		return StructureOverlayLayer.None;
	}

	/// <summary>
	/// Assigns a ready-made action, such as the group placement from PerformCopySelection, using
	/// the same unassign-then-refresh order as the entity path below.
	/// </summary>
	public void AssignPrimary(CursorAction nextAction)
    {
		_primaryAction?.Unassign();

		_primaryAction = nextAction;
		OnPrimaryActionChanged();
	}

	public void AssignPrimaryActionFromObject(EntityId entity)
	{
		_primaryAction?.Unassign();

		_primaryAction = CachedPrimaryAction(entity);
		OnPrimaryActionChanged();
	}
	
	/// <summary>
	/// Unassigns the previous secondary before reusing the shared tool instance.
	/// </summary>
	public void AssignSecondaryActionFromObject(CursorTool secondaryTool)
	{
		secondaryAction?.Unassign();

		secondaryAction = CachedSecondaryAction(secondaryTool);
	}
	
	/// <summary>
	/// Commits the previewed command to every selected agent that can carry it out; an invalid
	/// selection only shows the reason, except a non-rollable item, which opens the chute item list
	/// and drops the start target.
	/// </summary>
	public void EndTargetAtCurrent()
	{
		GameManager.Instance.isSaveFileStale = true;

		if (primarySelectionResult != SelectionResult.Valid)
		{
			if (TargetingAction().invalidReason == InvalidReason.NotRollableItem)
			{
				Menu.Instance.ShowChuteItems();
				ClearBehaviorStartTarget();
				return;
			}

			Menu.ShowTimedMessage(TextDisplay.LabelForInvalidReason(TargetingAction().invalidReason));
			return;
		}

		foreach (WorldEntity entity in selectedWorldEntities.worldEntities)
		{
			ItemAgent agent = entity as ItemAgent;
			if (agent != null)
			{
				// Agents are checked one by one, so a mixed selection commands only the agents for
				// which the target is valid.
				InvalidReason reason = AgentCommandInvalidReason(displayedPreviewType, agent, highlightedTarget);

				if (reason == InvalidReason.None)
				{
					agent.isAssigningBehaviors = true;
					
					if (!preserveCommandsOnBehaviorAssign)
					{
						agent.ClearCommandBehavior();
					}
					
					Behavior lastBehavior = null;
					Behavior add = null;
					// Dragging from a start target assigns the start behavior when it is still
					// pending and then a dropoff to the end target; otherwise a single behavior is
					// assigned to the end target.
					if (behaviorStartTarget.isAssigned)
					{
						if (assignStartTargetOnActionUp)
						{
							lastBehavior = agent.AssignBehavior(displayedPreviewType, actualStartTarget);
						}
						add = agent.AddDropoffBehavior(actualEndTarget, null, transferItemTypes);
					}
					else
					{
						// Without a drag, the agent's last existing command is captured so the zap
						// effect can run from it to the new one.
						if (agent.commandBehaviors.Count > 0)
						{
							lastBehavior = agent.commandBehaviors[agent.commandBehaviors.Count - 1];
						}

						add = agent.AssignBehavior(displayedPreviewType, actualEndTarget);
					}


					// The zap goes from the previous command's target, or from the agent when
					// there is none, to the new behavior's target.
					if (null != add)
					{
						if (null != lastBehavior)
						{
							TargetData source = lastBehavior.CurrentTarget();
							TargetData target = add.CurrentTarget();
							
							if (source != null && target != null)
							{
								BlockManager.Instance.AnimateZapParticles(source.GetTargetingVector(), target.GetTargetingVector(), 0.25f, 3f, false);
							}
						}
						else 
						{
							TargetData target = add.CurrentTarget();
							if (target != null)
							{
								BlockManager.Instance.AnimateZapParticles(agent.transform.position, target.GetTargetingVector(), 0.25f, 3f, false);
							}
						}
					}
				}
			}
		}
		

		// We do not clear out our behaviors in the case of starting a harvest
		// Or a mover child loop
		bool clearTarget = true;
		// Harvest and item pickup without a start target keep the command open and switch to
		// append mode so further targets chain onto it.
		if (behaviorStartTarget.isAssigned)
		{
			assignStartTargetOnActionUp = false;
		}
		else
		{
			if (displayedPreviewType == PreviewType.Harvest || displayedPreviewType == PreviewType.ItemPickup)
			{
				clearTarget = false;
				isAppendingToExistingCommands = true;
				preserveCommandsOnBehaviorAssign = true;
			}
		}


		SoundManager.PlayInterfaceSoundEffect(SoundEffectType.ConfirmCommand);

		displayedPreviewType = PreviewType.None;
		debugPrimarySelectionResult = SelectionResult.None;
		debugSecondarySelectionResult = SelectionResult.None;


		SetPreviewStale();
		// Shift forces append mode; otherwise append ends unless the harvest or pickup case above
		// kept it.
		if (userInput.isShiftButtonDown)
		{
			isAppendingToExistingCommands = true;
			preserveCommandsOnBehaviorAssign = true;
		}
		else if (clearTarget)
		{
			isAppendingToExistingCommands = false;
		}

		// In append mode only the menus are refreshed; otherwise each agent finalizes its
		// assignments and the cursor returns to Select with an empty selection.
		if (isAppendingToExistingCommands)
		{
			foreach (WorldEntity entity in selectedWorldEntities.worldEntities)
			{
				menu.TestForStateDisplayChange(entity, false);
				menu.actionButtonPanel.TestForDisplayRebuild(entity);
			}
		}
		else
		{
			foreach (WorldEntity entity in selectedWorldEntities.worldEntities)
			{
				ItemAgent agent = entity as ItemAgent;
				if (agent != null)
				{
					agent.FinalizeBehaviorAssignment();
				}
			}
			
			isListeningForTargetingActionUp = false;

			menu.targetInventoryPanel.Hide();

			// Ignoring the next selection stops the release of this click from selecting whatever
			// lies under the cursor.
			ignoreNextSelection = true;
			isOverMenus = false;
			ResetTarget();
			ClearSelection();
			RevertToSelect();
		}
	}

    public bool IsPlayerAppendingCommand()
    {
		return userInput.isShiftButtonDown;
    }

    /// <summary>
    /// Zaps from the source target or, when it has no behavior target, from the selection's average
    /// arrow position; node targets only get targeting particles.
    /// </summary>
    void ShowConfirmationZap(TargetData source, TargetData target)
	{
		if (target.behaviorTarget != null)
		{
			float routeFindDuration = 0.25f;
			int numBeams = 3;
			if (source.behaviorTarget != null)
			{
				BlockManager.Instance.AnimateZapParticles(source.GetTargetingVector(), target.GetTargetingVector(), routeFindDuration, numBeams, false);
			}
			else 
			{
				BlockManager.Instance.AnimateZapParticles(selectedWorldEntities.AverageEntityArrowPosition(), target.GetTargetingVector(), routeFindDuration, numBeams, false);
			}
			BlockManager.Instance.PlayTargetingParticles(target.behaviorTarget, routeFindDuration);
		}
		else if (target.nodeTarget != null)
		{
			BlockManager.Instance.PlayTargetingParticles(target.nodeTarget.position);
		}
	}

	/// <summary>
	/// The four agent command preview types.
	/// </summary>
	public bool IsAssigningWorkerBehavior()
	{
		switch (displayedPreviewType)
		{
			case PreviewType.Move:
			case PreviewType.Harvest:
			case PreviewType.ItemPickup:
			case PreviewType.ItemDropoff:
				return true;
			default:
				return false;
		}
	}

    public bool IsDraggingToTarget()
	{
		return targetDragDirection != TargetDragDirection.None;
	}
	
	/// <summary>
	/// True only when the Move tool is carrying exactly one rail cart.
	/// </summary>
	public bool IsLinkableMoverSelected()
	{
		return cursorTool == CursorTool.Move && moveTool.isMovingEntities && selectedWorldEntities.SingleSelectedEntity() is RailCart;
	}

	public bool IsAgentSelected()
	{
		return selectedWorldEntities.containsBehaviorAgent;
	}

	/// <summary>
	/// With something highlighted, a rail cart target means attach; anything else gives no preview.
	/// </summary>
	public PreviewType LinkableMoverTargetingType()
	{
		if (!highlightedTarget.isAssigned)
		{
			return PreviewType.None;
		}

		if (highlightedTarget.conveyor is RailCart)
		{
			return PreviewType.AttachToParentMover;
		}
		return PreviewType.None;
	}
	
	/// <summary>
	/// Decides which agent command the highlight implies; highlighting another agent or carrying
	/// entities with Move gives None.
	/// </summary>
	public PreviewType AgentTargetingType()
	{
		if (highlightedTarget.agent != null)
		{
			return PreviewType.None;
		}

		if (cursorTool == CursorTool.Move && moveTool.isMovingEntities)
		{
			return PreviewType.None;
		}


		// While dragging from a start target, the start target decides the command and the
		// highlight only supplies the end.
		if (behaviorStartTarget.isAssigned)
		{
			//If we are assigning a new action to an existing start target...
			//... the only valid actions are the ones already listed that are repeatable
			
			if (behaviorStartTarget.isActionIconTarget)
			{
				return behaviorStartTarget.actionIconAction;
			}
			
			if (behaviorStartTarget.building != null)
			{
				return PreviewType.ItemPickup;
			}

			if ((behaviorStartTarget.pathStructure != null) && Structure.IsPhysicalItemPathStructure(behaviorStartTarget.pathStructure.type))//Chute
			{
				return PreviewType.ItemPickup;
			}
			
			// A node start target gives Move when it holds no resource and Harvest when it does,
			// except that water with a boat selected is a Move.
			NavData targetNode = behaviorStartTarget.TargetNode();
			if (targetNode != null)
			{
				ItemType targetItemType = targetNode.potentialResourceItem;
				if (targetItemType == ItemType.Water && selectedWorldEntities.HasBoatSelected())
				{
					return PreviewType.Move;
				}
				
				return targetItemType == ItemType.None ? PreviewType.Move : PreviewType.Harvest;
			}
		}
		else
		{
			// Without a start target the highlight decides: action icons give their own action,
			// and markets and lodges take dropoffs.
			if (highlightedTarget.isActionIconTarget)
			{
				return highlightedTarget.actionIconAction;
			}

			Building building = highlightedTarget.building;
			if (building != null)
			{
				if (building.isMarket || building.type == BuildingType.Lodge)
				{
					return PreviewType.ItemDropoff;
				}

				// Other buildings give pickup, or dropoff while appending to existing commands.
				if (isAppendingToExistingCommands)
				{
					return PreviewType.ItemDropoff;
				}

				return PreviewType.ItemPickup;
				
			}

			if (highlightedTarget.pathStructure != null && Structure.IsPhysicalItemPathStructure(highlightedTarget.pathStructure.type))//Chute
			{
				// If there is an agent carrying an item, this is interpretted as a drop-off,
				// otherwise it is an item pickup so we can accumulate items.

				foreach (WorldEntity entity in selectedWorldEntities.worldEntities)
				{
					ItemAgent agent = entity as ItemAgent;
					if (agent != null)
					{
						if (agent.inventory.totalItemCount > 0)
						{
							return PreviewType.ItemDropoff;
						}
					}
				}
				foreach (WorldEntity entity in selectedWorldEntities.worldEntities)
				{
					ItemAgent agent = entity as ItemAgent;
					if (agent != null)
					{
						if (agent.inventory.totalItemCount > 0)
						{
							return PreviewType.ItemDropoff;
						}
					}
				}
				return PreviewType.ItemPickup;
			}
			
			// Boats treat water as ground to move on, not a resource to harvest, and any boat in
			// the selection is enough.
			NavData targetNode = highlightedTarget.TargetNode();
			if (targetNode != null)
			{
				if (selectedAgent != null && selectedAgent.type.IsBoat() && targetNode.potentialResourceItem == ItemType.Water)
				{
					return PreviewType.Move;
				}
				
				foreach (WorldEntity entity in selectedWorldEntities.worldEntities)
				{
					ItemAgent agent = entity as ItemAgent;
					if (agent != null && agent.type.IsBoat() && targetNode.potentialResourceItem == ItemType.Water)
					{
						return PreviewType.Move;
					}
				}
				
				if (targetNode.potentialResourceItem != ItemType.None)
				{
					return PreviewType.Harvest;
				}
				return PreviewType.Move;
			}
		}
		
		return PreviewType.None;
	}


	/// <summary>
	/// Pass true to always get a vertical plane regardless of camera pitch.
	/// </summary>
	StructureDragDirection LockedAxisForCurrentCamera(bool alwaysVertical = false)
	{
		//if the camera is looking across the world, lock to X or Z, or else to Y
		var cRotateX = CameraManager.Instance.verticalRotator.transform.localRotation.x;
		// The quaternion's x component is compared directly; below 0.3 the camera is treated as
		// looking across the world.
		var yawY = CameraManager.Instance.playerRotation;
		if ((cRotateX < 0.3f) ||
			alwaysVertical)
		{
			//vertical axis:
			float snappedRotY = Mathf.Round(yawY / 90) * 90;
			// Yaw snaps to the nearest 90 degrees and is reduced modulo 180: 170 rounds to 180 and
			// becomes 0, giving Z; 100 rounds to 90, giving X.
			snappedRotY = snappedRotY % 180;
			if (snappedRotY == 0 || snappedRotY == 180)
			{
				return StructureDragDirection.Z;
			}
			else 
			{
				return StructureDragDirection.X;
			}
		} 
		else 
		{
			//overview axis: set to flat
			return StructureDragDirection.Y;
		}
	}
	
	/// <summary>
	/// Under directional navigation any selected element counts as over menus; otherwise the
	/// EventSystem is asked whether the mouse pointer (-1) is over UI.
	/// </summary>
	public bool GetIsOverMenus()
	{
		if (userInput.menuNavigationMode == MenuNavigationMode.DirectionalNavigation)
		{
			return null != selectedMenuElement;
		}

		return EventSystem.current.IsPointerOverGameObject(-1);
	}
	
	public void UpdateCursor()
	{
		// A selected element that became inactive is dropped so the cursor does not stay stuck to
		// hidden UI.
		if (null != selectedMenuElement && !selectedMenuElement.gameObject.activeInHierarchy)
		{
			SetSelectedMenuElement(null);
		}

		isOverMenus = GetIsOverMenus();
		
		if (selectedMenuElement != prevSelectedMenuElement)
		{
			SetPreviewStale();
			SetTileHighlightsStale();

			// Leaving a text input field for anything else ends text input mode.
			if (userInput.isInTextInput)
			{
				if (selectedMenuElement == null || selectedMenuElement.GetComponent<TMP_InputField>() == null)
				{
					userInput.isInTextInput = false;
				}
			}
		}
		
		prevSelectedMenuElement = selectedMenuElement;
		debugSelectedMenuElement = selectedMenuElement;
	}
	
	
	/// <summary>
	/// When false, the flat grid is only shown while a path tool is being dragged.
	/// </summary>
	public static bool drawSelectionGridWhenFlat = true;


    /// <summary>
    /// Per-frame order: debug mirrors, the ignore check, focus handling, then selection highlight,
    /// input and the preview.
    /// </summary>
    private void Update()
	{
		if (behaviorStartTarget != null)
		{
			debugBehaviorStartTargetObject = behaviorStartTarget.gameObject;
			debugBehaviorStartTargetBuilding = behaviorStartTarget.building;
		}

		// The frame after a command is skipped so LateUpdate can capture the ignore target first.
		if (ignoreNextSelection)
		{
			return;
		}

		if (selectionTool.isDraggingRegion)
		{
			isOverMenus = false;
		}
		
		// Regaining focus re-tests input listeners; while the window is unfocused no cursor work
		// runs.
		if (Application.isFocused)
		{
			if (!lastApplicationFocusState)
			{
				userInput.TestListenersForGainFocus();
			}

			lastApplicationFocusState = true;
		} else
		{
			lastApplicationFocusState = false;
			return;
		}

		selectionTool.UpdateHighlight();
		userInput.UpdateInput();
		
		cursorPreview.UpdatePreview();
	}

	/// <summary>
	/// Also realigns the planner axis with the new plane.
	/// </summary>
	public void SetVerticalSelectionAxis(StructureDragDirection lockedAxis)
	{
		verticalSelectionPlane = lockedAxis;

		plannerLockedAxis = verticalSelectionPlane;
		if (selectionTool.isDraggingRegion)
		{
			// During a region drag the current action position becomes the new anchor, so the
			// plane does not jump to the old waypoint.
			lastWaypointPosition = primaryAction.actionPos;
		}

		UpdateSelectionPlane();
		Menu.Instance.buildActionPanel.isHighlightStale = true;
		SetHighlightStale();
	}
	

	void UpdateSelectionPlane()
	{
		UpdateSelectionPlaneActiveState();
		UpdateSelectionPlaneRotation();
		UpdateSelectionPlanePosition();
	}
	
	/// <summary>
	/// drawPipeGrid is only true with no overlay shown and an action that wants the grid; X and Z
	/// use the vertical grid and Y the horizontal one.
	/// </summary>
	void UpdateSelectionPlaneActiveState()
	{
		if (null == verticalSelectionGrid || null == horizontalSelectionGrid || primaryAction == null) return;

		drawPipeGrid = (Menu.Instance.OverlayState() == StructureOverlayLayer.None) && primaryAction.ShowsSelectionGrid();

		if (drawPipeGrid)
		{
			switch (verticalSelectionPlane)
			{
				case StructureDragDirection.X:
					verticalSelectionGrid.gameObject.SetActive(true);
					horizontalSelectionGrid.gameObject.SetActive(false);
					break;				
				case StructureDragDirection.Y:
					verticalSelectionGrid.gameObject.SetActive(false);

					if (drawSelectionGridWhenFlat)
					{
						horizontalSelectionGrid.gameObject.SetActive(true);
					}
					else 
					{
						horizontalSelectionGrid.gameObject.SetActive(IsDraggingPathTool());
					}

					break;
				case StructureDragDirection.Z:
					verticalSelectionGrid.gameObject.SetActive(true);
					horizontalSelectionGrid.gameObject.SetActive(false);
					break;
			}
			
		} 
		else 
		{
			verticalSelectionGrid.gameObject.SetActive(false);
			horizontalSelectionGrid.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// While a path tool or a block region is being dragged, the grid keeps the locked coordinate
	/// from lastWaypointPosition and follows the action on the other two; locked on X with waypoint
	/// x 4 and action (7,2,9), the grid sits at (4,2,9).
	/// </summary>
	void UpdateSelectionPlanePosition()
	{
		GridPos pos;

		if (IsDraggingPathTool() || (selectionTool.isBlockSelection && selectionTool.isDraggingRegion))
		{
			if (plannerLockedAxis == StructureDragDirection.X)
			{
				pos = new GridPos(lastWaypointPosition.x, primaryAction.actionPos.y, primaryAction.actionPos.z);
			}
			else if (plannerLockedAxis == StructureDragDirection.Y)
			{
				pos = new GridPos(primaryAction.actionPos.x, lastWaypointPosition.y, primaryAction.actionPos.z);
			}
			else if (plannerLockedAxis == StructureDragDirection.Z)
			{
				pos = new GridPos(primaryAction.actionPos.x, primaryAction.actionPos.y, lastWaypointPosition.z);
			}
			else
			{
				// With no locked axis during a drag the grid moves to the origin.
				pos = GridPos.Zero;
			}

		}
		else 
		{
			pos = primaryAction.actionPos;
		}

		horizontalSelectionGrid.attachedTransform.position = pos.WorldVector;
		verticalSelectionGrid.attachedTransform.position = pos.WorldVector;
	}

	/// <summary>
	/// Only the grid in use is rotated; the vertical grid turns 90 degrees about Y for the X plane.
	/// </summary>
	void UpdateSelectionPlaneRotation()
	{
		if (verticalSelectionPlane == StructureDragDirection.X)
		{
			verticalSelectionGrid.attachedTransform.rotation = Quaternion.Euler(0, 90, 0);
		} 
		else if (verticalSelectionPlane == StructureDragDirection.Z)
		{
			verticalSelectionGrid.attachedTransform.rotation = Quaternion.Euler(0, 0, 0);
		}
		else if (verticalSelectionPlane == StructureDragDirection.Y)
		{
			horizontalSelectionGrid.attachedTransform.rotation = Quaternion.Euler(0, 0, 0);
		}
	}
	
	/// <summary>
	/// Consumes ignoreNextSelection at the end of the frame, after the command that set it has
	/// finished.
	/// </summary>
	private void LateUpdate()
	{
		if (ignoreNextSelection)
		{
			ProcessIgnoreCursor();
			ignoreNextSelection = false;
		}
	}

	/// <summary>
	/// Resets hit data before each new hit; a direction of -1 means no face was hit.
	/// </summary>
	void ClearCursorHitResults()
	{
		cursorHitVector = Vector3.up;
		cursorHitNormal = Vector3.up;
		cursorHitGridHeight = 0;
		cursorHitOffset = GridPos.Zero;

		cursorHitDir = -1;
	}

	/// <summary>
	/// Menu hits are moved up to the parent Selectable, so the hovered object is the whole control
	/// rather than a child graphic or label.
	/// </summary>
	public void SetCursorHitInfo(GameObject next)
	{
		ClearCursorHitResults();
		cursorHitObject = next;

		cursorHitSelectable = null;
		cursorHitMenuElement = null;
		if (null != cursorHitObject)
		{
			cursorHitSelectable = cursorHitObject.GetComponentInParent<Selectable>();

			if (null != cursorHitSelectable)
			{
				cursorHitMenuElement = cursorHitSelectable.GetComponent<InteractiveMenuElement>();
			}
		}

		if (null != cursorHitSelectable)
		{
			cursorHitObject = cursorHitSelectable.gameObject;
		}
		
		cursorHitMenuObject = cursorHitObject;
	}
	

	/// <summary>
	/// Fills the cursor hit fields for this frame, with sources checked in order: trailer capture
	/// or cutscene, directional menu selection, UI under the pointer, then the world.
	/// </summary>
	public void LoadCursorHitInfo()
	{
		if (DebugCommands.isCapturingTrailer && gm.gameState == GameState.InGame)
        {
			cursorHitObject = null;
			cursorHitMenuObject = null;
			return;
        }

		if (gm.gameState == GameState.Cutscene)
		{
			cursorHitObject = null;
			cursorHitMenuObject = null;
			return;
		}

		// With directional navigation the selected element acts as the hit, without any raycast.
		if (userInput.menuNavigationMode == MenuNavigationMode.DirectionalNavigation && null != selectedMenuElement)
		{
			SetCursorHitInfo(selectedMenuElement);
			return;
		}

		if (isOverMenus || Menu.Instance.IsModalBlockingWorldCursor())
		{
			SetCursorHitInfo( UIEntityAtCursor() );
			return;
		}

		
		// World hits never carry a menu element, so those fields are cleared before the world
		// raycast.
		cursorHitMenuElement = null;
		cursorHitMenuObject = null;

		switch (userInput.worldCursorMode)
		{
			case WorldCursorMode.FreeSelection:
				cursorHitObject = WorldEntityAtScreenPosition(Input.mousePosition, out cursorHitVector, out cursorHitNormal);
				break;

			case WorldCursorMode.BlockCursorSelect:
				if (userInput.isCameraControllingWorldCursor)
				{
					// When the camera drives the world cursor, the ray goes through the screen
					// centre and the hit becomes the camera anchor.
					Vector3 screenPos = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0);
					cursorHitObject = WorldEntityAtScreenPosition(screenPos, out cursorHitVector, out cursorHitNormal);
					cameraAnchorPoint = cursorHitVector;
				}
				else
				{
					cursorHitObject = WorldEntityAtControllerPos(out cursorHitVector, out cursorHitNormal);
				}
				break;
		}
		
		// Pipe-tagged colliders stand for their parent object.
		if (null != cursorHitObject && cursorHitObject.CompareTag("Pipe") && null != cursorHitObject.transform.parent)
		{
			cursorHitObject = cursorHitObject.transform.parent.gameObject;
		}

		if (null == cursorHitObject)
		{
			cursorHitGridHeight = 0;
			cursorHitOffset = GridPos.Zero;
			cursorHitDir = -1;
		}
		else if (cursorHitObject == gameObject)
		{
			cursorHitGridHeight = controllerCursorGridPos.y;
			cursorHitOffset = new GridPos(cursorHitNormal);
			cursorHitDir = cursorHitOffset.CalcDir();

		}
		else
		{
			// Blocks are half a unit tall: a hit at y 1.2 gives ceil(2.4) - 1 = 2, and y 1.0 gives
			// ceil(2.0) - 1 = 1.
			cursorHitGridHeight = Mathf.CeilToInt(cursorHitVector.y / 0.5f) - 1;
			cursorHitOffset = new GridPos(cursorHitNormal);
			cursorHitDir = cursorHitOffset.CalcDir();
		}
	}

	/// <summary>
	/// The flag makes Update skip its work until LateUpdate captures what is under the cursor as
	/// the ignore target.
	/// </summary>
	public void SetCursorEntityAsIgnore()
	{
		ignoreNextSelection = true;
	}
	
	void ProcessIgnoreCursor()
	{
		LoadCursorHitInfo();
		ignoreTarget.SetFromCursor(this);
	}
	
	
	/// <summary>
	/// Resets both actions to neutral results so nothing shows a stale valid or invalid state.
	/// </summary>
	void ClearActionCache()
	{
		if (primaryAction != null)
		{
			primaryAction.invalidReason = InvalidReason.None;
			primaryAction.selectionResult = SelectionResult.None;
		}
		
		if (secondaryAction != null)
		{
			secondaryAction.invalidReason = InvalidReason.None;
			secondaryAction.selectionResult = SelectionResult.None;
		}
	}

    /// <summary>
    /// Runs the validity checks for the current highlight and stores their results on the actions.
    /// </summary>
    void CalculateHighlightActions()
	{
		// The build overlaps the selection when the secondary action sits on the same position as
		// the highlight.
		isBuildOverlappingSelection = secondaryAction != null && secondaryAction.hasActionPos && secondaryAction.actionPos.Equals(highlightedTarget.actionPosition);

		GridPos actionPosition = primaryAction.actionPos;

		// Outside the world the results are cleared and another refresh is forced.
		if (!blockManager.InBounds(actionPosition.x, actionPosition.z))
		{
			ClearActionCache();
			SetHighlightStale();
			return;
		}
		
		// The axis restriction rejects positions off both lines through the first block: with a
		// start of (2,0,5), (2,4,9) passes because x matches, while (3,0,6) fails.
		if (restrictSelectionAxis && (actionPosition.x != firstBlockPosition.x && actionPosition.z != firstBlockPosition.z))
		{
			ClearActionCache();
			return;
		}
		
		if (restrictSelectionDepth && actionPosition.y != firstBlockPosition.y)
		{
			ClearActionCache();
			return;
		}
		
		// A straight line allows only one coordinate to differ: from (0,0,0), (5,0,0) passes and
		// (5,0,1) fails because x and z both changed.
		if (restrictSelectionStraightLine)
		{
			if ((actionPosition.x != firstBlockPosition.x && actionPosition.z != firstBlockPosition.z) 
			    || (actionPosition.x != firstBlockPosition.x && actionPosition.y != firstBlockPosition.y) || 
				(actionPosition.z != firstBlockPosition.z && actionPosition.y != firstBlockPosition.y)
				)
			{
				ClearActionCache();
				return;	
			}
		}
		
		CalcSelectionResult(primaryAction);
		CalcSelectionResult(secondaryAction);
		
		if (primaryAction != null)
		{
			debugPrimarySelectionResult = primaryAction.selectionResult;
		} else
		{
			debugPrimarySelectionResult = SelectionResult.None;
		}
		
		if (secondaryAction != null)
		{
			debugSecondarySelectionResult = secondaryAction.selectionResult;
		} else
		{
			debugSecondarySelectionResult = SelectionResult.None;
		}

		isBuildPlacementWaterAdjacent = false;
		// Water adjacency is tested at the action position for structures and along the rotated
		// footprint for buildings.
		if (primaryAction != null && primaryAction.HighlightWaterTiles())
		{
			if (primaryAction is CursorActionCreateStructure)
			{
				isBuildPlacementWaterAdjacent = BlockManager.Instance.IsWaterAdjacent(actionPosition);
			} 
			else if (primaryAction is CursorActionCreateBuilding)
			{
				CursorActionCreateBuilding buildingAction = (CursorActionCreateBuilding)primaryAction;
				isBuildPlacementWaterAdjacent = BlockManager.Instance.IsWaterAdjacent(actionPosition, buildingAction.buildingType, derivedPlacementDir);
			}
		}

	}
	
	/// <summary>
	/// True only when this cursor exists and the object is the EventSystem's current selection.
	/// </summary>
	public static bool IsCurrentlySelected(GameObject testObject)
	{
		EventSystem system = EventSystem.current;
		return null != instance && null != system && testObject == system.currentSelectedGameObject;
	}

	/// <summary>
	/// A secondary action flagged as targeting takes priority over the primary action.
	/// </summary>
	public CursorAction TargetingAction()
	{
		if (secondaryAction != null && secondaryAction.isTargetingAction)
		{
			return secondaryAction;
		}
		
		return primaryAction;
	}

	/// <summary>
	/// Tooltip priority: building titles for mana consumers and omni connectors, then logic link
	/// hints, then a visible entity alert under the Select tool.
	/// </summary>
	string HighlightTooltip()
	{
		if (cursorStructureType == StructureType.ManaConsumer)
        {
			Building building = BlockManager.HighestBuilding(highlightedActionPos);
			if (building != null)
			{
				return building.Title();
			}
		}
		
		if (cursorStructureType == StructureType.OmniConnector)
		{
			Building building = BlockManager.HighestBuilding(highlightedActionPos);
			if (building != null)
            {
				return building.Title();
			}
		}
		
		if (displayedPreviewType == PreviewType.RemoveLogicLink || displayedPreviewType == PreviewType.RemoveSensorOffset)
		{
			if (TargetingAction().invalidReason == InvalidReason.None)
			{
				return TextDisplay.Text("HighlightMessageRemoveLogicLink");
			}
		}
		else if (displayedPreviewType == PreviewType.AddLogicLink)
		{
			if (TargetingAction().invalidReason == InvalidReason.None)
			{
				LogicStructure logicSource = selectedWorldEntities.GetAnyLogicStructure();

				LogicStructure logicTarget = highlightedTarget.GetLogicStructure();
				LogicMessageType message = LogicStructure.DefaultLogicMessage(logicSource, logicTarget);

                // While an existing logic link is being modified the generic add-link text is
                // shown instead of a message name.
                if (selectionTool.logicLinkBeingModified != null)
                {
					return TextDisplay.Text("HighlightMessageAddLogicLink");
				}

				if (message != LogicMessageType.None)
				{
					return TextDisplay.LabelForLogicMessage(message);
				}

				return TextDisplay.Text("HighlightMessageAddLogicLink");
			}
		}

		if (cursorTool == CursorTool.Select)
		{
			WorldEntity entityHighlight = highlightedWorldEntities.SingleSelectedEntity();

			if (entityHighlight != null)
			{
				if (entityHighlight.entityAlert != null)
				{
					if (entityHighlight.entityAlert.gameObject.activeInHierarchy)
					{
						return entityHighlight.entityAlert.GetAlertTooltip();
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Real invalid reasons win over the action's own message; Ignore falls through to the action.
	/// </summary>
	string HighlightMessage()
    {
		if (primaryAction.invalidReason != InvalidReason.None && primaryAction.invalidReason != InvalidReason.Ignore)
        {
			return TextDisplay.LabelForInvalidReason(primaryAction.invalidReason);
		}
		return primaryAction.HighlightMessage();
	}
	
	/// <summary>
	/// The radius is saved and restored around the cycle so the tool size survives switching to an
	/// alternate action.
	/// </summary>
	public void AltCursor(bool reverse)
	{	
		int cachedRadius = cursorToolRadius;
		menu.buildActionPanel.CycleAltActions(reverse);
		cursorToolRadius = cachedRadius;
		SetHighlightStale();
	}

	public bool IsUsingPathPlannerArray()
    {
		CursorActionCreateStructure actionStructure = primaryAction as CursorActionCreateStructure;
		return actionStructure != null && actionStructure.isUsingPlannerArray;
	}

	public bool IsDraggingPathTool()
    {
		CursorActionCreateStructure actionStructure = primaryAction as CursorActionCreateStructure;
		return actionStructure != null && actionStructure.IsDragging();
	}
	
	public void RotateCursor(bool reverse = false)
	{
		primaryAction?.RotateCursor(reverse);
	}


	/// <summary>
	/// Actions without a position are refused with an error and never performed.
	/// </summary>
	public void PerformCursorAction(CursorAction action)
	{
		if (!action.hasActionPos)
		{
			UnityEngine.Debug.LogError("No action pos specified!");
			return;
		}
		action.Perform();

		SetHighlightStale();
		GameManager.Instance.isSaveFileStale = true;
		SetPreviewStale();
		Menu.Instance.OnMainInventoryChanged();
	}

	
	void FinalizeCursorAction()
	{
		SoundManager.PlayQueuedSound();
	}
	
	/// <summary>
	/// An empty position allows modification; any building or structure on the block blocks it.
	/// </summary>
	public static bool IsTerrainModificationAllowed(GridPos p, bool checkNeighbors = false)
	{
		Block testBlock = BlockManager.Instance.GetBlock(p);
		if (testBlock == null)
		{
			return true;
		}
		
		if (testBlock.building != null) { return false; }
		
		if (testBlock.structure != null) { return false; }
		
		return true;
	}
	
	/// <summary>
	/// True when any selected agent cannot walk the node, so the harvest needs a reachable
	/// replacement node.
	/// </summary>
	bool AnySelectedAgentNeedsHarvestReplace(NavData proposedNode)
    {
		if (proposedNode == null)
		{
			return false;
		}

		foreach (WorldEntity entity in selectedWorldEntities.worldEntities)
		{
			if (entity is ItemAgent)
			{
				ItemAgent agent = (ItemAgent)entity;
				if (!proposedNode.IsPotentiallyWalkable(agent.type))
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Reused search result list, presized to 50 entries.
	/// </summary>
	List<NavData> tempResourceNavList = new List<NavData>(50);

	/// <summary>
	/// Builds actualStartTarget and actualEndTarget for the current preview type; each branch
	/// returns after setting what that command needs.
	/// </summary>
	void CalcActualStartAndEnd()
	{
		if (displayedPreviewType == PreviewType.Harvest)
		{
			ItemType targetItemType;
			NavData overrideTargetNode;
			// When dragging a harvest, the resource comes from the start target; if an agent
			// cannot stand on it, a search from that agent's node picks the resource node reached
			// along the path.
			if (IsDraggingToTarget())
			{
				overrideTargetNode = behaviorStartTarget.TargetNode();
				targetItemType = overrideTargetNode.potentialResourceItem;

				if (AnySelectedAgentNeedsHarvestReplace(overrideTargetNode))
				{
					ItemAgent testAgent = selectedWorldEntities.GetAnyAgent();
					if (testAgent != null && testAgent.occupiedNode != null)
					{
						NavData overrideOriginNode = testAgent.occupiedNode;
						NavSearchConditionReachableHarvest condition = new NavSearchConditionReachableHarvest();
						condition.targetNode = overrideTargetNode;
						condition.harvestItemType = targetItemType;
						condition.agentWalkabilityFilter = selectedAgent.type;
						
						// The replacement is only taken when the path has more than one node and
						// contains a matching resource node.
						if (NavManager.Instance.NavPathWithCondition(overrideOriginNode, condition, null, tempResourceNavList) == PathErrorType.None && tempResourceNavList.Count > 1)
						{
							NavData newTarget = NavManager.TargetResourceNodeInPath(tempResourceNavList, targetItemType);
							if (newTarget != null)
							{
								overrideTargetNode = newTarget;
							}
						}
					}
				}
			} else
			{
				overrideTargetNode = highlightedTarget.TargetNode();
				// A null node yields no item here and is reported by the null check below.
				targetItemType = overrideTargetNode != null ? overrideTargetNode.potentialResourceItem : ItemType.None;
			}
			
			if (overrideTargetNode == null)
			{
				UnityEngine.Debug.LogError("Null path start node when trying to harvest");
				return;
			}

			actualStartTarget.nodeTarget = overrideTargetNode;
			
			// A harvest dragged onto another target also sets that target as the dropoff end.
			if (targetDragDirection == TargetDragDirection.TargetingOther)
			{
				actualEndTarget.LoadFromCursor(highlightedTarget);
				actualEndTarget.isSpecified = true;
			}
			
			actualStartTarget.specifiedItem = targetItemType;
			actualEndTarget.specifiedItem = targetItemType;
			return;
		}
		
		// A move goes from the first selected agent's node to the highlighted node.
		if (displayedPreviewType == PreviewType.Move)
		{
			ItemAgent hoverAgent = selectedWorldEntities.GetAnyAgent();
			if (hoverAgent != null)
			{
				actualStartTarget.nodeTarget = hoverAgent.occupiedNode;
			} 
			else 
			{
				actualStartTarget.nodeTarget = selectedAgent.occupiedNode;
			}

			actualEndTarget.nodeTarget = highlightedTarget.TargetNode();
			actualEndTarget.isSpecified = true;
			return;
		}

		// A dropoff only needs an end target taken from the highlight.
		if (displayedPreviewType == PreviewType.ItemDropoff)
		{
			if (selectedAgent == null)
			{
				UnityEngine.Debug.LogWarning("Had ItemDropoff specified with no selected agent!");
				return;
			}
			actualEndTarget.LoadFromCursor(highlightedTarget);
			actualEndTarget.isSpecified = true;
			return;
		}
		
		// When dragged from a start target to a different target, both ends are specified.
		if (behaviorStartTarget.isAssigned && !highlightedTarget.Matches(behaviorStartTarget))
		{
			actualStartTarget.LoadFromCursor(behaviorStartTarget);
			actualEndTarget.LoadFromCursor(highlightedTarget);

			actualStartTarget.isSpecified = true;
			actualEndTarget.isSpecified = true;
			return;
		}
		
		// Otherwise the highlight is the start and no end is set.
		actualStartTarget.LoadFromCursor(highlightedTarget);
		actualEndTarget.Clear();
		
		actualStartTarget.isSpecified = true;
		actualEndTarget.isSpecified = false;
	}
	
	/// <summary>
	/// Dropoffs take the end target's item; pickups and harvests prefer the start item and fall
	/// back to the end item, and None is never added.
	/// </summary>
	void CalcActualItemTransferList()
	{
		transferItemTypes.Clear();
		
		if (displayedPreviewType == PreviewType.ItemDropoff)
		{
			if (actualEndTarget.specifiedItem != ItemType.None)
			{
				GameUtility.AddToListExclusive(transferItemTypes, actualEndTarget.specifiedItem);
			}
		} else if (displayedPreviewType == PreviewType.Harvest || displayedPreviewType == PreviewType.ItemPickup)
		{
			if (actualStartTarget.specifiedItem != ItemType.None)
			{
				GameUtility.AddToListExclusive(transferItemTypes, actualStartTarget.specifiedItem);
			}
			else if (actualEndTarget.specifiedItem != ItemType.None)
			{
				if (transferItemTypes.Contains(actualEndTarget.specifiedItem) == false)
				{
					transferItemTypes.Add(actualEndTarget.specifiedItem);
				}
			}
		}
	}
	
	/// <summary>
	/// Camera look and pan modes suppress any preview.
	/// </summary>
	PreviewType CalcDerivedPreviewType()
	{
		if (userInput.isInCameraLookMode || userInput.isInCameraPanMode)
		{
			return PreviewType.None;
		}
		
		CursorAction action = TargetingAction();
		
		/// We no longer override preview type in handling paths, and rely on displayedPreviewType
		/// being updated per each position increment in the path
		///
		/// Preview type is POSITION SPECIFIC, not based on TOOL TYPE in general
		
		if (action != null)
		{
			return action.derivedPreviewType;
		}
		
		return PreviewType.None;
	}
	
	/// <summary>
	/// Highlighting the start target itself or its behavior target counts as targeting the origin;
	/// anything else is targeting another.
	/// </summary>
	TargetDragDirection CalcTargetDragDirection()
	{
		if (behaviorStartTarget.isAssigned)
		{
			if (highlightedTarget.Matches(behaviorStartTarget))
			{
				return TargetDragDirection.TargetingOrigin;
			}
			
			if (highlightedTarget.behaviorTarget != null && highlightedTarget.behaviorTarget == behaviorStartTarget.behaviorTarget)
			{
				return TargetDragDirection.TargetingOrigin;
			}
			return TargetDragDirection.TargetingOther;
		}
		return TargetDragDirection.None;
	}
	
	/// <summary>
	/// Ignore maps to no result, any other reason to Invalid, and None to Valid.
	/// </summary>
	void CalcSelectionResult(CursorAction action)
	{
		if (action == null)
		{
			return;
		}
		
		action.invalidReason = CalcValidityForHighlight(action);
		
		if (action.invalidReason == InvalidReason.Ignore)
		{
			action.selectionResult = SelectionResult.None;
			return;
		}
		
		if (action.invalidReason != InvalidReason.None)
		{
			action.selectionResult = SelectionResult.Invalid;
			return;
		}
		
		action.selectionResult = SelectionResult.Valid;
		
	}
	
	/// <summary>
	/// Outside path dragging the radius is clamped: 4 plus 1 gives 5, clamped back to 4.
	/// </summary>
	public void ModifyToolSize(int delta)
	{
		cursorToolRadius += delta;
		
		if (!IsDraggingPathTool())
		{
			cursorToolRadius = Mathf.Clamp(cursorToolRadius, 0, 4);
		}
		
		SetHighlightStale();
		SetPreviewStale();
		SetTileHighlightsStale();
	}
	
	/// <summary>
	/// Same four preview types as IsAssigningWorkerBehavior.
	/// </summary>
	public static bool IsCommand(PreviewType testPreviewType)
	{
		switch (testPreviewType)
		{
			case PreviewType.ItemDropoff:
			case PreviewType.ItemPickup:
			case PreviewType.Harvest:
			case PreviewType.Move:
				return true;
			default:
				return false;
		}
	}
	
	/// <summary>
	/// The order of checks sets which reason the player sees: Ignore cases first, then cost,
	/// support placement, the action's own checks, logic links, and per-agent commands.
	/// </summary>
	InvalidReason CalcValidityForHighlight(CursorAction action)
	{
		CursorTarget target = highlightedTarget;
		if (!target.isAssigned || action == null)
		{
			return InvalidReason.Ignore;
		}
		
		// With the path planner array in use the secondary action is ignored so it cannot compete
		// with the planner.
		if (action == secondaryAction && IsUsingPathPlannerArray())
        {
			return InvalidReason.Ignore;
		}
		
		/// If we have a menu target that is NOT an action icon,
		/// we don't want to apply our action. 
		/// Instead, we want to let the menu element get first crack at the action
		/// E.G. Radial build menu icons;
		/// 
		if (target.isMenuTarget && !target.isActionIconTarget)
		{
			return InvalidReason.Ignore;
		}
		
		if (action == secondaryAction && action.ShouldIgnore(target))
		{
			return InvalidReason.Ignore;
		}
		
		ItemList cost = action.totalBuildCost;
		
		if (!GameManager.CanPlayerAfford(cost))
		{
			// Population is reported first: a cost of 2 population with 9 of 10 used gives 11,
			// over the limit, so NotEnoughPopulation.
			int popSizeInCost = cost.Count(ItemType.UtilityPopulationSize);
			
			if (popSizeInCost > 0 && popSizeInCost + gm.populationCurrent > gm.populationMax)
			{
				return InvalidReason.NotEnoughPopulation;
			}
			
			if (!GameManager.CanPlayerAffordCurrencies(cost))
			{
				return InvalidReason.CanNotAffordCurrency;
			}
			
			return InvalidReason.CanNotAfford;
		}
		
		// Additional structures are re-evaluated first; any invalid one fails the whole action.
		action.CalcAdditionalStructureValidity();
		foreach (AdditionalStructure add in action.additionalStructures)
		{
			if (!add.isValid)
			{
				return InvalidReason.RequiredSupportsAreOccupied;
			}
		}

		InvalidReason specInvalid = action.CalcValidityForAction();
		if (specInvalid != InvalidReason.None)
		{
			return specInvalid;
		}
		
		// Sensor offset selection skips the checks after this point.
		if (action.derivedPreviewType == PreviewType.SelectSensorOffset)
		{
			return InvalidReason.None;
		}
		
		// Linking a logic structure to itself is ignored; other targets need a logic structure.
		if (action.derivedPreviewType == PreviewType.AddLogicLink || action.derivedPreviewType == PreviewType.RemoveLogicLink)
        {
            if (target.overlayStructure != null)
            {
				if (target.overlayStructure.logicStructure == selectedWorldEntities.GetAnyLogicStructure())
                {
					return InvalidReason.Ignore;
				}
			}
			
			if (target.GetLogicStructure() != null)
			{
				return InvalidReason.None;
			}
			return InvalidReason.RequiresTriggerTarget;
        }

		// One valid agent is enough; otherwise the first agent's reason is kept. Agents failing
		// with CanNotNavigate then AgentCanNotHarvest give CanNotNavigate.
		if (IsCommand(action.derivedPreviewType))
		{
			InvalidReason invalidReason = InvalidReason.None;
			foreach (WorldEntity entity in selectedWorldEntities.worldEntities)
			{
				ItemAgent agent = entity as ItemAgent;
				if (agent != null)
				{
					InvalidReason reason = AgentCommandInvalidReason(action.derivedPreviewType, agent, target);
					if (reason == InvalidReason.None)
					{
						invalidReason = InvalidReason.None;
						break;
					}
					if (invalidReason == InvalidReason.None)
					{
						invalidReason = reason;
					}
				}
			}
			if (invalidReason != InvalidReason.None)
			{
				return invalidReason;
			}
		}
		return InvalidReason.None;
	}
	
	/// <summary>
	/// A null agent is always valid.
	/// </summary>
	InvalidReason AgentCommandInvalidReason(PreviewType testPreviewType, ItemAgent agent, CursorTarget target)
	{
		if (agent == null)
		{
			return InvalidReason.None;
		}

		GridPos testPos = target.actionPosition;

		switch(testPreviewType)
		{
			case PreviewType.Move:
			{
				NavData node = NavManager.Instance.GetData(testPos);
				if (node == null)
				{
					return InvalidReason.CanNotNavigate;
				}
				
				if (!node.IsPotentiallyWalkable(agent.type))
				{
					return InvalidReason.CanNotNavigate;
				}
				break;
			}
				
			case PreviewType.Harvest:
			case PreviewType.ItemPickup:
			case PreviewType.ItemDropoff:
			{
				if (target.behaviorTarget != null)
				{
					/// If not dragging, we don't yet know the actual start target -- otherwise, we do and
					/// any agent-specific checks are performed in child validity logic
					if (targetDragDirection == TargetDragDirection.TargetingOther)
					{
						if (target.behaviorTarget.inventory.isOutputOnly)
						{
							return InvalidReason.CanNotTargetResource;
						}
					}
				}
				
				
				// Item commands on a structure need an auto-mover nav node; a chute must also
				// accept dropoffs and, when an item is specified, a rollable item.
				Structure actionStructure = target.GetActionStructure();
				
				if (actionStructure != null)
				{
					if (actionStructure is Chute)
					{
						Chute chute = (Chute)actionStructure;
						if (!chute.IsValidDropoff())
						{
							return InvalidReason.NoChuteDropoff;
						}

						ItemType targetItemType = actualStartTarget.specifiedItem;
						if (targetItemType != ItemType.None)
						{
							if (targetItemType.MatchesFilterCache(ItemType.FilterRollable) == false)
							{
								return InvalidReason.NotRollableItem;
							}
						}
					}
					
					if (actionStructure.cachedNavNode == null || !actionStructure.cachedNavNode.navPathType.IsAutoMoverNode())
					{
						return InvalidReason.TargetNotCompatibleWithAction;
					}
				}
				
				break;
			}
		}
		
		// Harvest also requires the agent to handle the item, and a water node blocks harvesting
		// unless the start target allows adjacent transfer.
		if (testPreviewType == PreviewType.Harvest)
		{
			
			if (!agent.CanHarvest(instance.actualStartTarget.specifiedItem))
			{
				return InvalidReason.AgentCanNotHarvest;
			}
			
			NavData node = target.TargetNode();
			if (node != null)
			{
				if (node.HasModifier((int)NavModifier.Water))
				{
					if (instance.actualStartTarget.behaviorTarget != null && !instance.actualStartTarget.behaviorTarget.isAdjacentTransferAllowed)
					{
						return InvalidReason.TargetBlockedByWater;
					}
				}
			}
		}
		
		return InvalidReason.None;
	}

	PointerEventData sharedPointerEventData;
	
	/// <summary>
	/// Returns the first of the EventSystem's sorted raycast results, which is the topmost UI
	/// object, or null.
	/// </summary>
	GameObject UIEntityAtCursor()
	{
		PointerEventData pointer = sharedPointerEventData;
		pointer.Reset();
		pointer.position = Input.mousePosition;
		
		if (null == raycastResultList)
		{
			raycastResultList = new List<RaycastResult>();
		}
		else
		{
			raycastResultList.Clear();
		}
		
		EventSystem.current.RaycastAll(pointer, raycastResultList);
		
		if (raycastResultList.Count > 0)
		{
			return raycastResultList[0].gameObject;
		}
		
		return null;
		
	}
	
	
	
	/// <summary>
	/// Builds the layer mask for world raycasts from the primary action; each AllowLayerRaycasts
	/// index sets the bit of the same number, so index 9 sets 0b10_0000_0000.
	/// </summary>
	void ConfigureSelectionMask()
	{
		if (Menu.Instance.IsInOverlayState())
		{
			// With an overlay shown only this single layer is hit, whatever the action allows.
			currentSelectionMask.value = 0b0000_1000_0000_0000;
			return;
		}

		currentSelectionMask = 0;
		
		if (primaryAction != null)
		{
			if (primaryAction.AllowLayerRaycasts(0))
			{
				currentSelectionMask.value |= 0b0000_0000_0000_0001; // Terrain
			}
			
			if (primaryAction.AllowLayerRaycasts(9))
			{
				currentSelectionMask.value |= 0b0000_0010_0000_0000; // Logic
			}
			
			if (primaryAction.AllowLayerRaycasts(8))
			{
				currentSelectionMask.value |= 0b0000_0001_0000_0000;// EntityCapsule
			}
			
			if (primaryAction.AllowLayerRaycasts(12))
			{
				currentSelectionMask |= 0b0001_0000_0000_0000; // NaturalResource
			}
			
			if (primaryAction.AllowLayerRaycasts(10))
			{
				currentSelectionMask |= 0b0000_0100_0000_0000; //WorldEntity
			}
			
			if (primaryAction.AllowLayerRaycasts(13))
			{
				currentSelectionMask |= 0b0010_0000_0000_0000;//Pipes
			}
		}
	}
	
	
	/// <summary>
	/// Resolves the controller cursor to an object: agents on the node or its sub nodes first, then
	/// a block entity, then terrain at ground level, else this object.
	/// </summary>
	GameObject WorldEntityAtControllerPos(out Vector3 hitPosition, out Vector3 hitNormal)
	{
		hitNormal = Vector3.up;

		// int.MinValue marks a column with no terrain, so there is nothing to hit.
		int cursorMinBlockY = TerrainManager.MinBlockYForGlobalCoord(controllerCursorGridPos.x, controllerCursorGridPos.z);
		if (cursorMinBlockY == int.MinValue)
		{
			hitPosition = Vector3.zero;
			return null;
		}

		// The offset is 0, so the Max below only lifts the cursor up to the column's lowest block.
		int offset = 0;
		
		/// Preprocess Y position first
		int cursorYWithOffsetApplied = Mathf.Max(cursorMinBlockY, controllerCursorGridPos.y + offset);
		GridPos offsetCheckPos = new GridPos(controllerCursorGridPos.x, cursorYWithOffsetApplied, controllerCursorGridPos.z);
		
		NavData node = NavManager.GetNode(offsetCheckPos);
		if (node != null)
		{
			if (node.occupyingAgent != null && node.occupyingAgent.IsPrimaryHighlightObject())
			{
				hitPosition = node.occupyingAgent.ArrowTargetPosition();
				return node.occupyingAgent.gameObject;
			}
			
			NavDataSubPath[] subPathNodes = node.SubNodes();
			if (subPathNodes != null)
			{
				foreach (NavDataSubPath subNode in subPathNodes)
				{
					if (subNode.occupyingAgent != null && subNode.occupyingAgent.IsPrimaryHighlightObject())
					{
						hitPosition = subNode.occupyingAgent.ArrowTargetPosition();
						return subNode.occupyingAgent.gameObject;
					}
				}
			}
		}
		
		Block block;
		if (BlockManager.TryGetBlock(offsetCheckPos, out block))
		{
			WorldEntity testEntity = block.AnyGameEntity();
			if (testEntity != null)
			{
				hitPosition = offsetCheckPos.WorldVector;

				// An entity without an entity component is stood in by this object, which
				// LoadCursorHitInfo handles with the controller grid height.
				if (null == testEntity.entityComponent)
                {
					return gameObject;
				}

				return testEntity.gameObject;
			}
		} 
		else if (offsetCheckPos.y == cursorMinBlockY)
		{
			// At ground level with no block, the terrain chunk is the hit when one exists.
			hitPosition = offsetCheckPos.WorldVectorPlus(0.25f);

			//Switch to terrain cursor when this position is actually on the terrain
			TerrainContainer containsControllerCursor = TerrainManager.ChunkAtWorldPos(controllerCursorGridPos);
			if (containsControllerCursor != null && null != containsControllerCursor.terrain)
			{
				return containsControllerCursor.terrain.gameObject;
			}
		}
		
		// This object is the fallback hit; LoadCursorHitInfo treats it as the controller cursor.
		hitPosition = controllerCursorGridPos.WorldVectorPlus(0.25f);
		return gameObject;
	}
	
	/// <summary>
	/// Raycasts from the screen position against the current selection mask
	/// </summary>
	/// <param name="screenPos">
	/// A <see cref="Vector3"/>
	/// </param>
	/// <param name="hitPosition">
	/// A <see cref="Vector3"/>
	/// </param>
	/// <param name="hitNormal">
	/// A <see cref="Vector3"/>
	/// </param>
	/// <returns>
	/// A <see cref="GameObject"/> that is null when we did not
	/// hit against an object
	/// </returns>
	GameObject WorldEntityAtScreenPosition(Vector3 screenPos, out Vector3 hitPosition, out Vector3 hitNormal)
	{
		hitPosition = Vector3.zero;
		hitNormal = Vector3.zero;

		Ray screenRay = CameraManager.Instance.gameCamera.ScreenPointToRay(screenPos);
		ConfigureSelectionMask();
		
		RaycastHit hitInfo;
		if (Physics.Raycast(screenRay, out hitInfo, Mathf.Infinity, currentSelectionMask))
		{
			hitNormal = hitInfo.normal;

			// Height is rounded to hundredths so float error does not tip the grid height: 1.00001
			// becomes 1.00, giving height 1 instead of 2.
			hitPosition = new Vector3(hitInfo.point.x, Mathf.Round(hitInfo.point.y * 100) / 100, hitInfo.point.z);

			// Hits on a child collider report the object with the rigidbody.
			if (null != hitInfo.collider.attachedRigidbody)
			{
				return hitInfo.collider.attachedRigidbody.gameObject;
			}
			
			return hitInfo.collider.gameObject;
		}			
			
		return null;
	}
	
	/// <summary>
	/// Full reset to the Select tool: selection, modal panels, selection tool state, menu focus and
	/// listeners, followed by a highlight refresh.
	/// </summary>
	public void RevertToSelect()
	{
		ClearSelection();
		Menu.Instance.HideAllModalPanels(false);
		AssignPrimaryActionFromObject(EntityId.FromCursorTool(CursorTool.Select));
		Menu.Instance.playerMessagePanel.ShowMessage(null);
		
		selectionTool.isDraggingRegion = false;
		selectionTool.isGroupBoundsActive = false;
		selectionTool.activeSelectionTool = CursorTool.Select;
		selectionTool.isBlockOrColumnMode = false;

		isNavigatingActionMenu = false;
		menuPanelWithFocus = null;

		SetSelectedMenuElement(null);
		userInput.ClearListeners();
		OnHighlightChanged();
		SetTileHighlightsStale();
	}

	/// <summary>
	/// Menu clicks only matter for action icons while agents are selected; single-click actions
	/// finish at once and drag actions queue the icon as a start target.
	/// </summary>
	void OnMenuActionDown(CursorAction action)
	{
		if (IsAgentSelected() && highlightedTarget.isActionIconTarget)
		{
			if (userInput.isShiftButtonDown || isAppendingToExistingCommands)
			{
				preserveCommandsOnBehaviorAssign = true;
			}

			// The release and selection of this click are both ignored so it does not act again in
			// the world.
			if (IsSingleClickAction(displayedPreviewType))
			{
				EndTargetAtCurrent();
				ignoreNextSelection = true;
				ignoreNextRelease = true;
				isOverMenus = false;
				ClearHighlight();
			}
			else if (targetDragDirection == TargetDragDirection.None || targetDragDirection == TargetDragDirection.TargetingOrigin)
			{
				if (primaryAction.invalidReason == InvalidReason.None)
				{
					QueueTargetFromHighlighted();
				}
			}
		}
	}

	/// <summary>
	/// Queues the highlight as a pending start target, promoted on action up by
	/// TryAssignFromQueuedTargeting.
	/// </summary>
	public void QueueTargetFromHighlighted()
	{
		queuedStartTarget.Clear();
		queuedStartTarget.CopyFrom(highlightedTarget);
		isListeningForTargetingActionUp = true;
	}

	public void TryAssignFromQueuedTargeting()
	{
		if (isListeningForTargetingActionUp)
		{
			isListeningForTargetingActionUp = false;
			SetBehaviorStartTarget(queuedStartTarget);
			assignEndTargetOnActionUp = true;
		}
	}

	/// <summary>
	/// For CanNotAfford, lists each cost item the player cannot cover on its own, such as "Not
	/// enough Wood, Stone", and bounces the status bar; other reasons except Ignore show their
	/// label.
	/// </summary>
	void OnInvalidActionDown(CursorAction action)
	{
		if (action.invalidReason == InvalidReason.CanNotAfford)
		{
			StringBuilder sb = new StringBuilder("Not enough ");
			
			ItemList buildCost = action.totalBuildCost;
			
			bool isEmpty = true;
			foreach (KeyValuePair<ItemType, int> kvp in buildCost.items)
			{
				if (!GameManager.CanPlayerAfford(new ItemCount(kvp.Key, kvp.Value)))
				{
					if (!isEmpty)
					{
						sb.Append(", ");
					}

					sb.Append(TextDisplay.LabelForItem(kvp.Key));
					isEmpty = false;
				}
			}

			Menu.ShowTimedMessage(sb.ToString());
			Menu.Instance.buildActionPanel.statusBarBounceEffect.Bounce();
			return;
		}
		
		if (action.invalidReason != InvalidReason.Ignore)
		{
			Menu.ShowTimedMessage(TextDisplay.LabelForInvalidReason(action.invalidReason));
		}
	}

    /// <summary>
    /// Set after commands so that Update skips a frame and LateUpdate records the ignore target.
    /// </summary>
    private bool ignoreNextSelection = false;
	/// <summary>
	/// Set when a menu action completes on press; the next release is then swallowed.
	/// </summary>
	private bool ignoreNextRelease = false;

    public static bool IgnoreEntityAlertRaycasts = false;

	/// <summary>
	/// Set by UpdateSelectionPlaneActiveState; OnHighlightChanged only moves the selection plane
	/// while it is true.
	/// </summary>
	public bool drawPipeGrid = false;
	
	/// <summary>
	/// The agent command types need a drag or second click; every other type completes on a single
	/// click.
	/// </summary>
	public static bool IsSingleClickAction(PreviewType type)
	{
		switch (type)
		{
			case PreviewType.Move:
			case PreviewType.Harvest:
			case PreviewType.ItemPickup:
			case PreviewType.ItemDropoff:
				return false;
		}

		return true;
	}
	
	public void OnPrimaryActionDown()
	{
		OnActionDown(primaryAction);
	}

	/// <summary>
	/// A valid secondary action other than Move clears input listeners first, and the removal tool
	/// starts at radius 0.
	/// </summary>
	public void OnSecondaryActionDown()
	{
		if (secondaryAction != null)
		{
			if (secondaryAction.selectionResult == SelectionResult.Valid)
			{
				if (secondaryAction.derivedPreviewType != PreviewType.None && secondaryAction.derivedPreviewType != PreviewType.Move)
				{
					userInput.ClearListeners();
				}
			}

			CursorActionTool cTool = secondaryAction as CursorActionTool;
			if (cTool != null)
			{
				if (cTool.cursorTool == CursorTool.RemoveBlockFilter)
				{
					cursorToolRadius = 0;
				}
			}

			OnActionDown(secondaryAction);
		}
	}

	public void ResetSpecifiedHeight()
	{
		cursorToolRadius = 0;
		userInput.isCursorHeightSpecified = false;
	}

	public void OnPrimaryActionRelease()
	{
		OnActionRelease(primaryAction);
	}
	
	public void OnSecondaryActionRelease()
	{
		OnActionRelease(secondaryAction);
	}
	
	/// <summary>
	/// Entry point for a button press; menus get their own handling and a null action is ignored.
	/// </summary>
	public void OnActionDown(CursorAction action)
	{
		if (action == null)
		{
			return;
		}

		mouseDownTarget = null;

		if (isOverMenus)
		{
			OnMenuActionDown(action);
			return;
		}
		
		// Any evaluated result makes the input swallow additional keys, except the primary Select
		// tool and a secondary press during a Move preview.
		bool ignores = action.selectionResult != SelectionResult.None;

		CursorActionTool cTool = action as CursorActionTool;
		if (cTool != null)
		{
			if (action == primaryAction && cTool.cursorTool == CursorTool.Select)
			{
				ignores = false;
			}
		}

		if (action == secondaryAction)
		{
			//Clicking secondary action tools shouldn't
			//send ignore target commands to primary
			if (displayedPreviewType == PreviewType.Move)
			{
				ignores = false;
				isListeningForTargetingActionUp = true;
			}
 		}

		
		if (ignores)
		{
			userInput.ignoreAdditionalKeys = true;
		}

		if (action.selectionResult != SelectionResult.None)
		{
			if (action.selectionResult == SelectionResult.Invalid)
			{
				OnInvalidActionDown(action);
				return;
			}
			
			// A valid press records the first block and waypoint that the restrict flags and
			// selection plane are measured from.
			firstBlockPosition = action.actionPos;
			lastWaypointPosition = action.actionPos;

			if (action.ShowsVerticalPlanner())
			{
				AssignVerticalPlannerLockedAxis();
			} else
			{
				ClearVerticalPlanner();
			}

			// The action runs its press logic after the planner axis is set, so it sees the locked
			// axis.
			action.OnActionDown();
			
			SetHighlightStale();

			FinalizeCursorAction();
			userInput.inputStateTrackerCancel.Reset();
		}
	}

	public void OnPrimaryActionHold()
	{
		OnActionHold(primaryAction);
	}
	
	public void OnSecondaryActionHold()
	{
		OnActionHold(secondaryAction);
	}
	
	/// <summary>
	/// Holding only repeats valid actions.
	/// </summary>
	public void OnActionHold(CursorAction action)
	{
		if (action == null)
		{
			return;
		}
		
		if (action.selectionResult != SelectionResult.Valid)
		{
			return;
		}
		
		action.OnActionHold();

		FinalizeCursorAction();
	}
	
	/// <summary>
	/// Release ends any targeting drag or queued target, then resets all per-press state even when
	/// the action was invalid.
	/// </summary>
	public void OnActionRelease(CursorAction action)
	{
		if (action == null)
		{
			return;
		}

		// Consumes a single swallowed release set by a completed menu action.
		if (ignoreNextRelease)
		{
			ignoreNextRelease = false;
			return;
		}

		action.OnActionRelease();
		
		if (primaryAction.invalidReason == InvalidReason.None)
		{
			if (targetDragDirection == TargetDragDirection.TargetingOther)
			{
				ConfirmTargetingAction(action);
			} else if (isListeningForTargetingActionUp)
			{
				isListeningForTargetingActionUp = false;

				// Moves, dropoffs and single-target assignment end at the current highlight; other
				// commands first load the highlight as the end target.
				if (isAssigningSingleTarget || displayedPreviewType == PreviewType.Move || displayedPreviewType == PreviewType.ItemDropoff)
				{
					EndTargetAtCurrent();
				}
				else 
				{
					actualEndTarget.LoadFromCursor(highlightedTarget);
					actualEndTarget.isSpecified = true;
					EndTargetAtCurrent();
				}
				
			}
		}

		SetHighlightStale();

		isListeningForTargetingActionUp = false;
		assignEndTargetOnActionUp = false;
		restrictSelectionAxis = false;
		restrictSelectionDepth = false;
		restrictSelectionStraightLine = false;
		removeResourceTool.Reset();
		removeBlockTool.Reset();
		ClearVerticalPlanner();
		if (action.ClearIgnoreOnRelease())
		{
			ignoreTarget.Clear();
		}
		
		mouseDownTarget = null;
		action.additionalStructures.Clear();
		SetPreviewStale();

		selectionTool.EndDragSelection();
		
		FinalizeCursorAction();
    }

	/// <summary>
	/// Confirms only when agents are selected, a preview exists, and the selection holds something
	/// besides the entity pressed on.
	/// </summary>
	void ConfirmTargetingAction(CursorAction action)
	{
		if (selectedWorldEntities.containsBehaviorAgent && action.derivedPreviewType != PreviewType.None)
		{
			if (action.isTargetingAction || behaviorStartTarget.isActionIconTarget || highlightedTarget.isActionIconTarget)
			{
				if (selectedWorldEntities.IncludesEntityOtherThan(mouseDownTarget))
				{
					EndTargetAtCurrent();
				}
			}
		}
	}
	
	/// <summary>
	/// Deletes deletable selected entities under the Select or Move tools; undeletable ones are
	/// skipped, and a base only shows a message.
	/// </summary>
	public void OnDeletePressed()
	{
        if (cursorTool == CursorTool.Select || cursorTool == CursorTool.SelectBlock || cursorTool == CursorTool.SelectColumn || cursorTool == CursorTool.Move)
        {
            if (IsSelectionDeletable())
            {
                foreach (WorldEntity e in selectedWorldEntities.worldEntities)
                {
                    if (!e.IsDeletable())
                    {
						Building asBuilding = e as Building;
						if (asBuilding != null)
                        {
							if (asBuilding.type == BuildingType.Base)
                            {
								Menu.ShowTimedMessage(TextDisplay.Text("MessageCantDeleteBase"));
							}
						}
						continue;
                    }

                    e.DeleteFromCursor();
                }

				SoundManager.PlayQueuedSound();

				// Block metadata changes from the deletions are processed once after the loop.
				BlockManager.Instance.ProcessMetadataQueue();

				if (cursorTool == CursorTool.Move)
				{
					moveTool.ResetMoveAction();
				}
				ClearSelection();
				SetHighlightStale();
            }
        }
		// Post-deletion processing runs on every call, even when nothing was deleted.
		GameManager.Instance.PostProcessDeletion();
	}

	/// <summary>
	/// Escape closes the first thing it can, in order: filter panel, worker overview, top modal,
	/// then the current action.
	/// </summary>
	public bool Escape()
	{
		menu.HideTooltip();

		if (menu.itemFilterPanel.TryHide())
        {
			return true;
        }

		if (menu.workerOverviewPanel.TryHide())
        {
			return true;
        }

		if (menu.DismissTopModal(true))
		{
			selectionTool.selectedLogicTarget = null;
			return true;
		}

		return CancelCurrentAction();
	}
	
	public bool CancelCurrentAction()
	{
		if (primaryAction != null)
		{
			bool val = primaryAction.Escape();
			primaryAction.additionalStructures.Clear();
			SetPreviewStale();
			return val;
		}
		return false;
	}

	public bool IsSelectionDeletable()
	{
		foreach (WorldEntity entity in selectedWorldEntities.worldEntities)
		{
			if (entity.IsDeletable())
			{
				return true;
			}
		}

		return false;
	}
	public bool IsSelectionRotateable()
	{
		foreach (WorldEntity entity in selectedWorldEntities.worldEntities)
		{
			if (entity.IsRotatable()) {return true;}
		}

		return false;
	}
	
	public bool AllowCameraDrag()
    {
		return true;
	}
	
	/// <summary>
	/// We always un-check build with another action because
	/// it is too easy to have a checked build mode when you 
	/// do not intend to and lose confidence in your selection state
	/// </summary>
	public void TestBuildCursorCancel()
	{
		// Unless the build-multiple preference is on or Shift is held, placing one build returns
		// the build panel to Select.
		if (!Preferences.GetBoolValue("PrefInterfaceKeyBuildMultiple"))
		{
			if (!userInput.isShiftButtonDown)
			{
				menu.buildActionPanel.OnSelectPressed();
			}
		}
	}
	
	public void ApplyDir(int appliedDir)
	{
		cursorDir = appliedDir;
		derivedPlacementDir = appliedDir;
	}
	
	/// <summary>
	/// Copies the selection into a group placement action; the clipboard mask starts with every bit
	/// set and flag index 2 is passed as false before loading.
	/// </summary>
	public void PerformCopySelection()
	{
		CursorActionPlaceGroup groupAction = new CursorActionPlaceGroup();
		
		GridPos basePos = selectedWorldEntities.GetBase();
		int layersToInclude = int.MaxValue;
		GameUtility.SetShiftedFlag(ref layersToInclude, 2, false);
		groupAction.entityClipboard.LoadFromTargets(selectedWorldEntities, basePos, layersToInclude);
		BlockValidator.InitIgnored();
		AssignPrimary(groupAction);
	}

	public void CheckCompatibilityWithLayer(StructureOverlayLayer layer)
	{
		if (cursorStructureType != StructureType.None)
		{
			StructureOverlayLayer structLayer = Structure.OverlayLayerForStructure(cursorStructureType);

			if (structLayer == StructureOverlayLayer.Terrain || structLayer == StructureOverlayLayer.None)
			{
				if (layer != StructureOverlayLayer.Grid && layer != StructureOverlayLayer.None && layer != StructureOverlayLayer.Terrain)
				{
					RevertToSelect();
				}
			} 
			else 
			{
				if (structLayer != layer)
				{
					RevertToSelect();
				}
			}
		}

		if (cursorFarmingAction != FarmingAction.None)
		{
			if (FarmingActionTool.GetFarmingCategory(cursorFarmingAction) == FarmingCategory.Prospecting)
			{
				if (layer != StructureOverlayLayer.Mining)
				{
					RevertToSelect();
				}
			}
			else
			{
				RevertToSelect();
			}

			return;
		}
		else if (cursorBuildingType != BuildingType.None || cursorTool != CursorTool.None || cursorPlaceAdminResourceType != ItemType.None || cursorPlaceWorkerType != ItemType.None)
		{
			RevertToSelect();
		}
	}

	/// <summary>
	/// Assigns only available entities; locked ones show a message, and anything else falls back to
	/// Select.
	/// </summary>
	public void TrySetCursor(EntityId entityId)
	{
		if (entityId.type != EntityType.None)
		{
			BuildObjectAvailability availability = UnlockManager.GetAvailability(entityId);

			if (availability == BuildObjectAvailability.Available)
			{
				AssignPrimaryActionFromObject(entityId);
				return;
			} 
			else if (availability == BuildObjectAvailability.LockedByRequirements)
			{
				Menu.ShowTimedMessage(TextDisplay.Text("MessageNotUnlockedYet"));
			}
		}

		RevertToSelect();
	}

	public void StoreBuildType()
	{
		toggleBuildType = primaryAction.Value();
	}

	/// <summary>
	/// Returns to the stored build type when one was saved by StoreBuildType, otherwise to Select.
	/// </summary>
	public void ToggleBackToBuildType()
	{
		if (toggleBuildType.type != EntityType.None)
		{
			AssignPrimaryActionFromObject(toggleBuildType);
		} else
		{
			RevertToSelect();

		}
	}

    /// <summary>
    /// Applies at most one upgrade per selected building, taking the first available recipe it can
    /// afford.
    /// </summary>
    public void TryUpgradeCurrent()
    {
        foreach (WorldEntity entity in selectedWorldEntities.worldEntities)
	    {
	        Building b = entity as Building;
	        if (null != b)
	        {
	            foreach (RecipeType potentialUpgradeRecipeType in Crafting.PotentialRecipeTypesForBuilding(b.type))
	            {
					if (Research.IsRecipeAvailableForBuilding(potentialUpgradeRecipeType, b) == BuildObjectAvailability.Available)
					{
						Recipe r = Crafting.GetRecipe(potentialUpgradeRecipeType);
						if (r.category == RecipeCategory.Upgrade)
						{
							List<ItemList> upgradeList;
							if (Crafting.upgradeLevels.TryGetValue(potentialUpgradeRecipeType, out upgradeList))
							{
								// The building's current level indexes the cost list; buildings
								// past the last level skip that recipe.
								int recipeIndex = b.LevelOfUpgrade(potentialUpgradeRecipeType);
							    
								if (recipeIndex >= upgradeList.Count)
								{
									continue;
								}

								// The cost is copied into a fresh list before the check and
								// subtraction.
								ItemList prospectiveCost = upgradeList[recipeIndex];
								ItemList items = GameUtility.GetFreshItemList();
								items.AddList(prospectiveCost);
								if (!GameManager.CanPlayerAfford(items))
								{
									continue;
								}
									
								GameManager.Instance.SubtractFromShared(items);
								b.OnCrafted(RecipeInstance.Create(r, 0f));
									
								GameManager.Instance.RecalcSharedInventory();

								// Recipes without level costs are paid from their inputs instead.
								break;
							} else if (GameManager.CanPlayerAfford(r.inputs))
							{
								GameManager.Instance.SubtractFromShared(r.inputs);
								b.OnCrafted(RecipeInstance.Create(r,0f));
								break;
							}
						}
					}
	            }
	            
	            menu.TestForStateDisplayChange(b);
	            menu.actionButtonPanel.TestForDisplayRebuild(b);
				menu.TestMenuPanels();
	        }
	    }
    }

	public void TryActivateCurrent()
	{
		if (highlightedTarget.overlayStructure != null)
		{
			if (highlightedTarget.overlayStructure.logicStructure != null)
			{
				highlightedTarget.overlayStructure.logicStructure.ManuallyActivate();
			}
		}
	}
	
	/// <summary>
	/// Uses the highlighted conveyor, or else the agent on the highlighted node.
	/// </summary>
	public bool TryGetHighlightedTrainAttachPoint(out ItemConveyor trainEnd)
	{
		if (highlightedTarget.conveyor != null)
		{
			return TryGetHighlightedTrainAttachPoint(highlightedTarget.conveyor, out trainEnd);
		} 
		else if (NavManager.Instance.GetData(highlightedActionPos)?.occupyingAgent != null)
		{
			return TryGetHighlightedTrainAttachPoint(NavManager.Instance.GetData(highlightedActionPos).occupyingAgent, out trainEnd);
		}
		trainEnd = null;
		return false;
	}

	/// <summary>
	/// Returns the last conveyor of the chain to attach to; any parent in the move clipboard blocks
	/// it.
	/// </summary>
	public bool TryGetHighlightedTrainAttachPoint(ItemConveyor testConveyor, out ItemConveyor trainEnd)
	{
		trainEnd = testConveyor;

		if (!trainEnd.CanAttachChildConveyor())
		{
			return false;
		}
		
		if (cursorTool == CursorTool.Move && moveTool.entityClipboard.ContainsEntity(testConveyor))
		{
			return false;
		}
		
		for (ItemConveyor parent = testConveyor.parentMover; parent != null; parent = parent.parentMover)
		{
			if (moveTool.entityClipboard.ContainsEntity(parent))
			{
				return false;
			}
		}
		
		/// Walk to the last piece of the current conveyor toolchain
		while (trainEnd.childMover != null)
		{
			// Walking down stops before a clipboard conveyor, so trainEnd becomes the link just
			// above it.
			if (moveTool.entityClipboard.ContainsEntity(trainEnd.childMover))
			{
				return true;
			}
			trainEnd = trainEnd.childMover;
		}
		
		return true;
	}
	
	public void OnItemAgentMoved(GridPos prev, GridPos next)
	{
	}
	
	/// <summary>
	/// Only starts when no menu element is hovered, and it clears the preview and pending
	/// targeting.
	/// </summary>
	public void TryActivateCameraLook()
	{
		if (null == highlightedMenuElement)
		{
			userInput.isInCameraLookMode = true;
			SetHighlightStale();
			
			userInput.mouseDelta = Vector2.zero;
			
			displayedPreviewType = PreviewType.None;
			Menu.Instance.cursorDisplay.UpdateCursorIcons();
			
			isListeningForTargetingActionUp = false;
			
			cursorPreview.SetMovePreview(false);
			
			TutorialManager.TryMoveCamera();
		} 
	}

	public void TryActivateCameraPan()
	{
		if (null == highlightedMenuElement)
		{
			userInput.isInCameraPanMode = true;
			SetHighlightStale();
			
			userInput.mouseDelta = Vector2.zero;
		} 
	}
	
	/// <summary>
	/// False when no action is assigned or its value has no type.
	/// </summary>
	public bool IsAssignedToObject(EntityId entity)
	{
		if (_primaryAction == null)
		{
			return false;
		}
			
		EntityId id = _primaryAction.Value();
			
		if (id.type == EntityType.None)
		{
			return false;
		}
			
		return id.Equals(entity);
	}
	
	public WorldEntity HighlightedEntity()
	{
		if (highlightedTarget.IsTargetingPrimaryHighlightObject())
		{
			return highlightedTarget.PrimaryTargetObject();
		}
		return null;
	}
	
	/// <summary>
	/// Prefers the selection's primary entity, then the highlighted primary object.
	/// </summary>
	public WorldEntity PrimaryEntity()
	{
		WorldEntity result;
		
		if (selectedWorldEntities.TryGetPrimaryEntity(out result))
		{
			return result;
		}
		
		if (highlightedTarget.IsTargetingPrimaryHighlightObject())
		{
			return highlightedTarget.PrimaryTargetObject();
		}
		
		return null;
	}
	
	
	/// <summary>
	/// For player actions, each mode reports whether its tool or panel is active; other ids match
	/// the cursor's structure, tool, terrain paint or access type.
	/// </summary>
	public bool IsActiveOnCursor(EntityId id)
	{
		StructureOverlayLayer layer = Menu.Instance.OverlayState();
		
		PlayerActionMode mode;
		if (id.TryAsPlayerAction(out mode))
		{
			if (mode == PlayerActionMode.ToggleGridView)
			{
				return layer != StructureOverlayLayer.None;
			}

			if (mode == PlayerActionMode.Select)
			{
				return cursorTool == CursorTool.Select && !menu.IsShowingModalMenu();
			}

			if (mode == PlayerActionMode.BlockSelect)
            {
				return cursorTool == CursorTool.SelectBlock && !menu.IsShowingModalMenu();
			}

			if (mode == PlayerActionMode.ColumnSelect)
            {
				return cursorTool == CursorTool.SelectColumn && !menu.IsShowingModalMenu();
			}

			if (mode == PlayerActionMode.Remove)
			{
				return cursorTool == CursorTool.RemoveBlockFilter;
			}
			
			if (mode == PlayerActionMode.RemoveResource)
			{
				return cursorTool == CursorTool.RemoveResource;
			}

			if (mode == PlayerActionMode.Move)
			{
				return cursorTool == CursorTool.Move;
			}

			if (mode == PlayerActionMode.Build)
			{
				return menu.buildMenu.IsVisible() && !(menu.buildMenu.currentDisplayedCategory == BuildCategoryType.Tools);
			}

			if (mode == PlayerActionMode.Research)
			{
				return menu.researchPanel.IsVisible();
			}
			
			if (mode == PlayerActionMode.QuickBuild)
			{
				return menu.quickBuildPanel.IsVisible();
			}

			if (mode == PlayerActionMode.Tools)
			{
				return menu.buildMenu.IsVisible() && menu.buildMenu.currentDisplayedCategory == BuildCategoryType.Tools;
			}

			if (mode == PlayerActionMode.Production)
			{
				return menu.productionChartPanel.IsVisible();
			}

			if (mode == PlayerActionMode.Economy)
			{
				return menu.economyPanel.IsVisible();
			}
			
			if (mode == PlayerActionMode.Status)
			{
				return menu.gameStatusPanel.IsVisible();
			}
            
            if (mode == PlayerActionMode.WorldData)
            {
                return menu.dataOverlayPanel.IsVisible();
            }

			if (mode == PlayerActionMode.GoodsSupply)
			{
				return menu.goodsSupplyPanel.IsVisible();
			}

			if (mode == PlayerActionMode.Workers)
			{
				return menu.workerOverviewPanel.IsVisible();
			}

			if (mode == PlayerActionMode.Inventory)
			{
				return menu.playerInventoryPanel.IsVisible();
			}

			if (mode == PlayerActionMode.Pause)
			{
				return false;
			}
			
			if (mode == PlayerActionMode.Unpause)
			{
				return false;
			}
			
			if (mode == PlayerActionMode.VictoryConditions)
			{
				return menu.victoryConditionsPanel.IsVisible();
			}

			if (mode == PlayerActionMode.SetAxisXY)
			{
				return primaryAction.AllowsAxisSelection() && verticalSelectionPlane == StructureDragDirection.Z;
			}	
			
			if (mode == PlayerActionMode.SetAxisXZ)
			{
				return primaryAction.AllowsAxisSelection() && verticalSelectionPlane == StructureDragDirection.Y;
			}
			
			if (mode == PlayerActionMode.SetAxisYZ)
			{
				return primaryAction.AllowsAxisSelection() && verticalSelectionPlane == StructureDragDirection.X;
			}

            // Overlay layer modes are active when their configured layer is shown.
            foreach (OverlayLayerConfig layerConfig in Data.Instance.visibleOverlayLayers)
            {
                if (mode == layerConfig.actionMode)
                {
					return layer == layerConfig.layer;
				}
			}

			if (mode == PlayerActionMode.ViewGrid)
			{
				return layer == StructureOverlayLayer.Grid;
			}
			
			if (mode == PlayerActionMode.Pause)
			{
				return TimeManager.isPaused;
			}
			
			if (mode == PlayerActionMode.Menu)
			{
				return menu.IsGameMenuVisible();
			}
		} 
		else 
		{
			StructureType type;
			if (id.TryAsStructure(out type))
			{
				return cursorStructureType == type;
			}

			CursorTool tool;
			if (id.TryAsCursorTool(out tool))
			{
				return cursorTool == tool;
			}

			TerrainType terrainType;
			if (id.TryAsTerrain(out terrainType))
			{
				return cursorTool == CursorTool.PaintTerrain && paintTextureTool.textureType == terrainType;
			}

			AccessType accessType;
			if (id.TryAsAccessType(out accessType))
			{
				return cursorActionCreateStructure.accessType == accessType && (cursorStructureType.IsPipeConnector() || cursorStructureType.IsRailStop());				
			}
		}
		return false;
	}

	/// <summary>
	/// True when the squared distance to a base is under (upgrades + 1) * 100: with no upgrades,
	/// within 10 world units.
	/// </summary>
	public bool IsNearTown()
    {

		Vector3 testWorldPos = highlightedActionPos.WorldVector;
		
        foreach (Base t in BuildingManager.Instance.cachedBases)
        {
			Vector3 origin = t.block.Position.WorldVector;

			if (Vector3.SqrMagnitude(testWorldPos - origin) < (t.primaryUpgradeCount + 1) * 100f)
            {
				return true;
            }
        }

		return false;
    }

	/// <summary>
	/// True below zero height, or when any column in the 11 by 11 area around the position has its
	/// lowest block below zero.
	/// </summary>
	public bool IsNearWater()
	{
		if (highlightedActionPos.y < 0)
		{
			return true;
		}

		for (int xOff = -5; xOff <= 5; xOff++)
        {
			for (int zOff = -5; zOff <= 5; zOff++)
            {
				int testX = highlightedActionPos.x + xOff;
				int testZ = highlightedActionPos.z + zOff;

				if (TerrainManager.MinBlockYForGlobalCoord(testX, testZ) < 0)
                {
					return true;
                }
			}
        }
		return false;
	}
	
	
	public void TryNavigateConfirm()
	{
		if (null != selectedMenuElement)
		{
			ExecuteEvents.Execute<ISubmitHandler>(selectedMenuElement, currentEventData, ExecuteEvents.submitHandler);
		}
	}

	public void NavigateConfirm()
	{
		if (null != selectedMenuElement)
		{
			ExecuteEvents.Execute<ISubmitHandler>(selectedMenuElement, currentEventData, ExecuteEvents.submitHandler);
		}
	}
	
	/// <summary>
	/// Back goes to the selected element's cancel handler, then to the focused panel, and finally
	/// to Escape.
	/// </summary>
	public void TryNavigateBack()
	{
		if (null != selectedMenuElement)
		{
			ExecuteEvents.ExecuteHierarchy(selectedMenuElement, null, ExecuteEvents.cancelHandler);
		}
		else if (null != menuPanelWithFocus)
		{
			menuPanelWithFocus.NavigateBack();
		}
		else
		{
			Escape();
		}
	}
	
	/// <summary>
	/// Direction 8 grows the radius and 9 shrinks it; other directions leave it as it is.
	/// </summary>
	void AdjustCursorOffsetFromDir(int dir)
	{
		if (dir == 8)
		{
			cursorToolRadius++;
		} else if (dir == 9)
		{
			cursorToolRadius--;
		}
	}
	
	/// <summary>
	/// Moving the grid cursor switches to block cursor mode, with the cursor no longer driven by
	/// the camera.
	/// </summary>
	void ModifySpecifiedCursorGridPosition(int dir)
	{
		userInput.isInGridNavigationMode = true;
		userInput.worldCursorMode = WorldCursorMode.BlockCursorSelect;
		TestSelectionGridColliderState();
		userInput.isCameraControllingWorldCursor = false;
		controllerCursorGridPos = controllerCursorGridPos.Offset(dir);
	}

    public void NavigateWorld(int dir)
	{
		if (dir == -1 || primaryAction == null)
		{
			return;
		}
		
		// Directions below 4 are rotated by the camera's quarter turns so that a push moves the
		// cursor the same way on screen; a camera rotation of 180 gives 2 steps.
		if (dir < 4)
		{
			int ninetyRotationStep = Mathf.RoundToInt(CameraManager.Instance.cameraRotationHorizontal / 90);
			dir = GridData.Rotate(dir, ninetyRotationStep);

			ModifySpecifiedCursorGridPosition(dir);
		} 
		else 
		{
			if (menu.OverlayState() != StructureOverlayLayer.None)
			{
				return;
			}

			if (userInput.worldCursorMode == WorldCursorMode.FreeSelection)
			{
				if (cursorTool == CursorTool.Select)
				{
					ModifySpecifiedCursorGridPosition(dir);
				} else 
				{
					AdjustCursorOffsetFromDir(dir);
				}
			} else if (cursorTool == CursorTool.Select || primaryAction.ShowsSelectionGrid())
			{
				ModifySpecifiedCursorGridPosition(dir);
				userInput.isCursorHeightSpecified = true;
			} else 
			{
				AdjustCursorOffsetFromDir(dir);
			}
		}
		
		// The cursor is lifted to the column's lowest block when below it.
		int minBlockY = TerrainManager.MinBlockYForGlobalCoord(controllerCursorGridPos.x, controllerCursorGridPos.z);
		if (controllerCursorGridPos.y < minBlockY)
		{
			controllerCursorGridPos = controllerCursorGridPos.WithGridHeight(minBlockY);
		}
		
		CalcCursorScreenPosFromWorldCursor();
		
		debugControllerCursorGridPos = new Vector3(controllerCursorGridPos.x, controllerCursorGridPos.y, controllerCursorGridPos.z);
		forceHighlightRefresh = true;
	}
	
	public void CalcCursorScreenPosFromWorldCursor()
	{
		cameraAnchorPoint = controllerCursorGridPos.WorldVectorPlus(0.25f);
	}
	
	/// <summary>
	/// An element's move delegate takes priority, then the focused panel, then EventSystem
	/// navigation.
	/// </summary>
	public void TryNavigate(MoveDirection dir)
	{
		InteractiveMenuElement elem;
		if (null != selectedMenuElement && selectedMenuElement.TryGetComponent(out elem))
		{
			if (null != elem.onMoveDelegate)
			{
				elem.onMoveDelegate(dir);
				return;
			}
		}
		if (null != menuPanelWithFocus)
		{
			menuPanelWithFocus.Navigate(dir);
		} 
		else
		{
			NavigateCursor(dir);
		}
	}
	
	public void NavigateToObject(AxisEventData navEventData, GameObject sel)
	{
		if (sel != null && sel.activeInHierarchy)
		{
			navEventData.selectedObject = sel.gameObject;
		}
	}
	
	/// <summary>
	/// After a move, entering a new panel that wants selection selects its default button instead.
	/// </summary>
	public void NavigateCursor(MoveDirection dir)
	{
		if (null != selectedMenuElement)
		{
			AxisEventData navEventData = currentAxisData;
			navEventData.moveDir = dir;

			GameObject origin = selectedMenuElement;
			navEventData.selectedObject = origin;
			MenuPanel cachedPanel = menuPanelWithFocus;

			if (ExecuteEvents.Execute(navEventData.selectedObject, navEventData, ExecuteEvents.moveHandler))
			{
				if (null != navEventData.selectedObject)
				{
					MenuPanel nextMenuPanel = navEventData.selectedObject.GetComponentInParent<MenuPanel>();

					if (cachedPanel != nextMenuPanel && null != nextMenuPanel && nextMenuPanel.SelectPanelOnNavigateInto())
					{
						nextMenuPanel.SelectDefaultButtonFallback();
						return;
					}
				}
				OnSelectedMenuElement(navEventData.selectedObject);
			}
		}
	}

	public void SetFocusedMenuPanel(MenuPanel p)
    {
		menuPanelWithFocus = p;
    }

    /// <summary>
    /// Under directional navigation, whether something is selected decides isOverMenus; a selection
    /// also updates panel focus and its last selectable.
    /// </summary>
    public void OnSelectedMenuElement(GameObject nextElement)
    {
		if (userInput.menuNavigationMode == MenuNavigationMode.DirectionalNavigation)
		{
			isOverMenus = null != nextElement;
		}

		if (null != nextElement)
        { 
            SetFocusedMenuPanel(nextElement.GetComponentInParent<MenuPanel>());

			if (userInput.menuNavigationMode == MenuNavigationMode.DirectionalNavigation)
			{
				if (null != menuPanelWithFocus)
				{
					menuPanelWithFocus.TrySetLastSelectable(nextElement);
				}
			}
		}
		SetHighlightStale();
	}

	public void SetSelectedMenuBehaviour(MonoBehaviour mono)
	{
		if (null == mono)
		{
			SetSelectedMenuElement(null);
			return;
		}
		SetSelectedMenuElement(mono.gameObject);
	}

	/// <summary>
	/// Goes through the EventSystem and then updates cursor focus state.
	/// </summary>
	public void SetSelectedMenuElement(GameObject nextElement)
	{
		EventSystem.current.SetSelectedGameObject(nextElement);
		OnSelectedMenuElement(nextElement);
	}
	
	public bool ShouldJumpToTextField()
	{
		if (userInput.menuNavigationMode == MenuNavigationMode.DirectionalNavigation)
		{
			return false;
		}
		return Platform.Instance.IsInKeyboardMode();
	}

	public BaseEventData GetCurrentEventData()
	{
		return currentEventData;
	}
	
	
	/// <summary>
	/// Only interactive menu elements that accept cursor navigation can take secondary clicks.
	/// </summary>
	public static bool AcceptsSecondaryClick(Selectable s)
	{
		if (!NavigationUtility.AcceptsCursorNavigation(s))
		{
			return false;
		}

		InteractiveMenuElement iElem = s as InteractiveMenuElement;
		if (iElem != null)
		{
			return iElem.AcceptsSecondaryClick();
		}

		return false;
	}

	/// <summary>
	/// Picks the entity to copy: single highlighted entity, then path structure, then structure.
	/// </summary>
	public WorldEntity EntityToPipette()
	{
		WorldEntity selectedEntity = highlightedWorldEntities.SingleSelectedEntity();
		
		if (selectedEntity != null)
		{
			return selectedEntity;
		}
		
		if (highlightedTarget.pathStructure as PipePath != null)
		{
			return highlightedTarget.pathStructure;
		} 
		
		if (highlightedTarget.pathStructure != null)
		{
			return highlightedTarget.pathStructure;
		}

		if (highlightedTarget.structure != null)
		{
			Structure hAny = highlightedTarget.structure;

			/// When pipetting something that goes up a full block, prefer
			/// to pipette the conveyor at the first block up
			/// 
			/// using full block because that's the check to create two-block tall relative models
			Block nextUp;
			// For full-height structures hit with direction 8, an empty block above holding only a
			// path structure yields that path structure.
			if (Structure.FillStateForStructure(hAny.type) == GroundFillState.Full && cursorHitDir == 8)
			{
				if (BlockManager.TryGetBlock(hAny.block.Position.Up, out nextUp ))
				{
					if (nextUp.structure == null && nextUp.pathStructure != null)
                    {
						return nextUp.pathStructure;
					}
				}
			}

			return hAny;
		}
		
		return null;
	}
	
	/// <summary>
	/// True when dragging from a start target and the building is not that start.
	/// </summary>
	public bool IsEndTarget(Building testBuilding)
	{
		return behaviorStartTarget.isAssigned && behaviorStartTarget.building != testBuilding;
	}

	/// <summary>
	/// Only block cursor mode restores the saved position; an unreadable position hands control to
	/// the camera.
	/// </summary>
	public void RestoreCursorState(GameSaveFileJson saveFile)
    {
		if (userInput.worldCursorMode == WorldCursorMode.BlockCursorSelect)
        {
			if (GridPos.TryReadPosition(saveFile.controllerCursorGridPosString, out controllerCursorGridPos))
			{
				CalcCursorScreenPosFromWorldCursor();
			} 
			else 
			{
				userInput.isCameraControllingWorldCursor = true;
			}
		}
	}

	/// <summary>
	/// Saves the controller grid position as a string for RestoreCursorState.
	/// </summary>
	public void SaveCursorState(GameSaveFileJson targetFile)
    {
		targetFile.controllerCursorGridPosString = GridPos.Write(controllerCursorGridPos);
	}
}
