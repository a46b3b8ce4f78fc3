/*
 * Turns raw keyboard, mouse and gamepad state into game actions, once per call to UpdateInput,
 * which drives everything else here. Two GameActionSet instances are read side by side, one built
 * with controller bindings. Whichever set reported input most recently becomes activeActionSet,
 * and that choice sets isUsingController, menuNavigationMode and worldCursorMode. Each tick runs
 * in a fixed order: camera inputs are cleared, then mouse delta and device selection are updated,
 * then CheckKeyPresses dispatches by binding capture, text input and GameManager game state, and
 * CheckKeyReleases closes out held actions. Results go to the CustomCursor and Menu singletons and
 * into public camera fields such as cameraMoveInput, cameraPanDelta, the rotation values and
 * zoomInput. The static DidEnterTextInput and DidExitTextInput flags are consumed during
 * UpdateInput.
 */
using System;
using UnityEngine;
using InControl;
using UnityEngine.EventSystems;
using TMPro;

public class UserInput : MonoBehaviour
{
    /// <summary>
    /// Callback type stored by ListenForRemap; the stored instance runs both when a binding is
    /// captured (OnBindingFound) and when capture is cancelled (CancelListen).
    /// </summary>
    public delegate void OnBindingChanged();

    /// <summary>
    /// Screen position recorded when the double-click window is armed. A later press counts as a
    /// double click only while the mouse stays within 10 pixels of it on both axes.
    /// </summary>
    public Vector2 lastClick = Vector2.zero;
    /// <summary>
    /// Mouse position saved near the end of each UpdateInput. UpdateMouseDelta subtracts it from
    /// the current position, so mouseDelta spans exactly one tick.
    /// </summary>
    public Vector2 lastMouse = Vector2.zero;
    [NonSerialized] public Vector3 debugMouse = Vector3.zero;
    /// <summary>
    /// Length of the double-click window in seconds. doubleClickTimer is set to this and counts
    /// down by TimeManager.deltaMenuTime each tick.
    /// </summary>
    private const float DoubleClickThreshold = 0.7f;

    /// <summary>
    /// These shortcuts resolve the singletons on every access instead of caching them, so they
    /// follow whatever instance is current.
    /// </summary>
    private BuildActionPanel buildActionPanel
    {
        get { return Menu.Instance.buildActionPanel; }
    }

    private BuildMenu buildMenu
    {
        get { return Menu.Instance.buildMenu; }
    }

    private CustomCursor cursor
    {
        get { return CustomCursor.Instance; }
    }    
    
    private Menu menu
    {
        get { return Menu.Instance; }
    }

    [NonSerialized] public float cameraRotateDirectionHorizontal     = 0;
    [NonSerialized] public float cameraRotateDirectionVertical       = 0;
    /// <summary>
    /// Zeroed by ClearCameraInputs at the start of each tick and then refilled by UpdateMouseDelta.
    /// A neutral-axis hold later in the tick calls ClearCameraInputs again, which zeroes it for the
    /// rest of that tick.
    /// </summary>
    public Vector2 mouseDelta                                       = Vector2.zero;
    [NonSerialized] public float zoomInput                           = 0;
    [NonSerialized] public float elevationProgress                   = 0;
    [NonSerialized] public float debugZoomProgress                   = 0;
    [NonSerialized] public float combinedProgress                    = 0;
    [NonSerialized] public float debugPlayerZoom                     = 0;
    [NonSerialized] public float debugEvaluatedZoom                  = 0;

    /// <summary>
    /// True while the controller set is the device being acted on. It makes the two-set wrappers
    /// also read controllerActionSet, and every change to it in this class goes through
    /// OnChangedControllerState.
    /// </summary>
    public  bool isUsingController                                  = false;
    [NonSerialized] public bool isUsingSteamDeck                     = false;
    [NonSerialized] public bool addCameraZoom                        = false;
    /// <summary>
    /// Set each tick to the inverse of Preferences.enableGamepad. While set, controller input is
    /// cleared every tick and switching to the controller set is not allowed.
    /// </summary>
    public  bool forceIgnoreController                              = false;
    public  bool isControllerActivationPressed                      = false;
    public  bool allowSwitchToController                            = false;    
    /// <summary>
    /// Set when keyboard input, not mouse input, wins device selection and isUsingSteamDeck is
    /// false. While set, controller CameraMove is ignored. Only a press of PrimaryAction,
    /// MenuConfirm, Cancel, BuildMenu, TogglePause or OpenGameMenu on the controller set clears it.
    /// </summary>
    public  bool ignoreControllerMoveUntilAffirmativelyActivated    = false;
    public  bool isClearingController                               = false;

    public InputContext inputContext                                = InputContext.Default;
    /// <summary>
    /// FreeSelection means mouse-driven. A left click, or any mouse movement while in a directional
    /// mode, returns both modes to FreeSelection.
    /// </summary>
    public WorldCursorMode worldCursorMode                          = WorldCursorMode.None;
    public MenuNavigationMode menuNavigationMode                    = MenuNavigationMode.FreeSelection;

    public  string      activeDeviceName;
    /// <summary>
    /// Device class currently acted on. It stays Unknown until the first switch, and a switch from
    /// Unknown to Controller also puts the world cursor into BlockCursorSelect.
    /// </summary>
    public  InputDeviceClass activeDeviceClass                      = InputDeviceClass.Unknown;
    public  InputDeviceStyle activeDeviceStyle                      = InputDeviceStyle.Unknown;
    
    public  InputDeviceClass inputManagerDeviceClass                = InputDeviceClass.Unknown;
    /// <summary>
    /// Copied from whichever action set wins device selection in UpdateInput. The device class
    /// switch compares actionSetLastDeviceClass against activeDeviceClass.
    /// </summary>
    public  InputDeviceClass actionSetActiveDeviceClass             = InputDeviceClass.Unknown;
    
    public  InputDeviceClass actionSetLastDeviceClass               = InputDeviceClass.Unknown;
    public  BindingSourceType actionSetLastInputType                = BindingSourceType.None;
 
    /// <summary>
    /// True while controller camera movement is steering the block cursor. ScreenEdgeMove returns
    /// zero while it holds.
    /// </summary>
    public  bool            isCameraControllingWorldCursor          = false;
    /// <summary>
    /// Consumed by CheckCameraMoveInputs. The first controller camera move while this is set
    /// switches the world cursor to BlockCursorSelect, and then the flag is cleared.
    /// </summary>
    public  bool            isInGridNavigationMode                  = false;

    public  bool    isCursorHeightSpecified     = false;

    /// <summary>
    /// Cleared to zero each tick and then filled from the controller or keyboard CameraMove, with
    /// controller input taking priority.
    /// </summary>
    public  Vector2 cameraMoveInput             = Vector2.zero;
    /// <summary>
    /// Fixed when camera movement starts, halfway between the mouse and the screen centre.
    /// cameraPanDelta is measured from here.
    /// </summary>
    public  Vector2 cameraPanOrigin             = Vector2.zero;
	public  bool    isMovingCamera              = false;

    /// <summary>
    /// Seconds the mouse has stayed inside an edge band. ScreenEdgeMove ramps scrolling with it and
    /// zeroes it as soon as the mouse leaves every band.
    /// </summary>
    [NonSerialized] public float timeAtScreenEdge = 0f;

    /// <summary>
    /// Records which set won the previous device selection, so the switch back to keyboard is
    /// logged once per change.
    /// </summary>
    private bool lastTickWasController              = false;

    public bool isWorldCursorNavPressed     = false;
    /// <summary>
    /// The world-cursor direction, cast to int, that was held last; it is set to -1 after any tick
    /// in which no world-cursor key was held.
    /// </summary>
    public int  heldWorldCursorDirection;
    public int  numWorldCursorRepeats       = 0;
    /// <summary>
    /// Seconds left before a held world-cursor key moves the cursor again. It is zeroed once no
    /// world-cursor key is held.
    /// </summary>
    public float worldCursorNavigationCooldown = 0f;
    public bool doMenusHaveFocus            = false;
    public bool isMenuNavPressed            = false;

    /// <summary>
    /// Hold-repeat delays in seconds. The long delay follows the first step in a new direction.
    /// Later repeats use the short delay, scaled down by up to 65% as the repeat count rises from 1
    /// to 5.
    /// </summary>
    private const float shortMenuNavHoldDuration = 0.12f;
    private const float shortWorldNavHoldDuration = 0.05f;
    private const float longMenuNavHoldDuration = 0.30f;
    private const float longWorldNavHoldDuration = 0.30f;

    /// <summary>
    /// Used both as the lower dead zone of the active controller's sticks and as a manual cut on
    /// controller camera rotation.
    /// </summary>
    private const float deadZone            = 0.2f;

    private bool fullDebug                  = false;

    /// <summary>
    /// Static count of UpdateInput calls since the last Awake reset it; every instance shares it.
    /// </summary>
    public static int inputTick             = 0;

    private float adminHoldTime             = 0f;

    [NonSerialized] public bool allowScreenEdgeScrolling        = false;

    /// <summary>
    /// activeActionSet points to whichever of the two sets last won device selection.
    /// PlayerActionForActionMode reads it, so binding labels match the device in use.
    /// </summary>
    public GameActionSet    gameActionSet       = null;
    public GameActionSet    controllerActionSet = null;
    public GameActionSet    activeActionSet     = null;

    /// <summary>
    /// Holds the numbered quick-build keys and Back. It is read only while the quick-build panel is
    /// visible in game, and when escaping or labelling bindings.
    /// </summary>
    public QuickBuildActionSet quickBuildActionSet = null;
    
    [NonSerialized] public bool isAltButtonDown             = false;
    [NonSerialized] public bool isShiftButtonDown           = false;
    [NonSerialized] public bool isControlButtonDown         = false;

    public bool isInCameraLookMode                          = false;
    public bool isInCameraPanMode                           = false;

    /// <summary>
    /// True only in the tick whose left press lands inside the double-click window; UpdateInput
    /// clears it early each tick.
    /// </summary>
    public bool isDoubleClick                               = false;

    /// <summary>
    /// Stays false until the first UpdateMouseDelta, so the jump from the zero lastMouse is not
    /// mistaken for movement.
    /// </summary>
    [NonSerialized] public bool hasInitializedMousePosition = false;

    /// <summary>
    /// Each tracker starts listening on a press and is polled every tick through DidBeginDrag with
    /// the mouse position. A drag on the camera trackers turns on look or pan mode, and a click on
    /// the cancel tracker reverts to select.
    /// </summary>
    public InputStateTracker inputStateTrackerScreenDragSelect  = null;
    public InputStateTracker inputStateTrackerRightClick        = null;
    public InputStateTracker inputStateTrackerCameraMove        = null;
    public InputStateTracker inputStateTrackerCameraPan         = null;
    public InputStateTracker inputStateTrackerCancel            = null;

    /// <summary>
    /// CheckCameraMoveInputs skips all camera input while this is set; UpdateInput clears it before
    /// each tick's key checks.
    /// </summary>
    [NonSerialized] public bool ignoreAdditionalKeys        = false;

    public static bool allowRightMouseCancel        = false;

    /// <summary>
    /// Driven only by the two static flags below. DidEnterTextInput turns it on at the start of the
    /// next UpdateInput, and DidExitTextInput turns it off after that tick's key checks.
    /// </summary>
    public bool isInTextInput                       = false;

    public static bool DidEnterTextInput            = false;
    public static bool DidExitTextInput             = false;

    /// <summary>
    /// Setting queueDoubleClickTimer arms the double-click window at the end of the current
    /// UpdateInput, after that tick's click handling. Because of that, the press that queued it
    /// cannot also count as the second click.
    /// </summary>
    [NonSerialized] public bool queueDoubleClickTimer   = false;
    [NonSerialized] public float doubleClickTimer       = 0f;
    
    /// <summary>
    /// Non-null while a rebinding capture is running. CheckKeyPresses stops after admin, mouse and
    /// escape handling while it is set.
    /// </summary>
    public PlayerAction listeningAction             = null;
    public OnBindingChanged onBindingChanged        = null;

    [NonSerialized] public Vector2  cameraPanDelta              = Vector2.zero;
    /// <summary>
    /// Mouse rotation signs from the invert preferences, +1 or -1 per axis, filled by
    /// CalcCameraMovementSettings.
    /// </summary>
    [NonSerialized] public Vector2  cameraRotateMultiplier;

    /// <summary>
    /// Gamepad rotation multipliers. X is doubled, so an inverted X gives -2 and a normal one 2,
    /// while Y stays at plus or minus 1.
    /// </summary>
    [NonSerialized] private Vector2 gamepadCameraRotateMultiplier;

    /// <summary>
    /// Builds every input object before any UpdateInput can use it: a keyboard/mouse set, a set
    /// with controller bindings, the quick-build set and the five trackers. The keyboard set starts
    /// as the active set.
    /// </summary>
    private void Awake()
    {
        Debug.Log("User Input Awake");
        worldCursorMode         = WorldCursorMode.None;
        menuNavigationMode      = MenuNavigationMode.FreeSelection;

        gameActionSet = new GameActionSet();

        // The subscription to the static event is removed again in OnDestroy.
        InputManager.OnActiveDeviceChanged += OnActiveDeviceChanged;

        activeActionSet = gameActionSet;
        controllerActionSet = new GameActionSet(useControllerBindings:true);
        quickBuildActionSet = new QuickBuildActionSet();

        inputStateTrackerScreenDragSelect = new InputStateTracker("Screen Drag");
        inputStateTrackerRightClick = new InputStateTracker("Right Click");
        inputStateTrackerCameraMove = new InputStateTracker("Camera Move");
        inputStateTrackerCameraPan = new InputStateTracker("Camera Pan");
        inputStateTrackerCancel = new InputStateTracker("Cancel");

        // inputTick is static, so creating a new instance restarts the count for every reader.
        inputTick = 0;
    }

    private void OnActiveDeviceChanged( InputDevice obj )
    {
    }

    /// <summary>
    /// Derives inputContext from the cursor tool. The three selection tools give SelectedObject
    /// when something is selected and Default otherwise; any other tool gives PlacingObject.
    /// CheckGameInputs runs the rotate and delete keys only in the latter two contexts.
    /// </summary>
    public void CalcInputContext()
    {
        // If we are holding the select tool, find what we just selected
        if (cursor.cursorTool == CursorTool.Select        ||
            cursor.cursorTool == CursorTool.SelectBlock   ||
            cursor.cursorTool == CursorTool.SelectColumn     )
        {
            if (cursor.selectedWorldEntities.isAssigned)
                this.inputContext = InputContext.SelectedObject;
            else
                this.inputContext = InputContext.Default;
        }
        else
        {
            this.inputContext = InputContext.PlacingObject;
        }
    }

    /// <summary>
    /// Reads the four invert preferences into sign multipliers. It must run before
    /// CheckCameraMoveInputs uses gamepadCameraRotateMultiplier, which stays (0,0) until then and
    /// would cancel all gamepad rotation.
    /// </summary>
    public void CalcCameraMovementSettings()
    {
        // Mouse

        float     mouseMultiplierX             = Preferences.GetBoolValue( "PrefInterfaceKeyInvertCameraX" )
                                                        ? -1f
                                                        :  1f;
        float     mouseMultiplierY             = Preferences.GetBoolValue( "PrefInterfaceKeyInvertCameraY" )
                                                        ? -1f
                                                        :  1f;
        cameraRotateMultiplier = new Vector2( mouseMultiplierX, mouseMultiplierY );

        // Gamepad
        float     gamepadMultiplierX             = Preferences.GetBoolValue( "PrefInterfaceKeyInvertGamepadCameraX" )
                                                        ? -1f
                                                        :  1f;
        float     gamepadMultiplierY             = Preferences.GetBoolValue( "PrefInterfaceKeyInvertGamepadCameraY" )
                                                        ? -1f
                                                        :  1f;
        // Example: InvertGamepadCameraX on and Y off gives (-2, 1), so a full right push of 1 on
        // the stick's X axis yields -2 horizontal rotation.
        gamepadCameraRotateMultiplier = new Vector2( gamepadMultiplierX * 2.0f, gamepadMultiplierY );
    }

    /// <summary>
    /// Passes each button's current held state to its tracker, so a look, pan or cancel button
    /// already held when this is called can still start tracking.
    /// </summary>
    public void TestListenersForGainFocus()
    {
        this.inputStateTrackerCameraMove.TestBeginListening( gameActionSet.CameraLookMode.IsPressed );
        this.inputStateTrackerCameraPan.TestBeginListening( gameActionSet.CameraPanMode.IsPressed );
        this.inputStateTrackerCancel.TestBeginListening( gameActionSet.Cancel.IsPressed );
    }

    /// <summary>
    /// Resets all five trackers, dropping any drag or click in progress.
    /// </summary>
    public void ClearListeners()
    {
        this.inputStateTrackerScreenDragSelect.Reset();
        this.inputStateTrackerRightClick.Reset();
        this.inputStateTrackerCameraMove.Reset();
        this.inputStateTrackerCameraPan.Reset();
        this.inputStateTrackerCancel.Reset();
    }

    // return bool if any input was handled
    private bool CheckQuickBuildHotkeys()
    {
        // Only the first pressed entry met while enumerating quickBuildActionSet.map is activated.
        // Back is tested only when no numbered entry fired this tick.
        foreach (var kv in quickBuildActionSet.map)
        {
            if (kv.Value.WasPressed)
            {
                Menu.Instance.quickBuildPanel.ActivateNumber(kv.Key);
                return true;
            }
        }

        if (quickBuildActionSet.Back.WasPressed)
        {
            Menu.Instance.quickBuildPanel.OnBackButtonPressed();
            return true;
        }

        return false;
    }

    private bool CheckDefaultHotkeys( GameActionSet actionSet )
    {
        // A single else-if chain: at most one hotkey acts per call, in the order listed, and
        // handled stays true unless nothing matched. This runs for both sets while a modal blocks
        // the world cursor, and at the end of CheckGameInputs.
        bool    handled = true;
        if (actionSet.AltCursor.WasPressed)
        {
            CustomCursor.Instance.AltCursor(false);
        }
        else if (actionSet.AltCursorReverse.WasPressed)
        {
            CustomCursor.Instance.AltCursor(true);
        }
        else if (actionSet.ResearchMenu.WasPressed)
        {
            menu.researchPanel.Toggle();
        }
        else if (actionSet.EconomyMenu.WasPressed)
        {
            menu.economyPanel.Toggle();
        }
        else if (actionSet.GoodsSupplyMenu.WasPressed)
        {
            // Acts as a toggle: it hides the panel if it is shown, otherwise it opens the overall
            // view.
            if (menu.goodsSupplyPanel.IsVisible())
            {
                menu.goodsSupplyPanel.Hide();
            }
            else
            {
                menu.goodsSupplyPanel.ShowOverall();
            }
        }
        else if (actionSet.ProductionMenu.WasPressed)
        {
            menu.productionChartPanel.Toggle();
        }
        else if (actionSet.InventoryMenu.WasPressed)
        {
            menu.playerInventoryPanel.Toggle();
        }
        else if (actionSet.VictoryConditionsMenu.WasPressed)
        {
            menu.victoryConditionsPanel.Toggle();
        }
        else if (actionSet.WorkerMenu.WasPressed)
        {
            menu.workerOverviewPanel.Toggle();
        }
        else if (actionSet.DataOverlay.WasPressed)
        {
            menu.dataOverlayPanel.Toggle();
        }
        else if (actionSet.Upgrade.WasPressed)
        {
            CustomCursor.Instance.TryUpgradeCurrent();
        }
        else if (actionSet.StatusMenu.WasPressed)
        {
            Menu.Instance.ShowStatusOnCurrent();
        }
        else if (actionSet.QuickBuild.WasPressed)
        {
            Menu.Instance.quickBuildPanel.Toggle();
        }
        else if (actionSet.NextSong.WasPressed)
        {
            MusicPlayer.Instance.PlayNext();
        }
        else if (actionSet.PreviousSong.WasPressed)
        {
            MusicPlayer.Instance.Back();
        }
        else if (actionSet.ToggleGridOverlay.WasPressed)
        {
            menu.ToggleLogicPlane();
        }
        else if (actionSet.ManaPipeOverlay.WasPressed)
        {
            menu.ToggleLogicPlane( StructureOverlayLayer.Mana );
        }
        else if (actionSet.SteamPipeOverlay.WasPressed)
        {
            menu.ToggleLogicPlane( StructureOverlayLayer.Steam );
        }
        else if (actionSet.WaterPipeOverlay.WasPressed)
        {
            menu.ToggleLogicPlane( StructureOverlayLayer.Water );
        }
        else if (actionSet.OmniPipeOverlay.WasPressed)
        {
            menu.ToggleLogicPlane( StructureOverlayLayer.Omni );
        }
        else if (actionSet.MiningOverlay.WasPressed)
        {
            menu.ToggleLogicPlane( StructureOverlayLayer.Mining );
        }
        else if (actionSet.GridOverlay.WasPressed)
        {
            menu.ToggleLogicPlane( StructureOverlayLayer.Grid );
        }
        else if (actionSet.Help.WasPressed)
        {
            // Help picks the most specific target. It uses a single selected entity first, then
            // the current primary action's own help, then the general guide.
            WorldEntity selectedEntity = CustomCursor.Instance.selectedWorldEntities.SingleSelectedEntity();
            if (selectedEntity != null)
            {
                menu.guideMenu.ShowTarget( selectedEntity );
            }
            else if (CustomCursor.Instance.primaryAction != null)
            {
                CustomCursor.Instance.primaryAction.OnHelpPressed();
            }
            else
            {
                menu.guideMenu.Show();
            }
        }
        else if (actionSet.BuildMenu.WasPressed)
        {
            SoundManager.PlayInterfaceSoundEffect( SoundEffectType.OpenMenu );
            menu.buildMenu.Show();
        }
        else if (actionSet.QuickBuild.WasPressed)
        {
            SoundManager.PlayInterfaceSoundEffect( SoundEffectType.OpenMenu );
            menu.ShowQuickBuildMenu();
        }
        else if (actionSet.ActivateBlock.WasPressed)
        {
            CustomCursor.Instance.TryActivateCurrent();
        }
        else if (actionSet.ColumnSelectMode.WasPressed)
        {
            CustomCursor.Instance.AssignPrimaryActionFromObject( EntityId.FromCursorTool( CursorTool.SelectColumn ) );
        }
        else if (actionSet.BlockSelectMode.WasPressed)
        {
            CustomCursor.Instance.AssignPrimaryActionFromObject( EntityId.FromCursorTool( CursorTool.SelectBlock ) );
        }
        else
        {
            handled = false;
        }
        
        return handled;
    }
    
    // return bool if any input was handled
    private bool CheckCursorInteractionKeys()
    {
        // The keyboard set is tried first. The controller set is consulted only while
        // isUsingController, and only when the first call handled nothing.
        if (CheckCursorInteractionKeys( gameActionSet ))
            return true;
        if (isUsingController)
        {
            if (CheckCursorInteractionKeys( controllerActionSet ))
                return true;
        }
        return false;
    }

    // return bool if any input was handled
    private bool CheckCursorInteractionKeys( GameActionSet actionSet )
    {

        // Rotate, reverse rotate and delete, with at most one taken per call and rotate tested
        // first.
        bool    handled = true;

        // Both presses are read before ClearInputState can run below, so the branch choice rests
        // on values captured beforehand.
        bool    rotate  = actionSet.ObjectRotate.WasPressed;
        bool    reverse = actionSet.ObjectRotateReverse.WasPressed;
        // Holding either rotate action clears the set's state on every tick it stays held, not
        // only on the press tick.
        if (actionSet.ObjectRotate.IsPressed ||
            actionSet.ObjectRotateReverse.IsPressed)
        {
            actionSet.ClearInputState();
        }

        if (rotate)
        {
            actionSet.ClearInputState();
            CustomCursor.Instance.RotateCursor();
        }
        else if (reverse)
        {
            actionSet.ClearInputState();
            CustomCursor.Instance.RotateCursor( true );
        }
        else if (actionSet.Delete.WasPressed)
        {
            cursor.OnDeletePressed();
        }
        else
        {
            handled = false;
        }

        return handled;
    }

    private void CheckCutsceneKeys()
    {
        // A keyboard primary action or a controller confirm fast-forwards the cutscene; nothing
        // else is read in this state.
        if (gameActionSet.PrimaryAction.WasPressed ||
            controllerActionSet.MenuConfirm.WasPressed)
        {
            CameraManager.Instance.FastForwardCutscene();
        }
    }

    // return true if we are canceling the listening of bindable actions
    private bool CheckForBindingEscape()
    {
        // Escape is swallowed while any of the three sets is listening, checked in the order
        // keyboard, quick-build, controller. The capture is cancelled only if the menu that shows
        // it is visible; otherwise the key is just consumed.
        if (UnityEngine.Input.GetKeyDown(KeyCode.Escape))
        {
            if (gameActionSet.IsListeningForBinding)
            {
                if (Menu.Instance.controlsMenu.IsVisible())
                {
                    CancelListen();
                }
                return true;
            }

            if (quickBuildActionSet.IsListeningForBinding)
            {
                if (Menu.Instance.quickBuildPanel.IsVisible())
                {
                    CancelListen();
                }
                return true;
            }

            if (controllerActionSet.IsListeningForBinding)
            {
                if (Menu.Instance.controlsMenu.IsVisible())
                {
                    CancelListen();
                }
                return true;
            }
        }
        return false;
    }

    // return bool if any input was handled
    private bool CheckUniversalInGameKeys()
    {
        // Pause toggling is skipped while TimeManager.isMenuPaused is set, so a menu pause cannot
        // be undone from here.
        if (TimeManager.isMenuPaused == false)
        {
            if (gameActionSet.TogglePause.WasPressed ||
                controllerActionSet.TogglePause.WasPressed )
            {
                TimeManager.TogglePause();
                return true;
            }
        }

        // When Cancel arrives in the same tick as a valid secondary action, the tick is consumed
        // without cancelling, and CheckGameInputs still runs that action afterwards. When a camera
        // look or pan button was pressed in the same tick, the cancel is deferred to
        // inputStateTrackerCancel, and CheckKeyReleases reverts to select only if the release
        // counts as a click.
        if (gameActionSet.Cancel.WasPressed)
        {
            // early out when the secondary action can be performed.
            if (gameActionSet.SecondaryAction.WasPressed &&
                cursor.secondaryAction != null &&
                cursor.secondaryAction.invalidReason == InvalidReason.None)
            {
                return true;
            }

            if (gameActionSet.CameraLookMode.WasPressed ||
                gameActionSet.CameraPanMode.WasPressed)
            {
                inputStateTrackerCancel.BeginListening();
            }
            else
            {
                cursor.CancelCurrentAction();
            }
            return true;
        }

        if (CheckUniversalInGameKeys( gameActionSet ))
            return true;
        // The controller set's universal keys are read only while isUsingController.
        if (isUsingController)
        {
        if (CheckUniversalInGameKeys( controllerActionSet ))
            return true;
        }

        return false;
    }
    
    // return bool if any input was handled
    private bool CheckUniversalInGameKeys( GameActionSet actionSet )
    {
        // At most one of these four keys is taken per call. AdvanceTutorial reports handled only
        // when Menu.AdvanceTutorial succeeded.
        if (actionSet.QuickSave.WasPressed)
        {
            // Without a current file name there is nothing to quick-save to, so the save dialog
            // opens with Menu.BackToRoot as its return target.
            if (GameManager.Instance.currentFileName != null)
            {
                FileManager.QuickSave();
            }
            else
            {
                // Bring up the save menu
                Menu.Instance.fileMenu.ShowSave( 
                    GameManager.Instance.currentFileName, 
                    GameManager.Instance.currentFileType, 
                    Menu.BackToRoot, null );
            }
            return true;
        }
        else if (actionSet.OpenGameMenu.WasPressed)
        {
            BasicMenu menu = Menu.Instance.basicMenu;
            // OpenGameMenu toggles: it closes the basic menu when that is the top modal and shows
            // the game menu otherwise.
            if (menu == Menu.Instance.TopModalPanel())
            {
                Menu.Instance.DismissTopModal( true );
            }
            else
            {
                Menu.Instance.ShowGameMenu();
            }
            return true;
        }
        else if (actionSet.AdvanceTutorial.WasPressed)
        {
            if (Menu.Instance.AdvanceTutorial())
            {
                return true;
            }
        }
        else if (actionSet.Screenshot.WasPressed)
        {
            Platform.TakeScreenshot();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Always switches to DirectionalNavigation and notifies Menu. It returns true only when no
    /// menu element was selected: the default button is selected and the set waits for neutral
    /// input, so the same push does not also move off that button. When a selection already exists
    /// it returns false, and the caller goes on to navigate or confirm.
    /// </summary>
    private bool TryActivateMenuNavigation( GameActionSet actionSet )
    {
        menuNavigationMode = MenuNavigationMode.DirectionalNavigation;
        Menu.Instance.OnMenuNavigationChanged();

        // nothing was selected. Select the default button
        if (null == cursor.selectedMenuElement)
        {
            Menu.Instance.SelectDefaultButton();
            actionSet.isWaitingForNeutralMenuNavigation = true;
            return true;
        }

        return false;
    }

    private void CheckTextInputHotkeys()
    {
        // Runs instead of all other keyboard handling while a text field is active.
        if (controllerActionSet.CloseTopMenu.WasPressed)
        {
            // Setting DidExitTextInput here keeps the Escape test below from also calling
            // cursor.Escape in the same tick. UpdateInput clears the flag and isInTextInput after
            // the key checks.
            UserInput.DidExitTextInput = true;
            cursor.TryNavigateBack();
        }

        if (UnityEngine.Input.GetKeyDown( KeyCode.Escape ) &&
            GameManager.Instance.gameState == GameState.InGame &&
            UserInput.DidExitTextInput == false)
        {
            cursor.Escape();
        }

        // DownArrow is forwarded as a Down navigation to the focused panel, when there is one.
        if (UnityEngine.Input.GetKeyDown( KeyCode.DownArrow ))
        {
            if (null != cursor.menuPanelWithFocus)
            {
                cursor.menuPanelWithFocus.Navigate( MoveDirection.Down );
            }
        }
    }
    
    /// <summary>
    /// Reads the physical mouse buttons directly through UnityEngine.Input, not through the action
    /// sets. It runs every tick, before binding capture or text input can stop key handling.
    /// </summary>
    private void CheckMouseClicks()
    {
        // On Mouse Down
        if (UnityEngine.Input.GetKeyDown(KeyCode.Mouse0))
        {
            // Any left click returns both navigation modes to mouse-driven free selection and
            // refreshes the highlight and the grid collider state.
            if (menuNavigationMode != MenuNavigationMode.FreeSelection ||
                worldCursorMode    != WorldCursorMode.FreeSelection)
            {
                menuNavigationMode      = MenuNavigationMode.FreeSelection;
                Menu.Instance.OnMenuNavigationChanged();

                worldCursorMode         = WorldCursorMode.FreeSelection;
                cursor.selectionTool.UpdateHighlight();
                cursor.TestSelectionGridColliderState();
            }

            // A double click wins over everything else on this press. It needs a timer armed by an
            // earlier press that has neither expired nor been cancelled by the mouse moving more
            // than 10 pixels. Both the timer and its queue flag are cleared, so a third click
            // starts fresh.
            isDoubleClick = doubleClickTimer > 0;
            if (isDoubleClick)
            {
                cursor.OnDoubleClick();
                doubleClickTimer = 0;
                queueDoubleClickTimer = false;
            }
            else if (null != CustomCursor.Instance.highlightedMenuElement)
            {
                cursor.highlightedMenuElement.OnCursorPress();
            }
            else if (!cursor.isOverMenus)
            {
                // Outside menus, the primary action can ask for a world click to dismiss the top
                // modal. A drag-select then starts only with the plain Select tool and only while
                // no worker behavior is being assigned.
                if (cursor.primaryAction != null &&
                    cursor.primaryAction.IsMouseClickMenuDismiss())
                {
                    Menu.Instance.DismissTopModal( false );
                }

                if (cursor.cursorTool == CursorTool.Select &&
                    false == cursor.IsAssigningWorkerBehavior())
                {
                    inputStateTrackerScreenDragSelect.BeginListening();
                }
            }
            else
            {
                // Over menus but with no highlighted element, the click closes any popup menu.
                Menu.DismissPopupMenu();
            }
        }

        // On Mouse Up
        if (UnityEngine.Input.GetKeyUp(KeyCode.Mouse0))
        {
            if (null != CustomCursor.Instance.highlightedMenuElement)
            {
                cursor.highlightedMenuElement.OnCursorRelease();
            }
            // Releasing the left button always ends screen drag tracking, whether or not a drag
            // had begun.
            inputStateTrackerScreenDragSelect.Reset();
        }

        // Right Mouse
        if (UnityEngine.Input.GetKeyDown(KeyCode.Mouse1))
        {
            // A right press goes to the highlighted menu element; otherwise, away from menus, it
            // starts right-click tracking. A right release is forwarded only to a highlighted
            // element.
            if (null != CustomCursor.Instance.highlightedMenuElement)
            {
                cursor.highlightedMenuElement.OnSecondaryClickDown();
            }
            else if (!cursor.isOverMenus)
            {
                inputStateTrackerRightClick.BeginListening();
            }
        }
        if (UnityEngine.Input.GetKeyUp(KeyCode.Mouse1) &&
            null != CustomCursor.Instance.highlightedMenuElement)
        {
            cursor.highlightedMenuElement.OnSecondaryClickUp();
        }
    }
    
    // return bool if any input was handled
    private bool CheckAdminHotkeys()
    {
        // AdminConsole toggles the debug input field while in game. Opening the field focuses it,
        // and closing it raises DidExitTextInput so isInTextInput drops at the end of this tick.
        // This runs before every other check, even during binding capture.
        if (GameManager.Instance.gameState == GameState.InGame &&
            gameActionSet.AdminConsole.WasPressed)
        {
            menu.debugInput.gameObject.SetActive( !menu.debugInput.gameObject.activeInHierarchy );
            if (menu.debugInput.gameObject.activeInHierarchy)
            {
                Menu.SetFocusOnInputField( menu.debugInput, false );
            }
            else
            {
                DidExitTextInput = true;
            }
            return true;
        }

        return false;
    }

    public void UpdateMouseDelta()
    {
        // The delta is the current mouse position minus lastMouse from the previous tick.
        mouseDelta = new Vector2(
                UnityEngine.Input.mousePosition.x - lastMouse.x,
                UnityEngine.Input.mousePosition.y - lastMouse.y
        );

        // In any directional mode, real movement hands control back to the mouse. The
        // keyboard/mouse set is stamped as the latest input with the current tick, which makes it
        // win device selection later in UpdateInput, and the modes, the controller flag and the
        // menu selection are reset.
        if (worldCursorMode     != WorldCursorMode.FreeSelection ||
            menuNavigationMode  != MenuNavigationMode.FreeSelection)
        {
            // The first tick is skipped because lastMouse is still zero. With the mouse at (800,
            // 450), that tick would otherwise show a delta of (800, 450) and force a switch.
            if (mouseDelta != Vector2.zero &&
                hasInitializedMousePosition)
            {
                gameActionSet.LastDeviceClass = InputDeviceClass.Mouse;
                gameActionSet.LastInputTypeChangedTick = InputManager.CurrentTick;
                activeDeviceClass = InputDeviceClass.Mouse;
                activeDeviceStyle = InputDeviceStyle.Unknown;

                worldCursorMode = WorldCursorMode.FreeSelection;
                cursor.TestSelectionGridColliderState();
                menuNavigationMode = MenuNavigationMode.FreeSelection;
                actionSetActiveDeviceClass = InputDeviceClass.Unknown;
                Menu.Instance.OnMenuNavigationChanged();
                if (isUsingController)
                {
                    isUsingController = false;
                    OnChangedControllerState();
                }
                cursor.SetSelectedMenuElement( null );
            }
        }

        hasInitializedMousePosition = true;
    }

    /// <summary>
    /// Writes the given text into the currently selected TMP_InputField, then runs the helper's
    /// onGamepadTextEnteredDelegate if the object carries an InputFieldHelper. Nothing happens when
    /// no object is selected.
    /// </summary>
    public void OnReceivedTextInputResult(string text)
    {
        GameObject  currentSelected = EventSystem.current.currentSelectedGameObject;
        if (null != currentSelected)
        {
            TMP_InputField inputField = currentSelected.GetComponent<TMP_InputField>();
            if (null != inputField)
            {
                inputField.text = text;
            }

            InputFieldHelper helper = currentSelected.GetComponent<InputFieldHelper>();
            if (null != helper)
            {
                helper.onGamepadTextEnteredDelegate?.Invoke();
            }
        }
    }

    public bool IsUsingExternalKeyboardInput()
    {
        // External keyboard entry is used while a controller is active or when the platform always
        // shows the keyboard; UpdateInput uses this to request on-screen text entry.
        return isUsingController || Platform.Instance.AlwaysShowKeyboard();
    }

    public void OnCancelledTextInput()
    {
        // Navigates back only when some UI object is currently selected.
        GameObject  currentSelected = EventSystem.current.currentSelectedGameObject;
        if (null != currentSelected)
        {
            CustomCursor.Instance.TryNavigateBack();
        }
    }

    /// <summary>
    /// Every change to isUsingController in this class goes through here, so the hotbar's
    /// visibility is re-evaluated each time.
    /// </summary>
    private void OnChangedControllerState()
    {
        Menu.Instance.TestHotbarVisibility();
    }
    
    /// <summary>
    /// The order here matters. ClearCameraInputs must come before UpdateMouseDelta, which refills
    /// mouseDelta. Device selection must finish before the key checks so isUsingController is
    /// current. lastMouse is saved only after the checks, and the double-click window is armed last
    /// so this tick's press cannot use it.
    /// </summary>
    public void UpdateInput()
    {
        UserInput.inputTick = UserInput.inputTick + 1;
        fullDebug = false;

        // Menu focus blocks world-cursor keys and controller camera movement, and it lets menu
        // navigation act on directions.
        doMenusHaveFocus = null  != cursor.menuPanelWithFocus;
        isUsingSteamDeck = Platform.Instance as PlatformSteam is PlatformSteam platformSteam && platformSteam.IsSteamDeck();

        ClearCameraInputs();

        UpdateMouseDelta();

        // Read every tick, so a change to the gamepad preference takes effect on the next
        // UpdateInput.
        forceIgnoreController = Preferences.enableGamepad == false;

        // With the gamepad disabled, the controller set is cleared every tick, so its presses
        // never reach the checks below.
        if (forceIgnoreController)
        {
            controllerActionSet.ClearInputState();
        }
        isControllerActivationPressed =
            controllerActionSet.MenuConfirm.IsPressed ||    // User could start holding the confirm button.
            controllerActionSet.Cancel.IsPressed ||
            controllerActionSet.OpenGameMenu.IsPressed ||   // Allow switching while game menu btn is held.
            controllerActionSet.TogglePause.IsPressed;

        isDoubleClick = false;

        if (forceIgnoreController)
        {
            allowSwitchToController = false;
        }
        else
        {
            allowSwitchToController = true;
        }

        // Entering a text field takes effect here, at the start of the tick. With a controller, or
        // on a platform that always shows the keyboard, on-screen text entry is requested for the
        // selected TMP_InputField, passing an empty title, its multiLine flag and its current
        // text.
        if (DidEnterTextInput)
        {
            isInTextInput = true;
            DidEnterTextInput = false;
            if  (    IsUsingExternalKeyboardInput())
            {
                GameObject currentSelected = EventSystem.current.currentSelectedGameObject;
                if (null != currentSelected)
                {
                    TMP_InputField  inputField = currentSelected.GetComponent<TMP_InputField>();
                    if (null != inputField)
                    {
                        string title = string.Empty;
                        Platform.Instance.TryShowGamepadTextInput( inputField.multiLine, title, inputField.text );
                    }
                }
            }
        }

        inputManagerDeviceClass = InputManager.ActiveDevice.DeviceClass;

        // Device selection: the set whose LastInputTypeChangedTick is newer wins. The keyboard set
        // needs a strictly newer tick, so a tie goes to the controller set when switching is
        // allowed. When switching is not allowed, a tie leaves the previous active set in place.
        if (gameActionSet.LastInputTypeChangedTick > controllerActionSet.LastInputTypeChangedTick)
        {
            if (activeDeviceStyle != gameActionSet.LastDeviceStyle)
            {
                Debug.Log( "Switch to keyboard/mouse device: " + gameActionSet.LastInputType + " " + gameActionSet.LastDeviceStyle + " " + gameActionSet.LastDeviceStyle );
            }
            actionSetLastInputType = gameActionSet.LastInputType;
            actionSetActiveDeviceClass = gameActionSet.ActiveDevice.DeviceClass;
            actionSetLastDeviceClass = gameActionSet.LastDeviceClass;
            activeDeviceStyle = gameActionSet.LastDeviceStyle;
            activeActionSet = gameActionSet;
            // The switch back to keyboard is logged once, on the first keyboard tick after a
            // controller tick.
            if (lastTickWasController)
            {
                Debug.Log( "Switch to keyboard" );
                lastTickWasController = false;
            }

            // Only keyboard use arms the ignore flag: mouse input stamps LastDeviceClass as Mouse
            // and leaves it alone.
            if ((      isUsingSteamDeck == false) &&
                (      gameActionSet.LastDeviceClass == InputDeviceClass.Keyboard))
            {
                ignoreControllerMoveUntilAffirmativelyActivated = true;
            }
        }
        else if (allowSwitchToController)
        {
            if (activeDeviceStyle != controllerActionSet.LastDeviceStyle)
            {
                Debug.Log( "Switch to controller device: " + controllerActionSet.LastInputType + " " + controllerActionSet.LastDeviceClass + " " + controllerActionSet.LastDeviceStyle );
            }
            actionSetLastInputType = controllerActionSet.LastInputType;
            actionSetActiveDeviceClass = controllerActionSet.ActiveDevice.DeviceClass;
            actionSetLastDeviceClass = controllerActionSet.LastDeviceClass;
            activeDeviceStyle = controllerActionSet.LastDeviceStyle;
            activeActionSet = controllerActionSet;

            // Only a deliberate press of one of these controller buttons clears the flag; stick
            // input alone does not.
            if (ignoreControllerMoveUntilAffirmativelyActivated)
            {
                if (controllerActionSet.PrimaryAction.WasPressed ||
                    controllerActionSet.MenuConfirm.WasPressed   || 
                    controllerActionSet.Cancel.WasPressed        ||
                    controllerActionSet.BuildMenu.WasPressed     ||
                    controllerActionSet.TogglePause.WasPressed   ||
                    controllerActionSet.OpenGameMenu.WasPressed     )
                {
                    ignoreControllerMoveUntilAffirmativelyActivated = false;
                }
            }

            if (lastTickWasController == false && (activeDeviceStyle != InputDeviceStyle.Unknown))
            { 
                lastTickWasController = true;
                fullDebug = true;
            }
            
            // The 0.2 lower dead zone is reapplied to both sticks of whatever device is active
            // each tick, so a device that becomes active later gets it as well.
            if (controllerActionSet.ActiveDevice != null)
            {
                if (controllerActionSet.ActiveDevice.RightStick != null)
                {
                    controllerActionSet.ActiveDevice.RightStick.LowerDeadZone = deadZone;
                }
                if (controllerActionSet.ActiveDevice.LeftStick != null)
                {
                    controllerActionSet.ActiveDevice.LeftStick.LowerDeadZone = deadZone;
                }
            }
        }

        // The device class switch runs only when switching is allowed and the winning set reports
        // a different class from the one being acted on.
        if (activeDeviceClass != actionSetLastDeviceClass &&
            allowSwitchToController)
        {
            bool    prevWasUnknown = activeDeviceClass == InputDeviceClass.Unknown;
            activeDeviceClass = actionSetLastDeviceClass;
            fullDebug = true;
            if (activeDeviceClass == InputDeviceClass.Controller)
            {
                if (isUsingController == false)
                {
                    isUsingController = true;
                    OnChangedControllerState();
                }
                menuNavigationMode = MenuNavigationMode.DirectionalNavigation;
                Menu.Instance.OnMenuNavigationChanged();
                // BlockCursorSelect is forced only on the very first detection, when the previous
                // class was Unknown. Later switches back to the controller keep the current world
                // cursor mode.
                if (prevWasUnknown)
                {
                    worldCursorMode = WorldCursorMode.BlockCursorSelect;
                    cursor.TestSelectionGridColliderState();
                }
            }
            else if (isUsingController)
            {
                isUsingController = false;
                OnChangedControllerState();
            }
        }

        addCameraZoom = isUsingSteamDeck || isUsingController;

        gameActionSet.TestForNeutralNavigation();
        controllerActionSet.TestForNeutralNavigation();

        // Double-click countdown. Moving more than 10 pixels on either axis from lastClick cancels
        // the window at once. Example: armed at 0.7 with a deltaMenuTime of 0.016 per tick, the
        // window lasts about 44 ticks if the mouse stays still.
        if (doubleClickTimer > 0)
        {
            float mouseDoubleClickThreshold = 10f;
            float diffClickX = UnityEngine.Input.mousePosition.x - lastClick.x;
            float diffClickY = UnityEngine.Input.mousePosition.y - lastClick.y;
            
            if (Mathf.Abs( diffClickX ) > mouseDoubleClickThreshold ||
                Mathf.Abs( diffClickY ) > mouseDoubleClickThreshold   )
            {
                doubleClickTimer = 0f;
            }
            else
            {
                doubleClickTimer -= TimeManager.deltaMenuTime;
            }
        }

        // isWorldCursorNavPressed is rebuilt by the checks below. If no world-cursor key sets it,
        // the repeat state is cleared at the end of the tick.
        isWorldCursorNavPressed = false;
        ignoreAdditionalKeys = false;
        // Modifiers are read before the key presses, so TestHotbar sees this tick's Alt and Shift.
        CalcModifierKeys();
        CheckKeyPresses();
        CheckKeyReleases();

        debugMouse = UnityEngine.Input.mousePosition;

        // Saved after the checks, so the next tick's UpdateMouseDelta measures from this position.
        lastMouse = new Vector2(UnityEngine.Input.mousePosition.x, UnityEngine.Input.mousePosition.y);

        if (DidExitTextInput)
        {
            isInTextInput = false;
            DidExitTextInput = false;
        }

        // Drag listeners run after presses and releases, so a tracker started this tick is already
        // polled in the same tick, and one reset by a release is polled in its reset state.
        UpdateClickAndDragListeners();

        if (queueDoubleClickTimer)
        {
            lastClick = UnityEngine.Input.mousePosition;
            doubleClickTimer = DoubleClickThreshold;
            queueDoubleClickTimer = false;
        }

        // Example: after the forward key is released, the next press in any direction moves at
        // once and then waits the full 0.30 seconds, because heldWorldCursorDirection is back at
        // -1.
        if (isWorldCursorNavPressed == false)
        {
            worldCursorNavigationCooldown = 0f;
            heldWorldCursorDirection = -1;
            numWorldCursorRepeats = 0;
        }
    }

    private void UpdateClickAndDragListeners()
    {
        // Only the screen-drag, camera-look and camera-pan trackers act on the result here; each
        // starts its mode once the tracker reports a drag.
        if (inputStateTrackerScreenDragSelect.DidBeginDrag( UnityEngine.Input.mousePosition ))
        {
            if (cursor.cursorTool == CursorTool.Select)
            {
                cursor.selectionTool.BeginScreenSelectionDrag();
            }
        }
        if (inputStateTrackerRightClick.DidBeginDrag( UnityEngine.Input.mousePosition ))
        {
            // nothing yet, just drag
        }

        // The isInCamera*Mode checks keep a look or pan that is already active from being started
        // again while the drag continues.
        if (inputStateTrackerCameraMove.DidBeginDrag( UnityEngine.Input.mousePosition ) &&
            false == isInCameraLookMode)
        {
            cursor.TryActivateCameraLook();
        }

        if (inputStateTrackerCameraPan.DidBeginDrag( UnityEngine.Input.mousePosition ) &&
            false == isInCameraPanMode)
        {
            cursor.TryActivateCameraPan();
        }

        inputStateTrackerCancel.DidBeginDrag( UnityEngine.Input.mousePosition );
    }
    
    private void CheckKeyPresses()
    {
        // Admin keys and mouse clicks run unconditionally, then escape and an active binding
        // capture can stop the rest.
        CheckAdminHotkeys();

        CheckMouseClicks();
        
        if (CheckForBindingEscape())
        {
            return;
        }

        // don't allow any other input while binding controls
        if (null != listeningAction)
        {
            return;
        }

        // Menu navigation runs only outside text input, and a handled navigation ends key
        // processing for the tick.
        if (false == isInTextInput && CheckMenuNavigationKeys())
        {
            return;
        }

        if (isInTextInput)
        {
            CheckTextInputHotkeys();
            return;
        }
        else if (GameManager.Instance.gameState != GameState.LaunchMenus)
        {
            // The map editor takes only camera movement, and cutscenes only fast-forward.
            // LaunchMenus gets nothing beyond the menu navigation above.
            if (GameManager.Instance.gameState == GameState.MapEditor)
            {
                CheckCameraMoveInputs();
            }
            else if (GameManager.Instance.gameState == GameState.Cutscene)
            {
                CheckCutsceneKeys();
            }
            else if (GameManager.Instance.gameState == GameState.InGame)
            {
                // The return value is ignored, so the game inputs below still run in the same tick
                // even after a universal key was handled.
                CheckUniversalInGameKeys();

                // An open build menu takes all remaining input. An open quick-build panel gets
                // only its own number and back keys. A modal blocking the world cursor allows menu
                // hotkeys but no cursor or camera input.
                if (Menu.Instance.buildMenu.IsVisible())
                {
                    // Skip other inputs.
                }
                else if (Menu.Instance.quickBuildPanel.IsVisible())
                {
                    CheckQuickBuildHotkeys();
                }
                else if (Menu.Instance.IsModalBlockingWorldCursor())
                {
                    CheckDefaultHotkeys(gameActionSet);
                    if (isUsingController)
                    {
                        CheckDefaultHotkeys(controllerActionSet);
                    }
                }
                else
                {
                    CheckGameInputs();
                    CheckCameraMoveInputs();
                }
            }
        }
    }

    private void CalcModifierKeys()
    {
        // Each modifier is compared with last tick's value and acted on only when it changes. Alt
        // refreshes visible hotbar hotkey hints and the cursor, Control marks the highlight stale,
        // and Shift notifies the cursor.
        bool wasControlButtonDown = isControlButtonDown;
        isControlButtonDown =   UnityEngine.Input.GetKey(KeyCode.LeftControl) ||
                                UnityEngine.Input.GetKey(KeyCode.RightControl);

        bool wasShiftButtonDown = isShiftButtonDown;
        isShiftButtonDown =     UnityEngine.Input.GetKey(KeyCode.LeftShift) ||
                                UnityEngine.Input.GetKey(KeyCode.RightShift);

        bool wasAltButtonDown = isAltButtonDown;
        isAltButtonDown =       UnityEngine.Input.GetKey(KeyCode.LeftAlt) ||
                                UnityEngine.Input.GetKey(KeyCode.RightAlt);

        if (wasAltButtonDown != isAltButtonDown)
        {
            if (null != Menu.Instance.hotbarPanel && 
                Menu.Instance.hotbarPanel.IsVisible())
            {
                Menu.Instance.hotbarPanel.RefreshHotkeyIndicators( isAltButtonDown );
            }
            CustomCursor.Instance.OnAltStateChanged( isAltButtonDown );
        }

        if (wasControlButtonDown != isControlButtonDown)
        {
            CustomCursor.Instance.SetHighlightStale();
        }

        if (wasShiftButtonDown != isShiftButtonDown)
        {
            CustomCursor.Instance.OnShiftStateChanged();
        }
    }
    
    // return bool if any input was handled
    private bool CheckGameInputs()
    {
        // Primary and secondary action keys come first, and a handled press stops the rest. Then
        // the keyboard set is read, then the controller set, but only while isUsingController.
        if (CheckActionKeys())
            return true;

        if (CheckGameInputs( gameActionSet ))
            return true;
        else
        {
            if (isUsingController)
            {
                return CheckGameInputs( controllerActionSet );
            }
        }
        return false;
    }

    // return bool if any input was handled
    private bool CheckGameInputs( GameActionSet actionSet )
    {
        // handle standard actions

        bool    handled = true;

        // At most one standard action per call comes from this else-if chain. If none matched, the
        // rotate and delete keys run in a placing or selected context, then the default hotkeys.
        if (actionSet.ToggleHotbar.WasPressed)
        {
            if (!Menu.Instance.hotbarPanel.IsVisible())
            {
                SoundManager.PlayInterfaceSoundEffect( SoundEffectType.OpenMenu );
                Menu.Instance.hotbarPanel.visibilityState = true;
                Menu.Instance.TestHotbarVisibility();
            }
            else
            {
                SoundManager.PlayInterfaceSoundEffect( SoundEffectType.CloseMenu );
                Menu.Instance.hotbarPanel.visibilityState = false;
                Menu.Instance.TestHotbarVisibility();
            }
        }
        else if (actionSet.ActivateHotbarItem1.WasPressed)
        {
            // Items 1 to 10 go to TestHotbar, which may shift them by 10 when Alt is held; groups
            // 1 to 4 load stored hotbar layouts.
            TestHotbar( 1 );
        }
        else if (actionSet.ActivateHotbarItem2.WasPressed)
        {
            TestHotbar( 2 );
        }
        else if (actionSet.ActivateHotbarItem3.WasPressed)
        {
            TestHotbar( 3 );
        }
        else if (actionSet.ActivateHotbarItem4.WasPressed)
        {
            TestHotbar( 4 );
        }
        else if (actionSet.ActivateHotbarItem5.WasPressed)
        {
            TestHotbar( 5 );
        }
        else if (actionSet.ActivateHotbarItem6.WasPressed)
        {
            TestHotbar( 6 );
        }
        else if (actionSet.ActivateHotbarItem7.WasPressed)
        {
            TestHotbar( 7 );
        }
        else if (actionSet.ActivateHotbarItem8.WasPressed)
        {
            TestHotbar( 8 );
        }
        else if (actionSet.ActivateHotbarItem9.WasPressed)
        {
            TestHotbar( 9 );
        }
        else if (actionSet.ActivateHotbarItem10.WasPressed)
        {
            TestHotbar( 10 );
        }
        else if (actionSet.ActivateHotbarGroup1.WasPressed)
        {
            LoadHotbar( 1 );
        }
        else if (actionSet.ActivateHotbarGroup2.WasPressed)
        {
            LoadHotbar( 2 );
        }
        else if (actionSet.ActivateHotbarGroup3.WasPressed)
        {
            LoadHotbar( 3 );
        }
        else if (actionSet.ActivateHotbarGroup4.WasPressed)
        {
            LoadHotbar( 4 );
        }
        else if (actionSet.CopyProperties.WasPressed)
        {
            // Copy takes the whole selection when one exists, otherwise it copies the properties
            // under the highlight.
            if (CustomCursor.Instance.selectedWorldEntities.isAssigned)
            {
                CustomCursor.Instance.PerformCopySelection();
            }
            else
            {
                CustomCursor.Instance.copyPropertiesTool.PipettePropertiesFromCurrentHighlight();
            }
        }
        else if (actionSet.PasteProperties.WasPressed)
        {
            cursor.copyPropertiesTool.PasteToCurrent();
        }
        else if (actionSet.PipetteTool.WasPressed)
        {
            // first test if we need to override PIPETTE
            if (cursor.primaryAction != null && cursor.primaryAction.TryPipetteOverride())
            {
                return true;
            }

            // Using the context menu and can just pipette from cursor block tool type
            if (cursor.IsAnyActionAssigned())
            {
                cursor.RevertToSelect();
            }
            // Using the actual selection cursor and can pipette the properties into cursor
            else 
            {
                cursor.copyPropertiesTool.PipettePropertiesAndCursorFromCurrentHighlight();
            }

        }
        // KEYS WITH TOGGLE STATE
        else if (actionSet.ToggleRemoveResourceTool.WasPressed)
        {
            // StoreBuildType before switching lets ToggleBackToBuildType restore the earlier tool
            // on the next press.
            if (CustomCursor.Instance.cursorTool == CursorTool.RemoveResource)
            {
                CustomCursor.Instance.ToggleBackToBuildType();
            }
            else
            {
                CustomCursor.Instance.StoreBuildType();
                CustomCursor.Instance.AssignPrimaryActionFromObject( EntityId.FromCursorTool( CursorTool.RemoveResource ) );
            }
        }
        else if (actionSet.ToggleRemoveCursor.WasPressed)
        {
            // Either remove variant counts as active, but toggling on always picks
            // RemoveBlockFilter.
            if (CustomCursor.Instance.cursorTool == CursorTool.RemoveBlockFilter ||
                CustomCursor.Instance.cursorTool == CursorTool.RemoveBlock )
            {
                CustomCursor.Instance.ToggleBackToBuildType();
            }
            else
            {
                CustomCursor.Instance.StoreBuildType();
                CustomCursor.Instance.AssignPrimaryActionFromObject( EntityId.FromCursorTool( CursorTool.RemoveBlockFilter ) );
            }
        }
        else if (actionSet.ToggleMoveCursor.WasPressed)
        {
            // Move and PickUpItem are toggled off through the primary action's Escape, not through
            // a stored build type.
            if (CustomCursor.Instance.cursorTool == CursorTool.Move)
            {
                cursor.primaryAction.Escape();
            }
            else
            {
                cursor.AssignPrimaryActionFromObject( EntityId.FromCursorTool( CursorTool.Move ) );
            }
        }
        else if (actionSet.TogglePickUpItemCursor.WasPressed)
        {
            if (CustomCursor.Instance.cursorTool == CursorTool.PickUpItem)
            {
                cursor.primaryAction.Escape();
            }
            else
            {
                cursor.AssignPrimaryActionFromObject( EntityId.FromCursorTool( CursorTool.PickUpItem ) );
            }
        }
        else if (actionSet.IncreaseToolSize.WasPressed)
        {
            // The size keys act only when a primary action exists whose size is not height-based.
            if (cursor.primaryAction != null &&
                cursor.primaryAction.IsCursorSizeHeight() == false)
            {
                cursor.ModifyToolSize( 1 );
            }
        }
        else if (actionSet.DecreaseToolSize.WasPressed)
        {
            if (cursor.primaryAction != null &&
                cursor.primaryAction.IsCursorSizeHeight() == false)
            {
                cursor.ModifyToolSize( -1 );
            }
        }
        else if (actionSet.CloseTopMenu.WasPressed)
        {
            cursor.CancelCurrentAction();
        }
        // KEYS WITH HELD STATE
        else if (actionSet.WorldCursorForward.IsPressed && false == doMenusHaveFocus)
        {
            OnHeldWorldCursor( (int)CursorNavigationDirection.Forward );
        }
        else if (actionSet.WorldCursorBack.IsPressed && false == doMenusHaveFocus)
        {
            OnHeldWorldCursor( (int)CursorNavigationDirection.Back );
        }
        else if (actionSet.WorldCursorRight.IsPressed && false == doMenusHaveFocus)
        {
            OnHeldWorldCursor( (int)CursorNavigationDirection.Right );
        }
        else if (actionSet.WorldCursorLeft.IsPressed && false == doMenusHaveFocus)
        {
            OnHeldWorldCursor( (int)CursorNavigationDirection.Left );
        }
        else if (actionSet.WorldCursorUp.IsPressed && false == doMenusHaveFocus)
        {
            OnHeldWorldCursor( (int)CursorNavigationDirection.Up );
        }
        else if (actionSet.WorldCursorDown.IsPressed && false == doMenusHaveFocus)
        {
            OnHeldWorldCursor( (int)CursorNavigationDirection.Down );
        }
        else
        {
            handled = false;
        }

        if (handled)
            return true;

        // This uses the parameterless overload, which reads the keyboard set and, with a
        // controller, the controller set, whichever set this call received. The Default context
        // skips it.
        if (inputContext == InputContext.PlacingObject)
        {
            if (CheckCursorInteractionKeys())
                return true;
        } 
        else if (inputContext == InputContext.SelectedObject)
        {
            if (CheckCursorInteractionKeys())
                return true;
        }

        // test for the default mouse keys
        if (CheckDefaultHotkeys( actionSet ))
            return true;

        return false;
    }

    /// <summary>
    /// Alt shifts to the second bank, so item 3 with Alt becomes slot 13. With Shift, the current
    /// primary action is stored into the slot, except while the Select tool is active, and global
    /// hotbars are saved when they are enabled. Without Shift, the slot is activated.
    /// </summary>
    private void TestHotbar( int hotbarNum )
    {
        if (isAltButtonDown)
        {
            hotbarNum += 10;
        }

        if (isShiftButtonDown)
        {
            if (cursor.cursorTool != CursorTool.Select)
            {
                SoundManager.PlayInterfaceSoundEffect( SoundEffectType.BuildBlock );
                Menu.Instance.hotbarPanel.SetHotbarNum( hotbarNum, CustomCursor.Instance._primaryAction.Value());
                Menu.Instance.hotbarPanel.StoreHotbarNum( hotbarNum );
                if (Preferences.useGlobalHotbars)
                {
                    GameManager.Instance.StoreGlobalHotbars();
                }
            }
        }
        else
        {
            Menu.Instance.hotbarPanel.ActivateHotbarNum( hotbarNum );
        }
    }

    private void OnHeldWorldCursor( int dir )
    {
        // Up and Down go through only when no primary action exists or its size is height-based.
        if (dir == (int)CursorNavigationDirection.Up ||
            dir == (int)CursorNavigationDirection.Down)
        {
            if (cursor.primaryAction != null && cursor.primaryAction.IsCursorSizeHeight() == false)
            {
                return;
            }
        }

        isWorldCursorNavPressed = true;
        // The first step in a direction is immediate and sets the long 0.30 s cooldown, and each
        // further step uses a shorter delay. With 1 repeat, t is 0 and the delay is 0.05 s. With
        // 3, t is 0.5, reduce is 0.675 and the delay is about 0.034 s. With 5 or more, reduce is
        // 0.35 and the delay is 0.0175 s.
        if (worldCursorNavigationCooldown <= 0)
        {
            cursor.NavigateWorld( dir );
            if (heldWorldCursorDirection == dir)
            {
                ++numWorldCursorRepeats;

                float   t       = Mathf.InverseLerp( 1f, 5f, numWorldCursorRepeats );
                float   reduce  = 1f - (t * 0.65f);
                
                worldCursorNavigationCooldown = shortWorldNavHoldDuration   * reduce;
            }
            else
            {
                numWorldCursorRepeats = 0;
                heldWorldCursorDirection = dir;
                worldCursorNavigationCooldown = longWorldNavHoldDuration;
            }
        }
        else
        {
            // The cooldown drains only while the key stays held; UpdateInput zeroes it once no
            // world-cursor key is held.
            worldCursorNavigationCooldown -= TimeManager.deltaMenuTime;
        }
    }

    /// <summary>
    /// Uses the same repeat scheme as OnHeldWorldCursor, but its state lives on the action set, so
    /// keyboard and controller repeat separately. The first repeat waits 0.12 s, and the fifth and
    /// later about 0.042 s (0.12 × 0.35).
    /// </summary>
    private void OnHeldMenuNavigation( GameActionSet actionSet, MoveDirection dir )
    {
        isMenuNavPressed = true;
        if (actionSet.menuNavigationCooldown <= 0)
        {
            cursor.TryNavigate( dir );
            if (actionSet.heldMenuNavigationDirection == dir)
            {
                ++actionSet.numMenuNavigationRepeats;

                float   t       = Mathf.InverseLerp( 1f, 5f, actionSet.numMenuNavigationRepeats );
                float   reduce  = 1f - (t * 0.65f);
                
                actionSet.menuNavigationCooldown = shortMenuNavHoldDuration   * reduce;
            }
            else
            {
                actionSet.heldMenuNavigationDirection = dir;
                actionSet.numMenuNavigationRepeats = 0;
                actionSet.menuNavigationCooldown = longMenuNavHoldDuration;
            }
        }
        else
        {
            actionSet.menuNavigationCooldown -= TimeManager.deltaMenuTime;
        }
    }

    // return bool if any input was handled
    private bool CheckMenuNavigationKeys()
    {
        // Escape goes to the cursor first; only when the cursor reports nothing to escape does the
        // game menu open.
        if (UnityEngine.Input.GetKeyDown(KeyCode.Escape))
        {
            if (false == cursor.Escape())
            {
                Menu.Instance.ShowGameMenu();
                return true;
            }
        }

        if (CheckMenuNavigationKeys( gameActionSet ))
            return true;
        if (isUsingController)
        {
            if (CheckMenuNavigationKeys( controllerActionSet ))
                return true;
        }
    
        return false;
    }

    /// <summary>
    /// Tabs are handled even without menu focus, but everything else needs focus. A direction needs
    /// an axis value above 0.5, and directions are tested up, right, down, left, so a diagonal with
    /// 0.7 on both axes moves up. With no direction held, the repeat timers reset, and confirm and
    /// then CloseTopMenu get a turn.
    /// </summary>
    private bool CheckMenuNavigationKeys( GameActionSet actionSet )
    {
        bool    handled = true;
        bool    confirmPressed = actionSet.MenuConfirm.WasPressed;
        // Reset on each call. The wrapper calls this for the controller set only after the
        // keyboard set returned false.
        isMenuNavPressed = false;

        float   menuNavThreshold = 0.5f;

        if (actionSet.MenuTabLeft.WasPressed)
        {
            // With no panel focused, the tab buttons jump into the game menu from basic selection.
            // Otherwise they switch tabs in the focused panel, and a failed switch falls through.
            if (null == cursor.menuPanelWithFocus)
            {
                if (cursor.primaryAction != null && cursor.primaryAction.IsInBasicSelectionMode())
                {
                    Menu.Instance.JumpCursorToGameMenu();
                    return true;
                }
            }
            else 
            {
                if (cursor.menuPanelWithFocus.TryNavigateTab( -1 ))
                {
                    return true;
                }
            }
        }
        else if (actionSet.MenuTabRight.WasPressed)
        {
            if (null == cursor.menuPanelWithFocus)
            {
                if (cursor.primaryAction != null && cursor.primaryAction.IsInBasicSelectionMode())
                {
                    Menu.Instance.JumpCursorToGameMenu();
                    return true;
                }
            }
            else 
            {
                if (cursor.menuPanelWithFocus.TryNavigateTab( 1 ))
                {
                    return true;
                }
            }
        }

        // Don't handle the rest if we don't have any focus for it.
        if (false == doMenusHaveFocus)
        {
            return false;
        }

        // After TryActivateMenuNavigation has selected a default button, directions are ignored
        // and the timers held at reset until isWaitingForNeutralMenuNavigation is cleared.
        if (actionSet.isWaitingForNeutralMenuNavigation)
        {
            actionSet.ResetMenuNavigationTimers();
            return false;
        }

        if (actionSet.MenuNavigate != Vector2.zero)
        {
            if (actionSet.MenuNavigateUp.Value > menuNavThreshold)
            {
                if (TryActivateMenuNavigation( actionSet ))
                {
                    return true;
                }
                OnHeldMenuNavigation( actionSet, MoveDirection.Up );
                isMenuNavPressed = true;
            }
            else if (actionSet.MenuNavigateRight.Value > menuNavThreshold)
            {
                if (TryActivateMenuNavigation( actionSet ))
                {
                    return true;
                }
                OnHeldMenuNavigation( actionSet, MoveDirection.Right );
                isMenuNavPressed = true;
            }
            else if (actionSet.MenuNavigateDown.Value > menuNavThreshold)
            {
                if (TryActivateMenuNavigation( actionSet ))
                {
                    return true;
                }
                OnHeldMenuNavigation( actionSet, MoveDirection.Down );
                isMenuNavPressed = true;
            }
            else if (actionSet.MenuNavigateLeft.Value > menuNavThreshold)
            {
                if (TryActivateMenuNavigation( actionSet ))
                {
                    return true;
                }
                OnHeldMenuNavigation( actionSet, MoveDirection.Left );
                isMenuNavPressed = true;
            }
        }
        if (isMenuNavPressed == false)
        {
            actionSet.ResetMenuNavigationTimers();
            handled = false;
        }

        // Not handled (We didn't use a menu navigation key), handle confirm and cancel in that order.
        if (false == handled)
        {
            if (confirmPressed)
            {
                if (TryActivateMenuNavigation( actionSet ))
                {
                    return true;
                }

                cursor.TryNavigateConfirm();
                // Marks confirm as consumed by the menu, so CheckActionKeys does not also turn it
                // into a world primary action until CheckKeyReleases sees it released.
                actionSet.isWaitingForConfirmRelease = true;
                return true;
            }
            else if (actionSet.CloseTopMenu.WasPressed)
            {
                // Put us back to selection mode if we are in directional nav.
                if (TryActivateMenuNavigation( actionSet ) && 
                    null != cursor.selectedMenuElement)
                {
                    return true;
                }

                cursor.TryNavigateBack();
                return true;
            }
        }
        
        return handled;
    }

    private void LoadHotbar( int hotbarGroupNum )
    {
        // Group numbers are 1-based while the stored index is 0-based, so group 2 sets index 1.
        // The loop does not stop at a match: every record assigned to the slot is loaded in turn
        // and the last one stays. The panel is shown if hidden and its active item selected.
        var record = Preferences.useGlobalHotbars ?
                    GameManager.Instance.globalHotbarConfigRecords :
                    GameManager.Instance.hotbarConfigRecords;

        foreach (HotbarConfigRecord item in record)
        {
            if (item.assignedSlot == hotbarGroupNum)
            {
                SoundManager.PlayInterfaceSoundEffect( SoundEffectType.ButtonPressUp );
                Menu.Instance.hotbarPanel.LoadConfigRecord( item );
                if (Preferences.useGlobalHotbars)
                {
                    GameManager.Instance.globalHotbarIndex = hotbarGroupNum - 1;
                }
                else
                {
                    GameManager.Instance.currentHotbarIndex = hotbarGroupNum - 1;
                }

                if (false == Menu.Instance.hotbarPanel.IsVisible())
                {
                    SoundManager.PlayInterfaceSoundEffect( SoundEffectType.OpenMenu );
                    Menu.Instance.hotbarPanel.Show();
                    Menu.Instance.hotbarPanel.visibilityState = true;
                }
                Menu.Instance.hotbarPanel.SelectActiveHotbarItem();
            }
        }                                    
    }

    // Clears previous inputs from this game tick.
    private void ClearCameraInputs()
    {
        // Also called mid-tick when a neutral-axis hold is detected, which zeroes mouseDelta as
        // well.
        cameraMoveInput = Vector2.zero;
        mouseDelta = Vector2.zero;
        cameraRotateDirectionHorizontal = 0;
        cameraRotateDirectionVertical = 0;
        zoomInput = 0;
    }
    
    // return bool if any input was handled
    private bool CheckActionKeys()
    {
        // The keyboard set is always checked, and the controller set while isUsingController, even
        // when the first set already handled a press, so both can act in the same tick.
        bool    primaryHandled = CheckActionKeys( gameActionSet );
        bool    secondaryHandled = isUsingController && CheckActionKeys( controllerActionSet );

        return primaryHandled || secondaryHandled;
    }

    private bool CheckActionKeys( GameActionSet actionSet )
    {
        // A press returns before the hold test, so the press tick never also counts as a hold.
        if (actionSet.PrimaryAction.WasPressed)
        {
            cursor.OnPrimaryActionDown();
            return true;
        }
        if (actionSet.PrimaryAction.IsPressed)
        {
            cursor.OnPrimaryActionHold();
        }

        // MenuConfirm doubles as the primary action only with no menu focus, and only after any
        // confirm that a menu used has been released.
        if (false == doMenusHaveFocus &&
            false == actionSet.isWaitingForConfirmRelease)
        {
            if (actionSet.MenuConfirm.WasPressed)
            {
                cursor.OnPrimaryActionDown();
                return true;
            }
            if (actionSet.MenuConfirm.IsPressed)
            {
                cursor.OnPrimaryActionHold();
            }
        }

        if (actionSet.SecondaryAction.WasPressed)
        {
            cursor.OnSecondaryActionDown();
            return true;
        }
        if (actionSet.SecondaryAction.IsPressed)
        {
            cursor.OnSecondaryActionHold();
        }

        return false;
    }

    public static bool IsCursorOverScreen()
    {
        // A rectangle from (0,0) to the screen size in pixels, the same space as
        // Input.mousePosition.
        Rect r = new Rect(0, 0, Screen.width, Screen.height);
        return r.Contains(UnityEngine.Input.mousePosition);
    }

    /// <summary>
    /// Returns a scroll step that pulls the camera anchor toward the screen centre, in proportion
    /// to its pixel offset and scaled by 2 × deltaMenuTime. Example: on a 1920-wide screen, an
    /// anchor at x 1160 is 200 pixels off centre, so at a deltaMenuTime of 0.016 the X step is 6.4.
    /// </summary>
    public Vector2 ScreenEdgeMoveController()
    {
        // cam position toward origin
        Vector3 screenPos =  CameraManager.Instance.gameCamera.WorldToScreenPoint( cursor.cameraAnchorPoint );
       
        float screenX = Screen.width * 0.5f; // screen center X;
        float screenY = Screen.height * 0.5f ; // screen center Y; 
        
        float deltaX = screenPos.x - screenX;
        float deltaY = screenPos.y - screenY;

        deltaX *= TimeManager.deltaMenuTime * 2f;
        deltaY *= TimeManager.deltaMenuTime * 2f;
        return new Vector2(deltaX, deltaY);
    }

    // return any mouse scroll offset
    public Vector2 ScreenEdgeMove()
    {
        // No scrolling while the application is unfocused, outside the in-game state, over menus,
        // or while controller camera input steers the cursor.
        if (UnityEngine.Application.isFocused == false ||
            GameManager.Instance.gameState != GameState.InGame ||
            CustomCursor.Instance.isOverMenus)
        {
            return Vector2.zero;
        }

        if (isCameraControllingWorldCursor)
        {
            return Vector2.zero;
        }

        // In BlockCursorSelect the camera recentres on the cursor instead of reading the screen
        // edges.
        if (worldCursorMode == WorldCursorMode.BlockCursorSelect)
        {
            return ScreenEdgeMoveController();
        }
        
        if (!allowScreenEdgeScrolling || !IsCursorOverScreen())
        {
            return Vector2.zero;
        }

        // Bands 10 pixels wide on each edge, with a full strength of 2 per axis.
        const float screenEdgeThreshold = 10f;
        const float screenEdgeThresholdBottom = 10f;
        const float screenEdgeStrength = 2f;

        float xMove = 0f;
        float yMove = 0f;

        Vector2 mousePos = UnityEngine.Input.mousePosition;

        if (mousePos.x <= screenEdgeThreshold && mousePos.x >= 0f)
        {
            xMove = -screenEdgeStrength;
        }
        else if( mousePos.x >= Screen.width - screenEdgeThreshold && mousePos.x <= Screen.width)
        {
            xMove =  screenEdgeStrength;
        }

        if (mousePos.y <= screenEdgeThresholdBottom && mousePos.y >= 0f)
        {
            yMove = -screenEdgeStrength;
        }
        else if (mousePos.y >= Screen.height - screenEdgeThreshold && mousePos.y <= Screen.height)
        {
            yMove =  screenEdgeStrength;
        }

        if (Mathf.Approximately( xMove, 0f ) && 
            Mathf.Approximately( yMove, 0f ))
        {
            timeAtScreenEdge = 0f;
        }
        else
        {
            // Ramp: there is no scrolling for the first 0.1 s at an edge and full strength after
            // 0.5 s. Example: after 0.3 s the factor is 0.5, so the move is 1 instead of 2.
            timeAtScreenEdge += TimeManager.deltaMenuTime;
            xMove *= Mathf.InverseLerp( 0.1f, 0.5f, timeAtScreenEdge );
            yMove *= Mathf.InverseLerp( 0.1f, 0.5f, timeAtScreenEdge );
        }

        return new Vector2( xMove, yMove );
    }

    public void ClearCameraMoveFlags()
    {
        isInCameraPanMode = false;
        isInCameraLookMode = false;
    }

    private void CheckKeyReleases()
    {
        // Both sets are always checked for releases, even without a controller, so a press begun
        // on either set gets its release.
        CheckKeyReleases( gameActionSet );
        CheckKeyReleases( controllerActionSet );
    }

    private void CheckKeyReleases( GameActionSet actionSet )
    {
        if (actionSet.PrimaryAction.WasReleased)
        {
            cursor.OnPrimaryActionRelease();
        }
        // The flag clears once confirm is no longer down. Testing !IsPressed as well as
        // WasReleased also catches confirm being up in a tick with no release edge.
        if (actionSet.isWaitingForConfirmRelease)
        {
            if (actionSet.MenuConfirm.WasReleased ||
                    ! actionSet.MenuConfirm.IsPressed)
            {
                actionSet.isWaitingForConfirmRelease = false;
            }
        }
        if (false == doMenusHaveFocus && actionSet.MenuConfirm.WasReleased)
        {
            cursor.OnPrimaryActionRelease();
        }

        if (actionSet.SecondaryAction.WasReleased)
        {
            cursor.OnSecondaryActionRelease();
        }

        // A Cancel release reverts to select only in game, and only if the cancel tracker judged
        // it a click. This completes the cancel deferred in CheckUniversalInGameKeys.
        if (actionSet.Cancel.WasReleased)
        {
            if (inputStateTrackerCancel.DidClick() && 
                (GameManager.Instance.gameState == GameState.InGame))
            {
                cursor.RevertToSelect();
            }
        }
        // Releasing look or pan ends the mode, marks the highlight stale and resets the tracker,
        // even if the mode never started.
        if (actionSet.CameraLookMode.WasReleased)
        {
            if (isInCameraLookMode)
            {
                isInCameraLookMode = false;
                cursor.SetHighlightStale();
            }

            inputStateTrackerCameraMove.Reset();
        }

        if (actionSet.CameraPanMode.WasReleased)
        {
            if (isInCameraPanMode)
            {
                isInCameraPanMode = false;
                cursor.SetHighlightStale();
            }

            inputStateTrackerCameraPan.Reset();
        }

    }

    private void CheckCameraMoveInputs()
    {
        if (ignoreAdditionalKeys)
        {
            return;
        }

        // Controller camera movement wins over keyboard when it is non-zero and not being ignored.
        // With menu focus, the controller movement is not taken, cameraMoveInput keeps its cleared
        // zero, and keyboard movement is not read either in that tick.
        if ((            controllerActionSet.CameraMove.Value != Vector2.zero) && 
            (            ignoreControllerMoveUntilAffirmativelyActivated == false))
        {
            if (false == doMenusHaveFocus)
            {
                cameraMoveInput = controllerActionSet.CameraMove.Value;

                // Controller movement takes over the block cursor when in grid navigation or
                // already in a directional world-cursor mode.
                if (isInGridNavigationMode || worldCursorMode != WorldCursorMode.FreeSelection)
                {
                    worldCursorMode = WorldCursorMode.BlockCursorSelect;
                    cursor.TestSelectionGridColliderState();
                    isCameraControllingWorldCursor = true;
                }
                isInGridNavigationMode = false;
            }
        }
        else if ( gameActionSet.CameraMove.Value != Vector2.zero )
        {
            cameraMoveInput = gameActionSet.CameraMove.Value;
            isCameraControllingWorldCursor = false;
        }
        else
        {
            isCameraControllingWorldCursor = false;

            cameraMoveInput = Vector2.zero;
        }

        if (cameraMoveInput != Vector2.zero)
        {
            // Pan origin example: on a 1920×1080 screen, a mouse at (1600, 540) when movement
            // starts gives an origin of (1280, 540). Moving the mouse to (1760, 540) then gives
            // cameraPanDelta.x = (1760 − 1280) / 1920 × 8 = 2.
            if (!isMovingCamera)
            {
                Vector2 screenCenter = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
                cameraPanOrigin = new Vector2(
                        (UnityEngine.Input.mousePosition.x + screenCenter.x) / 2f,
                        (UnityEngine.Input.mousePosition.y + screenCenter.y) / 2f
                    );

                TutorialManager.TryMoveCamera();
            }
            isMovingCamera = true;
        }
        else
        {
            isMovingCamera = false;
        }
        

        cameraRotateDirectionHorizontal = 0;
        cameraRotateDirectionVertical = 0;

        if (isMovingCamera)
        {
            cameraPanDelta = new Vector2(
                (UnityEngine.Input.mousePosition.x - cameraPanOrigin.x) / Screen.width * 8,
                (UnityEngine.Input.mousePosition.y - cameraPanOrigin.y) / Screen.height * 8
            );
        }
        else
        {
            cameraPanDelta = Vector2.zero;
        }

        // Keyboard/mouse rotation is taken as is. Controller rotation is added on top after a
        // per-axis 0.2 cut and the gamepad multipliers. Example: a stick X of 0.15 adds nothing,
        // while 0.6 with the default X multiplier of 2 adds 1.2.
        cameraRotateDirectionHorizontal = gameActionSet.CameraRotate.Value.x;
        cameraRotateDirectionVertical   = gameActionSet.CameraRotate.Value.y;

        // dead zone was already being checked once
        float gCameraRotateX = controllerActionSet.CameraRotate.Value.x;
        float gCameraRotateY = controllerActionSet.CameraRotate.Value.y;

        if (Mathf.Abs(gCameraRotateX) < deadZone)
            gCameraRotateX = 0f;
        if (Mathf.Abs(gCameraRotateY) < deadZone)
            gCameraRotateY = 0f;

        cameraRotateDirectionHorizontal += gCameraRotateX * gamepadCameraRotateMultiplier.x;
        cameraRotateDirectionVertical += gCameraRotateY * gamepadCameraRotateMultiplier.y;

        zoomInput = 0;
        // Zoom steps of plus or minus 0.1 apply only away from menus. Zoom in wins when both are
        // held, and either direction marks the camera projection stale.
        if (cursor.isOverMenus == false)
        {
            if (gameActionSet.CameraZoomIn.IsPressed ||
                controllerActionSet.CameraZoomIn.IsPressed)
            {
                CameraManager.Instance.isProjectionMatrixStale = true;
                zoomInput = 0.1f;
            }
            else if (gameActionSet.CameraZoomOut.IsPressed ||
                controllerActionSet.CameraZoomOut.IsPressed)
            {
                CameraManager.Instance.isProjectionMatrixStale = true;
                zoomInput = -0.1f;
            }
            else
            {
                zoomInput = 0;
            }
        }

        // A neutral-axis hold on either set wipes every camera input gathered above for this tick.
        if (gameActionSet.TestHoldForCameraNeutralAxis())
        {
            ClearCameraInputs();
        }
        if (controllerActionSet.TestHoldForCameraNeutralAxis())
        {
            ClearCameraInputs();
        }

        CheckCameraListeners();
    }

    private void CheckCameraListeners()
    {
        // Look and pan tracking start only when the press is not over a highlighted menu element;
        // UpdateClickAndDragListeners turns a drag on them into look or pan mode.
        if (null == cursor.highlightedMenuElement)
        {
            if (gameActionSet.CameraLookMode.WasPressed)
            {
                inputStateTrackerCameraMove.BeginListening();
            }
            if (gameActionSet.CameraPanMode.WasPressed)
            {
                inputStateTrackerCameraPan.BeginListening();
            }
        }
    }

    public static string TextForActionMode( PlayerActionMode actionMode )
    {
        // Labels and bindings come from the active action set, so they describe the device
        // currently in use.
        PlayerAction        action = PlayerActionForActionMode( actionMode );
        return TextDisplay.LabelForGameAction( action.Name );
    }

    public bool IsMapped( PlayerActionMode actionMode )
    {
        PlayerAction        action = PlayerActionForActionMode( actionMode );
        return GameActionSet.IsMapped( action );
    }

    public string TextForBinding(PlayerActionMode actionMode)
    {
        PlayerAction        action = PlayerActionForActionMode( actionMode );
        return GameActionSet.LabelForActionBinding( action );
    }

    private void OnDisable()
    {
        gameActionSet.Destroy();
        controllerActionSet.Destroy();
    }

    public static PlayerAction PlayerActionForActionMode( PlayerActionMode mode )
    {
        // Reads the set through CustomCursor.Instance.userInput rather than through an instance of
        // this class.
        var actionSet = CustomCursor.Instance.userInput.activeActionSet;

        switch (mode)
        {
            case PlayerActionMode.Build:
                return actionSet.BuildMenu;
            case PlayerActionMode.QuickBuild:
                return actionSet.QuickBuild;
            case PlayerActionMode.Economy:
                return actionSet.EconomyMenu;
            case PlayerActionMode.Status:
                return actionSet.StatusMenu;
            case PlayerActionMode.WorldData:
                return actionSet.DataOverlay;
            case PlayerActionMode.GoodsSupply:
                return actionSet.GoodsSupplyMenu;
            case PlayerActionMode.Production:
                return actionSet.ProductionMenu;
            case PlayerActionMode.Menu:
                return actionSet.OpenGameMenu;
            case PlayerActionMode.Remove:
                return actionSet.ToggleRemoveCursor;
            case PlayerActionMode.RemoveResource:
                return actionSet.ToggleRemoveResourceTool;
            case PlayerActionMode.Move:
                return actionSet.ToggleMoveCursor;
            case PlayerActionMode.PickUpItem:
                return actionSet.TogglePickUpItemCursor;
            case PlayerActionMode.Research:
                return actionSet.ResearchMenu;
            case PlayerActionMode.Inventory:
                return actionSet.InventoryMenu;
            case PlayerActionMode.VictoryConditions:
                return actionSet.VictoryConditionsMenu;
            case PlayerActionMode.Workers:
                return actionSet.WorkerMenu;
            // Pause and Unpause share TogglePause, and any mode without a case returns null.
            case PlayerActionMode.Pause:
                return actionSet.TogglePause;
            case PlayerActionMode.Unpause:
                return actionSet.TogglePause;
            case PlayerActionMode.ToggleGridView:
                return actionSet.ToggleGridOverlay;
            case PlayerActionMode.AltCursor:
                return actionSet.AltCursor;
            case PlayerActionMode.AltCursorReverse:
                return actionSet.AltCursorReverse;
            case PlayerActionMode.ViewMana:
                return actionSet.ManaPipeOverlay;
            case PlayerActionMode.ViewSteam:
                return actionSet.SteamPipeOverlay;
            case PlayerActionMode.ViewWater:
                return actionSet.WaterPipeOverlay;
            case PlayerActionMode.ViewOmni:
                return actionSet.OmniPipeOverlay;
            case PlayerActionMode.ViewMining:
                return actionSet.MiningOverlay;
            case PlayerActionMode.ViewGrid:
                return actionSet.GridOverlay;
            case PlayerActionMode.ColumnSelect:
                return actionSet.ColumnSelectMode;
            case PlayerActionMode.BlockSelect:
                return actionSet.BlockSelectMode;
            case PlayerActionMode.IncreaseCursorToolSize:
                return actionSet.IncreaseToolSize;
            case PlayerActionMode.DecreaseCursorToolSize:
                return actionSet.DecreaseToolSize;
            default:
                return null;
        }
    }

    public void ListenForRemap( PlayerAction action, OnBindingChanged onChanged )
    {
        // Starts binding capture. The action listens for its next input, and the interrupt overlay
        // shows the action's label. All key handling past admin, mouse and escape pauses until
        // OnBindingFound or CancelListen clears listeningAction.
        action.ListenForBinding();
        Menu.Instance.listenTargetActionLabel.text = LabelForGameAction( action );
        Menu.Instance.listenInterruptOverlay.SetActive( true );
        listeningAction = action;
        onBindingChanged = onChanged;
    }

    public void OnBindingFound()
    {
        // State is cleared before the callback runs, so the callback sees capture already ended.
        listeningAction = null;
        Menu.Instance.listenInterruptOverlay.SetActive( false );
        onBindingChanged?.Invoke();
    }

    public void CancelListen()
    {
        // Does nothing when no capture is active; Escape during capture reaches here through
        // CheckForBindingEscape.
        if (listeningAction != null)
        {
            listeningAction.StopListeningForBinding();
            listeningAction = null;
            Menu.Instance.listenInterruptOverlay.SetActive( false );
            onBindingChanged?.Invoke();
        }
    }

    public string LabelForGameAction( PlayerAction action )
    {
        // Quick-build items 1 to 12 share one format string with their localized number; every
        // other action uses the generic label.
        if (action == quickBuildActionSet.Item1)  return TextDisplay.FormattedString("InputActivateQuickBuildItem", TextDisplay.LocalizedNumber(1, true)); 
        if (action == quickBuildActionSet.Item2)  return TextDisplay.FormattedString("InputActivateQuickBuildItem", TextDisplay.LocalizedNumber(2, true)); 
        if (action == quickBuildActionSet.Item3)  return TextDisplay.FormattedString("InputActivateQuickBuildItem", TextDisplay.LocalizedNumber(3, true)); 
        if (action == quickBuildActionSet.Item4)  return TextDisplay.FormattedString("InputActivateQuickBuildItem", TextDisplay.LocalizedNumber(4, true)); 
        if (action == quickBuildActionSet.Item5)  return TextDisplay.FormattedString("InputActivateQuickBuildItem", TextDisplay.LocalizedNumber(5, true)); 
        if (action == quickBuildActionSet.Item6)  return TextDisplay.FormattedString("InputActivateQuickBuildItem", TextDisplay.LocalizedNumber(6, true)); 
        if (action == quickBuildActionSet.Item7)  return TextDisplay.FormattedString("InputActivateQuickBuildItem", TextDisplay.LocalizedNumber(7, true)); 
        if (action == quickBuildActionSet.Item8)  return TextDisplay.FormattedString("InputActivateQuickBuildItem", TextDisplay.LocalizedNumber(8, true)); 
        if (action == quickBuildActionSet.Item9)  return TextDisplay.FormattedString("InputActivateQuickBuildItem", TextDisplay.LocalizedNumber(9, true)); 
        if (action == quickBuildActionSet.Item10) return TextDisplay.FormattedString("InputActivateQuickBuildItem", TextDisplay.LocalizedNumber(10, true));
        if (action == quickBuildActionSet.Item11) return TextDisplay.FormattedString("InputActivateQuickBuildItem", TextDisplay.LocalizedNumber(11, true));
        if (action == quickBuildActionSet.Item12) return TextDisplay.FormattedString("InputActivateQuickBuildItem", TextDisplay.LocalizedNumber(12, true));
        return TextDisplay.LabelForGameAction( action.Name );
    }

    protected void OnDestroy()
    {
        // Removes the handler added in Awake.
        InputManager.OnActiveDeviceChanged -= OnActiveDeviceChanged;
    }
}
