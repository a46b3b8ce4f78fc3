/*
 * Building is a placed building's runtime state. It holds its type definition, production and
 * boost values, recipe assignments, links to other entities, and save or load logic. AwakeEntity
 * creates every collection and link set, and LoadFromData adds to those lists, so AwakeEntity has
 * to run first. LoadDef fetches the cached BuildingDef and creates the progress values for the
 * type. The link sets call back into this class when a child is added or removed, so the child's
 * reference back to this building stays in step. GetData and LoadFromData must use the same string
 * keys; most optional values are written only when they differ from their default.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static GameUtility;

public partial class Building : BehaviorTarget, ITargetable
{
    //basic static data
    [System.NonSerialized]
    public BuildingType type;
    /// <summary>
    /// Fetched from the Crafting cache in LoadDef; the auto-manage getters read it directly, so
    /// LoadDef must run before they are used.
    /// </summary>
    [System.NonSerialized]
    public BuildingDef def;
    [System.NonSerialized]
    private GameObject render;
    /// <summary>
    /// Supplies the grid position used by TargetPos, ArrowTargetPosition and the other position
    /// queries.
    /// </summary>
    public Block block;
    /// <summary>
    /// Written to BuildingData.facingDir by GetData.
    /// </summary>
    public int facingDir;

    //base state
    [NonSerialized]
    public bool isLocked = false;

    //previously serialzed, moved to calculated
    public int derivedLinkedHouseCount;
    public int derivedLinkedHouseUpgrades;
    public int derivedLinkedHouseHappiness;
    /// <summary>
    /// Recomputed by CalcPrimaryUpgradeCount at the end of loading; displayedLevel shows it plus
    /// one.
    /// </summary>
    [NonSerialized]
    public int primaryUpgradeCount = 0;
    [NonSerialized]
    public int cachedNextXpTarget;
    [NonSerialized]
    public int cachedPrevXpTarget;
    //production accounting
    public float productionBaseline;
    public float productionBaselineWorkers;
    public float productionModifierResearchGlobalSpeedPerWorker;
    public float productionModifierHappinessPerWorker;
    public float productionModifierWorkerTotal;
    public float productionModifierAutomatic;
    public float productionModifierUpgrades;
    public float productionModifierOmnistones;
    public float productionModifierBuildingType;
    public float productionModifierYellowCoins;
    public float productionModifierRedCoins;
    public float productionModifierBlueCoins;
    public float productionModifierPurpleCoins;
    public float productionModifierSteam;
    public float productionModifierElementalFire;
    public float productionModifierElementalWater;
    public float productionModifierElementalEarth;
    public float productionModifierElementalAir;
    public float productionModifierFishingEfficiency;
    public float combinedProductionModifiers;
    public float productionMultiplier;

    //assigned templates and recipes
    [NonSerialized]
    public List<RecipeType> initialAssignedRecipes;
    /// <summary>
    /// Created empty in AwakeEntity and filled on load with copies of the saved instances; GetData
    /// stores a FileManager.DeepCopy of the list rather than the live list.
    /// </summary>
    public List<RecipeInstance> currentlyAssignedRecipes;

    //indicators
    public List<SpecialMessageType> specialMessages;


    //influence network
    private HashSet<Building> parentShrines;
    public HashSet<GridPos> cachedInfluenceNetwork;
    public HashSet<GridPos> cachedFootprint;
    public HashSet<GridPos> cachedTownBorderEffect;

    //special case cache
    [NonSerialized]
    public Base parentBaseBuilding;    //the building where the [now] territory resides for cargo data, boat landing, etc.
    [NonSerialized]
    public TownSpecialty cachedTownSpecialty;    //cache this rather than searching after load




    /// <summary>
    /// Excluded from default serialization but saved by hand under the "xp" key, only when above
    /// zero; ClearStateData sets it back to zero.
    /// </summary>
    [NonSerialized]
    public int xp;
    public bool isStaticProductionModifierStale;
    public bool isCachedNetworkStale;


    //tracked state for UI
    public int nextOutputSlotIndex;
    /// <summary>
    /// Saved under "recipeIndex" only when above zero, so a zero index leaves no key in the data.
    /// </summary>
    public int lastStartedRecipeIndex;
    public int nextAutoOutputIndex;
    public int nextRailStopOutputIndex;
    public int nextSteamOutputIndex;
    private int starvedRecipeCounter;
    private bool isFlaggedForMissingWorkers = false;        //saved for main ui display
    /// <summary>
    /// Persisted as "linkAssessCountdown" only while positive.
    /// </summary>
    private float reassessLinkableCountdown;
    private bool isAccessPointMetadataStale;
    private bool debugAutoOutput;

    //highlights
    private EnvironmentalHighlight environmentalHighlight;
    /// <summary>
    /// Set in LoadDef to the inverse of HasDynamicInventory for the building's type.
    /// </summary>
    [NonSerialized]
    public bool areInventorySlotsFixed;

    //special indicator
    [NonSerialized]
    public bool isMarket;       //cached on awake

    //progress values
    [NonSerialized]
    public ProgressValueAbsorbWater progressValueAbsorbWater;
    /// <summary>
    /// Each progress value stays null unless the type or a purchased booster upgrade creates it;
    /// the boost-count getters report zero for a null value, and GetData skips it.
    /// </summary>
    [NonSerialized]
    public ProgressValue progressValueSteamPower;
    [NonSerialized]
    public ProgressValue progressValueManaPower;
    [NonSerialized]
    public ProgressValue progressValueFireManaPower;
    [NonSerialized]
    public ProgressValue progressValueWaterManaPower;
    [NonSerialized]
    public ProgressValue progressValueEarthManaPower;
    [NonSerialized]
    public ProgressValue progressValueAirManaPower;
    [NonSerialized]
    public ProgressValueCoinBooster progressValueYellowCoinBooster;
    [NonSerialized]
    public ProgressValueCoinBooster progressValueRedCoinBooster;
    [NonSerialized]
    public ProgressValueCoinBooster progressValueBlueCoinBooster;
    [NonSerialized]
    public ProgressValueCoinBooster progressValuePurpleCoinBooster;
    [NonSerialized]
    public ProgressValueBooster progressValueSteamBooster;
    [NonSerialized]
    public ProgressValueBooster progressValueFireBooster;
    [NonSerialized]
    public ProgressValueBooster progressValueWaterBooster;
    [NonSerialized]
    public ProgressValueBooster progressValueEarthBooster;
    [NonSerialized]
    public ProgressValueBooster progressValueAirBooster;
    /// <summary>
    /// Null means the building cannot hold workers, so canSupportWorkers is false and
    /// workersAssigned reads zero.
    /// </summary>
    [NonSerialized]
    public ProgressValueWorkers progressValueWorkers;

    //info pane
    public ItemConsumer itemConsumer;
    public HappinessAlert happinessAlert;
    [NonSerialized]
    public int currentHappinessProvided;
    [NonSerialized]
    public int maxHappinessProvided;        //for display purposes
    /// <summary>
    /// Saved through the dedicated BuildingData.environmentalEffect field, not a string key.
    /// </summary>
    public bool flagForEnvironmenalEffect;
    /// <summary>
    /// Saved as "newlyDiscoveredFlag" only when true; cleared the first time the building is
    /// selected outside world editing.
    /// </summary>
    public bool flagNewlyDiscovered;
    protected bool isHappinessStale;      //set when added or removed, building re-assesses happiness provided
    public HashSet<GridPos> linkedWaterPositions;

    //filters
    public EntityFilterList itemFilter;
    public ItemFilterCache itemFilterCache;
    public HashSet<ItemType> uniqueOwnedItems;  //filtered list of items that are both in inventory and filterlist, only maintained where it matters

    //production resources
    [NonSerialized]
    public ItemList combinedRecipeInputs;
    public List<ItemType> physicalRecipeOutputs;  //can be null
    public List<ItemType> itemsPotentiallyAvilableForPickup; //can be null, for truck
    public HashSet<ItemType> itemsRequested;
    public int linkedHouseCount;
    public int linkedTownHappiness;
    public int linkedTotalHappiness;
    public bool isInactive;
    public bool canPotentiallyAbsorbWater;
    public bool canCurrentlyAbsorbWater;

    //resources + link ports
    public List<AccessPoint> accessPoints;

    //pathfinding harness
    private static HashSet<GridPos> tempFoundationPositionsList = new HashSet<GridPos>(GameUtility.posHashSetComparer);
    [NonSerialized]
    public List<ItemType> fixedInputItems;
    public ItemList linkedResources;

    //special cases
    [NonSerialized]
    public bool selectDefaultRecipeDuringFinalize;
    [NonSerialized]
    public bool flagReassessAllRecipes;
    [NonSerialized]
    public bool flagConvertManaRecipes;
    public bool isAutoManagingRecipes;   //somewhat unused, transition in progress
    private bool queueDefaultRecipeSelect;

    //sections of logic
    bool isBeginningProduction;
    bool isIncrementingProduction;
    bool isReassessingRecipes;

    //leveling up
    public Dictionary<RecipeType, int> upgradeList;

    //Logistics systems
    [NonSerialized]
    public EntityLinkSet<Building, Building> shrineLinks;                   //things parented to this, for removal when removing building
    [NonSerialized]
    public EntityLinkSet<Building, PowerGear> linkedPowerGearSources;         //powergear units
    [NonSerialized]
    public EntityLinkSet<Building, PipeTransmitterStructure> fluidPipeLinks;
    [NonSerialized]
    public EntityLinkSet<Building, PipeTransmitterStructure> steamPowerLinks;
    [NonSerialized]
    public EntityLinkSet<Building, PipeTransmitterStructure> omniConnectorLinks;
    [NonSerialized]
    public EntityLinkSet<Building, PipeTransmitterStructure> linkedManaConnectors;
    [NonSerialized]
    public EntityLinkSet<Building, House> linkedSoloHouses;
    /// <summary>
    /// The add or remove callback is attached in AwakeEntity; it updates the grabber's target and
    /// marks access-point metadata stale.
    /// </summary>
    public EntityLinkSet<Building, Grabber> grabberOutputs;
    public EntityLinkSet<Building, RailStop> railStopLinks;
    public EntityLinkSet<Building, Structure> linkedStructures;
    public EntityLinkSet<Building, ItemSource> linkedItemSources;
    private List<(ItemType, int)> externalOutputCache;
    public EntityAnimator animator;

    //portal helpers
    private HashSet<NavPathType> availableNavOutput;  //valid direct transfer outputs
    public bool isPrimaryOutputOccupied;
    public bool debug;
    private NavData airshipTransferNode;
 
    /// <summary>
    /// Created in AwakeEntity with OnPropertyChanged as its change handler; saved under "name" only
    /// when the value is non-empty.
    /// </summary>
    public PropertyItem<string> assignedName;
    /// <summary>
    /// Worker count is the boost count of progressValueWorkers, or zero when that value is null.
    /// </summary>
    public int workersAssigned 
    {
        get
        {
            return progressValueWorkers?.numBoostsAssigned ?? 0;
        }
    }
    private bool isSimulating;

    //accesspoints
    int accessCount;
    int grabberIndexOffset;
    int grabberCount;
    int fluidIndexOffset;
    int fluidCount;
    int steamIndexOffset;
    int steamCount;
    int omniIndexOffset;
    int omniCount;
    int rotationalIndexOffset;
    int rotationCount;
    int powerRailOffset;
    int powerRailCount;
    int manaOffset;
    int manaCount;
    int totalCount;

    /// <summary>
    /// Copied into BuildingData.targetID by GetData.
    /// </summary>
    public int targetID { get; set; }    //report for build menu
  

    private GameManager gm
    {
        get { return GameManager.Instance; }
    }
    /// <summary>
    /// Zero primary upgrades shows level 1; two upgrades shows level 3.
    /// </summary>
    public int displayedLevel
    {
        get { return primaryUpgradeCount + 1; }
    }

    /// <summary>
    /// Only Lodge and Base include a level in their title; every other type uses its plain label.
    /// </summary>
    public override string Title()
    {
        if (type == BuildingType.Lodge || type == BuildingType.Base)
        {
            return TextDisplay.LeveledBuildingLabel(type, displayedLevel);
        }
        return TextDisplay.LabelForBuilding(type);
    
    }

    /// <summary>
    /// Height is half of the grid y plus half the block height. For example, y = 0 and blockHeight
    /// = 4 give (0 + 2) × 0.5 = 1.
    /// </summary>
    public override Vector3 ArrowTargetPosition()
    {
        float height = (block.Position.y + def.blockHeight * 0.5f) * 0.5f;
        return block.Position.VectorWithHeight(height);
    }

    /// <summary>
    /// With a footprintOverride of 3 the width is 3.3; without an override it is 3.2. The height is
    /// blockHeight plus 0.1, so 4 gives 4.1.
    /// </summary>
    public override Vector3 CubeHighlightSize()
    {
        float widthSize = def.footprintOverride > 0 ? def.footprintOverride * 1.1f : 3.2f;
        float heightSize = def.blockHeight + 0.1f;
        return new Vector3(widthSize, heightSize, widthSize);
    }

    //delegates to building def
    public bool allowAutoManageRecipes
    {
        get
        {
            return def.allowAutoManageRecipes;
        }
    }
    public bool forceAutoManageRecipes
    {
        get
        {
            return def.forceAutoManageRecipes;
        }
    }
    public bool assignDefaultOnCreate
    {
        get
        {
            return def.assignDefaultOnCreate;
        }
    }
    /// <summary>
    /// Returns isLocked unchanged, so the two always agree.
    /// </summary>
    public bool isNPC
    {
        get {
            return isLocked;
        }
    }

    /// <summary>
    /// Crate and PowerGear share one offset, Silo and WaterPump another, and every other type gets
    /// the default.
    /// </summary>
    public override Vector3 HighlightOffset()
    {
        switch(type)
        {
            case BuildingType.Crate:
            case BuildingType.PowerGear:
                return new Vector3(2f, 0f, 1f);
            case BuildingType.Silo:
            case BuildingType.WaterPump:
                return new Vector3(3f, 0.5f, 1f);
            default:
                return new Vector3(5.5f, 0.75f, 1f);
        }
    }

    /// <summary>
    /// Builds every per-instance collection before any load step runs. Power gear, grabber,
    /// structure, item source, rail stop and shrine link sets get onChildModified handlers that
    /// update the child's side of the link. The four pipe-transmitter sets and linkedSoloHouses are
    /// created without a handler in this method.
    /// </summary>
    public override void AwakeEntity()
    {
        base.AwakeEntity();

        assignedName = new PropertyItem<string>(new OnChanged(OnPropertyChanged));
        itemFilterCache = new ItemFilterCache();
        // ItemHashSet comes from the statically imported GameUtility; itemsRequested below is
        // built the same way.
        uniqueOwnedItems = ItemHashSet();
        linkedResources = new ItemList();
        currentlyAssignedRecipes = new List<RecipeInstance>();
        combinedRecipeInputs = new ItemList();
        physicalRecipeOutputs = new List<ItemType>();
        fixedInputItems = new List<ItemType>();
        accessPoints = new List<AccessPoint>();
        itemsPotentiallyAvilableForPickup = new List<ItemType>();
        // Uses NavEqualityComparer, so output entries are matched by that comparer rather than by
        // default equality.
        availableNavOutput = new HashSet<NavPathType>(new NavEqualityComparer());
        itemsRequested = ItemHashSet();
        specialMessages = new List<SpecialMessageType>();

        linkedPowerGearSources = new EntityLinkSet<Building, PowerGear>(this);
        linkedPowerGearSources.onChildModified = new EntityLinkSet<Building, PowerGear>.OnChildModified(OnPowerGearChildModified);

        steamPowerLinks = new EntityLinkSet<Building, PipeTransmitterStructure>(this);
        fluidPipeLinks = new EntityLinkSet<Building, PipeTransmitterStructure>(this);
        omniConnectorLinks = new EntityLinkSet<Building, PipeTransmitterStructure>(this);
        linkedManaConnectors = new EntityLinkSet<Building, PipeTransmitterStructure>(this);

        grabberOutputs = new EntityLinkSet<Building, Grabber>(this);
        grabberOutputs.onChildModified = new EntityLinkSet<Building, Grabber>.OnChildModified(OnGrabberOutputModified);

        linkedStructures = new EntityLinkSet<Building, Structure>(this);
        linkedStructures.onChildModified = new EntityLinkSet<Building, Structure>.OnChildModified(OnLinkStructureModified);

        linkedItemSources = new EntityLinkSet<Building, ItemSource>(this);
        linkedItemSources.onChildModified = new EntityLinkSet<Building, ItemSource>.OnChildModified(OnLinkedItemSourceModified);

        railStopLinks = new EntityLinkSet<Building, RailStop>(this);
        railStopLinks.onChildModified = new EntityLinkSet<Building, RailStop>.OnChildModified(OnRailStopOutputModified);

        shrineLinks = new EntityLinkSet<Building, Building>(this);
        shrineLinks.onChildModified = new EntityLinkSet<Building, Building>.OnChildModified(OnShrineLinkModified);

        // The reverse side of other buildings' shrineLinks; OnShrineLinkModified on the shrine
        // adds or removes entries, and a building can have several parent shrines.
        parentShrines = new HashSet<Building>();

        linkedSoloHouses = new EntityLinkSet<Building, House>(this);
    }

    /// <summary>
    /// Only a building attached to a base has a town network whose overlay needs recomputing.
    /// </summary>
    public override void OnHighlightStateChanged()
    {
        base.OnHighlightStateChanged();

        if(parentBaseBuilding != null)
        {
            parentBaseBuilding.townNetwork.CalcLinkedOverlayState();
        }
    }

    /// <summary>
    /// The first selection outside world editing clears the newly-discovered flag and recomputes
    /// the alert state. Selection while editing leaves the flag set.
    /// </summary>
    public override void OnSelectedStateChanged()
    {
        base.OnSelectedStateChanged();
        if (flagNewlyDiscovered && isSelected && !GameManager.isEditingWorld)
        {
            flagNewlyDiscovered = false;
            CalcEntityAlertState();
        }
        if (parentBaseBuilding != null)
        {
            parentBaseBuilding.townNetwork.CalcLinkedOverlayState();
        }
    }

    /// <summary>
    /// Mirrors a link change onto the house: adds this building to the house's linkedSoloBuildings
    /// on link and removes it on unlink.
    /// </summary>
    public void OnLinkedSoloHouseModified(House modified, bool nextState)
    {
        if(nextState)
        {
            modified.linkedSoloBuildings.AddChild(this);
            return;
        }
        modified.linkedSoloBuildings.RemoveChild(this, true);
    }

    /// <summary>
    /// Keeps the power gear's targetBuilding pointing at this building while linked, and null after
    /// unlinking.
    /// </summary>
    void OnPowerGearChildModified(PowerGear modifiedChild, bool nextState)
    {
        if(nextState)
        {
            modifiedChild.targetBuilding = this;
            return;
        }
        modifiedChild.targetBuilding = null;

    }

    /// <summary>
    /// The modified building is the child; this building is added to or removed from that child's
    /// parentShrines.
    /// </summary>
    void OnShrineLinkModified(Building modified, bool nextState)
    {
        if(nextState)
        {
            modified.parentShrines.Add(this);
            return;
        }
        modified.parentShrines.Remove(this);
    }

    /// <summary>
    /// Linking hands the grabber this building through AssignBuilding. Unlinking clears its target
    /// building and node and flags its production-blocked state for reassessment. Either way this
    /// building's access-point metadata is marked stale.
    /// </summary>
    void OnGrabberOutputModified(Grabber modifiedChild, bool nextState)
    {
        if(nextState)
        {
            modifiedChild.AssignBuilding(this);
        }
        else
        {
            modifiedChild.grabTargetBuilding = null;
            modifiedChild.grabTargetNode = null;
            modifiedChild.isProductionBlockedStale = true;
        }
        isAccessPointMetadataStale = true;
    }

    /// <summary>
    /// Same pattern as grabbers, but a rail stop change does not mark access-point metadata stale.
    /// </summary>
    void OnRailStopOutputModified(RailStop modifiedChild, bool nextState)
    {
        if(nextState)
        {
            modifiedChild.AssignBuilding(this);
        }
        else
        {
            modifiedChild.loadTargetBuilding = null;
            modifiedChild.loadTargetNode = null;
        }
    }

    /// <summary>
    /// Sets type, then the cached def, then creates the type's progress values before
    /// def.ConfigureBuilding runs; the fixed-slot flag is derived last from the type.
    /// </summary>
    public void LoadDef(BuildingType typeToLoad)
    {
        type = typeToLoad;
        def = Crafting.GetCachedBuildingDef(typeToLoad);
        CreateProgressValuesForType();
        def.ConfigureBuilding(this);
        areInventorySlotsFixed = !HasDynamicInventory(type);
    }

    /// <summary>
    /// Worker support is decided only by whether LoadDef created progressValueWorkers.
    /// </summary>
    public bool canSupportWorkers
    {
        get {
            return progressValueWorkers != null;
        }
    }

    /// <summary>
    /// This and the following boost-count getters return zero when the matching booster progress
    /// value was never created.
    /// </summary>
    public int numYellowCoinBoostsAssigned
    {
        get
        {
            return progressValueYellowCoinBooster?.numBoostsAssigned ?? 0;
        }
    }

    public int numRedCoinBoostsAssigned
    {
        get
        {
            return progressValueRedCoinBooster?.numBoostsAssigned ?? 0;
        }
    }

    public int numBlueCoinBoostsAssigned
    {
        get
        {
            return progressValueBlueCoinBooster?.numBoostsAssigned ?? 0;
        }
    }

    public int numPurpleCoinBoostsAssigned
    {
        get
        {
            return progressValuePurpleCoinBooster?.numBoostsAssigned ?? 0;
        }
    }

    public int numSteamBoostsAssigned
    {
        get
        {
            return progressValueSteamBooster?.numBoostsAssigned ?? 0;
        }
    }

    public int numElementalFireBoostsAssigned
    {
        get
        {
            return progressValueFireBooster?.numBoostsAssigned ?? 0;
        }
    }

    public int numElementalWaterBoostsAssigned
    {
        get
        {
            return progressValueWaterBooster?.numBoostsAssigned ?? 0;
        }
    }

    public int numElementalEarthBoostsAssigned
    {
        get
        {
            return progressValueEarthBooster?.numBoostsAssigned ?? 0;
        }
    }

    public int numElementalAirBoostsAssigned
    {
        get
        {
            return progressValueAirBooster?.numBoostsAssigned ?? 0;
        }
    }

    /// <summary>
    /// Builds a fresh BuildingData snapshot. Keys written here are read back by LoadFromData, so
    /// renaming one on either side loses that value from existing saves.
    /// </summary>
    public virtual BuildingData GetData()
    {
        var data = new BuildingData();
        data.targetID = targetID;
        data.environmentalEffect = flagForEnvironmenalEffect;
        if(flagNewlyDiscovered)
        {
            data.SetBool("newlyDiscoveredFlag", true);
        }
        if (!string.IsNullOrEmpty(assignedName.value))
        {
            data.SetProperty("name", assignedName.value);
        }
        // A null upgradeList writes no list, and LoadFromData then leaves upgradeList unset.
        if (upgradeList != null)
        {
            data.upgradeList = new List<RecipeCount>();
            foreach (var kvp in upgradeList)
            {
                data.upgradeList.Add(new RecipeCount(kvp.Key, kvp.Value));
            }
        }
        if (xp > 0)
        {
            data.SetInt("xp", xp);
        }
        // Messages are stored as their enum integer values in a comma-separated list, so
        // renumbering SpecialMessageType changes what old saves mean.
        if(specialMessages.Count > 0)
        {
            var saveMessages = new List<int>();
            foreach(var message in specialMessages)
            {
                saveMessages.Add((int)message);
            }
            data.SetList<int>("specialMessages", saveMessages, ',');
        }
        data.type = type;
        // Written even when zero, because LoadFromData uses the presence of this key to choose
        // between the default of one worker and the saved count.
        if (canSupportWorkers)
        {
            data.SetInt("workersAssigned", workersAssigned);
        }
        // Boost counts go through SetIntIfNonzero, so zero counts leave no key.
        data.SetIntIfNonzero("coinBoostsYellow", numYellowCoinBoostsAssigned);
        data.SetIntIfNonzero("coinBoostsRed", numRedCoinBoostsAssigned);
        data.SetIntIfNonzero("coinBoostsBlue", numBlueCoinBoostsAssigned);
        data.SetIntIfNonzero("coinBoostsPurple", numPurpleCoinBoostsAssigned);
        data.SetIntIfNonzero("steamBoosts", numSteamBoostsAssigned);
        data.SetIntIfNonzero("fireBoosts", numElementalFireBoostsAssigned);
        data.SetIntIfNonzero("waterBoosts", numElementalWaterBoostsAssigned);
        data.SetIntIfNonzero("earthBoosts", numElementalEarthBoostsAssigned);
        data.SetIntIfNonzero("airBoosts", numElementalAirBoostsAssigned);
        if (isFlaggedForMissingWorkers)
        {
            data.SetBool("missingWorkerFlag", isFlaggedForMissingWorkers);
        }
        if(isLocked)
        {
            data.SetBool("locked", isLocked);
        }
        if (lastStartedRecipeIndex > 0)
        {
            data.SetInt("recipeIndex", lastStartedRecipeIndex);
        }
        if (nextOutputSlotIndex > 0)
        {
            data.SetInt("posi", nextOutputSlotIndex);
        }
        if (nextAutoOutputIndex > 0)
        {
            data.SetInt("autoOutputIndex", nextAutoOutputIndex);
        }
        if (nextRailStopOutputIndex > 0)
        {
            data.SetInt("nextRailStopOutputIndex", nextRailStopOutputIndex);
        }
        if (nextSteamOutputIndex > 0)
        {
            data.SetInt("nextSteamOutputIndex", nextSteamOutputIndex);
        }
        if (reassessLinkableCountdown > 0)
        {
            data.SetFloat("linkAssessCountdown", reassessLinkableCountdown);
		}

		data.facingDir = facingDir;
        if (isAutoManagingRecipes)
        {
            data.SetBool("isAutoManagingRecipes", true);
        }
        // The saved recipe list is produced by FileManager.DeepCopy of the live list.
        data.currentlyAssignedRecipes = FileManager.DeepCopy(currentlyAssignedRecipes);

        // Each resource with a positive current or happiness value is saved under "p_" plus its
        // enum integer, so a resource whose value is 5 is saved as "p_5".
        if (null != itemConsumer)
        {
            foreach (var kvp in itemConsumer.resourceValues)
            {
                if(kvp.Value.currentValue > 0 || kvp.Value.happinessValue > 0)
                {
                    data.SetProperty("p_" + ((int)kvp.Key).ToString(), kvp.Value.SerializedValue());
                }
            }
        }
        // Power and booster statuses are written whenever the progress value exists, even at zero;
        // only absorb water is skipped when its value is zero.
        if(progressValueSteamPower != null)
        {
            data.SetFloat("StatusSteamPower", progressValueSteamPower.currentValue);
        }
        if(progressValueManaPower != null)
        {
            data.SetFloat("StatusManaPower", progressValueManaPower.currentValue);
        }
        if(progressValueFireManaPower != null)
        {
            data.SetFloat("StatusFirePower", progressValueFireManaPower.currentValue);
        }
        if(progressValueWaterManaPower != null)
        {
            data.SetFloat("StatusWaterPower", progressValueWaterManaPower.currentValue);
        }
        if(progressValueEarthManaPower != null)
        {
            data.SetFloat("StatusEarthPower", progressValueEarthManaPower.currentValue);
        }
        if(progressValueAirManaPower != null)
        {
            data.SetFloat("StatusAirPower", progressValueAirManaPower.currentValue);
        }
        if(progressValueYellowCoinBooster != null)
        {
            data.SetFloat("StatusYellowCoin", progressValueYellowCoinBooster.currentValue);
        }
        if(progressValueRedCoinBooster != null)
        {
            data.SetFloat("StatusRedCoin", progressValueRedCoinBooster.currentValue);
        }
        if(progressValueBlueCoinBooster != null)
        {
            data.SetFloat("StatusBlueCoin", progressValueBlueCoinBooster.currentValue);
        }
        if(progressValuePurpleCoinBooster != null)
        {
            data.SetFloat("StatusPurpleCoin", progressValuePurpleCoinBooster.currentValue);
        }
        if(progressValueAbsorbWater != null && IsNotZero(progressValueAbsorbWater.currentValue))
        {
            data.SetFloat("StatusAbsorbWater", progressValueAbsorbWater.currentValue);
        }
        if (progressValueSteamBooster != null)
        {
            data.SetFloat("StatusSteam", progressValueSteamBooster.currentValue);
        }
        if (progressValueFireBooster != null)
        {
            data.SetFloat("StatusFire", progressValueFireBooster.currentValue);
        }
        if (progressValueWaterBooster != null)
        {
            data.SetFloat("StatusWater", progressValueWaterBooster.currentValue);
        }
        if (progressValueEarthBooster != null)
        {
            data.SetFloat("StatusEarth", progressValueEarthBooster.currentValue);
        }
        if (progressValueAirBooster != null)
        {
            data.SetFloat("StatusAir", progressValueAirBooster.currentValue);
        }
        // Inventory is saved as a copy of the slot list obtained through GetCopy.
        data.inventory = slotInventory.itemSlotList.GetCopy();
        if (itemFilter != null)
        {
            data.SetEntityFilterList("itemFilter", itemFilter);
        }
        if(initialAssignedRecipes != null)
        {
            data.SetRecipeTypeList("initialRecipeTypes", initialAssignedRecipes);
        }
        return data;
    }

    public override GridPos TargetPos()
    {
        return block.Position;
    }

    /// <summary>
    /// Loads state first and then refreshes the display, so the display reflects the loaded values.
    /// </summary>
    public void PerformLoadFromData(BuildingData data)
    {
        LoadFromData(data);
        UpdateDisplay();
    }
    /// <summary>
    /// Resets item-consumer state and xp. Each assigned recipe has its specialty flag recomputed
    /// from its template before being reset to its base state.
    /// </summary>
    public void ClearStateData()
    {
        if (null != itemConsumer)
        {
            itemConsumer.ClearStateData();
        }
        foreach (var recipe in currentlyAssignedRecipes)
        {
            recipe.isSpecialty = IsSpecialtyRecipe(recipe.recipeTemplate);
            recipe.ResetToBaseState();
        }
        xp = 0;
    }

    /// <summary>
    /// Restores state written by GetData. Inventory is loaded before the Market slot
    /// reconfiguration and before the slot filter conversion pass. Recipes and upgrades are loaded
    /// before the booster confirmation and the inactive-state calculation.
    /// </summary>
    protected virtual void LoadFromData(BuildingData data)
    {
        type = data.type;
        flagForEnvironmenalEffect = data.environmentalEffect;
        flagNewlyDiscovered = data.GetBool("newlyDiscoveredFlag");

        inventory.InitializeFromSlots(data.inventory);
        if(this is Market)
        {
            BackwardsCompatibility.ReconfigureMarketSlots(this);
        }

        if (data.TryGetString("name", out string name))
        {
            assignedName.InitializeValue(name);
        }

        isAutoManagingRecipes = data.GetBool("isAutoManagingRecipes");
        lastStartedRecipeIndex = data.GetInt("recipeIndex");
        nextAutoOutputIndex = data.GetInt("autoOutputIndex");
        nextOutputSlotIndex = data.GetInt("posi");
        nextRailStopOutputIndex = data.GetInt("nextRailStopOutputIndex");
        nextSteamOutputIndex = data.GetInt("nextSteamOutputIndex");
        reassessLinkableCountdown = data.GetFloat("linkAssessCountdown");
        xp = data.GetInt("xp");

        // Each slot recalculates and then validates its filter conversion after the inventory is
        // restored.
        foreach (ItemSlot slot in slotInventory.itemSlotList.itemSlots)
        {
            slot.CalcFilterConversion();
            slot.ValidateFilterConversion();
        }

        bool failureToAssign = false;
        // Recipes typed None are logged and skipped, and types missing from Crafting.recipeCache
        // are dropped without a message. Each kept entry is copied and post-processed. The legacy
        // fields are tried only when this list is null or empty.
        if (data.currentlyAssignedRecipes != null && data.currentlyAssignedRecipes.Count > 0)
        {
            foreach (var recipeInstance in data.currentlyAssignedRecipes)
            {
                if(recipeInstance.type == RecipeType.None)
                {
                    Debug.LogError($"Loaded 'none' recipe type, skipping on {type.ToString()}");
                    continue;
                }
                if(Crafting.recipeCache.ContainsKey(recipeInstance.type))
                {
                    var copy = FileManager.DeepCopy(recipeInstance);
                    copy.PostProcessLoad();
                    currentlyAssignedRecipes.Add(copy);
                }
            }
        }
        //only if no other recipe methods found, if there's anything we can do
        else if (data.legacyActiveRecipe != null || data.recipeInstance != null)
        {
            // A failed legacy load is handled further down, after workers and the lock flag are
            // restored.
            if(!BackwardsCompatibility.TryLoadLegacyRecipes(data, this))
            {
                failureToAssign = true;
            }
        }

        if (data.upgradeList != null)
        {
            // Keys use RecipeEqualityComparer; if a recipe type appears twice in the saved list,
            // the later count wins.
            upgradeList = new Dictionary<RecipeType, int>(new RecipeEqualityComparer());
            foreach (var recipe in data.upgradeList)
            {
                upgradeList[recipe.recipeType] = recipe.count;
            }
        }

        var messages = data.GetList<int>("specialMessages", ',');
        if(messages != null)
        {
            foreach(int message in messages)
            {
                specialMessages.Add((SpecialMessageType)message);
            }
        }

        // A save with no "workersAssigned" key gets one worker when the type's default worker cap
        // is above zero and a workers value exists. Otherwise the saved count is restored.
        if (!data.HasProperty("workersAssigned"))
        {
            var workerCap = WorkerCapMaxDefault(type);
            if (workerCap > 0)
            {
                progressValueWorkers?.SetNumBoosts(1);
            }
        }
        //to add states for factory and farm, do it here for now
        else if(canSupportWorkers)
        {
            progressValueWorkers?.SetNumBoosts(data.GetInt("workersAssigned"));
            // A School loaded from a save older than the current game version with zero workers is
            // given one.
            if(GameManager.Instance.lastSavedVersion < ChangeNotes.GameVersionFloat && type == BuildingType.School && workersAssigned == 0)
            {
                progressValueWorkers?.SetNumBoosts(1);
            }
        }

        if(data.TryGetBool("missingWorkerFlag", out bool missing))
        {
            isFlaggedForMissingWorkers = missing;
        }

        // The local isLocked hides the field of the same name, so "this." is needed to assign the
        // field.
        if(data.TryGetBool("locked", out bool isLocked))
        {
            this.isLocked = isLocked;
        }

        // When legacy recipes could not be loaded, active recipes are destroyed, a replacement is
        // attempted, and a default recipe is queued for selection during finalize.
        if (failureToAssign)
        {
            Debug.LogWarning($"Cancelling legacy production on {this}");
            DestroyAllActiveRecipes();
            BackwardsCompatibility.TryReplaceInvalidRecipe(this);

            selectDefaultRecipeDuringFinalize = true;
        }

        // Runs after upgradeList is loaded, since the count depends on it.
        CalcPrimaryUpgradeCount();

        // Restores each consumer resource from its "p_" key, then recalculates happiness;
        // resources with no saved key keep their current value.
        if (null != itemConsumer)
        {
            foreach (var kvp in itemConsumer.resourceValues)
            {
                if (data.TryGetString("p_" + ((int)kvp.Key).ToString(), out string currentValue))
                {
                    kvp.Value.LoadFromSerialized(currentValue);
                }
            }
            CalcHappinessProvided();
        }

        // Creates progress values for booster upgrades the building owns before the saved booster
        // values are applied, so an upgraded booster missing after LoadDef still gets its value
        // back.
        ConfirmBooster(ItemType.UtilityElementalFireBoost, RecipeType.UpgradeAddFireBooster);
        ConfirmBooster(ItemType.UtilityElementalWaterBoost, RecipeType.UpgradeAddWaterBooster);
        ConfirmBooster(ItemType.UtilityElementalAirBoost, RecipeType.UpgradeAddAirBooster);
        ConfirmBooster(ItemType.UtilityElementalEarthBoost, RecipeType.UpgradeAddEarthBooster);
        ConfirmBooster(ItemType.UtilitySteamBoost, RecipeType.UpgradeAddSteamBooster);
        ConfirmBooster(ItemType.UtilityYellowCoinBoost, RecipeType.UpgradeAddYellowCoinBooster);
        ConfirmBooster(ItemType.UtilityRedCoinBoost, RecipeType.UpgradeAddRedCoinBooster);
        ConfirmBooster(ItemType.UtilityBlueCoinBoost, RecipeType.UpgradeAddBlueCoinBooster);
        ConfirmBooster(ItemType.UtilityPurpleCoinBoost, RecipeType.UpgradeAddPurpleCoinBooster);

        TryLoadCoinBooster(data, ItemType.UtilitySteamBoost, "StatusSteam", "steamBoosts");
        TryLoadCoinBooster(data, ItemType.UtilityElementalFireBoost, "StatusFire", "fireBoosts");
        TryLoadCoinBooster(data, ItemType.UtilityElementalWaterBoost, "StatusWater", "waterBoosts");
        TryLoadCoinBooster(data, ItemType.UtilityElementalEarthBoost, "StatusEarth", "earthBoosts");
        TryLoadCoinBooster(data, ItemType.UtilityElementalAirBoost, "StatusAir", "airBoosts");
        TryLoadCoinBooster(data, ItemType.UtilityYellowCoinBoost, "StatusYellowCoin", "coinBoostsYellow");
        TryLoadCoinBooster(data, ItemType.UtilityRedCoinBoost, "StatusRedCoin", "coinBoostsRed");
        TryLoadCoinBooster(data, ItemType.UtilityBlueCoinBoost, "StatusBlueCoin", "coinBoostsBlue");
        TryLoadCoinBooster(data, ItemType.UtilityPurpleCoinBoost, "StatusPurpleCoin", "coinBoostsPurple");

        // Absorb water is restored only if the type created that value and a value was saved.
        if (progressValueAbsorbWater != null && data.TryGetFloat("StatusAbsorbWater", out float waterIn))
        {
            progressValueAbsorbWater.InitializeValue(waterIn);
        }

        // A fixed filter keeps its configured contents and ignores the saved filter.
        if(data.HasProperty("itemFilter") && itemFilter != null && !itemFilter.isFixed)
        {
            data.GetEntityFilterList("itemFilter", itemFilter);
        }

        CalcInactiveState();
        // OmniTemple never takes saved initial recipe types.
        if(type != BuildingType.OmniTemple && data.TryGetRecipeTypeList("initialRecipeTypes", out List<RecipeType> initialRecipes))
        {
            initialAssignedRecipes = initialRecipes;
        }
    }

    /// <summary>
    /// Only values that cast to ProgressValueAdjustableBooster are restored, including the steam
    /// and elemental boosters despite the method's name. The current value and the assigned count
    /// are read independently, so either key may be missing.
    /// </summary>
    void TryLoadCoinBooster(BuildingData data, ItemType boosterType, string currentValueKey, string numAssignedKey)
    {
        var value = ProgressValueForElement(boosterType) as ProgressValueAdjustableBooster;
        if (value != null)
        {
            if (data.TryGetFloat(currentValueKey, out float current))
            {
                value.InitializeValue(current);
            }
            if (data.TryGetInt(numAssignedKey, out int num))
            {
                value.numBoostsAssigned = num;
            }
        }
    }

    public virtual void CalcHappinessProvided()
    { }
 
    /// <summary>
    /// Unlike TryLoadCoinBooster, this creates the progress value when the key is present but the
    /// value does not exist yet.
    /// </summary>
    void TryLoadElementValue(BuildingData data, string key, ItemType elementType)
    {
        if (data.HasProperty(key))
        {
            var value = ProgressValueForElement(elementType);
            if (value == null)
            {
                value = CreateProgressValueForElement(elementType);
            }
            value.InitializeValue(data.GetFloat(key));
        }
    }

    /// <summary>
    /// Creates the booster's progress value only when the upgrade level is above zero and no value
    /// exists yet; an existing value is left as is.
    /// </summary>
    void ConfirmBooster(ItemType elementType, RecipeType boosterUpgrade)
    {
        if (LevelOfUpgrade(boosterUpgrade) > 0)
        {
            if (ProgressValueForElement(elementType) == null)
            {
                CreateProgressValueForElement(elementType);
            }
        }
    }

    /// <summary>
    /// Returns zero both when no upgrade list exists and when the upgrade is absent from it.
    /// </summary>
    public int LevelOfUpgrade(RecipeType upgradeType)
    {
        if (upgradeList == null)
        {
            return 0;
        }
        if (upgradeList.TryGetValue(upgradeType, out int level))
        {
            return level;
        }
        return 0;
    }

    // recipes and upgrading


    public void StopProduction()
    {
        // Recipes are destroyed first so that OnActiveRecipeChanged sees the emptied state.
        DestroyAllActiveRecipes();
        OnActiveRecipeChanged();
    }
}
