/*
 * Defines a fixed set of named Unity profiler markers as shared static fields, so other code can
 * wrap its work in them and have each section show up under that label in Profiler captures. Each
 * marker is built once when the class's static fields initialize, so code that opens and closes
 * them every frame pays no per-call construction cost. The class holds no other state and needs no
 * instance.
 */
using Unity.Profiling;
using UnityEngine;

public class CustomProfiling
{
    /// <summary>
    /// The first group labels broad areas of work. A capture displays the label string passed to
    /// the constructor, not the field name, and a search in the capture matches that label.
    /// </summary>
    public static readonly ProfilerMarker Navigation = new ProfilerMarker("Navigation");
    public static readonly ProfilerMarker Simulation = new ProfilerMarker("Simulation");
    public static readonly ProfilerMarker Buildings = new ProfilerMarker("Buildings");
    public static readonly ProfilerMarker Structures = new ProfilerMarker("Structures");
    public static readonly ProfilerMarker BuildingProduction = new ProfilerMarker("BuildingProduction");
    public static readonly ProfilerMarker BuildingWater = new ProfilerMarker("BuildingWater");
    public static readonly ProfilerMarker ScanForRecipeState = new ProfilerMarker("ScanForRecipeState");
    public static readonly ProfilerMarker DepleteSupply = new ProfilerMarker("DepleteSupply");
    public static readonly ProfilerMarker TestCoinBoosterConsumption  = new ProfilerMarker("TestCoinBoosterConsumption");
    public static readonly ProfilerMarker CalcNextAutoPathOutput = new ProfilerMarker("CalcNextAutoPathOutput");
    public static readonly ProfilerMarker TryOutputItemFromSlot = new ProfilerMarker("TryOutputItemFromSlot");
    /// <summary>
    /// ProcessInventoryChange is followed by variants whose labels add an entity kind, so time
    /// spent handling inventory changes can be split by the kind of object whose inventory changed.
    /// How rows nest in a capture follows how the calling code nests its Begin/End or Auto scopes,
    /// not the order of these fields.
    /// </summary>
    public static readonly ProfilerMarker ProcessInventoryChange = new ProfilerMarker("ProcessInventoryChange");
    public static readonly ProfilerMarker MenuTest = new ProfilerMarker("MenuTest");
    public static readonly ProfilerMarker Tutorial = new ProfilerMarker("Tutorial");
    public static readonly ProfilerMarker ProcInventoryChangeBuilding = new ProfilerMarker("ProcInventoryChangeBuilding");
    public static readonly ProfilerMarker ProcInventoryChangeAgent = new ProfilerMarker("ProcInventoryChangeAgent");
    public static readonly ProfilerMarker ProcInventoryChangeConveyor = new ProfilerMarker("ProcInventoryChangeConveyor");
    
    public static readonly ProfilerMarker ProcInventoryChangeItemSource =
        new ProfilerMarker("ProcInventoryChangeItemSource");
    
    public static readonly ProfilerMarker ProcInventoryChangeMarket =
        new ProfilerMarker("ProcInventoryChangeMarket");
    
    public static readonly ProfilerMarker ProcInventoryChangePhysMover =
        new ProfilerMarker("ProcInventoryChangePhysMover");
    
    /// <summary>
    /// The field name and its label are spelled differently here: code refers to it by the field
    /// name, while captures list it as ProcInventoryChangeRailCart.
    /// </summary>
    public static readonly ProfilerMarker ProcInventoryChanngeRailCart =
        new ProfilerMarker("ProcInventoryChangeRailCart");
    
    public static readonly ProfilerMarker ProcInventoryChangeHouse =
        new ProfilerMarker("ProcInventoryChangeHouse");
    
    public static readonly ProfilerMarker ProcInventoryChangePipeItem =
        new ProfilerMarker("ProcInventoryChangePipeItem");
    
    /// <summary>
    /// Markers for checking and using up inputs and for per-house bookkeeping. They only measure,
    /// so adding or removing one changes what a capture shows but not game behaviour.
    /// </summary>
    public static readonly ProfilerMarker CanProduce = new ProfilerMarker("CanProduce");
    public static readonly ProfilerMarker GetNextOutput = new ProfilerMarker("GetNextOutput");
    public static readonly ProfilerMarker ConsumeAllValidFromInventory = new ProfilerMarker("ConsumeAllValidFromInventory");
    public static readonly ProfilerMarker TryConsumeFromInventory = new ProfilerMarker("TryConsumeFromInventory");
    public static readonly ProfilerMarker HouseTrackUnhappy = new ProfilerMarker("HouseTrackUnhappy");
    public static readonly ProfilerMarker HouseTrackConsume = new ProfilerMarker("HouseTrackConsume");
    public static readonly ProfilerMarker HouseTrackSpare = new ProfilerMarker("HouseTrackSpare");
    public static readonly ProfilerMarker ConsumeAndUpdatePriorityCache = new ProfilerMarker("ConsumeAndUpdatePriorityCache");
    public static readonly ProfilerMarker CalcInventoryMetadata = new ProfilerMarker("CalcInventoryMetadata");
    public static readonly ProfilerMarker CalcEntityAlertState = new ProfilerMarker("CalcEntityAlertState");
    /// <summary>
    /// Having one TryOutput label per output channel lets a capture compare their costs side by
    /// side.
    /// </summary>
    public static readonly ProfilerMarker TryOutputMana = new ProfilerMarker("TryOutputMana");
    public static readonly ProfilerMarker TryOutputRail = new ProfilerMarker("TryOutputRail");
    public static readonly ProfilerMarker TryOutputOmni = new ProfilerMarker("TryOutputOmni");
    public static readonly ProfilerMarker TryOutputSteam = new ProfilerMarker("TryOutputSteam");
    public static readonly ProfilerMarker TryOutputWater = new ProfilerMarker("TryOutputWater");
    public static readonly ProfilerMarker TryOutputGrabber = new ProfilerMarker("TryOutputGrabber");
    public static readonly ProfilerMarker SpawnFromTarget = new ProfilerMarker("SpawnFromTarget");

    /// <summary>
    /// This block's labels name steps of an update. Because ProfilerMarker is a struct, these
    /// readonly static fields need no disposal or cleanup.
    /// </summary>
    public static readonly ProfilerMarker Basic = new ProfilerMarker("Basic");
    public static readonly ProfilerMarker CalcAutoOutputMetadata = new ProfilerMarker("CalcAutoOutputMetadata");
    public static readonly ProfilerMarker BuildingWorkUnits = new ProfilerMarker("BuildingWorkUnits");
    public static readonly ProfilerMarker BuildingCompleteProduction = new ProfilerMarker("BuildingCompleteProduction");
    public static readonly ProfilerMarker BuildingPostProcess = new ProfilerMarker("BuildingPostProcess");
    public static readonly ProfilerMarker Agents = new ProfilerMarker("Agents");
    public static readonly ProfilerMarker RailCarts = new ProfilerMarker("RailCarts");
    public static readonly ProfilerMarker AutoMovers = new ProfilerMarker("AutoMovers");

    /// <summary>
    /// Labels for moving things and for path calculation. CalcPathTryAddAutoNode and
    /// CalcPathAdvancePath carry the CalcPath prefix, so a name search for CalcPath in a capture
    /// finds all three.
    /// </summary>
    public static readonly ProfilerMarker ManaPipe = new ProfilerMarker("ManaPipe");
    public static readonly ProfilerMarker ProcessQueue = new ProfilerMarker("ProcessQueue");
    public static readonly ProfilerMarker Move = new ProfilerMarker("Move");
    public static readonly ProfilerMarker TryAdvance = new ProfilerMarker("TryAdvance");
    public static readonly ProfilerMarker CalcPath = new ProfilerMarker("CalcPath");
    public static readonly ProfilerMarker CalcPathTryAddAutoNode = new ProfilerMarker("CalcPathTryAddAutoNode");
    public static readonly ProfilerMarker CalcPathAdvancePath = new ProfilerMarker("CalcPathAdvancePath");
    public static readonly ProfilerMarker OnArrived = new ProfilerMarker("OnArrived");
    public static readonly ProfilerMarker UpdatePosition = new ProfilerMarker("UpdatePosition");
    /// <summary>
    /// Shared-inventory labels. A marker that is begun must be ended on every path out of the
    /// measured code, including early returns, or the capture's hierarchy is misattributed; Auto
    /// scopes end it automatically.
    /// </summary>
    public static readonly ProfilerMarker RecalcSharedInventory = new ProfilerMarker("RecalcSharedInventory");
    public static readonly ProfilerMarker OnMainInventoryChanged = new ProfilerMarker("OnMainInventoryChanged");
    public static readonly ProfilerMarker SharedInventoryLoop = new ProfilerMarker("SharedInventoryLoop");
    public static readonly ProfilerMarker AssessOverrideAvailabilityFlags = new ProfilerMarker("AssessOverrideAvailabilityFlags");
    /// <summary>
    /// The save and load markers time one-off work rather than per-frame work, so they appear only
    /// in the frames where loading happens.
    /// </summary>
    public static readonly ProfilerMarker ReadSaveFile = new ProfilerMarker("ReadSaveFile");
    public static readonly ProfilerMarker LoadSaveFile = new ProfilerMarker("LoadSaveFile");
    public static readonly ProfilerMarker RestoreStructure = new ProfilerMarker("RestoreStructure");
    public static readonly ProfilerMarker LoadStructure = new ProfilerMarker("LoadStructure");
    public static readonly ProfilerMarker PreloadOutline = new ProfilerMarker("PreloadOutline");
}
