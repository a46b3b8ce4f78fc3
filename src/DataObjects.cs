/*
 * Holds assorted data holders and converters used by loading, map generation and serialization.
 * HotkeyData packs an entity id into an int pair for storage, PathComponent and PathSummaryData
 * record path pieces and rotate them together, and PlayerProgressData and ResourceLocationData
 * keep campaign states and a per-item bitmap of resource coordinates. MapGenSettings copies
 * presets by cloning their biomes, RequirementData turns a typed property list into a Requirement,
 * and LoadFlags selects which parts of a save a load applies. The two FullSerializer converters
 * map RecipeInstance and ResourceGenData to and from fsData dictionaries, accepting enums as
 * numbers or as names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
using FullSerializer;

public class HotkeyData
{
    public const string hotkeyDataFileName = "HotkeyOverrides.dat";
    /// <summary>
    /// Two-element array: index 0 is the entity type as an int and index 1 is the entity's int id.
    /// </summary>
    public int[] id;
    public string s;

    /// <summary>
    /// Example: an entity of type value 2 with intId 7 stores id = {2, 7}; GetEntityId rebuilds the
    /// same EntityId from that pair.
    /// </summary>
    public void LoadFromInfo(EntityId entity, string text)
    {
        id = new int[] { (int)entity.type, entity.intId };
        s = text;
    }

    /// <summary>
    /// Requires id to hold at least two elements, as written by LoadFromInfo.
    /// </summary>
    public EntityId GetEntityId()
    {
        EntityType type = (EntityType)id[0];
        return new EntityId(id[1], type);
    }
}

public class PathComponent
{
    public AutoPathType autoPathType;
    /// <summary>
    /// pathDir, facingDir and prefabOrientationDir are direction indices changed only through
    /// MultiPath.RotatedPathDir and GridData.Rotate.
    /// </summary>
    public int pathDir;
    public int facingDir;
    public int prefabOrientationDir;

    public PathComponent(AutoPathType autoPathType, int pathDir, int facingDir, int prefabOrientationDir)
    {
        this.autoPathType = autoPathType;
        this.pathDir = pathDir;
        this.facingDir = facingDir;
        this.prefabOrientationDir = prefabOrientationDir;
    }

    public override string ToString()
    {
        return autoPathType.ToString() + " + facing: " + facingDir + " pathDir:" + pathDir + " orientation:" +
               prefabOrientationDir;
    }

    /// <summary>
    /// Rotates the path direction and the prefab orientation one step, backward when reverse is
    /// true, and leaves facingDir unchanged.
    /// </summary>
    public void RotatePathDirs(bool reverse)
    {
        pathDir = MultiPath.RotatedPathDir(pathDir, reverse);
        prefabOrientationDir = GridData.Rotate(prefabOrientationDir, reverse ? -1 : 1);
    }

    /// <summary>
    /// Rotates the facing and the prefab orientation one step and leaves pathDir unchanged; both
    /// rotate methods turn prefabOrientationDir, so calling both turns it two steps.
    /// </summary>
    public void RotateTopLevel(bool reverse)
    {
        facingDir = GridData.Rotate(facingDir, reverse ? -1 : 1);
        prefabOrientationDir = GridData.Rotate(prefabOrientationDir, reverse ? -1 : 1);
    }
}

[Serializable]
public class ItemSourceData : PropertyList
{
    [XmlAttribute("id")]
    public int targetID;

    [XmlAttribute("item")]
    public ItemType item;

    [XmlArray("i")]
    [XmlArrayItem("s")]
    public List<ItemSlot> inventory;
}

public class PathSummaryData
{
    public PathSummaryData()
    {
        paths = new List<PathComponent>();
    }

    public readonly List<PathComponent> paths;

    /// <summary>
    /// The argument order here is facing then path, while the PathComponent constructor takes path
    /// then facing; the call below swaps them into place.
    /// </summary>
    public void Add(int facingDir, int pathDir, PathEvaluation pathEval)
    {
        var data = new PathComponent(pathEval.pathType, pathDir, facingDir, pathEval.prefabOrientationDir);
        paths.Add(data);
    }

    public void Clear()
    {
        paths.Clear();
    }


    public override string ToString()
    {
        return Data.PrintedList(paths);
    }

    /// <summary>
    /// Applies the same one-step rotation to every stored component, so a summary stays consistent
    /// when its owner turns.
    /// </summary>
    public void RotatePathDirs(bool reverse)
    {
        foreach (PathComponent path in paths)
        {
            path.RotatePathDirs(reverse);
        }
    }

    public void RotateTopLevel(bool reverse)
    {
        foreach (PathComponent path in paths)
        {
            path.RotateTopLevel(reverse);
        }
    }
}

public class PlayerProgressData
{
    /// <summary>
    /// Maps campaign number to completion state; campaigns with no entry count as state 0.
    /// </summary>
    public readonly Dictionary<int, int> campaignCompletionStates;

    public PlayerProgressData()
    {
        campaignCompletionStates = new Dictionary<int, int>();
    }

    /// <summary>
    /// Returns 0 for any campaign number that has no stored entry.
    /// </summary>
    public int CompletionStateForCampaignNum(int campaignNum)
    {
        int state;
        if (campaignCompletionStates.TryGetValue(campaignNum, out state))
        {
            return state;
        }

        return 0;
    }

    public override string ToString()
    {
        return "Player progress:" + campaignCompletionStates?.ToString();
    }
}

public class ResourceLocationData : MonoBehaviour
{
    //terraGen map
    public static Dictionary<ItemType, Dictionary<int, long>> storage;

    //calculates data information
    public static void LoadMapIntoStorage(Dictionary<Coord, ItemType> inputs)
    {
        //aggregate big list of resources
        if (storage == null)
        {
            // Created with the shared comparer on first use; later calls clear the existing
            // dictionary, which keeps that comparer.
            storage = new Dictionary<ItemType, Dictionary<int, long>>(GameUtility.SharedEqualityComparer);
        }
        else
        {
            storage.Clear();
        }

        foreach (KeyValuePair<Coord, ItemType> pair in inputs)
        {
            ItemType type = pair.Value;
            Dictionary<int, long> coordData;
            if (!storage.TryGetValue(type, out coordData))
            {
                coordData = new Dictionary<int, long>();
                storage[type] = coordData;
            }

            long flag;
            if (!coordData.TryGetValue(pair.Key.x, out flag))
            {
                flag = 0;
            }

            // Example: an input at x = 3, z = 5 sets bit 5 in storage[type][3], adding 32 to that
            // mask. C# masks a long shift count to its low six bits, so z values of 64 or more
            // wrap onto lower bits.
            flag |= (long)1 << pair.Key.z;
            coordData[pair.Key.x] = flag;
        }
    }
}

public class MapGenSettings
{
    public int id;
    public string localizationKey;
    public List<Biome> availableBiomes;
    public int primaryBiomeIndex;
    /// <summary>
    /// Backing field for primaryBiome; the property adds no logic.
    /// </summary>
    private Biome _primaryBiome;
    public MapSizeType sizeLimit;
    public bool generateMapWithBaseRegion;
    public SpawnTempleSetting spawnTemples;
    public int numTradingPosts;
    public int tradingPostProbabilityPerChunk;
    public bool flattenOrigin;
    public bool lowerSeaEdges;
    public string debugLabel;

    public Biome primaryBiome
    {
        get { return _primaryBiome; }
        set { _primaryBiome = value; }
    }

    public MapGenSettings(int id)
    {
        this.id = id;
        availableBiomes = new List<Biome>();
    }

    public void SetAsCustom()
    {
        id = 5;
        localizationKey = "Custom";
    }

    /// <summary>
    /// Looks the preset up by its int value in Data.Instance.mapGenSettings; when the preset is
    /// missing it logs an error and leaves this object unchanged.
    /// </summary>
    public void LoadPreset(MapGenSettingsPreset preset)
    {
        if (Data.Instance.mapGenSettings.TryGetValue((int)preset, out var conditions))
        {
            LoadFromData(conditions);
        }
        else
        {
            Debug.LogError("NO START CONDITIONS FOUND FOR PRESET " + preset);
        }
    }

    /// <summary>
    /// Makes a deep copy of the biomes: each biome is turned into BiomeData and restored as a new
    /// Biome, so later edits here do not change the source settings. id and fileSource are then
    /// copied from the source biome onto each clone.
    /// </summary>
    public void LoadFromData(MapGenSettings other)
    {
        id = other.id;
        localizationKey = other.localizationKey;
        primaryBiomeIndex = other.primaryBiomeIndex;
        if (other.primaryBiome != null)
        {
            BiomeData data = BiomeData.LoadFromBiome(other.primaryBiome);
            primaryBiome = data.RestoredBiome();
            primaryBiome.id = other.primaryBiome.id;
            primaryBiome.fileSource = other.primaryBiome.fileSource;
        }
        else
        {
            primaryBiome = null;
        }

        // Clears the list before refilling it, so earlier biomes do not pile up across repeated
        // loads.
        availableBiomes.Clear();
        foreach (Biome otherBiome in other.availableBiomes)
        {
            BiomeData data = BiomeData.LoadFromBiome(otherBiome);
            Biome clonedBiome = data.RestoredBiome();
            clonedBiome.id = otherBiome.id;
            clonedBiome.fileSource = otherBiome.fileSource;
            availableBiomes.Add(clonedBiome);
        }

        generateMapWithBaseRegion = other.generateMapWithBaseRegion;
        spawnTemples = other.spawnTemples;
        numTradingPosts = other.numTradingPosts;
        tradingPostProbabilityPerChunk = other.tradingPostProbabilityPerChunk;
        flattenOrigin = other.flattenOrigin;
        sizeLimit = other.sizeLimit;
        lowerSeaEdges = other.lowerSeaEdges;
    }

    /// <summary>
    /// Stores the primary biome's position in availableBiomes, or -1 when the list is null or lacks
    /// it. Example: with biomes A and B and primary B, the index becomes 1.
    /// </summary>
    public void CalcPrimaryBiomeIndex()
    {
        if (availableBiomes == null || !availableBiomes.Contains(primaryBiome))
        {
            primaryBiomeIndex = -1;
        }
        else
        {
            primaryBiomeIndex = availableBiomes.IndexOf(primaryBiome);
        }
    }

    public void CacheCalculations()
    {
        // The primary biome is skipped when null; every available biome has its generation
        // function cached.
        primaryBiome?.genFunction.CacheCalculations();
        foreach (var biome in availableBiomes)
        {
            biome.genFunction.CacheCalculations();
        }
    }
}

public class RequirementData : PropertyList
{
    private RequirementType type;

    public RequirementData(RequirementType type)
    {
        this.type = type;
    }

    /// <summary>
    /// Dispatches on the stored type to the matching FromData factory, each of which reads its
    /// values from this property list. An unhandled type logs an error and returns null.
    /// </summary>
    public Requirement RequirementFromData()
    {
        switch (type)
        {
            case RequirementType.Research:
                return RequiredResearch.FromData(this);
            case RequirementType.BuildingLevel:
                return RequiredBuildingLevel.FromData(this);
            case RequirementType.MinHappiness:
                return RequiredMinHappiness.FromData(this);
            case RequirementType.PlayerInventory:
                return RequiredPlayerInventory.FromData(this);
            case RequirementType.ProductionCount:
                return RequiredProductionCount.FromData(this);
            case RequirementType.SellCount:
                return RequiredItemSales.FromData(this);
            case RequirementType.MaxBuildingCount:
                return RequiredMaxBuildingCount.FromData(this);
            case RequirementType.MinBuildingCount:
                return RequiredMinBuildingCount.FromData(this);
            case RequirementType.MinWorkerCount:
                return RequiredMinWorkerCount.FromData(this);
            case RequirementType.MinBaseLevel:
                return RequiredMinBaseLevel.FromData(this);
            case RequirementType.MinTechLevelsGained:
                return RequiredTechLevel.FromData(this);
            case RequirementType.WorldEditorMode:
                return RequiredWorldEditorMode.FromData(this);

            case RequirementType.Group:
                return RequirementGroup.FromData(this);
        }

        Debug.LogError("No requirement specified for " + type);
        return null;
    }
}

public class InventoryData
{
    public InventoryData()
    {
    }

    public InventoryData(Inventory i)
    {
    }
}

public class LoadFlags
{
    public bool startingConditions;
    public bool victoryConditions;
    public bool dummyResources;
    public bool ruleSet;
    public bool associatedFiles;
    public bool fileName;
    public bool hotbar;
    public bool menuState;

    /// <summary>
    /// Full and StartingMapInitial build a new instance on each access, so a caller can change the
    /// flags it gets without affecting other callers.
    /// </summary>
    public static LoadFlags Full
    {
        get { return new LoadFlags(LoadMethod.Full); }
    }

    public static LoadFlags StartingMapInitial
    {
        get { return new LoadFlags(LoadMethod.StartingMapInitial); }
    }

    public LoadFlags(LoadMethod defaultMethod)
    {
        SetLoadMethod(defaultMethod);
    }

    /// <summary>
    /// A method not handled by the switch leaves the flags as they were. dummyResources is not set
    /// by any of the three methods.
    /// </summary>
    public void SetLoadMethod(LoadMethod m)
    {
        switch (m)
        {
            case LoadMethod.Full:
                SetFull();
                break;
            case LoadMethod.StartingMapInitial:
                SetInitialStartingMap();
                break;
            case LoadMethod.ScenarioInitial:
                SetInitialScenario();
                break;
        }
    }

    public void Reset()
    {
        ruleSet = false;
        startingConditions = false;
        victoryConditions = false;
        dummyResources = false;
        associatedFiles = false;
        fileName = false;
        hotbar = false;
        menuState = false;
    }

    void SetFull()
    {
        startingConditions = true;
        victoryConditions = true;
        ruleSet = true;
        associatedFiles = true;
        fileName = true;
        hotbar = true;
        menuState = true;
    }

    /// <summary>
    /// Turns off every flag except dummyResources, which it leaves as it was.
    /// </summary>
    void SetInitialStartingMap()
    {
        startingConditions = false;
        victoryConditions = false;
        ruleSet = false;
        associatedFiles = false;
        fileName = false;
        hotbar = false;
        menuState = false;
    }

    /// <summary>
    /// Enables the starting conditions, victory conditions and rule set; file name, associated
    /// files, hotbar and menu state stay off.
    /// </summary>
    void SetInitialScenario()
    {
        startingConditions = true;
        ruleSet = true;
        victoryConditions = true;
        associatedFiles = false;
        fileName = false;
        hotbar = false;
        menuState = false;
    }
}

#region Serializers

public class RecipeInstanceConverter : CustomConverter<RecipeInstance>
{
    public override Type ModelType
    {
        get { return typeof(RecipeInstance); }
    }

    /// <summary>
    /// RecipeInstance is a ScriptableObject, so the converter creates it through
    /// ScriptableObject.CreateInstance instead of a constructor.
    /// </summary>
    public override object CreateInstance(fsData data, Type storageType)
    {
        return ScriptableObject.CreateInstance<RecipeInstance>();
    }

    protected override fsResult DoSerialize(RecipeInstance instance, Dictionary<string, fsData> serialized)
    {
        // Enum values are written as numbers; DoDeserialize also accepts their names as strings.
        serialized["type"] = new fsData((long)instance.type);
        NullSafeSerialize(serialized, "inputs", instance.inputs);
        NullSafeSerialize(serialized, "outputs", instance.outputs);
        // isSpecialty and isDoubled are written only when true, which keeps the output small.
        if (instance.isSpecialty)
        {
            serialized["isSpecialty"] = new fsData(true);
        }

        if (instance.isDoubledOutput)
        {
            serialized["isDoubled"] = new fsData(true);
        }

        serialized["progress"] = new fsData(instance.progress);
        serialized["productionState"] = new fsData((long)instance.productionState);
        return fsResult.Success;
    }

    /// <summary>
    /// Returns success in every case; malformed values are only logged and leave the model's field
    /// unchanged.
    /// </summary>
    protected override fsResult DoDeserialize(Dictionary<string, fsData> data, ref RecipeInstance model)
    {
        var result = fsResult.Success;

        if (data.TryGetValue("type", out var typeValue))
        {
            // A numeric type is cast straight to RecipeType; a string is parsed by name through
            // Data.TryParse. Any other data kind is logged.
            if (typeValue.IsInt64)
            {
                model.type = (RecipeType)((int)typeValue.AsInt64);
            }
            else if (typeValue.IsString)
            {
                string text = typeValue.AsString;

                RecipeType recipeType;

                if (Data.TryParse(text, out recipeType))
                {
                    model.type = recipeType;
                }
                else
                {
                    Debug.LogError("Unable to parse recipe string " + text);
                }
            }
            else
            {
                Debug.LogError("Unexpected type error on recipeType: " + typeValue.Type);
            }
        }

        NullSafeDeserialize(data, "isSpecialty", out model.isSpecialty);
        NullSafeDeserialize(data, "isDoubled", out model.isDoubledOutput);
        NullSafeDeserialize(data, "inputs", out model.inputs);
        NullSafeDeserialize(data, "outputs", out model.outputs);
        // Missing or null input and output lists are replaced with empty ones, so code reading the
        // recipe can iterate them without null checks.
        if (model.inputs == null)
        {
            model.inputs = new List<ItemCount>();
        }

        if (model.outputs == null)
        {
            model.outputs = new List<ItemCount>();
        }

        NullSafeDeserialize(data, "progress", out model.progress);
        // Accepts productionState either as a number or as a name; any other data kind is ignored
        // without logging.
        if (data.TryGetValue("productionState", out var progressStateValue))
        {
            if (progressStateValue.IsInt64)
            {
                model.productionState = (ProductionState)((int)progressStateValue.AsInt64);
            }
            else if (progressStateValue.IsString)
            {
                string progressStateString = progressStateValue.AsString;

                ProductionState pState;
                if (Data.TryParse(progressStateString, out pState))
                {
                    model.productionState = pState;
                }
                else
                {
                    Debug.LogError("Unable to parse production state string " + progressStateString);
                }
            }
        }

        return result;
    }
}

public class ResourceGenDataConverter : CustomConverter<ResourceGenData>
{
    public override object CreateInstance(fsData data, Type storageType)
    {
        return new ResourceGenData();
    }

    /// <summary>
    /// Writes the shared base fields first, then this type's noise offsets, thresholds and version
    /// under short keys; DoDeserialize reads back the same keys.
    /// </summary>
    protected override fsResult DoSerialize(ResourceGenData model, Dictionary<string, fsData> serialized)
    {
        SerializeResourceGenBase(model, serialized);
        serialized["x"] = new fsData(model.offsetX);
        serialized["z"] = new fsData(model.offsetZ);
        serialized["t"] = new fsData(model.threshold);
        serialized["x2"] = new fsData(model.offsetX2);
        serialized["z2"] = new fsData(model.offsetZ2);
        serialized["t2"] = new fsData(model.secondaryThreshold);
        serialized["v"] = new fsData(model.version);

        return fsResult.Success;
    }

    protected override fsResult DoDeserialize(Dictionary<string, fsData> data, ref ResourceGenData model)
    {
        var result = fsResult.Success;
        // The item type may be stored as an int or as an enum name. The name must match an
        // ItemType member exactly, since Enum.IsDefined with a string compares names
        // case-sensitively.
        if (data.TryGetValue("item", out var itemVal))
        {
            if (itemVal.TryAsInt(out int i))
            {
                model.itemType = (ItemType)i;
            }
            else if (itemVal.TryAsString(out string s))
            {
                if (Enum.IsDefined(typeof(ItemType), s))
                {
                    model.itemType = (ItemType)Enum.Parse(typeof(ItemType), s);
                }
                else
                {
                    Debug.LogError("could not parse resource gen item string " + s);
                }
            }
            else
            {
                Debug.LogError("did not fine resource gen item.");
            }
        }

        // Reads the base fields after the item type has been set from the item key.
        DeserializeResourceGenBase(data, model);
        DeserializeMember(data, null, "x", out model.offsetX);
        DeserializeMember(data, null, "z", out model.offsetZ);
        DeserializeMember(data, null, "t", out model.threshold);
        DeserializeMember(data, null, "x2", out model.offsetX2);
        DeserializeMember(data, null, "z2", out model.offsetZ2);
        DeserializeMember(data, null, "t2", out model.secondaryThreshold);
        DeserializeMember(data, null, "v", out model.version);

        return result;
    }
}

#endregion
