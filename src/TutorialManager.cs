/*
 * Runs the first campaign's step-by-step tutorial and keeps a snapshot of locked build options so
 * it can announce new unlocks. Game events call the On... handlers, which set progress flags or
 * counters and then usually call AssessState. AssessState checks the flags in a fixed order and
 * passes the first unmet step to TryAdvance. TryAdvance either jumps to that state through
 * AdvanceToState (from Begin, or once completion is confirmed) or marks the current step complete
 * on the tutorial panel. AdvanceToState stores the new state, shows it and rebuilds the completion
 * conditions the panel reads. LoadCurrentLockedState must fill the lock lists before
 * NewUnlockNotifications can compare them with UnlockManager.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

#nullable enable

/// <summary>
/// Marked serializable. Fields tagged NonSerialized are left out of serialization by the language
/// rules, so the alert lists, the caps, currentState and the confirmation flag are never part of
/// the serialized form.
/// </summary>
[System.Serializable]
public class TutorialManager {

    /// <summary>
    /// Resolved through the menu singleton on every access, so it can only be used while
    /// Menu.Instance exists.
    /// </summary>
    private static TutorialPanel panel => Menu.Instance.tutorialPanel;

    /// <summary>
    /// True only after the state leaves None and before it reaches Completed, and only while the
    /// tutorial preference is on. Most handlers and TryAdvance return early when this is false, so
    /// Reset (which sets None) stops all tutorial reactions.
    /// </summary>
    public static bool IsRunningTutorial => TutorialManager.Instance.currentState != TutorialState.None &&
        TutorialManager.Instance.currentState != TutorialState.Completed && Preferences.IsTutorialEnabled;

    /// <summary>
    /// The manager instance is owned by GameManager; this property only reads it and never creates
    /// one.
    /// </summary>
    public static TutorialManager Instance => GameManager.Instance.tutorialManager;

	/// <summary>
	/// Build buttons that should show an alert badge. AddAlert keeps each type listed once, and
	/// GetAlertState answers per button.
	/// </summary>
	[System.NonSerialized] public readonly List<BuildingType> buildingAlerts;
	[System.NonSerialized] public readonly List<StructureType> structureAlerts;
	[System.NonSerialized] public readonly List<ItemType> workerAlerts;
	/// <summary>
	/// Snapshot of types that were still locked by requirements when LoadCurrentLockedState ran.
	/// NewUnlockNotifications announces entries that have since become Available and then removes
	/// them, so each unlock is reported once.
	/// </summary>
	readonly List<BuildingType> lockedBuildings;
	readonly List<RecipeType> lockedRecipes;
	readonly List<StructureType> lockedStructures;
	readonly List<ItemType> lockedWorkers;
	/// <summary>
	/// Last seen house and base caps. NewUnlockNotifications compares them with the GameManager's
	/// current caps to announce capacity increases, then copies the new values in.
	/// </summary>
	[System.NonSerialized] public int houseMax;
	[System.NonSerialized] public int baseMax;
	[System.NonSerialized] public bool hasDismissedTutorialPanel;
    /// <summary>
    /// Happiness the RaiseHappiness step requires. OnHappinessChanged compares against it, and
    /// TextForStep shows it in the step text.
    /// </summary>
    const int TargetHappiness = 25;
    /// <summary>
    /// One conditions object reused across all steps. AdvanceToState clears and refills it for each
    /// state, and CurrentTutorialConditions hands the same instance to the UI.
    /// </summary>
    readonly VictoryConditions currentCompletionConditions;

    const int RequiredWoodToGather = 4;
    const int NumHousesRequired = 4;
    /// <summary>
    /// Starting counts that AssessFlagsFromGameState subtracts from live totals to estimate
    /// progress from a loaded world.
    /// </summary>
    const int NumStartingWorkers = 5;
    const int NumStartingWood = 10;
    /// <summary>
    /// Shared-inventory counts taken by StoreSharedInventory. CalcSharedInventoryChanges measures
    /// gains against them.
    /// </summary>
    int numWoodBaseline = 0;
    int numPlanksBaseline = 0;
    const int NumWorkersRequired = 2;
    const int NumFlourToSell = 3;
    const int RequiredYellowCoins = 5;
    const int NumFootPathsToBuild = 5;
    const int NumConveyorBeltsToBuild = 5;

    /// <summary>
    /// None means no tutorial is running. Begin makes the next TryAdvance jump straight to the
    /// requested step. Completed ends the tutorial.
    /// </summary>
    [System.NonSerialized] public TutorialState currentState = TutorialState.None;

    // Flags
    public bool hasBuiltBase = false;
    /// <summary>
    /// Checked first by AssessState. Within this class it is set only by AssessFlagsFromGameState,
    /// when a house already exists.
    /// </summary>
    public bool hasShownWelcome = false;
    public bool hasMovedCamera = false;
    public bool hasCreatedWorkers = false;
    /// <summary>
    /// Counts agent spawns while the worker step is open. Reaching NumWorkersRequired sets
    /// hasCreatedWorkers.
    /// </summary>
    public int numWorkersCreated = 0;
    public bool hasBuiltHouse = false;
    public bool hasGatheredWood = false;
    /// <summary>
    /// Wood gained toward RequiredWoodToGather. It is fed by CalcSharedInventoryChanges during play
    /// and recomputed from stock in AssessFlagsFromGameState.
    /// </summary>
    public int numWoodGathered = 0;
    public int numFootPathsCreated = 0;
    /// <summary>
    /// Guards the one-time conveyor belt grant in AssessState, so repeated assessments during
    /// BuildConveyorBelt grant only once.
    /// </summary>
    public bool hasGiftedConveyorBelts = false;
    public int numConveyorBeltsCreated = 0;
    public bool hasSuppliedHouse = false;
    /// <summary>
    /// Running total of Gold gained while the SupplyHouse goal is open. Reaching
    /// RequiredYellowCoins sets hasSuppliedHouse.
    /// </summary>
    public int numYellowCoinsEarned = 0;
    public bool hasBuiltFootpath = false;
    public bool hasBuiltConveyorBelts = false;
    public bool hasBuiltGrainMill = false;
    public bool hasBuiltLumberMill = false;
    public bool hasSelectedPlankRecipe = false;
    public bool hasCraftedPlank = false;
    public bool hasCollectedPlanks = false;
    public bool hasBuiltSchool = false;
    public bool hasOpenedResearchPanel = false;
    public bool hasEarnedResearchPoint = false;
    public bool hasCraftedPaper = false;
    public bool hasCompletedResearch = false;
    public bool hasBuiltMarket = false;
    public bool hasConnectedMarketToHouse = false;
    public bool hasSuppliedMarket = false;
    public bool hasBuiltGeneralGoods = false;
    public bool hasSupppliedGeneralGoods = false;
    public bool hasEarnedRedCoin = false;
    public bool hasSoldFlour = false;
    public bool hasDisplayedProductionPlacement = false;
    public bool hasBuiltWorkshop = false;
    public bool hasBuiltStoneMason = false;
    public bool hasBuiltBarn = false;
    public bool hasBuiltWagon = false;
    public bool hasBuiltChute = false;
    public bool hasSuppliedChute = false;
    public bool hasUpgradedBase = false;
    public bool hasUpgradedHouse = false;
    public bool hasBuiltSteamGenerator = false;
    public bool hasAddedWorker = false;
    public bool hasRaisedHappiness = false;
    public bool hasOpenedVictoryConditionsPanel = false;
    public bool hasViewedPipes = false;
    public bool hasPausedGame = false;
    /// <summary>
    /// Checked last in AssessState. When true, AssessFlagsFromGameState puts the manager straight
    /// into Completed.
    /// </summary>
    public bool hasCompletedTutorial = false;

    /// <summary>
    /// Shared buffer for TutorialInstructions. It is cleared at the start of each call, so the
    /// Append helpers only make sense inside that method.
    /// </summary>
    StringBuilder stringBuilder;

    /// <summary>
    /// When true, the next TryAdvance moves to the requested state. This class only clears it (in
    /// AdvanceToState), so setting it is left to callers.
    /// </summary>
    [System.NonSerialized] public bool hasConfirmedCompletionOfCurrentStep = false;

    /// <summary>
    /// Creates empty alert and lock lists and a fresh conditions object. The state starts at None,
    /// so nothing reacts to game events until a state such as Begin is set.
    /// </summary>
    public TutorialManager() {
        buildingAlerts = new List<BuildingType>();
        structureAlerts = new List<StructureType>();
        workerAlerts = new List<ItemType>();
        lockedBuildings = new List<BuildingType>();
        lockedRecipes = new List<RecipeType>();
        lockedStructures = new List<StructureType>();
        lockedWorkers = new List<ItemType>();

        houseMax = 0;
        baseMax = 0;
        currentState = TutorialState.None;
        stringBuilder = new StringBuilder();
        currentCompletionConditions = new VictoryConditions();
    }

    #region Text
    /// <summary>
    /// Fills the gather template with the count first and the item label second, as the localized
    /// string expects.
    /// </summary>
    static string GatherResource(ItemType t, int count) {
        return TextDisplay.FormattedString("TutorialStepGatherResource", count.ToString(), TextDisplay.GetLabel(t));
    }

    /// <summary>
    /// Uses the same localized template as SelectMenuItem, filled with the category's label instead
    /// of an item's.
    /// </summary>
    static string OpenBuildCategoryText(BuildCategoryType categoryType) {
        return TextDisplay.FormattedString("TutorialStepSelectMenuItem", TextDisplay.GetLabel(categoryType));
    }

    static string SelectRecipe(ItemType t) {
        return TextDisplay.FormattedString("TutorialStepSelectRecipe", TextDisplay.LabelForItem(t));
    }

    /// <summary>
    /// obj is passed to TextDisplay.GetLabel as is. Callers here pass BuildingType, StructureType
    /// and ItemType values.
    /// </summary>
    static string SelectMenuItem(object obj) {
        return TextDisplay.FormattedString("TutorialStepSelectMenuItem", TextDisplay.GetLabel(obj));
    }

    /// <summary>
    /// Compares the user input's active InControl device class with Controller. Every other class
    /// counts as keyboard and mouse.
    /// </summary>
    static bool IsUsingController() {
        return CustomCursor.Instance.userInput.activeDeviceClass == InControl.InputDeviceClass.Controller;
    }

    /// <summary>
    /// Picks the binding set that matches the device in use, so step text names the buttons the
    /// player can actually press.
    /// </summary>
    static GameActionSet CurrentActionSet() {
        if (IsUsingController())
            return CustomCursor.Instance.userInput.controllerActionSet;

        return CustomCursor.Instance.userInput.gameActionSet;
    }

    /// <summary>
    /// Builds the localization key from "TutorialStep" plus the enum name, then fills placeholders
    /// for steps that mention a number or an input binding. For example, OpenBuildMenu gives the
    /// key TutorialStepOpenBuildMenu, formatted with the label of the current set's BuildMenu
    /// binding. Steps not listed below fall through to a plain lookup with no arguments.
    /// </summary>
    static string TextForStep(TutorialStep step) {
        string key = "TutorialStep" + step.ToString();

        // Inserts RequiredWoodToGather (4) as a localized number.
        if (step == TutorialStep.GatherEnoughWoodForHouse) {
            return TextDisplay.FormattedString(key, TextDisplay.LocalizedNumber(RequiredWoodToGather, true));
        } else if (step == TutorialStep.SelectWorker || step == TutorialStep.PlaceBuilding || step == TutorialStep.PlaceWagon || step == TutorialStep.PlaceChute) {
            // Controllers confirm placement with MenuConfirm; keyboard and mouse use
            // PrimaryAction.
            if (IsUsingController())
                return TextDisplay.FormattedString(key, GameActionSet.LabelForActionBinding(CurrentActionSet().MenuConfirm));

            return TextDisplay.FormattedString(key, GameActionSet.LabelForActionBinding(CurrentActionSet().PrimaryAction));
        } else if (step == TutorialStep.NoteCameraControls) {
            // Two placeholders: the camera look-mode binding first, then the pause binding.
            return TextDisplay.FormattedString(key, GameActionSet.LabelForActionBinding(CurrentActionSet().CameraLookMode),
                GameActionSet.LabelForActionBinding(CurrentActionSet().TogglePause));
        } else if (step == TutorialStep.ReachTargetHappiness) {
            return TextDisplay.FormattedString(key, TargetHappiness.ToString());
        } else if (step == TutorialStep.OpenBuildMenu) {
            return TextDisplay.FormattedString(key, GameActionSet.LabelForActionBinding(CurrentActionSet().BuildMenu));
        } else if (step == TutorialStep.OpenVictoryConditions) {
            return TextDisplay.FormattedString(key, GameActionSet.LabelForActionBinding(CurrentActionSet().VictoryConditionsMenu));
        } else if (step == TutorialStep.OpenResearchPanel) {
            return TextDisplay.FormattedString(key, GameActionSet.LabelForActionBinding(CurrentActionSet().ResearchMenu));
        } else if (step == TutorialStep.HarvestTargetTree || step == TutorialStep.HarvestTargetBase || step == TutorialStep.DragWoodToLumberMill || step == TutorialStep.DragGrainToHouse || step == TutorialStep.DragItemToChute || step == TutorialStep.DragPlankToBase) {
            // Every harvest and drag step shares the binding returned by PlayerTargetingAction, so
            // these texts change together if that action is rebound.
            return TextDisplay.FormattedString(key, GameActionSet.LabelForActionBinding(CurrentActionSet().PlayerTargetingAction()));
        } else if (step == TutorialStep.NoteChuteRotate || step == TutorialStep.NoteChuteDirection) {
            // Both chute notes name the rotate binding.
            return TextDisplay.FormattedString(key, GameActionSet.LabelForActionBinding(CurrentActionSet().ObjectRotate));
        } else if (step == TutorialStep.NoteMoveTool) {
            return TextDisplay.FormattedString(key, GameActionSet.LabelForActionBinding(CurrentActionSet().ToggleMoveCursor));
        } else if (step == TutorialStep.NoteChuteRemove) {
            return TextDisplay.FormattedString(key, GameActionSet.LabelForActionBinding(CurrentActionSet().TogglePickUpItemCursor));
        } else if (step == TutorialStep.PurchaseResearch) {
            return TextDisplay.FormattedString(key, GameActionSet.LabelForActionBinding(CurrentActionSet().ResearchMenu));
        } else if (step == TutorialStep.NoteRequestCategories) {
            return TextDisplay.FormattedString(key, GameActionSet.LabelForActionBinding(CurrentActionSet().GoodsSupplyMenu));
        } else if (step == TutorialStep.HitPipeViewButton) {
            // Gives the pipe-view mode's label first and its overlay toggle binding second.
            return TextDisplay.FormattedString(key, TextDisplay.LabelForPlayerActionMode(PlayerActionMode.ToggleGridView), GameActionSet.LabelForActionBinding(CurrentActionSet().ToggleGridOverlay));
        } else if (step == TutorialStep.UsePauseButton) {
            return TextDisplay.FormattedString(key, GameActionSet.LabelForActionBinding(CurrentActionSet().TogglePause));
        } else if (step == TutorialStep.ExitPipeView) {
            // Uses the localized Escape label rather than a binding, followed by the pipe-view
            // mode label.
            return TextDisplay.FormattedString(key, TextDisplay.Text("InputBindingEscape"), TextDisplay.LabelForPlayerActionMode(PlayerActionMode.ToggleGridView));
        }

        // Steps with no placeholders. The key must exist in the text tables or the lookup's own
        // fallback applies.
        return TextDisplay.Text(key);
    }

    /// <summary>
    /// Writes a plain line with no bullet. UpgradeBase and UpgradePopulationLevel use it for their
    /// lead-in notes.
    /// </summary>
    static void AppendNote(string text) {
        Instance.stringBuilder.AppendFormat("{0}\n", text);
    }

    /// <summary>
    /// Writes a "- " bullet line. This is the usual form for each instruction.
    /// </summary>
    static void AppendStep(string text) {
        Instance.stringBuilder.AppendFormat("- {0}\n", text);
    }

    /// <summary>
    /// Adds an empty line to separate notes from the main steps.
    /// </summary>
    static void AppendBreak() {
        Instance.stringBuilder.AppendLine();
    }

    #region TutorialInstructions
    /// <summary>
    /// Builds the panel text for a state. The builder is cleared, the description from
    /// "TutorialState" + name + "_Desc" is written, then a blank line and one bullet per step. For
    /// example, BuildBase yields the description and four bullets: open the build menu, open the
    /// Building category, select Base, place the building. FinishTutorial, and any state without a
    /// case, yields only the description.
    /// </summary>
    public static string TutorialInstructions(TutorialState state) {
        // Setting Length to 0 empties the builder and keeps its capacity for the next call.
        Instance.stringBuilder.Length = 0;
        Instance.stringBuilder.Append(TextDisplay.Text("TutorialState" + state.ToString() + "_Desc"));
        Instance.stringBuilder.AppendLine();
        Instance.stringBuilder.AppendLine();

        switch (state) {
            case TutorialState.WelcomeMessage:
                AppendStep(TextForStep(TutorialStep.ClickNextButton));
                break;
            case TutorialState.MoveCamera:
                // Reads key labels from gameActionSet directly. Unlike TextForStep, this case does
                // not switch to controller bindings.
                UserInput ui = CustomCursor.Instance.userInput;

                string forwardKey = GameActionSet.LabelForActionBinding(ui.gameActionSet.CameraMoveForward);
                string leftKey = GameActionSet.LabelForActionBinding(ui.gameActionSet.CameraMoveLeft);
                string backwardKey = GameActionSet.LabelForActionBinding(ui.gameActionSet.CameraMoveBack);
                string rightKey = GameActionSet.LabelForActionBinding(ui.gameActionSet.CameraMoveRight);
                string cameraModeKey = GameActionSet.LabelForActionBinding(ui.gameActionSet.CameraLookMode);
                string zoomInKey = GameActionSet.LabelForActionBinding(ui.gameActionSet.CameraZoomIn);
                string zoomOutKey = GameActionSet.LabelForActionBinding(ui.gameActionSet.CameraZoomOut);

                // Lists the four move keys in forward, left, back, right order after the action
                // label.
                string c1 = TextDisplay.Text("PlayerActionCameraMove") + ": " + forwardKey + " " + leftKey + " " + backwardKey + " " + rightKey;
                string c2 = TextDisplay.Text("PlayerActionCameraLookMode") + ": " + cameraModeKey;
                string c3 = TextDisplay.Text("PlayerActionCameraZoomIn") + ": " + zoomInKey;
                string c4 = TextDisplay.Text("PlayerActionCameraZoomOut") + ": " + zoomOutKey;

                AppendStep(c1);
                AppendStep(c2);
                AppendStep(c3);
                AppendStep(c4);
                break;
            case TutorialState.BuildBase:
                AppendStep(TextForStep(TutorialStep.OpenBuildMenu));
                AppendStep(OpenBuildCategoryText(BuildCategoryType.Building));
                AppendStep(SelectMenuItem(BuildingType.Base));
                AppendStep(TextForStep(TutorialStep.PlaceBuilding));
                break;
            case TutorialState.GatherWood:
                AppendStep(TextForStep(TutorialStep.SelectWorker));

                // Controller players get an extra step naming the select tool and the add-task
                // action before harvesting.
                if (IsUsingController())
                    AppendStep(TextDisplay.FormattedKeyValue("CursorToolSelect", TextDisplay.Text("AddTask")));

                AppendStep(TextForStep(TutorialStep.HarvestTargetTree));
                AppendStep(TextForStep(TutorialStep.HarvestTargetBase));
                AppendStep(TextForStep(TutorialStep.ReturnWithWood));
                AppendStep(TextForStep(TutorialStep.GatherEnoughWoodForHouse));

                // The camera controls note is left out for controllers.
                if (!IsUsingController()) {
                    AppendBreak();
                    AppendStep(TextForStep(TutorialStep.NoteCameraControls));
                }

                break;
            case TutorialState.BuildHouse:
                AppendStep(TextForStep(TutorialStep.OpenBuildMenu));
                AppendStep(OpenBuildCategoryText(BuildCategoryType.Building));
                AppendStep(SelectMenuItem(BuildingType.Lodge));
                AppendStep(TextForStep(TutorialStep.PlaceBuilding));
                AppendBreak();
                AppendStep(TextForStep(TutorialStep.NotePlaceHouseNearPath));
                break;
            case TutorialState.CreateWorker:
                AppendStep(TextForStep(TutorialStep.OpenBuildMenu));
                AppendStep(OpenBuildCategoryText(BuildCategoryType.Worker));
                AppendStep(SelectMenuItem(ItemType.Worker));
                AppendStep(TextForStep(TutorialStep.PlaceWorkers));
                break;
            case TutorialState.SupplyHouse:
                AppendStep(TextForStep(TutorialStep.SelectWorker));
                AppendStep(TextForStep(TutorialStep.DragGrainToHouse));
                AppendBreak();
                break;
            case TutorialState.BuildPath:
                AppendStep(TextForStep(TutorialStep.OpenBuildMenu));
                AppendStep(OpenBuildCategoryText(BuildCategoryType.Path));
                AppendStep(SelectMenuItem(StructureType.FootPath));
                AppendStep(TextForStep(TutorialStep.DrawFootPath));
                break;
            case TutorialState.BuildConveyorBelt:
                AppendStep(TextForStep(TutorialStep.OpenBuildMenu));
                AppendStep(OpenBuildCategoryText(BuildCategoryType.Path));
                AppendStep(SelectMenuItem(StructureType.ConveyorBeltWooden));
                AppendStep(TextForStep(TutorialStep.DrawBeltPath));
                AppendBreak();
                AppendStep(TextForStep(TutorialStep.NoteGrabber));
                break;
            case TutorialState.PauseGame:
                AppendStep(TextForStep(TutorialStep.UsePauseButton));
                break;
            case TutorialState.BuildLumberMill:
                // The stone amount comes from the cached LumberMill cost, so the text follows the
                // cost data instead of a fixed number.
                AppendStep(GatherResource(ItemType.Stone, Crafting.GetCachedBuildingCost(BuildingType.LumberMill).Count(ItemType.Stone)));
                AppendStep(TextForStep(TutorialStep.OpenBuildMenu));
                AppendStep(OpenBuildCategoryText(BuildCategoryType.Building));
                AppendStep(SelectMenuItem(BuildingType.LumberMill));
                AppendStep(TextForStep(TutorialStep.PlaceBuilding));
                AppendBreak();
                AppendStep(TextForStep(TutorialStep.NoteWorkerCap));
                break;
            case TutorialState.SelectLumberMillRecipe:
                AppendStep(TextForStep(TutorialStep.SelectLumberMill));
                AppendStep(TextForStep(TutorialStep.PressRecipeSelect));
                AppendStep(SelectRecipe(ItemType.Plank));
                break;
            case TutorialState.BringWoodToLumberMill:
                AppendStep(TextForStep(TutorialStep.SelectWorker));
                AppendStep(TextForStep(TutorialStep.DragWoodToLumberMill));
                AppendStep(TextForStep(TutorialStep.BringEnoughWoodToLumberMill));
                AppendStep(TextForStep(TutorialStep.WaitForPlankToComplete));
                break;
            case TutorialState.CollectPlanks:
                AppendStep(TextForStep(TutorialStep.SelectWorker));
                AppendStep(TextForStep(TutorialStep.HighlightLumberMill));
                AppendStep(TextForStep(TutorialStep.DragPlankToBase));
                break;
            case TutorialState.BuildGrainMill:
                AppendStep(TextForStep(TutorialStep.OpenBuildMenu));
                AppendStep(OpenBuildCategoryText(BuildCategoryType.Building));
                AppendStep(SelectMenuItem(BuildingType.GrainMill));
                AppendStep(TextForStep(TutorialStep.PlaceBuilding));
                break;
            case TutorialState.SellFlour:
                AppendStep(TextForStep(TutorialStep.SelectGrainMill));
                AppendStep(SelectRecipe(ItemType.Flour));
                AppendStep(TextForStep(TutorialStep.ProduceFlour));
                AppendStep(TextForStep(TutorialStep.BringFlourToMarket));
                break;
            case TutorialState.BuildSchool:
                AppendStep(TextForStep(TutorialStep.OpenBuildMenu));
                AppendStep(OpenBuildCategoryText(BuildCategoryType.Building));
                AppendStep(SelectMenuItem(BuildingType.School));
                AppendStep(TextForStep(TutorialStep.PlaceBuilding));
                break;
            case TutorialState.CraftPaper:
                AppendStep(TextForStep(TutorialStep.SelectLumberMill));
                AppendStep(SelectRecipe(ItemType.Paper));
                AppendStep(TextForStep(TutorialStep.ProducePaper));
                break;
            case TutorialState.CompleteResearch:
                AppendStep(TextForStep(TutorialStep.CollectResearchItems));
                AppendStep(TextForStep(TutorialStep.PurchaseResearch));
                break;
            case TutorialState.BuildMarket:
                AppendStep(TextForStep(TutorialStep.OpenBuildMenu));
                AppendStep(OpenBuildCategoryText(BuildCategoryType.Building));
                AppendStep(SelectMenuItem(BuildingType.Market));
                AppendStep(TextForStep(TutorialStep.PlaceMarketNearHouses));
                AppendBreak();
                AppendStep(TextForStep(TutorialStep.NoteMoveTool));
                break;
            case TutorialState.SupplyMarket:
                AppendStep(TextForStep(TutorialStep.BringFoodMarketItem));
                break;
            case TutorialState.UpgradeBase:
                AppendNote(TextForStep(TutorialStep.NoteLinkedHouses));
                AppendBreak();
                AppendStep(TextForStep(TutorialStep.RaiseHouseLevels));
                AppendStep(TextForStep(TutorialStep.SelectBase));
                AppendStep(TextForStep(TutorialStep.HitUpgradeButton));
                AppendBreak();
                AppendStep(TextForStep(TutorialStep.NoteTownBoundaries));
                break;
            case TutorialState.UpgradeTechLevel:
                AppendStep(TextForStep(TutorialStep.ProvideTechLevelItems));
                AppendStep(TextForStep(TutorialStep.HitTechUpgradeButton));
                break;
            case TutorialState.UpgradePopulationLevel:
                AppendNote(TextForStep(TutorialStep.ProvidePopulationLevelHappiness));
                AppendBreak();
                AppendStep(TextForStep(TutorialStep.IncreaseHappiness));
                AppendStep(TextForStep(TutorialStep.HitPopulationUpgradeButton));
                AppendBreak();
                AppendStep(TextForStep(TutorialStep.NoteHappinessBonus));
                break;
            case TutorialState.BuildStoneMason:
                AppendStep(TextForStep(TutorialStep.OpenBuildMenu));
                AppendStep(OpenBuildCategoryText(BuildCategoryType.Building));
                AppendStep(SelectMenuItem(BuildingType.StoneMason));
                AppendStep(TextForStep(TutorialStep.PlaceBuilding));
                break;
            case TutorialState.BuildGeneralGoods:
                AppendStep(TextForStep(TutorialStep.OpenBuildMenu));
                AppendStep(OpenBuildCategoryText(BuildCategoryType.Building));
                AppendStep(SelectMenuItem(BuildingType.GeneralGoods));
                AppendStep(TextForStep(TutorialStep.PlaceBuilding));
                break;
            case TutorialState.SupplyGeneralGoods:
                AppendStep(TextForStep(TutorialStep.BringGeneralGoodsItem));
                break;
            case TutorialState.EarnRedCoin:
                AppendStep(TextForStep(TutorialStep.DeliverRedCoinItem));
                AppendBreak();
                AppendStep(TextForStep(TutorialStep.OpenEconomyTab));
                break;
            case TutorialState.UpgradeHouse:
                AppendStep(TextForStep(TutorialStep.SelectHouse));
                AppendStep(TextForStep(TutorialStep.NoteHouseUpgradeRequirement));
                AppendStep(TextForStep(TutorialStep.DeliverPlanksToHouse));
                AppendBreak();
                AppendStep(TextForStep(TutorialStep.NoteHouseAutomaticallyUpgrades));
                break;
            case TutorialState.BuildWorkshop:
                AppendStep(TextForStep(TutorialStep.OpenBuildMenu));
                AppendStep(OpenBuildCategoryText(BuildCategoryType.Building));
                AppendStep(SelectMenuItem(BuildingType.Workshop));
                AppendStep(TextForStep(TutorialStep.PlaceBuilding));
                break;
            case TutorialState.BuildBarn:
                AppendStep(TextForStep(TutorialStep.OpenBuildMenu));
                AppendStep(OpenBuildCategoryText(BuildCategoryType.Building));
                AppendStep(SelectMenuItem(BuildingType.Barn));
                AppendStep(TextForStep(TutorialStep.PlaceBuilding));
                break;
            case TutorialState.CreateWagon:
                AppendStep(TextForStep(TutorialStep.ProduceWoodWheels));
                AppendStep(TextForStep(TutorialStep.DeliverWoodWheels));
                AppendStep(TextForStep(TutorialStep.OpenBuildMenu));
                AppendStep(OpenBuildCategoryText(BuildCategoryType.Worker));
                AppendStep(SelectMenuItem(ItemType.Wagon));
                AppendStep(TextForStep(TutorialStep.PlaceWagon));
                break;
            case TutorialState.BuildChute:
                AppendStep(TextForStep(TutorialStep.OpenBuildMenu));
                AppendStep(OpenBuildCategoryText(BuildCategoryType.Path));
                AppendStep(SelectMenuItem(StructureType.Chute));
                AppendStep(TextForStep(TutorialStep.PlaceChute));
                AppendBreak();
                AppendStep(TextForStep(TutorialStep.NoteChuteRotate));
                AppendStep(TextForStep(TutorialStep.NoteChuteScaffold));
                break;
            case TutorialState.SupplyChute:
                AppendStep(TextForStep(TutorialStep.SelectWorker));
                AppendStep(TextForStep(TutorialStep.DragItemToChute));
                AppendBreak();
                AppendStep(TextForStep(TutorialStep.NoteChuteRemove));
                AppendStep(TextForStep(TutorialStep.NoteChuteDirection));
                break;
            case TutorialState.AddWorkerToBuilding:
                AppendStep(TextForStep(TutorialStep.SelectBuilding));
                AppendStep(TextForStep(TutorialStep.AddWorker));
                AppendBreak();
                AppendStep(TextForStep(TutorialStep.NoteZeroWorkers));
                break;
            case TutorialState.RaiseHappiness:
                AppendStep(TextForStep(TutorialStep.ProvideManyItemTypes));
                AppendStep(TextForStep(TutorialStep.ReachTargetHappiness));
                AppendBreak();
                AppendStep(TextForStep(TutorialStep.NoteRequestCategories));
                break;
            case TutorialState.OpenVictoryConditions:
                AppendStep(TextForStep(TutorialStep.OpenVictoryConditions));
                break;
            case TutorialState.OpenResearchPanel:
                AppendStep(TextForStep(TutorialStep.OpenResearchPanel));
                break;
            case TutorialState.EarnResearchPoint:
                AppendStep(TextForStep(TutorialStep.EarnResearchPoint));
                AppendBreak();
                AppendStep(TextForStep(TutorialStep.NoteSpecialtyResearch));
                break;
            case TutorialState.ViewPipes:
                AppendStep(TextForStep(TutorialStep.HitPipeViewButton));
                AppendStep(TextForStep(TutorialStep.ExitPipeView));
                break;
            case TutorialState.FinishTutorial:
                break;
        }

        // Color the order items.
        // Ex: "Find 1 [Grain] Seed."
        Instance.stringBuilder.Replace("[", "<b><color=#bbffbb>");
        Instance.stringBuilder.Replace("]", "</color></b>");

        // ToString copies the buffer, so the returned string is unaffected when a later call
        // clears the builder.
        return Instance.stringBuilder.ToString();
    }
    #endregion

    #endregion

    #region State
    // Should be called when a new game is loaded to set what is initially locked from the player.
    public void LoadCurrentLockedState() {
        // All four lock lists are rebuilt from scratch, so repeated loads do not pile up entries.
        // Only types whose availability is exactly LockedByRequirements are recorded. Anything
        // already available, or locked for another reason, never gets an unlock notification from
        // NewUnlockNotifications.
        lockedBuildings.Clear();

        foreach (KeyValuePair<BuildingType, BuildingDef> keyValue in Crafting.buildingCache) {
            BuildingType t = keyValue.Key;

            // Skip if already unlocked.
            if (UnlockManager.GetBuildingAvailability(t) != BuildObjectAvailability.LockedByRequirements) continue;

            lockedBuildings.Add(t);
        }

        lockedStructures.Clear();

        // Unlike buildings, structures and recipes marked to suppress unlock notifications are
        // left out of the snapshot.
        foreach (KeyValuePair<StructureType, StructureDef> keyValue in Crafting.structureDefinitions) {
            StructureType t = keyValue.Key;

            // Skip structures that suppress notifications.
            if (UnlockManager.SuppressUnlockNotification(t)) continue;

            // Skip if already unlocked.
            if (UnlockManager.GetStructureAvailability(t) != BuildObjectAvailability.LockedByRequirements) continue;

            lockedStructures.Add(t);
        }

        lockedRecipes.Clear();

        foreach (KeyValuePair<RecipeType, Recipe> keyValue in Crafting.recipeCache) {
            RecipeType t = keyValue.Key;

            // Looks the recipe up again by type. A null result is logged and skipped instead of
            // stopping the loop.
            Recipe def = Crafting.GetRecipe(t);

            if (def == null) {
                Debug.LogError("Could not get cached recipe for " + t.ToString());
                continue;
            }

            // Disabled recipes are never tracked, so enabling one later produces no unlock notice.
            if (!def.enabled) continue;

            // Skip recipes that suppress notifications.
            if (UnlockManager.SuppressUnlockNotification(t)) continue;

            // Skip if already unlocked.
            if (UnlockManager.GetRecipeAvailability(t) != BuildObjectAvailability.LockedByRequirements) continue;

            lockedRecipes.Add(t);
        }

        lockedWorkers.Clear();

        // Workers are judged by conveyor availability for their item type.
        foreach (ItemType t in Crafting.workerItemTypes) {
            // Skip if already unlocked.
            if (UnlockManager.GetItemConveyorAvailability(t) != BuildObjectAvailability.LockedByRequirements) continue;

            lockedWorkers.Add(t);
        }

        // Caps are captured here, so the first NewUnlockNotifications reports only increases made
        // after loading.
        houseMax = GameManager.Instance.houseMax;
        baseMax = GameManager.Instance.baseMax;
    }

    /// <summary>
    /// Returns to None, which makes IsRunningTutorial false. It clears building and structure
    /// alerts, including the build panel's badges, and zeroes the flags and counters assigned
    /// below.
    /// </summary>
    public void Reset() {
        currentState = TutorialState.None;
        buildingAlerts.Clear();
        structureAlerts.Clear();

        Menu.Instance.buildActionPanel.ClearAlerts();
        hasBuiltBase = false;
        hasCreatedWorkers = false;
        numWorkersCreated = 0;
        hasBuiltHouse = false;
        hasGatheredWood = false;
        numWoodGathered = 0;
        numFootPathsCreated = 0;
        hasSuppliedHouse = false;
        numYellowCoinsEarned = 0;
        hasBuiltFootpath = false;

        hasBuiltGrainMill = false;
        hasBuiltLumberMill = false;
        hasSelectedPlankRecipe = false;
        hasCraftedPlank = false;
        hasCollectedPlanks = false;
        hasBuiltSchool = false;
        hasOpenedResearchPanel = false;
        hasEarnedResearchPoint = false;
        hasCraftedPaper = false;
        hasCompletedResearch = false;
        hasBuiltMarket = false;
        hasConnectedMarketToHouse = false;
        hasSuppliedMarket = false;
        hasBuiltGeneralGoods = false;
        hasSupppliedGeneralGoods = false;
        hasEarnedRedCoin = false;
        hasSoldFlour = false;
        hasDisplayedProductionPlacement = false;
        hasBuiltWorkshop = false;
        hasBuiltStoneMason = false;
        hasBuiltBarn = false;
        hasBuiltWagon = false;
        hasBuiltChute = false;
        hasSuppliedChute = false;
        hasUpgradedBase = false;
        hasUpgradedHouse = false;
        hasBuiltSteamGenerator = false;
        hasAddedWorker = false;
        hasRaisedHappiness = false;
        hasOpenedVictoryConditionsPanel = false;
    }

    /// <summary>
    /// Resets this instance first, then copies building and structure alerts from the other
    /// manager, but only when button alerts are enabled. Progress flags are not copied here.
    /// </summary>
    public void LoadFromManager(TutorialManager savedManager) {
        Reset();

        if (GameManager.showButtonAlerts) {
            buildingAlerts.AddRange(savedManager.buildingAlerts);
            structureAlerts.AddRange(savedManager.structureAlerts);
        }
    }
    #endregion

    #region Alert Management
    /// <summary>
    /// The Contains check keeps each building type in the list at most once.
    /// </summary>
    public void AddAlert(BuildingType buildingType) {
        if (buildingAlerts.Contains(buildingType)) return;

        buildingAlerts.Add(buildingType);
    }

    public void AddAlert(StructureType structureType) {
        if (structureAlerts.Contains(structureType)) return;

        structureAlerts.Add(structureType);
    }

    /// <summary>
    /// Dispatches on the boxed value's exact runtime type, so only ItemType, BuildingType and
    /// StructureType values can match; any other type returns false. obj must not be null, since
    /// GetType is called on it.
    /// </summary>
    public bool GetAlertState(object obj) {
        if (obj.GetType() == typeof(ItemType))
            return workerAlerts.Contains((ItemType)obj);

        if (obj.GetType() == typeof(BuildingType))
            return buildingAlerts.Contains((BuildingType)obj);

        if (obj.GetType() == typeof(StructureType))
            return structureAlerts.Contains((StructureType)obj);

        return false;
    }

    public void AddAlert(ItemType itemType) {
        if (workerAlerts.Contains(itemType)) return;

        workerAlerts.Add(itemType);
    }

    /// <summary>
    /// A type that is not in the list is ignored.
    /// </summary>
    public void RemoveAlert(BuildingType buildingType) {
        if (!buildingAlerts.Contains(buildingType)) return;

        buildingAlerts.Remove(buildingType);
    }

    public void RemoveAlert(StructureType structureType) {
        if (!structureAlerts.Contains(structureType)) return;

        structureAlerts.Remove(structureType);
    }

    public void RemoveAlert(ItemType itemType) {
        if (!workerAlerts.Contains(itemType)) return;

        workerAlerts.Remove(itemType);
    }
    #endregion

    #region Unlock Notifications
    /// <summary>
    /// Reads the snapshot, not live availability. A building counts as locked here until
    /// NewUnlockNotifications removes it.
    /// </summary>
    public bool IsLocked(BuildingType building) {
        return lockedBuildings.Contains(building);
    }

    /// <summary>
    /// Puts all sub-notifications under one parent message, so several unlocks appear as a single
    /// grouped notification. A null list (creative mode) or an empty one shows nothing.
    /// </summary>
    public static void ShowUnlockNotifications() {
        List<Notification> notifications = Instance.NewUnlockNotifications();

        if (notifications != null && notifications.Count > 0) {
            Notification parentNotification = new Notification(TextDisplay.Text("MessageNewUnlocksAvailable"));
            parentNotification.subNotifications = notifications;
            Menu.Instance.notificationPanel.PlayOrQueueNotification(parentNotification);
        }
    }

    /// <summary>
    /// Compares the stored caps and lock lists with the current game, makes one notification per
    /// change, then updates the snapshot so each change is reported once. The list is created
    /// lazily, so the result is null when nothing changed. Example: stored houseMax 3 and current 5
    /// give n = 2, shown as a signed number next to the Lodge label.
    /// </summary>
    public List<Notification> NewUnlockNotifications() {
        // Creative mode returns before the snapshot update, so the lists and caps stay as they
        // were.
        if (GameManager.Instance.creativeMode) return null;

        // Tracks whether build buttons are affected. Recipe unlocks alone do not set it, so they
        // do not refresh the hotbar.
        bool hotbarDirty = false;

        List<Notification> subNotifications = null;

        if (GameManager.Instance.houseMax > houseMax) {
            hotbarDirty = true;

            if (subNotifications == null)
                subNotifications = new List<Notification>();

            int n = GameManager.Instance.houseMax - houseMax;
            string message = TextDisplay.FormattedKeyValue("CapacityCount", TextDisplay.LabelForBuilding(BuildingType.Lodge) + " " + TextDisplay.SignedInt(n));

            subNotifications.Add(new Notification(message, IconManager.Instance.house, BuildingType.Lodge));
        }

        if (GameManager.Instance.baseMax > baseMax) {
            hotbarDirty = true;

            if (subNotifications == null)
                subNotifications = new List<Notification>();

            int n = GameManager.Instance.baseMax - baseMax;
            string message = TextDisplay.FormattedKeyValue("CapacityCount", TextDisplay.LabelForBuilding(BuildingType.Base) + " " + TextDisplay.SignedInt(n));

            subNotifications.Add(new Notification(message, IconManager.Instance.baseBuilding, BuildingType.Base));
        }

        // Only types that are now exactly Available are announced. Ones still locked stay in the
        // list for a later call.
        foreach (BuildingType t in lockedBuildings) {
            if (UnlockManager.GetBuildingAvailability(t) != BuildObjectAvailability.Available) continue;

            hotbarDirty = true;

            if (subNotifications == null)
                subNotifications = new List<Notification>();

            subNotifications.Add(NotifyBuildingUnlocked(t));
        }

        foreach (StructureType t in lockedStructures) {
            if (UnlockManager.GetStructureAvailability(t) != BuildObjectAvailability.Available) continue;

            hotbarDirty = true;

            if (subNotifications == null)
                subNotifications = new List<Notification>();

            subNotifications.Add(NotifyStructureUnlocked(t));
        }

        foreach (RecipeType t in lockedRecipes) {
            if (UnlockManager.GetRecipeAvailability(t) != BuildObjectAvailability.Available) continue;

            if (subNotifications == null)
                subNotifications = new List<Notification>();

            Notification notif = NotifyRecipeUnlocked(t);
            if (notif != null) {
                subNotifications.Add(NotifyRecipeUnlocked(t));
            }
        }

        foreach (ItemType t in lockedWorkers) {
            if (UnlockManager.GetItemConveyorAvailability(t) != BuildObjectAvailability.Available) continue;

            hotbarDirty = true;

            if (subNotifications == null)
                subNotifications = new List<Notification>();

            subNotifications.Add(NotifyItemCreationUnlocked(t));
        }

        // Removal comes after the loops because a List cannot be changed during its own foreach.
        // It uses the same Available test, so announced entries leave, and recipes whose notice
        // was suppressed leave with them.
        lockedBuildings.RemoveAll(x => UnlockManager.GetBuildingAvailability(x) == BuildObjectAvailability.Available);
        lockedStructures.RemoveAll(x => UnlockManager.GetStructureAvailability(x) == BuildObjectAvailability.Available);
        lockedRecipes.RemoveAll(x => UnlockManager.GetRecipeAvailability(x) == BuildObjectAvailability.Available);
        lockedWorkers.RemoveAll(x => UnlockManager.GetItemConveyorAvailability(x) == BuildObjectAvailability.Available);
        // The caps are updated, so the same increase is not announced again.
        houseMax = GameManager.Instance.houseMax;
        baseMax = GameManager.Instance.baseMax;

        // The hotbar is refreshed once after all changes, not once per unlock.
        if (hotbarDirty) {
            Menu.Instance.hotbarPanel.RefreshAll();
        }

        return subNotifications;
    }

    /// <summary>
    /// Returns null when the recipe suppresses notifications. Research recipes get the research
    /// wording; all others get the recipe wording. Each call also has every building of every type
    /// run CalcInventoryMetadata.
    /// </summary>
    public Notification NotifyRecipeUnlocked(RecipeType recipeType) {
        Recipe recipeDef = Crafting.GetRecipe(recipeType);

        if (recipeDef.suppressNotification) return null;

        string message;
        if (recipeDef.category == RecipeCategory.Research) {
            message = TextDisplay.FormattedKeyValue("UnlockNotificationNewResearch", TextDisplay.LabelForRecipeType(recipeType));
        }
        else {
            message = TextDisplay.FormattedKeyValue("UnlockNotificationNewRecipe", TextDisplay.LabelForRecipeType(recipeType));
        }

        Notification n = new Notification(message, IconManager.SpriteForRecipe(Crafting.GetRecipe(recipeType)), recipeType);

        foreach (KeyValuePair<BuildingType, HashSet<Building>> keyValuePair in BuildingManager.Instance.buildings.dictionary) {
            foreach (Building b in keyValuePair.Value) {
                b.CalcInventoryMetadata();
            }
        }

        return n;
    }

    /// <summary>
    /// Builds a notification with the item's label and sprite, tagged with the item type.
    /// </summary>
    public Notification NotifyItemCreationUnlocked(ItemType itemType) {
        string message = TextDisplay.FormattedKeyValue("UnlockNotificationNewItem", TextDisplay.LabelForItem(itemType));
        return new Notification(message, IconManager.SpriteForItem(itemType), itemType);
    }

    /// <summary>
    /// Builds a notification with the building's label and sprite, tagged with the building type.
    /// </summary>
    public Notification NotifyBuildingUnlocked(BuildingType buildingType) {
        string message = TextDisplay.FormattedKeyValue("UnlockNotificationNewBuilding", TextDisplay.LabelForBuilding(buildingType));
        return new Notification(message, IconManager.SpriteForBuilding(buildingType), buildingType);
    }

    /// <summary>
    /// The icon comes from the default structure definitions. Indexing that table requires an entry
    /// for every structure type passed in.
    /// </summary>
    public Notification NotifyStructureUnlocked(StructureType structureType) {
        string message = TextDisplay.FormattedKeyValue("UnlockNotificationNewStructure", TextDisplay.LabelForStructureType(structureType));
        Notification n = new Notification(message, Data.Instance.defaultStructureDefs[structureType].icon, structureType);

        // Marks the build action panel's layout stale so the panel rebuilds it.
        Menu.Instance.buildActionPanel.isLayoutStale = true;
        return n;
    }
    #endregion

    #region State and Flags
    // Called whenever the state of the game changes in any material way.
    // Events are things like building structures, buildings, advancing days,
    // gathering items, etc.
    #region Flag Updates
    public void AssessState() {
        // Nothing to do if we're not in the tutorial.
        if (currentState == TutorialState.None || GameManager.Instance.tutorialAssessCountdown > 0f) return;

        // The UI is told conditions changed even when TryAdvance ends up doing nothing. After
        // that, the flags are checked in tutorial order and the first unmet one picks the target
        // state. Every branch returns, so at most one state is requested per call, and the order
        // of these blocks is the order of the tutorial.
        Menu.OnConditionStateChanged();

        // Example: with the welcome shown, the camera moved and a house built, but fewer than
        // NumWorkersRequired workers, the call falls through to request CreateWorker.
        if (!hasShownWelcome) {
            TryAdvance(TutorialState.WelcomeMessage);
            return;
        }

        // Controller players skip the camera step entirely.
        if (!hasMovedCamera && !CustomCursor.Instance.userInput.isUsingController) {
            TryAdvance(TutorialState.MoveCamera);
            return;
        }

        if (!hasBuiltHouse) {
            TryAdvance(TutorialState.BuildHouse);
            return;
        }

        if (!hasCreatedWorkers) {
            TryAdvance(TutorialState.CreateWorker);
            return;
        }

        if (!hasGatheredWood) {
            TryAdvance(TutorialState.GatherWood);
            return;
        }

        if (!hasBuiltFootpath) {
            TryAdvance(TutorialState.BuildPath);
            return;
        }

        if (!hasPausedGame) {
            TryAdvance(TutorialState.PauseGame);
            return;
        }

        if (!hasSuppliedHouse) {
            TryAdvance(TutorialState.SupplyHouse);
            return;
        }

        if (!hasBuiltLumberMill) {
            TryAdvance(TutorialState.BuildLumberMill);
            return;
        }

        // Selecting the recipe is its own step, checked before wood delivery, and both sit under
        // the plank goal.
        if (!hasCraftedPlank) {
            if (!hasSelectedPlankRecipe) {
                this.TryAdvance(TutorialState.SelectLumberMillRecipe);
                return;
            }

            TryAdvance(TutorialState.BringWoodToLumberMill);
            return;
        }

        if (!hasCollectedPlanks) {
            TryAdvance(TutorialState.CollectPlanks);
            return;
        }

        if (!hasUpgradedHouse) {
            TryAdvance(TutorialState.UpgradeHouse);
            return;
        }

        if (!hasAddedWorker) {
            TryAdvance(TutorialState.AddWorkerToBuilding);
            return;
        }

        // These two steps use the GameManager's level counters instead of tutorial flags.
        if (GameManager.Instance.numTechLevelsGained == 0) {
            TryAdvance(TutorialState.UpgradeTechLevel);
            return;
        }

        if (GameManager.Instance.numPopulationLevelsGained == 0) {
            TryAdvance(TutorialState.UpgradePopulationLevel);
            return;
        }

        // The market branch runs until the market has been supplied. Only then does the else chain
        // continue with general goods, base upgrade, paper, school, research and the later steps.
        if (!hasSuppliedMarket) {
            if (!hasBuiltMarket || !hasConnectedMarketToHouse) {
                TryAdvance(TutorialState.BuildMarket);
                return;
            }

            if (!hasSuppliedMarket && BuildingManager.Instance.NumBuildingsOfType(BuildingType.Market) >= 1) {
                TryAdvance(TutorialState.SupplyMarket);
                return;
            }
        } else {
            if (!hasSupppliedGeneralGoods) {
                // Requires both the build event flag and at least one completed general goods
                // store before moving on to supplying it.
                if (!hasBuiltGeneralGoods || BuildingManager.Instance.NumPlayerCompletedBuildingsOfType(BuildingType.GeneralGoods) <= 0) {
                    TryAdvance(TutorialState.BuildGeneralGoods);
                    return;
                }

                TryAdvance(TutorialState.SupplyGeneralGoods);
                return;
            }

            // Stays on UpgradeBase while the base level is 1.
            if (GameManager.Instance.baseLevel == 1) {
                TryAdvance(TutorialState.UpgradeBase);
                return;
            }

            // Paper may already have been produced. The production count check sets the flag and
            // runs AssessState again so the tutorial moves past this step at once. The nested call
            // skips this branch because the flag is now true.
            if (!hasCraftedPaper) {
                this.TryAdvance(TutorialState.CraftPaper);

                if (GameManager.Instance.itemProductionCounts.Count(ItemType.Paper) > 0) {
                    hasCraftedPaper = true;
                    this.AssessState();
                }

                return;
            } else {
                if (!hasBuiltSchool) {
                    TryAdvance(TutorialState.BuildSchool);
                    return;
                }

                if (!hasEarnedResearchPoint) {
                    this.TryAdvance(TutorialState.EarnResearchPoint);
                    return;
                }

                if (!hasOpenedResearchPanel) {
                    TryAdvance(TutorialState.OpenResearchPanel);
                    return;
                }

                if (!hasCompletedResearch) {
                    this.TryAdvance(TutorialState.CompleteResearch);
                    return;
                }

                if (!hasBuiltGrainMill) {
                    TryAdvance(TutorialState.BuildGrainMill);
                    return;
                }

                if (!hasSoldFlour) {
                    TryAdvance(TutorialState.SellFlour);
                    return;
                }

                // On the first call in this step, conveyor belts are added to the shared inventory
                // once, guarded by hasGiftedConveyorBelts. The belt structure is also removed from
                // lockedStructures, so NewUnlockNotifications will not announce it.
                if (!hasBuiltConveyorBelts) {
                    TryAdvance(TutorialState.BuildConveyorBelt);

                    if (!hasGiftedConveyorBelts) {
                        GameManager.Instance.AddToShared(ItemType.ConveyorBeltWooden, TargetHappiness);
                        hasGiftedConveyorBelts = true;
                        lockedStructures.Remove(StructureType.ConveyorBeltWooden);
                    }

                    return;
                }

                if (!hasViewedPipes) {
                    this.TryAdvance(TutorialState.ViewPipes);
                    return;
                }

                if (!hasOpenedVictoryConditionsPanel) {
                    TryAdvance(TutorialState.OpenVictoryConditions);
                    return;
                }

                if (!hasCompletedTutorial) {
                    this.TryAdvance(TutorialState.FinishTutorial);
                    return;
                }

                // You're done!  Item complete.
                currentState = TutorialState.Completed;
                panel.MarkComplete();
            }
        }
    }

    public void DebugAdvance() {
        this.Reset();

        hasOpenedVictoryConditionsPanel = false;
        this.TryAdvance(TutorialState.OpenVictoryConditions);
    }

    /// <summary>
    /// Counts only while ViewPipes is the current step, so viewing pipes earlier does not complete
    /// it in advance.
    /// </summary>
    public static void TryViewPipes() {
        if (!TutorialManager.IsRunningTutorial) return;

        if (!TutorialManager.Instance.hasViewedPipes && Instance.currentState == TutorialState.ViewPipes) {
            TutorialManager.Instance.hasViewedPipes = true;
            TutorialManager.Instance.AssessState();
        }
    }

    public static void TryMoveCamera() {
        if (TutorialManager.Instance == null || !IsRunningTutorial) return;

        // Counts only while MoveCamera is the current step.
        if (!TutorialManager.Instance.hasMovedCamera && Instance.currentState == TutorialState.MoveCamera) {
            TutorialManager.Instance.hasMovedCamera = true;
            TutorialManager.Instance.AssessState();
        }
    }

    /// <summary>
    /// Unlike the camera and pipe handlers, pausing counts in any running state, so a pause before
    /// the PauseGame step already satisfies it.
    /// </summary>
    public static void OnPaused() {
        if (TutorialManager.Instance == null || !IsRunningTutorial) return;

        if (!TutorialManager.Instance.hasPausedGame) {
            TutorialManager.Instance.hasPausedGame = true;
            TutorialManager.Instance.AssessState();
        }
    }

    /// <summary>
    /// Reacts only when the panel finishes animating in during the ProductionPlacement state.
    /// </summary>
    public void OnFullyAnimatedIn() {
        if (currentState == TutorialState.ProductionPlacement) {
            hasDisplayedProductionPlacement = true;
            AssessState();
        }
    }

    /// <summary>
    /// Any recipe change on a lumber mill sets the flag. AssessState runs only during the matching
    /// step; in other states the flag waits for a later assessment.
    /// </summary>
    public void OnRecipeChanged(Building b) {
        if (b.type == BuildingType.LumberMill) {
            hasSelectedPlankRecipe = true;

            if (currentState == TutorialState.SelectLumberMillRecipe)
                AssessState();
        }
    }

    /// <summary>
    /// Flags are set at any time, but AssessState runs only when the matching step is current.
    /// Example: a plank made during an earlier step sets hasCraftedPlank now, and AssessState skips
    /// the plank steps when it reaches them.
    /// </summary>
    public void OnProduced(ItemType type) {
        if (type == ItemType.Plank) {
            hasCraftedPlank = true;

            if (currentState == TutorialState.BringWoodToLumberMill)
                AssessState();
        } else if (type == ItemType.Paper) {
            hasCraftedPaper = true;

            if (currentState == TutorialState.CraftPaper)
                AssessState();
        }
    }

    /// <summary>
    /// Once the house step is done, gold changes are ignored except during SupplyHouse. Example: +3
    /// then +2 gold gives 5, which reaches RequiredYellowCoins. count is added as given, so a
    /// negative change lowers the total.
    /// </summary>
    public void OnPlayerResourceChanged(ItemType t, int count) {
        if (hasSuppliedHouse && currentState != TutorialState.SupplyHouse) return;

        if (t == ItemType.Gold) {
            numYellowCoinsEarned += count;

            if (numYellowCoinsEarned >= RequiredYellowCoins)
                hasSuppliedHouse = true;

            if (currentState == TutorialState.SupplyHouse)
                AssessState();
        }
    }

    public void OnHousingLevelChanged() {
        if (currentState == TutorialState.UpgradePopulationLevel)
            AssessState();
    }

    public void OnTechLevelChanged() {
        if (currentState == TutorialState.UpgradeTechLevel)
            AssessState();
    }

    /// <summary>
    /// Reads the game-wide flour sale count rather than a tutorial counter, so flour sold before
    /// this step counts toward NumFlourToSell (3).
    /// </summary>
    public void OnSoldItem() {
        if (hasSoldFlour && currentState != TutorialState.SellFlour) return;

        int num = GameManager.Instance.itemSaleCounts.Count(ItemType.Flour);

        if (num >= NumFlourToSell) {
            hasSoldFlour = true;

            if (currentState == TutorialState.SellFlour)
                AssessState();
        }
    }

    /// <summary>
    /// Any item in any market or general goods store sets the matching flag, and emptying the
    /// inventory later does not clear it.
    /// </summary>
    public void OnInventoryChanged(Building b) {
        if (b.type == BuildingType.Market) {
            if (b.inventory.totalItemCount > 0) {
                hasSuppliedMarket = true;

                if (currentState == TutorialState.SupplyMarket)
                    AssessState();
            }
        } else if (b.type == BuildingType.GeneralGoods) {
            if (b.inventory.totalItemCount > 0) {
                hasSupppliedGeneralGoods = true;

                if (currentState == TutorialState.SupplyGeneralGoods)
                    AssessState();
            }
        }

    }

    /// <summary>
    /// Assesses while no house exists, then sets the research point and red coin flags once the
    /// shared inventory holds at least one of each.
    /// </summary>
    public void OnSharedInventoryChanged() {
        if (!TutorialManager.IsRunningTutorial) return;

        if (!hasBuiltHouse) AssessState();

        if (!hasEarnedResearchPoint || currentState == TutorialState.EarnResearchPoint) {
            if (GameManager.Instance.sharedInventory.Count(ItemType.ResearchPointsGeneral) > 0) {
                hasEarnedResearchPoint = true;

                if (currentState == TutorialState.EarnResearchPoint)
                    AssessState();
            }
        }

        if (!hasEarnedRedCoin || currentState == TutorialState.EarnRedCoin) {
            if (GameManager.Instance.sharedInventory.Count(ItemType.RedCoin) > 0) {
                hasEarnedRedCoin = true;

                if (currentState == TutorialState.EarnRedCoin)
                    AssessState();
            }
        }
    }

    /// <summary>
    /// Only Base and Lodge upgrades are tracked; other building types are ignored.
    /// </summary>
    public void OnUpgradedBuilding(BuildingType b) {
        if (b == BuildingType.Base) {
            hasUpgradedBase = true;

            if (currentState == TutorialState.UpgradeBase)
                AssessState();
        } else if (b == BuildingType.Lodge) {
            hasUpgradedHouse = true;

            if (currentState == TutorialState.UpgradeHouse)
                AssessState();
        }
    }

    /// <summary>
    /// Sets one flag per building type; unlisted types set nothing but still trigger an assessment.
    /// The steam plant tip shows only for the first plant and only when informational popups are
    /// on. AssessState is skipped until loading has finished, so flags rebuilt during a load do not
    /// advance the tutorial.
    /// </summary>
    public void OnCreatedBuilding(BuildingType b) {
        if (!TutorialManager.IsRunningTutorial) return;

        if (b == BuildingType.Base) {
            hasBuiltBase = true;
        } else if (b == BuildingType.Lodge) {
            hasBuiltHouse = true;
        } else if (b == BuildingType.LumberMill) {
            hasBuiltLumberMill = true;
        } else if (b == BuildingType.GrainMill) {
            hasBuiltGrainMill = true;
        } else if (b == BuildingType.School) {
            hasBuiltSchool = true;
        } else if (b == BuildingType.Market) {
            hasBuiltMarket = true;
        } else if (b == BuildingType.Barn) {
            hasBuiltBarn = true;
        } else if (b == BuildingType.Workshop) {
            hasBuiltWorkshop = true;
        } else if (b == BuildingType.StoneMason) {
            hasBuiltStoneMason = true;
        } else if (b == BuildingType.GeneralGoods) {
            hasBuiltGeneralGoods = true;
        } else if (b == BuildingType.SteamPowerPlant) {
            if (!hasBuiltSteamGenerator && Preferences.GetBoolValue("PrefInterfaceKeyInformationalPopups")) {
                Menu.Instance.notificationPanel.PlayOrQueueNotification(ProTip.SteamPower, NotificationPresentationMode.SinglePopup);
            }
            hasBuiltSteamGenerator = true;
        }

        if (GameManager.loadState == LoadState.Loaded)
            AssessState();
    }

    /// <summary>
    /// The branches are tried in tutorial order. Until footpaths are done, every call goes to the
    /// first branch, so only footpaths are counted then. Example: the fifth footpath makes
    /// numFootPathsCreated 5, reaching NumFootPathsToBuild, and sets hasBuiltFootpath.
    /// </summary>
    public void OnCreatedStructure(StructureType pathType) {
        if (!TutorialManager.IsRunningTutorial) {
            return;
        }
        if (currentState == TutorialState.BuildPath || !hasBuiltFootpath) {
            if (pathType == StructureType.FootPath) {
                numFootPathsCreated++;

                if (numFootPathsCreated >= NumFootPathsToBuild)
                    hasBuiltFootpath = true;

                AssessState();
            }
        } else if (currentState == TutorialState.BuildConveyorBelt || !hasBuiltConveyorBelts) {
            // Belts are counted only after the footpath goal is met and while the belt goal is
            // open or BuildConveyorBelt is current.
            if (pathType == StructureType.ConveyorBeltWooden) {
                numConveyorBeltsCreated++;

                if (numConveyorBeltsCreated >= NumConveyorBeltsToBuild)
                    hasBuiltConveyorBelts = true;

                AssessState();
            }
        } else if (currentState == TutorialState.BuildChute) {
            if (pathType == StructureType.Chute) {
                hasBuiltChute = true;

                if (currentState == TutorialState.BuildChute)
                    AssessState();
            }
        }
    }

    /// <summary>
    /// Any drop-off to a structure sets the flag, whatever the current state.
    /// </summary>
    public void OnDroppedOffToStructure() {
        hasSuppliedChute = true;

        if (currentState == TutorialState.SupplyChute)
            AssessState();
    }

    /// <summary>
    /// Counts only while OpenResearchPanel is current.
    /// </summary>
    public void OnDisplayedResearchPanel() {
        if (currentState == TutorialState.OpenResearchPanel) {
            hasOpenedResearchPanel = true;
            AssessState();
        }
    }

    /// <summary>
    /// Counts only while OpenVictoryConditions is current.
    /// </summary>
    public void OnFinishedVictoryMenuDisplay() {
        if (currentState == TutorialState.OpenVictoryConditions) {
            hasOpenedVictoryConditionsPanel = true;
            AssessState();
        }
    }

    /// <summary>
    /// Only the basic grain processing knowledge counts. AssessState runs whatever the current step
    /// is.
    /// </summary>
    public void OnResearchCompleted(ItemType knowledgeType) {
        if (knowledgeType == ItemType.KnowledgeGrainProcessingBasic) {
            hasCompletedResearch = true;
            AssessState();
        }
    }

    /// <summary>
    /// Until the worker goal is met, or while CreateWorker is current, every spawned agent adds to
    /// the count, whatever its type. A Wagon spawn also sets hasBuiltWagon.
    /// </summary>
    public void OnSpawnedAgent(ItemType agentType) {
        if (!hasCreatedWorkers || currentState == TutorialState.CreateWorker) {
            numWorkersCreated++;

            if (numWorkersCreated >= NumWorkersRequired) {
                hasCreatedWorkers = true;
            }

            if (currentState == TutorialState.CreateWorker) {
                AssessState();
            }
        }

        if (agentType == ItemType.Wagon) {
            hasBuiltWagon = true;

            if (currentState == TutorialState.CreateWagon) {
                AssessState();
            }
        }
    }

    // Should be called when the game state changes in a way that
    // may warrant advancing the tutorial.
    // Does not advance past the Completed state.
    public void TryAdvance(TutorialState nextState) {
        if (!TutorialManager.IsRunningTutorial) return;

        // From Begin, which AssessFlagsFromGameState sets after a load, the tutorial jumps to the
        // requested step with no completion pause.
        if (currentState == TutorialState.Begin) {
            AdvanceToState(nextState);
            return;
        }

        // Once the completion flag is set, the requested state is shown, and AdvanceToState clears
        // the flag again.
        if (hasConfirmedCompletionOfCurrentStep) {
            AdvanceToState(nextState);
            return;
        }

        // Mark the current tutorial step as complete immediately.
        // Nothing that we're looking for ever triggers mid-state, so there's no way this can be a mistake.
        if (nextState != currentState && !panel.isReadyToAdvance) {
            // Otherwise the step is only marked complete. The isReadyToAdvance check plays the
            // sound and updates the panel once per step, and a request for the current state
            // itself does nothing. Example: in BuildHouse, building a house makes AssessState
            // request CreateWorker, which readies the panel while currentState stays BuildHouse.
            MarkCurrentAsCompleted();
        }
    }

    /// <summary>
    /// Plays the completion sound and puts the panel into its ready state. It does not change
    /// currentState.
    /// </summary>
    public void MarkCurrentAsCompleted() {
        SoundManager.PlayInterfaceSoundEffect(SoundEffectType.CompleteTutorialStep);

        panel.SetReadyToAdvance();
    }

    /// <summary>
    /// Any change in any building's worker count sets the flag, including outside the
    /// AddWorkerToBuilding step.
    /// </summary>
    public void OnNumBuildingWorkersChanged() {
        if (!hasAddedWorker || currentState == TutorialState.AddWorkerToBuilding) {
            hasAddedWorker = true;
            if (currentState == TutorialState.AddWorkerToBuilding)
                AssessState();
        }
    }

    /// <summary>
    /// Sets the flag once happinessProvided reaches TargetHappiness (25).
    /// </summary>
    public void OnHappinessChanged() {
        if (!hasRaisedHappiness || currentState == TutorialState.RaiseHappiness) {
            if (GameManager.Instance.happinessProvided >= TargetHappiness) {
                hasRaisedHappiness = true;
                if (currentState == TutorialState.RaiseHappiness)
                    AssessState();
            }
        }
    }
    #endregion

    /// <summary>
    /// Null while the tutorial is in None. Otherwise it returns the shared conditions object, which
    /// the next AdvanceToState clears and refills.
    /// </summary>
    public VictoryConditions CurrentTutorialConditions() {
        if (currentState == TutorialState.None)
            return null;

        return currentCompletionConditions;
    }
    #endregion

    #region State Advancement
    // Advances directly to a specific state.
    public void AdvanceToState(TutorialState state) {
        // The state is stored before the panel is told, so code run by the panel sees the new
        // state. This method does not check IsRunningTutorial, so callers such as the debug
        // helpers can force any state.
        currentState = state;

        var panel = Menu.Instance.tutorialPanel;
        panel.TryDisplay(state);

        hasConfirmedCompletionOfCurrentStep = false;
        // Clears the previous step's conditions. States with no branch below end up with an empty
        // set.
        currentCompletionConditions.Reset();

        if (state == TutorialState.BuildChute) {
            if (Preferences.GetBoolValue("PrefInterfaceKeyInformationalPopups") && Preferences.IsTutorialEnabled) {
                Menu.Instance.notificationPanel.PlayOrQueueNotification(ProTip.Chutes, NotificationPresentationMode.SinglePopup);
            }
        }

        // Build button highlights are recalculated for the new state before its conditions are
        // added.
        Menu.Instance.buildActionPanel.CalcTutorialHighlightState();

        // Don't show victory items during the welcome message.
        Menu.Instance.tutorialPanel.victoryConditionsSection.gameObject.SetActive(currentState != TutorialState.WelcomeMessage);

        if (currentState == TutorialState.MoveCamera) {
            // Flag and count conditions take closures over this manager, so the panel reads the
            // live field each time. Example: in GatherWood the count condition shows
            // numWoodGathered against RequiredWoodToGather (4).
            currentCompletionConditions.AddRequiredFlag(() => { return hasMovedCamera;
            }, EntityId.FromCursorTool(CursorTool.Move)
                , TextDisplay.Text("PlayerActionCameraMove"));
        } else if (currentState == TutorialState.PauseGame) {
            currentCompletionConditions.AddRequiredFlag(() => {
                return hasPausedGame;
            }, EntityId.FromPlayerAction(PlayerActionMode.Unpause)
                , TextDisplay.Text("PlayerActionTogglePause"));
        } else if (currentState == TutorialState.GatherWood) {
            currentCompletionConditions.AddRequiredCount(RequiredWoodToGather, () => {
                return numWoodGathered;
            }, EntityId.FromItem(ItemType.Wood), currentState.ToString());
        } else if (currentState == TutorialState.BuildHouse) {
            currentCompletionConditions.AddRequiredFlag(() => {
                return hasBuiltHouse;
            }, EntityId.FromItem(ItemType.UtilityLinkedHouseUpgrades), currentState.ToString());
        } else if (currentState == TutorialState.CreateWorker) {
            currentCompletionConditions.AddRequiredCount(NumWorkersRequired, () => {
                return numWorkersCreated;
            }, EntityId.FromItemConveyor(ItemType.Worker), currentState.ToString());
        } else if (currentState == TutorialState.SupplyHouse) {
            currentCompletionConditions.AddRequiredCount(RequiredYellowCoins, () => {
                return numYellowCoinsEarned;
            }, EntityId.FromItem(ItemType.Gold), currentState.ToString());
        } else if (currentState == TutorialState.UpgradeHouse) {
            currentCompletionConditions.AddRequiredFlag(() => {
                return hasUpgradedHouse;
            }, EntityId.FromItem(ItemType.UtilityLinkedHouseUpgrades), "TutorialStateUpgradeHouse");
        } else if (currentState == TutorialState.AddWorkerToBuilding) {
            currentCompletionConditions.AddRequiredFlag(() => {
                return hasAddedWorker;
            }, EntityId.FromItemConveyor(ItemType.Worker), currentState.ToString());
        } else if (currentState == TutorialState.SellFlour) {
            // Flour sales are tracked by the conditions object itself, with NumFlourToSell (3) as
            // the target.
            currentCompletionConditions.SetRequiredItemSales(ItemType.Flour, NumFlourToSell);
        } else if (currentState == TutorialState.BuildPath) {
            currentCompletionConditions.AddRequiredCount(NumFootPathsToBuild, () => {
                return numFootPathsCreated;
            }, EntityId.FromStructure(StructureType.FootPath), currentState.ToString());
        } else if (currentState == TutorialState.BuildConveyorBelt) {
            currentCompletionConditions.AddRequiredCount(NumFootPathsToBuild, () => {
                return numConveyorBeltsCreated;
            }, EntityId.FromStructure(StructureType.ConveyorBeltWooden), currentState.ToString());
        } else if (currentState == TutorialState.BuildLumberMill) {
            currentCompletionConditions.SetBuildingCount(BuildingType.LumberMill, 1);
        } else if (currentState == TutorialState.SelectLumberMillRecipe) {
            currentCompletionConditions.AddRequiredFlag(() => {
                return hasSelectedPlankRecipe;
            }, EntityId.FromItem(ItemType.Plank), currentState.ToString());
        } else if (currentState == TutorialState.BringWoodToLumberMill) {
            currentCompletionConditions.SetRequiredItemProduction(ItemType.Plank, 1);
        } else if (currentState == TutorialState.CollectPlanks) {
            currentCompletionConditions.SetRequiredOwnedItem(ItemType.Plank, 1);
        } else if (currentState == TutorialState.UpgradeBase) {
            currentCompletionConditions.AddRequiredFlag(() => {
                return hasUpgradedBase;
            }, EntityId.FromItem(ItemType.BaseUpgrade), currentState.ToString());
        } else if (currentState == TutorialState.UpgradeTechLevel) {
            // The tech step requires tech level 2.
            currentCompletionConditions.SetTechLevelRequirement(2);
        } else if (currentState == TutorialState.UpgradePopulationLevel) {
            currentCompletionConditions.AddRequiredFlag(() => {
                return GameManager.Instance.numPopulationLevelsGained > 0;
            }, EntityId.FromItem(ItemType.UtilityPopulationLevel), "TutorialStateUpgradePopulationLevel");
        } else if (currentState == TutorialState.BuildMarket) {
            currentCompletionConditions.SetBuildingCount(BuildingType.Market, 1);
        } else if (currentState == TutorialState.SupplyMarket) {
            currentCompletionConditions.AddRequiredFlag(() => {
                return hasSuppliedMarket;
            }, EntityId.FromItem(ItemType.FilterCategoryFoodVeggies), "TutorialStateSupplyMarket");
        } else if (currentState == TutorialState.BuildGeneralGoods) {
            currentCompletionConditions.SetBuildingCount(BuildingType.GeneralGoods, 1);
        } else if (currentState == TutorialState.SupplyGeneralGoods) {
            currentCompletionConditions.AddRequiredFlag(() => {
                return hasSupppliedGeneralGoods;
            }, EntityId.FromItem(ItemType.FilterCategoryGeneralHardware), "TutorialStateSupplyGeneralGoods");
        } else if (currentState == TutorialState.ViewPipes) {
            currentCompletionConditions.AddRequiredFlag(() => {
                return hasViewedPipes;
            }, EntityId.FromItem(ItemType.WaterPipe), currentState.ToString());
        } else if (currentState == TutorialState.OpenResearchPanel) {
            currentCompletionConditions.AddRequiredFlag(() => {
                return hasOpenedResearchPanel;
            }, EntityId.FromItem(ItemType.ResearchPointsGeneral), "TutorialStateOpenResearchPanel");
        } else if (currentState == TutorialState.CraftPaper) {
            currentCompletionConditions.SetRequiredItemProduction(ItemType.Paper, 1);
        } else if (currentState == TutorialState.BuildSchool) {
            currentCompletionConditions.SetBuildingCount(BuildingType.School, 1);
        } else if (currentState == TutorialState.EarnResearchPoint) {
            currentCompletionConditions.AddRequiredFlag(() => {
                return hasEarnedResearchPoint;
            }, EntityId.FromItem(ItemType.ResearchPointsGeneral), "TutorialStateEarnResearchPoint");
        } else if (currentState == TutorialState.CompleteResearch) {
            currentCompletionConditions.AddRequiredFlag(() => {
                return hasCompletedResearch;
            }, EntityId.FromItem(ItemType.KnowledgeGrainProcessingBasic), "TutorialStateCompleteResearch"); // Grain Processing - Basic
        } else if (currentState == TutorialState.BuildGrainMill) {
            currentCompletionConditions.SetBuildingCount(BuildingType.GrainMill, 1);
        }
        else if (currentState == TutorialState.OpenVictoryConditions) {
            currentCompletionConditions.AddRequiredFlag(() => {
                return hasOpenedVictoryConditionsPanel;
            }, EntityId.FromItem(ItemType.UtilityVictory), "TutorialStateOpenVictoryConditions");
        }

        // Both notifications run after the conditions are rebuilt, so listeners see the new set.
        Menu.OnTutorialConditionsChanged();
        GameManager.Instance.CacheMonitoredItems();
    }

    /// <summary>
    /// When button alerts are enabled, adds an alert to the build button for the thing the new step
    /// asks for. Other states add nothing.
    /// </summary>
    public void OnStateAnimatedIn(TutorialState state) {
        if (GameManager.showButtonAlerts) {
            if (state == TutorialState.BuildHouse)
                GameManager.Instance.tutorialManager.AddAlert(BuildingType.Lodge);
            else if (state == TutorialState.BuildPath)
                GameManager.Instance.tutorialManager.AddAlert(StructureType.FootPath);
            else if (state == TutorialState.BuildLumberMill)
                GameManager.Instance.tutorialManager.AddAlert(BuildingType.LumberMill);
            else if (state == TutorialState.CreateWorker)
                GameManager.Instance.tutorialManager.AddAlert(ItemType.Worker);
        }

    }

    // Debug only. Used for skipping states.
    public void Advance() {
        Debug.Log("Adv");
        // Moves to the next declared enum value, so the order of TutorialState members sets the
        // order here. The curNumeric value is only logged.
        int curNumeric = (int)currentState;
        Debug.Log("curNumeric " + curNumeric.ToString() + " curState " + currentState.ToString());
        AdvanceToState(currentState + 1);
    }

    // Debug only. Goes back one state.
    public void Reverse() {
        // Moves to the previous declared enum value.
        Debug.Log("Rev");
        int curNumeric = (int)currentState;
        AdvanceToState(currentState - 1);
    }

    // Should be called to convert game state into tutorial which has been
    // loaded from a save file.
    public void AssessFlagsFromGameState() {
        // Only campaign 1 has a tutorial. The method rebuilds flags that can be worked out from
        // the loaded world and sets Begin, so the next TryAdvance jumps straight to the right step
        // without a completion pause.
        if (GameManager.Instance.campaignNum != 1) return;

        // An existing house implies the welcome and camera steps are done.
        if (hasBuiltHouse) {
            hasShownWelcome = true;
            hasMovedCamera = true;
        }

        if (hasCompletedTutorial) {
            currentState = TutorialState.Completed;
            hasPausedGame = true;
        } else {
            currentState = TutorialState.Begin;
        }

        var houseDict = BuildingManager.Instance.buildings.GetList(BuildingType.Lodge);

        if (houseDict != null) {
            foreach (var l in houseDict) {
                var h = l as House;
                if (h.LevelOfUpgrade(RecipeType.UpgradeHouse) > 0)
                    hasUpgradedHouse = true;
            }
        }

        // These flags are recomputed from completed player buildings, replacing whatever values
        // they held.
        hasBuiltGrainMill = BuildingManager.Instance.NumPlayerCompletedBuildingsOfType(BuildingType.GrainMill) > 0;
        hasBuiltBase = BuildingManager.Instance.NumPlayerCompletedBuildingsOfType(BuildingType.Base) > 0;
        hasBuiltSteamGenerator = BuildingManager.Instance.NumPlayerCompletedBuildingsOfType(BuildingType.SteamPowerPlant) > 0;
        hasBuiltStoneMason = BuildingManager.Instance.NumPlayerCompletedBuildingsOfType(BuildingType.StoneMason) > 0;

        if (!hasGatheredWood) {
            int woodCount = GameManager.Instance.sharedInventory.Count(ItemType.Wood);
            // Example: 16 wood in stock gives 16 - NumStartingWood (10) = 6 gathered. The result
            // can go negative when the stock is below 10.
            numWoodGathered = woodCount - NumStartingWood;

            if (numWoodGathered > RequiredWoodToGather)
                hasGatheredWood = true;
        }

        if (!hasCreatedWorkers) {
            int numWorkers = AgentManager.NumAgentsOfType(ItemType.Worker);
            // Derived the same way: current workers minus the 5 starting workers.
            numWorkersCreated = numWorkers - NumStartingWorkers;

            if (numWorkersCreated > NumWorkersRequired)
                hasCreatedWorkers = true;
        }

        // Collected planks imply that the production placement message has already been shown.
        if (hasCollectedPlanks) hasDisplayedProductionPlacement = true;

        var marketDict = BuildingManager.Instance.buildings.GetList(BuildingType.Market);

        if (marketDict != null) {
            foreach (Building l in marketDict) {
                var m = l as Market;
                // Any market with at least one linked house counts as connected.
                if (m != null && m.linkedHouses.Count > 0)
                    hasConnectedMarketToHouse = true;
            }
        }
    }

    /// <summary>
    /// Checks every Lodge for at least one linked market. AssessState runs once for each such house
    /// found.
    /// </summary>
    public void TestConnectedMarketToHouse() {
        if (!TutorialManager.IsRunningTutorial) return;

        if (!hasConnectedMarketToHouse || currentState == TutorialState.BuildMarket) {
            if (BuildingManager.TryGetBuildingsOfType(BuildingType.Lodge, out var houses)) {
                foreach (Building l in houses) {
                    var h = l as House;
                    if (h != null && h.linkedMarkets.Count > 0) {
                        hasConnectedMarketToHouse = true;
                        AssessState();
                    }
                }
            }
        }
    }
    #endregion

    #region Pro Tips
    /// <summary>
    /// Cycles through TutorialData.proTipsList. Example: a tip at index 2 gives the tip at index 3.
    /// The last tip, or a tip not in the list (IndexOf -1 becomes 0), gives Welcome.
    /// </summary>
    public static ProTip NextProTip(ProTip current) {
        int index = TutorialData.proTipsList.IndexOf(current);
        index++;

        if (index >= TutorialData.proTipsList.Count || index <= 0)
            return ProTip.Welcome;

        return TutorialData.proTipsList[index];
    }
    #endregion

    /// <summary>
    /// Never shown in creative mode or after the first campaign. Otherwise the player's tutorial
    /// preference decides.
    /// </summary>
    public static bool ShouldDisplay() {
        if (GameManager.Instance.creativeMode)
            return false;

        // Tutorial only exists for the first parcel.
        if (GameManager.Instance.campaignNum > 1)
            return false;

        return Preferences.IsTutorialEnabled;
    }

    /// <summary>
    /// Call before a shared-inventory change; CalcSharedInventoryChanges, called after it, measures
    /// the gain against these counts.
    /// </summary>
    public void StoreSharedInventory() {
        numWoodBaseline = GameManager.Instance.sharedInventory.Count(ItemType.Wood);
        numPlanksBaseline = GameManager.Instance.sharedInventory.Count(ItemType.Plank);
    }

    /// <summary>
    /// Only positive wood differences add to numWoodGathered, so spending wood never lowers it.
    /// Example: baseline 10 and 13 now adds 3. Does nothing until loading has finished.
    /// </summary>
    public void CalcSharedInventoryChanges() {
        if (GameManager.loadState != LoadState.Loaded) return;

        if (!hasGatheredWood || currentState == TutorialState.GatherWood) {
            int woodDiff = GameManager.Instance.sharedInventory.Count(ItemType.Wood) - numWoodBaseline;
            if (woodDiff > 0) {
                numWoodGathered += woodDiff;
            }

            if (numWoodGathered >= RequiredWoodToGather) {
                hasGatheredWood = true;
            }

            if (currentState == TutorialState.GatherWood)
                AssessState();
        }

        if (!hasCollectedPlanks || currentState == TutorialState.CollectPlanks) {
            // Any gain in planks over the baseline marks planks as collected.
            if (GameManager.Instance.sharedInventory.Count(ItemType.Plank) - numPlanksBaseline > 0) {
                hasCollectedPlanks = true;
            }

            if (currentState == TutorialState.CollectPlanks)
                AssessState();
        }
    }

    /// <summary>
    /// Maps an entity to the tutorial topic it belongs to, returning None when nothing matches. For
    /// structures, rail checks come first, then specific structure types, then membership in the
    /// logistic and computational display categories.
    /// </summary>
    public static TutorialMap TutorialMapForEntity(EntityId id) {
        if (id.TryAsStructure(out StructureType st)) {
            if (st.IsRailStop() || Structure.IsRail(st))
                return TutorialMap.Rails;

            if (st == StructureType.Chute) {
                return TutorialMap.Chutes;
                
            } else if (st == StructureType.FlowerOfLifePlaner || st == StructureType.FlowerOfLifeInvocator) {
                return TutorialMap.Mana;
            } else if (Structure.IsPipe(st)) {
                return TutorialMap.Pipes;
            } else if (Structure.IsConveyorBelt(st)) {
                return TutorialMap.Logistics;
            }

            // The ?. with == true treats a null category list as no match.
            if (Crafting.displayCategories[BuildCategoryType.BlockLogistic]?.Contains(EntityId.FromStructure(st)) == true) {
                return TutorialMap.Logistics;
            }
            
            if (Crafting.displayCategories[BuildCategoryType.BlockComputational]?.Contains(EntityId.FromStructure(st)) == true) {
                return TutorialMap.ComputationalBlocks;
            }
        } else if (id.TryAsConveyor(out ItemType it)) {
            // Only rail cart units map to a topic among conveyor items.
            if (Item.IsRailCartUnit(it))
                return TutorialMap.Rails;
        } else if (id.TryAsBuilding(out BuildingType bt)) {
            // Maps building types to topics in groups. Unlisted building types fall out of the
            // switch and return None.
            switch (bt) {
                case BuildingType.PowerGear:
                    return TutorialMap.Rails;
                
                case BuildingType.Crusher:
                case BuildingType.Enchanter:
                case BuildingType.FireTemple:
                case BuildingType.WaterTemple:
                case BuildingType.EarthTemple:
                case BuildingType.AirTemple:
                    return TutorialMap.Enchanter;
                
                case BuildingType.Extractor:
                case BuildingType.Diffuser:
                case BuildingType.Recharger:
                case BuildingType.MegaRecharger:
                    return TutorialMap.Mana;
                
                case BuildingType.Well:
                case BuildingType.SteamPowerPlant:
                case BuildingType.WaterPump:
                    return TutorialMap.Pipes;
            }
        }
        
        return TutorialMap.None;
    }
}
