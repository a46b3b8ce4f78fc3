/*
 * Holds a flat set of compile-time string constants that other code reads as Strings.Name. Most
 * are identifier-like words. Near the end sit composite format patterns for string.Format,
 * operator symbols and three underscore-prefixed names. The class keeps no state and has no
 * methods, and const members are implicitly static, so reading them needs no component instance.
 * C# copies const values into each assembly that uses them at compile time, so a changed value
 * takes effect only where the dependent code is recompiled.
 */
using UnityEngine;

/// <summary>
/// Every member is a const reached through the type name, never through an instance of this
/// MonoBehaviour.
/// </summary>
public class Strings : MonoBehaviour
{
	/// <summary>
	/// The value "-" is the same string as MathOperatorSubtract, so a text comparison against one
	/// also matches the other.
	/// </summary>
	public const string NotApplicableSymbol = "-";

	/// <summary>
	/// Most constants from here on use their own name as their value. The entries whose value
	/// differs from the name are marked below, because searching for the constant's name will not
	/// find the stored text.
	/// </summary>
	public const string Idle = "Idle";
	public const string ResearchComplete = "ResearchComplete";

	public const string MenuCompletedResearch = "MenuCompletedResearch";
	public const string MaxBaseLevel = "MaxBaseLevel";
	public const string MaxTechLevel = "MaxTechLevel";

	public const string Level = "Level";
	public const string Back = "Back";
	public const string Cancel = "Cancel";
	public const string Categories = "Categories";
	public const string Loading = "Loading";
	public const string Downloading = "Downloading";
	public const string Uploading = "Uploading";
	public const string Creating = "Creating";
	public const string CollectBonus = "CollectBonus";
	public const string RecipeCollectBonus = "RecipeCollectBonus";
	public const string OK = "OK";
	public const string Off = "Off";
	public const string On = "On";
	public const string Yes = "Yes";
	public const string No = "No";
	public const string Add = "Add";
	public const string Locked = "Locked";
	public const string Available = "Available";
	public const string Empty = "Empty";
	public const string None = "None";
	public const string All = "All";
	public const string Value = "Value";
	public const string SellValue = "SellValue";
	public const string Randomize = "Randomize";
	public const string Random = "Random";
	public const string AssignControl = "AssignControl";
	public const string Show = "Show";
	public const string Delete = "Delete";
	public const string Reset = "Reset";
	public const string Cost = "Cost";
	public const string Customize = "Customize";
	public const string Name = "Name";
	public const string Tier = "Tier";
	public const string Type = "Type";
	/// <summary>
	/// The value is "BuildingLimit", without the PerTechLevel part of the name.
	/// </summary>
	public const string BuildingLimitPerTechLevel = "BuildingLimit";
	public const string BuildingLimitPerPopulationLevel = "BuildingLimitPerPopulationLevel";
	public const string BuildingLimitPerCivics = "BuildingLimitPerCivics";
	/// <summary>
	/// The value is "WorkerCount", not "Workers".
	/// </summary>
	public const string Workers = "WorkerCount";
	public const string MaxWorkerCount = "MaxWorkerCount";
	public const string MoveUp = "MoveUp";
	public const string MoveDown = "MoveDown";
	public const string ExtraWorkerBonus = "ExtraWorkerBonus";
	public const string ExperiencePoints = "ExperiencePoints";
	public const string ExperiencePointsShort = "ExperiencePointsShort";
	public const string LoadFile = "LoadFile";
	public const string LogicConnections = "LogicConnections";
	public const string Inactive = "Inactive";
	public const string Tasks = "Tasks";
	/// <summary>
	/// The value is "SpeedModifierUpgrades", identical to the SpeedModifierUpgrades constant
	/// further down, so both constants yield the same text.
	/// </summary>
	public const string Upgrades = "SpeedModifierUpgrades";

	/// <summary>
	/// These five values carry a "BehaviorType" prefix that the constant names drop, for example
	/// Harvest is "BehaviorTypeHarvestItem".
	/// </summary>
	public const string SupplyItem = "BehaviorTypeSupplyItem";
	public const string Harvest = "BehaviorTypeHarvestItem";
	public const string PickUp = "BehaviorTypePickUpItem";
	public const string DropOff = "BehaviorTypeDropOffItem";
	public const string MoveToPosition = "BehaviorTypeMoveToPosition";
	public const string Strict = "Strict";
	public const string ConstructionProgress = "ConstructionProgress";
	public const string OmniTempleOfferingsMade = "OmniTempleOfferingsMade";
	public const string AddTask = "AddTask";
	public const string ReplaceTask = "ReplaceTask";
	public const string IsPrimaryStorage = "IsPrimaryStorage";
	public const string Inventory = "Inventory";
	public const string Status = "Status";
	public const string Goals = "Goals";
	public const string Tutorial = "Tutorial";
	public const string ItemFilter = "ItemFilter";
	public const string AgentFilter = "AgentFilter";
	public const string ItemLabel = "ItemLabel";
	public const string InputRatio = "InputRatio";
	public const string Max = "Max";
	public const string Next = "Next";
	public const string Subtotal = "Subtotal";
	public const string Interval = "Interval";
	/// <summary>
	/// The value says "Mana" where the name says "Crystal".
	/// </summary>
	public const string RechargeCrystal = "RechargeMana";
	public const string TechLevel = "TechLevel";
	public const string PopulationLevel = "PopulationLevel";
	public const string Requirements = "Requirements";
	public const string Total = "Total";
	public const string OutputRatio = "OutputRatio";
	public const string Yield = "Yield";
	public const string Offset = "Offset";
	public const string RailCars = "RailCars";
	public const string Research = "Research";
	public const string ResearchPoints = "ResearchPoints";

	public const string Power = "Power";
	public const string Production = "Production";
	public const string Trigger = "Trigger";

	public const string SignalTag = "SignalTag";
	/// <summary>
	/// The value carries a "GuideCategory" prefix that the name lacks.
	/// </summary>
	public const string Recipes = "GuideCategoryRecipes";
	public const string Repeat = "Repeat";
	/// <summary>
	/// The value is "MenuSetValue", unrelated in wording to the constant name.
	/// </summary>
	public const string ComputationalBlockValue = "MenuSetValue";
	public const string StoredValue = "StoredValue";
	public const string LeftValue = "LeftValue";
	public const string RightValue = "RightValue";
	public const string ResultValue = "ResultValue";
	/// <summary>
	/// The value adds a "Menu" prefix to the name.
	/// </summary>
	public const string TimerDuration = "MenuTimerDuration";
	public const string IsRunning = "IsRunning";
	public const string Label = "Label";
	public const string LinkedHouses = "LinkedHouses";
	public const string Loop = "Loop";
	public const string AccessType = "AccessType";
	public const string OverflowBehavior = "OverflowBehavior";

	public const string TownSpecialty = "TownSpecialty";

	public const string DoubleOutputChance = "DoubleOutputChance";
	public const string LogicType = "LogicType";
	public const string MathFunction = "MathFunction";
	public const string MessageNew = "MessageNew";
	public const string MaxTier = "MaxTier";
	public const string MarketStatus = "MarketStatus";
	public const string SatisfactionCategory = "SatisfactionCategory";
	public const string SellCategory = "SellCategory";
	public const string LinkedTo = "LinkedTo";


	public const string Affinity = "Affinity";
	public const string PerSecond = "PerSecond";
	public const string Civics = "Civics";
	/// <summary>
	/// The value is "ItemLabelKnowledgeHouseMax", much longer than the name.
	/// </summary>
	public const string HouseMax = "ItemLabelKnowledgeHouseMax";
	/// <summary>
	/// There are seven ResearchTome constants, Industry through Air, and each value equals its
	/// name.
	/// </summary>
	public const string ResearchTomeIndustry = "ResearchTomeIndustry";
	public const string ResearchTomeNature = "ResearchTomeNature";
	public const string ResearchTomeMagic = "ResearchTomeMagic";
	public const string ResearchTomeFire = "ResearchTomeFire";
	public const string ResearchTomeWater = "ResearchTomeWater";
	public const string ResearchTomeEarth = "ResearchTomeEarth";
	public const string ResearchTomeAir = "ResearchTomeAir";
	public const string RequiredFor = "RequiredFor";
	/// <summary>
	/// The "Property" prefix in these two names is not in the values "ActiveState" and "BoolValue".
	/// </summary>
	public const string PropertyActiveState = "ActiveState";
	public const string PropertyBoolValue = "BoolValue";
	/// <summary>
	/// Despite the Formatted prefix, these four values are plain words with no {n} placeholders.
	/// The actual placeholder patterns are the literal constants near the end of the class.
	/// </summary>
	public const string FormattedSaveMessage = "FormattedSaveMessage";
	public const string FormattedSaveErrorMessage = "FormattedSaveErrorMessage";
	public const string FormattedSupplyTargetWithEverything = "FormattedSupplyTargetWithEverything";
	public const string FormattedLevelUpMessage = "FormattedLevelUpMessage";

	/// <summary>
	/// The value is three literal '&gt;' characters, not a key.
	/// </summary>
	public const string MenuMoreIndicator = ">>>";

	public const string Victory = "Victory";
	public const string VictoryConditions = "VictoryConditions";
	public const string CreateGameHeader = "CreateGameHeader";
	public const string TrainFilter = "TrainFilter";

	public const string Trains = "Trains";
	public const string Minecarts = "Minecarts";
	public const string Terrain = "Terrain";
	public const string Income = "Income";
	public const string Expenses = "Expenses";
	/// <summary>
	/// The value is "ItemLabelFilterFuel", not "Fuel".
	/// </summary>
	public const string Fuel = "ItemLabelFilterFuel";
	public const string DepositsTo = "DepositsTo";
	public const string WithdrawsFrom = "WithdrawsFrom";
	public const string WorkerShirt = "WorkerShirt";
	public const string WorkerSkin = "WorkerSkin";
	public const string WorkerHairStyle = "WorkerHairStyle";
	public const string WorkerHairColor = "WorkerHairColor";



	public const string CanTransport = "CanTransport";
	public const string Inbound = "Inbound";
	public const string Outbound = "Outbound";
	public const string Source = "Source";
	public const string Target = "Target";
	public const string Action = "Action";
	public const string Clear = "Clear";
	public const string ControlSchemeKeyboardMouse = "ControlSchemeKeyboardMouse";
	public const string ControlSchemeController = "ControlSchemeController";
	public const string CoinBoosters = "CoinBoosters";
	public const string Boosters = "Boosters";
	public const string BoostAmount = "BoostAmount";
	/// <summary>
	/// These five SpeedModifier constants each hold their own name as the value. The first of them
	/// has the same value as Upgrades above.
	/// </summary>
	public const string SpeedModifierUpgrades = "SpeedModifierUpgrades";
	public const string SpeedModifierOmniUpgrades = "SpeedModifierOmniUpgrades";
	public const string SpeedModifierGlobal = "SpeedModifierGlobal";
	public const string SpeedModifierBuildingType = "SpeedModifierBuildingType";
	public const string SpeedModifierExtraWorkers = "SpeedModifierExtraWorkers";
	public const string ItemsOwned = "ItemsOwned";
	public const string ItemsProduced = "ItemsProduced";
	public const string ItemsSold = "ItemsSold";
	/// <summary>
	/// The value is "ItemLabelUtilityPopulationSize", not "Population".
	/// </summary>
	public const string Population = "ItemLabelUtilityPopulationSize";
	public const string PopulationCap = "PopulationCap";
	public const string Happiness = "Happiness";
	/// <summary>
	/// The value is "PlayerActionModeGoodsSupply", not "Supply".
	/// </summary>
	public const string Supply = "PlayerActionModeGoodsSupply";
	public const string Supplied = "Supplied";
	public const string BaseLevel = "BaseLevel";
	/// <summary>
	/// The value carries a "GuideCategory" prefix, like Recipes above.
	/// </summary>
	public const string Buildings = "GuideCategoryBuildings";
	public const string HappinessProductionMultiplier = "HappinessProductionMultiplier";
	/// <summary>
	/// There are five constants, VeryLow through VeryHigh, each valued with its own name. As
	/// strings they carry no numeric order.
	/// </summary>
	public const string HappinessVeryLow = "HappinessVeryLow";
	public const string HappinessLow = "HappinessLow";
	public const string HappinessNeutral = "HappinessNeutral";
	public const string HappinessHigh = "HappinessHigh";
	public const string HappinessVeryHigh = "HappinessVeryHigh";
	public const string InputActivateHotbarItem = "InputActivateHotbarItem";
	public const string InputActivateHotbarGroup = "InputActivateHotbarGroup";
	public const string InputActivateQuickBuildItem = "InputActivateQuickBuildItem";
	public const string PathModeAuto = "PathModeAuto";
	public const string PathModeSpecified = "PathModeSpecified";
	public const string Build = "Build";
	public const string QuickBuild = "QuickBuild";
	public const string Remove = "Remove";
	public const string HouseGoodsSupply = "HouseGoodsSupply";
	public const string WaterIntakeSpeed = "WaterIntakeSpeed";
	public const string FishingBaselineSpeed = "FishingBaselineSpeed";
	public const string HouseLevelRequired = "HouseLevelRequired";
	public const string MiningProgress = "MiningProgress";
	public const string GrowthProgress = "GrowthProgress";
	/// <summary>
	/// The value is a plain word, not a placeholder pattern, despite the Formatted prefix.
	/// </summary>
	public const string FormattedLevelAbbreviation = "FormattedLevelAbbreviation";
	/// <summary>
	/// The value is "MenuBuildingLevel", not the constant's name.
	/// </summary>
	public const string FormattedBuildingLevel = "MenuBuildingLevel";
	public const string Custom = "Custom";
	public const string Campaign = "Campaign";
	public const string FormattedCampaignLevel = "FormattedCampaignLevel";
	public const string AddRailCar = "AddRailCar";
	public const string PlayerActionCameraMove = "PlayerActionCameraMove";
	public const string LevelProgress = "LevelProgress";
	/// <summary>
	/// There are three slot-type words, Input, Output and Storage, each equal to its name.
	/// </summary>
	public const string SlotTypeInput = "SlotTypeInput";
	public const string SlotTypeOutput = "SlotTypeOutput";
	public const string SlotTypeStorage = "SlotTypeStorage";
	public const string Cargo = "Cargo";
	public const string TransfersMinecarts = "TransfersMinecarts";
	public const string Purchase = "Purchase";

	public const string AutoConfig = "AutoConfig";

	public const string HoldUntilFull = "HoldUntilFull";

	public const string HoldUntilEmpty = "HoldUntilEmpty";

	public const string RemoveModeAll = "RemoveModeAll";

	public const string RemoveModeSelected = "RemoveModeSelected";

	public const string TimeSecondsAbbreviation = "TimeSecondsAbbreviation";

	public const string IssueCommand = "IssueCommand";

	/// <summary>
	/// The seven HighlightMessage constants, like the Message, UnlockNotification and Tooltip
	/// groups after them, each store their own name as the value.
	/// </summary>
	public const string HighlightMessageNoCropPlanted = "HighlightMessageNoCropPlanted";

	public const string HighlightMessageNoNearbyResource = "HighlightMessageNoNearbyResource";

	public const string HighlightMessagePlaceFarm = "HighlightMessagePlaceFarm";

	public const string HighlightMessagePlaceForester = "HighlightMessagePlaceForester";

	public const string HighlightMessagePlaceMine = "HighlightMessagePlaceMine";

	public const string HighlightMessageNearbyWater = "HighlightMessageNearbyWater";

	public const string HighlightMessagePlaceFishery = "HighlightMessagePlaceFishery";

	public const string MessageNotUnlockedYet = "MessageNotUnlockedYet";

	public const string MessageNoRecipeAssigned = "MessageNoRecipeAssigned";

	public const string MessageNewUnlocksAvailable = "MessageNewUnlocksAvailable";

	public const string MessageConfirmDelete = "MessageConfirmDelete";

	public const string MessageCampaignNotYetAvailable = "MessageCampaignNotYetAvailable";

	public const string MessageCampaignLocked = "MessageCampaignLocked";

	public const string MessageElixirTrades = "MessageElixirTrades";

	public const string MessageReactor = "MessageReactor";

	public const string MessageAffinityGrowth = "MessageAffinityGrowth";

	public const string UnlockNotificationNewRecipe = "UnlockNotificationNewRecipe";

	public const string UnlockNotificationNewResearch = "UnlockNotificationNewResearch";

	public const string UnlockNotificationNewItem = "UnlockNotificationNewItem";

	public const string UnlockNotificationNewBuilding = "UnlockNotificationNewBuilding";

	public const string UnlockNotificationNewStructure = "UnlockNotificationNewStructure";

	public const string UnlockNotificationHouseMaxIncreased = "UnlockNotificationHouseMaxIncreased";

	public const string TooltipBuildingLocked = "TooltipBuildingLocked";

	public const string TooltipUnlocks = "TooltipUnlocks";

	public const string TooltipTechLevelUp = "TooltipTechLevelUp";

	/// <summary>
	/// There are nine TutorialPopup constants, SteamGenerator through WorkerDragCommand, each
	/// valued with its own name.
	/// </summary>
	public const string TutorialPopupSteamGenerator = "TutorialPopupSteamGenerator";

	public const string TutorialPopupFarming = "TutorialPopupFarming";

	public const string TutorialPopupManaTransmission = "TutorialPopupManaTransmission";

	public const string TutorialPopupManaPower = "TutorialPopupManaPower";

	public const string TutorialPopupChutes = "TutorialPopupChutes";

	public const string TutorialPopupConveyorBelts = "TutorialPopupConveyorBelts";

	public const string TutorialPopupLogisticBlocks = "TutorialPopupLogisticBlocks";

	public const string TutorialPopupRails = "TutorialPopupRails";

	public const string TutorialPopupWorkerDragCommand = "TutorialPopupWorkerDragCommand";

	public const string WelcomeHeader = "WelcomeHeader";

	public const string WelcomeMessage = "WelcomeMessage";

	public const string TooltipItemFilter = "TooltipItemFilter";

	public const string TooltipTrashItem = "TooltipTrashItem";

	public const string TooltipSlotActivityToggle = "TooltipSlotActivityToggle";

	public const string TooltipSlotMode = "TooltipSlotMode";

	public const string TooltipPctConsumingHouses = "TooltipPctConsumingHouses";

	public const string TooltipPctHappyHouses = "TooltipPctHappyHouses";

	public const string TooltipNearbyWaterAbsorb = "TooltipNearbyWaterAbsorb";

	public const string TooltipBuildingAssignedWorkers = "TooltipBuildingAssignedWorkers";

	public const string TooltipLinkedTown = "TooltipLinkedTown";

	public const string TooltipProducedBy = "TooltipProducedBy";

	public const string TooltipHarvestedFrom = "TooltipHarvestedFrom";

	/// <summary>
	/// The PlayerAction constants that follow mostly equal their names. Those whose name and value
	/// diverge are marked individually.
	/// </summary>
	public const string PlayerActionPrimary = "PlayerActionPrimary";

	public const string PlayerActionSecondary = "PlayerActionSecondary";

	public const string PlayerActionObjectRotate = "PlayerActionObjectRotate";

	public const string PlayerActionObjectRotateReverse = "PlayerActionObjectRotateReverse";

	public const string PlayerActionAlt = "PlayerActionAlt";

	public const string PlayerActionAltReverse = "PlayerActionAltReverse";

	public const string PlayerActionQuickRemove = "PlayerActionQuickRemove";

	public const string PlayerActionCancel = "PlayerActionCancel";

	public const string PlayerActionCloseTopMenu = "PlayerActionCloseTopMenu";

	public const string PlayerActionDelete = "PlayerActionDelete";

	public const string PlayerActionHelp = "PlayerActionHelp";

	public const string PlayerActionBuildMenu = "PlayerActionBuildMenu";

	public const string PlayerActionQuickBuild = "PlayerActionQuickBuild";

	public const string PlayerActionResearchMenu = "PlayerActionResearchMenu";

	public const string PlayerActionInventoryMenu = "PlayerActionInventoryMenu";

	public const string PlayerActionProductionMenu = "PlayerActionProductionMenu";

	public const string PlayerActionVictoryConditionsMenu = "PlayerActionVictoryConditionsMenu";

	public const string PlayerActionEconomyMenu = "PlayerActionEconomyMenu";

	public const string PlayerActionGoodsSupplyMenu = "PlayerActionGoodsSupplyMenu";

	public const string PlayerActionWorkerMenu = "PlayerActionWorkerMenu";

	public const string PlayerActionStatus = "PlayerActionStatus";

	public const string PlayerActionRecipeSelectMenu = "PlayerActionRecipeSelectMenu";

	public const string PlayerActionToggleHotbar = "PlayerActionToggleHotbar";

	public const string PlayerActionToggleRemoveCursor = "PlayerActionToggleRemoveCursor";

	public const string PlayerActionToggleRemoveResourceTool = "PlayerActionToggleRemoveResourceTool";

	public const string PlayerActionCopyCursorHighlight = "PlayerActionCopyCursorHighlight";

	public const string PlayerActionCopySelectedObjects = "PlayerActionCopySelectedObjects";

	public const string PlayerActionTogglePause = "PlayerActionTogglePause";

	public const string PlayerActionCameraLookMode = "PlayerActionCameraLookMode";

	public const string PlayerActionCameraPanMode = "PlayerActionCameraPanMode";

	public const string PlayerActionUpgrade = "PlayerActionUpgrade";

	/// <summary>
	/// This name and the next three drop the "PlayerAction" prefix that their values keep, for
	/// example DecreaseToolSize is "PlayerActionDecreaseToolSize".
	/// </summary>
	public const string IncreaseToolSize = "PlayerActionIncreaseToolSize";

	public const string DecreaseToolSize = "PlayerActionDecreaseToolSize";

	public const string ColumnSelectMode = "PlayerActionColumnSelectMode";

	public const string BlockSelectMode = "PlayerActionBlockSelectMode";

	public const string PlayerActionToggleMoveCursor = "PlayerActionToggleMoveCursor";

	/// <summary>
	/// The value is "CursorToolPickUpItem", unrelated in wording to the constant name.
	/// </summary>
	public const string TogglePickUpItemCursor = "CursorToolPickUpItem";

	public const string PlayerActionDataOverlay = "PlayerActionDataOverlay";

	public const string PlayerActionSteamPipeOverlay = "PlayerActionSteamPipeOverlay";

	/// <summary>
	/// The value "PlayerActionGridOverlay" is the name of a different constant below, and that
	/// constant's value is "PlayerActionOverheadGridView". Picking one of these by name therefore
	/// gives the text that reads like the other.
	/// </summary>
	public const string PlayerActionToggleGrid = "PlayerActionGridOverlay";

	/// <summary>
	/// This value and the Omni and Fluid ones below insert "Pipe" into the wording of the name, for
	/// example "PlayerActionManaPipeOverlay".
	/// </summary>
	public const string PlayerActionManaOverlay = "PlayerActionManaPipeOverlay";

	public const string PlayerActionOmniOverlay = "PlayerActionOmniPipeOverlay";

	public const string PlayerActionMiningOverlay = "PlayerActionMiningOverlay";

	public const string PlayerActionGridOverlay = "PlayerActionOverheadGridView";

	public const string PlayerActionFluidOverlay = "PlayerActionFluidPipeOverlay";

	/// <summary>
	/// The digit is part of the text. The ten hotbar items run from "ActivateHotbarItem1" to
	/// "ActivateHotbarItem10", numbered 1 to 10, not 0 to 9.
	/// </summary>
	public const string ActivateHotbarItem1 = "ActivateHotbarItem1";

	public const string ActivateHotbarItem2 = "ActivateHotbarItem2";

	public const string ActivateHotbarItem3 = "ActivateHotbarItem3";

	public const string ActivateHotbarItem4 = "ActivateHotbarItem4";

	public const string ActivateHotbarItem5 = "ActivateHotbarItem5";

	public const string ActivateHotbarItem6 = "ActivateHotbarItem6";

	public const string ActivateHotbarItem7 = "ActivateHotbarItem7";

	public const string ActivateHotbarItem8 = "ActivateHotbarItem8";

	public const string ActivateHotbarItem9 = "ActivateHotbarItem9";

	public const string ActivateHotbarItem10 = "ActivateHotbarItem10";

	/// <summary>
	/// The four hotbar groups are likewise numbered 1 to 4 in their text.
	/// </summary>
	public const string ActivateHotbarGroup1 = "ActivateHotbarGroup1";

	public const string ActivateHotbarGroup2 = "ActivateHotbarGroup2";

	public const string ActivateHotbarGroup3 = "ActivateHotbarGroup3";

	public const string ActivateHotbarGroup4 = "ActivateHotbarGroup4";

	public const string PlayerActionOpenGameMenu = "PlayerActionOpenGameMenu";

	public const string PlayerActionAdvanceTutorial = "PlayerActionAdvanceTutorial";

	public const string PlayerActionQuickSave = "PlayerActionQuickSave";

	public const string PlayerActionScreenshot = "PlayerActionScreenshot";

	public const string PlayerActionAdminConsole = "PlayerActionAdminConsole";

	public const string PlayerActionActivateBlock = "PlayerActionActivateBlock";

	public const string PlayerActionPreviousSong = "PlayerActionPreviousSong";

	public const string PlayerActionNextSong = "PlayerActionNextSong";

	public const string PlayerActionCopyProperties = "PlayerActionCopyProperties";

	public const string PlayerActionPasteProperties = "PlayerActionPasteProperties";

	/// <summary>
	/// The value is "PrefGameplayKeyInfiniteResearch", with a prefix that the name lacks.
	/// </summary>
	public const string InfiniteResearch = "PrefGameplayKeyInfiniteResearch";

	public const string PlayerActionCameraMoveLeft = "PlayerActionCameraMoveLeft";

	public const string PlayerActionCameraMoveRight = "PlayerActionCameraMoveRight";

	public const string PlayerActionCameraMoveBack = "PlayerActionCameraMoveBack";

	public const string PlayerActionCameraMoveForward = "PlayerActionCameraMoveForward";

	public const string PlayerActionCameraRotateCounterClockwise = "PlayerActionCameraRotateCounterClockwise";

	public const string PlayerActionCameraRotateClockwise = "PlayerActionCameraRotateClockwise";

	public const string PlayerActionCameraRotateVerticalUp = "PlayerActionCameraRotateVerticalUp";

	public const string PlayerActionCameraRotateVerticalDown = "PlayerActionCameraRotateVerticalDown";

	public const string PlayerActionCameraZoomIn = "PlayerActionCameraZoomIn";

	public const string PlayerActionCameraZoomOut = "PlayerActionCameraZoomOut";

	public const string PlayerActionWorldCursorBack = "PlayerActionWorldCursorBack";

	public const string PlayerActionWorldCursorForward = "PlayerActionWorldCursorForward";

	public const string PlayerActionWorldCursorLeft = "PlayerActionWorldCursorLeft";

	public const string PlayerActionWorldCursorRight = "PlayerActionWorldCursorRight";

	public const string PlayerActionWorldCursorUp = "PlayerActionWorldCursorUp";

	public const string PlayerActionWorldCursorDown = "PlayerActionWorldCursorDown";

	public const string PlayerActionMenuTabLeft = "PlayerActionMenuTabLeft";

	public const string PlayerActionMenuTabRight = "PlayerActionMenuTabRight";

	public const string PlayerActionMenuConfirm = "PlayerActionMenuConfirm";

	public const string PlayerActionMenuCancel = "PlayerActionMenuCancel";

	public const string PlayerActionMenuNavigateLeft = "PlayerActionMenuNavigateLeft";

	public const string PlayerActionMenuNavigateRight = "PlayerActionMenuNavigateRight";

	public const string PlayerActionMenuNavigateUp = "PlayerActionMenuNavigateUp";

	public const string PlayerActionMenuNavigateDown = "PlayerActionMenuNavigateDown";

	/// <summary>
	/// There are twelve quick-build actions, numbered 1 to 12 in their text, with no zero entry.
	/// </summary>
	public const string QuickBuildAction1 = "QuickBuildAction1";

	public const string QuickBuildAction2 = "QuickBuildAction2";

	public const string QuickBuildAction3 = "QuickBuildAction3";

	public const string QuickBuildAction4 = "QuickBuildAction4";

	public const string QuickBuildAction5 = "QuickBuildAction5";

	public const string QuickBuildAction6 = "QuickBuildAction6";

	public const string QuickBuildAction7 = "QuickBuildAction7";

	public const string QuickBuildAction8 = "QuickBuildAction8";

	public const string QuickBuildAction9 = "QuickBuildAction9";

	public const string QuickBuildAction10 = "QuickBuildAction10";

	public const string QuickBuildAction11 = "QuickBuildAction11";

	public const string QuickBuildAction12 = "QuickBuildAction12";

	public const string NavigateMenu = "NavigateMenu";

	public const string WorldCursor = "WorldCursor";

	public const string RotateCamera = "RotateCamera";

	/// <summary>
	/// There are eight direction words, each equal to its name.
	/// </summary>
	public const string Up = "Up";
	public const string Down = "Down";
	public const string Left = "Left";
	public const string Right = "Right";
	public const string Forward = "Forward";
	public const string Backward = "Backward";
	public const string Clockwise = "Clockwise";
	public const string CounterClockwise = "CounterClockwise";
	public const string NavigateMenuSection = "NavigateMenuSection";
	/// <summary>
	/// These values are short lowercase tokens, unlike the rest of the class, so the text does not
	/// reveal which constant it came from.
	/// </summary>
	public const string PropertyAdditionalPathDef = "pd";
	public const string PropertyEarthManaRegen = "pe";
	public const string PropertyNextOutputSlotIndex = "posi";
	/// <summary>
	/// "dirs" is followed by six numbered keys, dir0 to dir5. Their digit is part of the string, so
	/// index 5 is "dir5".
	/// </summary>
	public const string PropertyPipeDirs = "dirs";
	public const string PropertyPipeDir0 = "dir0";
	public const string PropertyPipeDir1 = "dir1";
	public const string PropertyPipeDir2 = "dir2";
	public const string PropertyPipeDir3 = "dir3";
	public const string PropertyPipeDir4 = "dir4";
	public const string PropertyPipeDir5 = "dir5";

	/// <summary>
	/// There are ten Status constants, five power kinds and five plain kinds, each valued with its
	/// own name.
	/// </summary>
	public const string StatusManaPower = "StatusManaPower";
	public const string StatusFirePower = "StatusFirePower";
	public const string StatusWaterPower = "StatusWaterPower";
	public const string StatusEarthPower = "StatusEarthPower";
	public const string StatusAirPower = "StatusAirPower";
	public const string StatusSteam = "StatusSteam";
	public const string StatusFire = "StatusFire";
	public const string StatusWater = "StatusWater";
	public const string StatusEarth = "StatusEarth";
	public const string StatusAir = "StatusAir";
	public const string ResourceSpread = "ResourceSpread";
	public const string ResourceSize = "ResourceSize";
	public const string ResourceMaskSpread = "ResourceMaskSpread";
	public const string ResourceMaskSize = "ResourceMaskSize";
	public const string ResourceCapacity = "ResourceCapacity";
	/// <summary>
	/// The values use a "Resources" prefix rather than "ResourceConfig", for example
	/// "ResourcesSparse".
	/// </summary>
	public const string ResourceConfigDefault = "ResourcesDefault";
	public const string ResourceConfigConcentrated = "ResourcesConcentrated";
	public const string ResourceConfigMineralFocus = "ResourcesMineralFocus";
	public const string ResourceConfigSparse = "ResourcesSparse";
	public const string ResourceConfigPlentiful = "ResourcesPlentiful";
	public const string MenuFunctionSave = "MenuFunctionSave";
	/// <summary>
	/// The value is just "SaveAs", without the "MenuFunction" prefix used by MenuFunctionSave.
	/// </summary>
	public const string MenuFunctionSaveAs = "SaveAs";
	public const string Edit = "Edit";
	public const string Default = "Default";
	public const string FileId = "FileId";
	public const string Preset = "Preset";
	public const string WorkshopVisibility = "WorkshopVisibility";
	public const string ImageThumbnail = "ImageThumbnail";
	public const string NewFile = "NewFile";
	public const string Image = "Image";
	public const string BaseCount = "BaseCount";
	public const string HouseCount = "HouseCount";
	/// <summary>
	/// The value is "CapacityCount", not "Capacity".
	/// </summary>
	public const string Capacity = "CapacityCount";

	/// <summary>
	/// These three values start with an underscore, as Unity material property names conventionally
	/// do, and a name is matched exactly as written.
	/// </summary>
	public const string ShaderPropertyZTest = "_ZTest";
	public const string ShaderPropertyAlpha = "_Alpha";
	public const string ShaderPropertyColor = "_Color";
	/// <summary>
	/// These three are plain words, not placeholder patterns, despite the Formatted prefix.
	/// </summary>
	public const string FormattedNumberThousands = "FormattedNumberThousands";
	public const string FormattedNumberMillions = "FormattedNumberMillions";
	public const string FormattedNumberBillions = "FormattedNumberBillions";
	/// <summary>
	/// This pattern joins two arguments with no separator, so ("12", "k") gives "12k". It is the
	/// same text as NumberFormatDecimal_0.
	/// </summary>
	public const string FormatAdjacentValues = "{0}{1}";
	/// <summary>
	/// This pattern puts exactly one space between the arguments, so ("A", "B") gives "A B". The
	/// bracketed variant gives "A [B]".
	/// </summary>
	public const string FormattedSupportStructurePlain = "{0} {1}";
	public const string FormattedSupportStructureBracketed = "{0} [{1}]";
	/// <summary>
	/// The pattern puts a colon and a space after the first argument, so ("Power", 40) gives
	/// "Power: 40".
	/// </summary>
	public const string FormattedKeyValue = "{0}: {1}";
	/// <summary>
	/// The N specifier with no precision uses the culture's default decimal count and adds group
	/// separators. Under en-US, 1234 gives "1,234.00".
	/// </summary>
	public const string CompressedNumberFormat = "{0:N}";
	/// <summary>
	/// With no format specifier the number prints by its default ToString, unrounded. 12.345 with
	/// "k" gives "12.345k", unlike the N1 and N2 patterns below.
	/// </summary>
	public const string NumberFormatDecimal_0 = "{0}{1}";
	/// <summary>
	/// N1 rounds to one decimal and N2 to two, both with group separators. Under en-US, (1234.56,
	/// "k") gives "1,234.6k" with N1 and "1,234.56k" with N2.
	/// </summary>
	public const string NumberFormatDecimal_1 = "{0:N1}{1}";
	public const string NumberFormatDecimal_2 = "{0:N2}{1}";
	/// <summary>
	/// The g3 specifier keeps three significant digits and switches to exponent form when the
	/// exponent reaches 3. 0.1234 gives "0.123" and 1234.5 gives "1.23E+03". The minus sign here is
	/// literal text, so 0.1234 with "k" gives "-0.123k".
	/// </summary>
	public const string NumberFormatGeneralNegative = "-{0:g3}{1}";
	public const string NumberFormatGeneralPositive = "{0:g3}{1}";
	/// <summary>
	/// A literal plus sign is prefixed, so 5 gives "+5". NegativeNumberFormat adds nothing, because
	/// a negative number already prints its own minus sign: -5 gives "-5".
	/// </summary>
	public const string PositiveNumberFormat = "+{0}";
	public const string NegativeNumberFormat = "{0}";
	/// <summary>
	/// (3, 10) gives "3/10" here and "3 / 10" with the wide variant.
	/// </summary>
	public const string FractionNumberFormat = "{0}/{1}";
	public const string FractionNumberFormatWide = "{0} / {1}";
	/// <summary>
	/// The value is the lowercase letter "x", not a multiplication sign character.
	/// </summary>
	public const string FormattedMultiplier = "x";
	public const string FormattedMultiplyStar = "*";
	/// <summary>
	/// The pattern places three arguments on separate lines. string.Format throws FormatException
	/// if fewer than three arguments are supplied.
	/// </summary>
	public const string CoinBoostDetailsFormat = "{0}\n{1}\n{2}";
	/// <summary>
	/// The value is a single space, not an empty string.
	/// </summary>
	public const string Blank = " ";
	/// <summary>
	/// The multiply symbol equals FormattedMultiplyStar and the subtract symbol equals
	/// NotApplicableSymbol. Equality and inequality use two characters, "==" and "!=", not "=".
	/// </summary>
	public const string MathOperatorAdd = "+";
	public const string MathOperatorSubtract = "-";
	public const string MathOperatorMultiply = "*";
	public const string MathOperatorDivide = "/";
	public const string MathOperatorEquals = "==";
	public const string MathOperatorNotEquals = "!=";
	public const string MathOperatorGreaterThan = ">";
	public const string MathOperatorGreaterEqualThan = ">=";
	public const string MathOperatorLesserThan = "<";
	public const string MathOperatorLesserEqualThan = "<=";
	public const string MathOperatorModulo = "%";
}
