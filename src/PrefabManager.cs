/*
 * Holds inspector-assigned prefab references for vehicles, resources, items, structures,
 * buildings, interface pieces and effects. Other code reaches them through a static singleton that
 * Awake or AwakeFromEditor sets. Static lookups turn enum values into prefabs:
 * PrefabForPhysicalItem picks an item mesh, PrefabForRailConveyor picks a rail vehicle, and
 * SubPathPrefab picks the piece laid along a path structure. PooledItemRender builds on
 * PrefabForPhysicalItem to hand out pooled item renders, creating one pool per item type the first
 * time that type is requested. LoadItemPrefabs must run after the singleton is set and before any
 * PooledItemRender call, because it allocates the dictionary and package pool those calls read.
 */
using System.Collections.Generic;
using UnityEngine;

public class PrefabManager : MonoBehaviour {

	/// <summary>
	/// Backing field for Instance. Every static method dereferences it without a null check, so
	/// calling them before Awake or AwakeFromEditor has run throws a NullReferenceException.
	/// </summary>
	private static PrefabManager instance;
	public static PrefabManager Instance{ get{ return instance; } }

	public GameObject logicPlanePrefab;
	public GameObject waterPlanePrefab;

	/// <summary>
	/// Six of these, woodenRailCart through hopperCar, are what PrefabForRailConveyor returns for
	/// the matching rail item types.
	/// </summary>
	public GameObject harvester;
	public GameObject person;
	public GameObject wagon;
	public GameObject woodenRailCart;
	public GameObject railCart;
	public GameObject steamTrainEngine;
	public GameObject boxcar;
	public GameObject tankCar;
	public GameObject hopperCar;
	public GameObject fishingBoat;
	public GameObject caravan;
	public GameObject cargoBoat;
	public GameObject raft;
	public GameObject airship;

	public GameObject blockScaffold;

	[Header("Item Sources")]
	public List<GameObject> trees;
	public List<GameObject> appleTrees;
	public List<GameObject> pearTrees;
	public List<GameObject> growingFruitTrees;
	public List<GameObject> growingCarrot;
	public List<GameObject> growingDragonFruit;
	public List<GameObject> growingGrain;
	public List<GameObject> growingPotato;
	public List<GameObject> growingCactusFruit;
	public List<GameObject> growingHerbs;
	public List<GameObject> growingBushes;
	public List<GameObject> growingTomatoes;
	public List<GameObject> sugarcane;
	public List<GameObject> fishSpawners;
	public List<GameObject> rockRenders;
	public List<GameObject> grainRenders;
	public List<GameObject> herbRenders;
	public List<GameObject> berryRenders;
	public List<GameObject> carrotRenders;
	public List<GameObject> potatoRenders;
	public List<GameObject> tomatoRenders;
	public List<GameObject> cottonRenders;
	public List<GameObject> cactusFruitRenders;
	public List<GameObject> dragonFruitRenders;
	public List<GameObject> ironRenders;
	public List<GameObject> coalRenders;
	public List<GameObject> goldRenders;
	public List<GameObject> manaRenders;
	public List<GameObject> gemRedRenders;
	public List<GameObject> gemOrangeRenders;
	public List<GameObject> gemYellowRenders;
	public List<GameObject> gemGreenRenders;
	public List<GameObject> gemAquaRenders;
	public List<GameObject> gemBlueRenders;
	public List<GameObject> gemPurpleRenders;
	public List<GameObject> gemPinkRenders;
	public GameObject miningSpriteRender;

	public GameObject omniPlanterStone;
	public GameObject omniPlanterCoal;
	public GameObject omniPlanterIronOre;
	
	public GameObject detailApples;
	public GameObject detailPears;
	public GameObject detailBerries;
	public GameObject detailTomatoes;
	public GameObject detailCotton;
	public GameObject detailHerbs;
	public GameObject detailGoldOre;
	public GameObject detailCactusFruit;
	public GameObject detailDragonFruit;

	/// <summary>
	/// itemPackage backs packagePool and every package item type. PrefabForPhysicalItem maps twelve
	/// item types onto the others here, with the four coloured stone prefabs standing in for the
	/// red, yellow, aqua and purple gems.
	/// </summary>
	[Header("Physical Items")]
	public GameObject genericPhysicalItem;
	public GameObject itemGrain;
	public GameObject itemPackage;
	public GameObject itemPlank;
	public GameObject itemStone;
	public GameObject itemStoneRed;
	public GameObject itemStoneYellow;
	public GameObject itemStoneAqua;
	public GameObject itemStonePurple;
	public GameObject itemIronOre;
	public GameObject itemGoldOre;
	public GameObject itemCoal;
	public GameObject itemStoneSlab;
	public GameObject itemWaterBucket;
	public GameObject itemWood;

	/// <summary>
	/// SubPathPrefab picks among the powered-rail and belt sets by path shape. Each pipe, fence and
	/// wall entry below is returned as one prefab, whatever the shape.
	/// </summary>
	[Header("Structures")]
	public GameObject railWoodenPathStraight;
	public GameObject railWoodenPathCorner;
	public GameObject railWoodenPathRamp;
	public GameObject railWoodenPathRampSteep;

	public GameObject railPathStraight;
	public GameObject railPathCorner;
	public GameObject railPathRamp;
	public GameObject railPathRampSteep;

	public GameObject railPoweredPathStraight;
	public GameObject railPoweredPathCorner;
	public GameObject railPoweredPathRamp;
	public GameObject railPoweredPathRampSteep;

	public GameObject railMagicPathStraight;
	public GameObject railMagicPathCorner;
	public GameObject railMagicPathRamp;
	public GameObject railMagicPathRampSteep;

	public GameObject chutePathStraight;
	public GameObject chutePathCorner;
	public GameObject chutePathRamp;
	public GameObject chutePathRampSteep;

	public GameObject beltPathStraight;
	public GameObject beltPathRamp;
	public GameObject beltPathRampSteep;

	public GameObject beltWoodenPathStraight;
	public GameObject beltWoodenPathRamp;
	public GameObject beltWoodenPathRampSteep;


	public GameObject steamPipeRender;
	public GameObject waterPipeRender;
	public GameObject fencePost;
	public GameObject hedgeEdge;
	public GameObject metalFencePost;
	public GameObject stoneFencePost;
	public GameObject brickWallEdge;
	public GameObject stoneParapetSide;
	public GameObject ironWall;
	public GameObject woodWall;
	public GameObject plankStoneWall;
	public GameObject reinforcedPlankWall;
	public GameObject cheeseWall;
	public GameObject stoneBrickWall;
	public GameObject goldWall;
	public GameObject manaCrystalWall;
	public GameObject fireCrystalWall;
	public GameObject waterCrystalWall;
	public GameObject earthCrystalWall;
	public GameObject airCrystalWall;
	public GameObject manaPipeBase;
	public GameObject manaPipePathStraight;
	public GameObject undefinedStructure;

	[Header("Buildings")]
	public GameObject airshipDock;
	public GameObject bakery;
	public GameObject barn;
	public GameObject baseBuilding;
	public GameObject construction;
	public GameObject crate;
	public GameObject crusher;
	public GameObject diffuser;
	public GameObject enchanter;
	public GameObject extractor;
	public GameObject farmPrefab;
	public GameObject fancyFoods;
	public GameObject fishery;
	public GameObject foresterPrefab;
	public GameObject foundry;
	public GameObject generalGoodsStore;
	public GameObject enchantedForge;
	public GameObject hospital;
	public GameObject housePrefab;
	public GameObject incinerator;
	public GameObject infuser;
	public GameObject itemGenerator;
	public GameObject lumberMillPrefab;
	public GameObject market;
	public GameObject magicLab;
	public GameObject machineShop;
	public GameObject medicineBuilding;
	public GameObject megaRecharger;
	public GameObject mill;
	public GameObject mine;
	public GameObject packager;
	public GameObject powerGear;
	public GameObject railDepot;
	public GameObject recharger;
	public GameObject school;
	public GameObject silo;
	public GameObject specialtyGoodsStore;
	public GameObject steamPowerPlant;
	public GameObject sheepPasturePrefab;
	public GameObject stockpile;
	public GameObject stoneMason;
	public GameObject tailor;
	public GameObject techLab;
	public GameObject teleporter;
	public GameObject tradingPost;
	public GameObject well;
	public GameObject garage;
	public GameObject voidBuilding;
	public GameObject workshop;
	public GameObject zipLine;
	public GameObject fireTemple;
	public GameObject waterTemple;
	public GameObject airTemple;
	public GameObject earthTemple;
	public GameObject omniTemple;
	public GameObject fireShrine;
	public GameObject waterShrine;
	public GameObject airShrine;
	public GameObject earthShrine;
	public GameObject waterPump;

	public GameObject houseRender1;
	public GameObject houseRender2;
	public GameObject houseRender3;
	public GameObject houseRender4;
	public GameObject houseRender5;
	public GameObject houseRender6;
	public GameObject houseRender7;
	public GameObject houseRender8;
	public GameObject houseRender9;
	public GameObject houseRender10;

	public GameObject baseRender1;
	public GameObject baseRender2;
	public GameObject baseRender3;
	public GameObject baseRender4;
	public GameObject baseRender5;
	public GameObject baseRender6;
	public GameObject baseRender7;
	public GameObject baseRender8;
	public GameObject baseRender9;
	public GameObject baseRender10;


	[Header("Utility / Interface")]
	public GameObject movePreviewPrefab;
	public GameObject pathIndicator;
	public GameObject navDataDebugPrefab;
	public GameObject autoMoverDebugPrefab;
	public GameObject buildTerrainPreview;
	public GameObject previewTileVertexLit;
	public GameObject agentDebug;
	public GameObject debugTextMeshPrefab;
	public GameObject tempOutlinePrefab;
	public GameObject verticalSelectionGridPrefab;
	public GameObject horizontalSelectionGridPrefab;
	public GameObject groupSelectionCube;
	public GameObject columnSelectionCube;
	public ConsumptionItemIcon consumptionItemIcon;
	public GameObject pipeDirectionalPreviewPrefab;
	public GameObject physicalItemMover;
	public GameObject manaPipeItem;

	[Header("Workers")]
	public List<GameObject> hairPrefabs;

	[Header("Effects")]
	public GameObject logicTransmissionParticles;
	public GameObject logicTransmissionEffect;
	public GameObject previewLinePrefab;
	public GameObject environmentalHighlight;
	public GameObject regenerateResourcesEffect;
	public GameObject squareBurstEffect;
	public GameObject areaOfEffectPrefab;
	public GameObject areaOfEffectCubePrefab;
	public GameObject targetingBurstEffect;
	public GameObject speedBoostEffect;
	public GameObject fireBoostEffect;
	public GameObject waterBoostEffect;
	public GameObject earthBoostEffect;
	public GameObject airBoostEffect;
	public GameObject speedBoostTrail;
	public GameObject speedBoostZap;
	public GameObject blinkingTile;
	public GameObject railSmokeParticles;
	public GameObject railMagicParticles;

	[Header("Preview Prefabs")]
	public GameObject previewWorker;

	/// <summary>
	/// Filled lazily by PooledItemRender, one pool per non-package item type that has a dedicated
	/// prefab. It stays null until LoadItemPrefabs runs.
	/// </summary>
	public Dictionary<ItemType,DynamicPool<PhysicalItemRender>> specifiedPhysicalItemPools;
	/// <summary>
	/// One pool shared by every package type; each render taken from it is reloaded with the packed
	/// item's unpacked type.
	/// </summary>
	public DynamicPool<PhysicalItemRender> packagePool;

	/// <summary>
	/// Unity calls this when the component wakes. A later instance overwrites an earlier one.
	/// </summary>
	private void Awake(){
		instance = this;
	}

	/// <summary>
	/// Same assignment as Awake, for callers that need the singleton set without waiting for
	/// Unity's lifecycle call.
	/// </summary>
	public void AwakeFromEditor(){
		instance = this;
	}

	// Use this for initialization
	public void LoadItemPrefabs() {
		// Uses the shared comparer from GameUtility for ItemType keys, not the default enum
		// comparer.
		specifiedPhysicalItemPools = new Dictionary<ItemType, DynamicPool<PhysicalItemRender>>(GameUtility.SharedEqualityComparer);
		// Each pool starts with 5 objects. Per-type item pools in PooledItemRender use the same
		// size.
		packagePool = new DynamicPool<PhysicalItemRender> (Instance.itemPackage, 5, null);
		// Allocates the wall sub-path cache declared above SubPathPrefab, keyed with
		// StructureEqualityComparer.
		cachedWallSubPaths = new Dictionary<StructureType, GameObject> (new StructureEqualityComparer());
	}


	/// <summary>
	/// Returns a render from one of three pools, and sets parentPool on it to the pool it came
	/// from. Packages come from packagePool. Types with a dedicated prefab come from a per-type
	/// pool. Everything else comes from AgentManager's generic component pool, and LoadItem is
	/// called with the type. Only the package and generic branches call LoadItem; a dedicated
	/// prefab already looks like its item. Example: the first Coal request finds no entry, builds a
	/// 5-object pool from itemCoal and stores it; the next Coal request reuses that pool.
	/// </summary>
	public static PhysicalItemRender PooledItemRender(ItemType type) {
		// Packages are handled first, so they always use packagePool, even while icons are being
		// tested.
		if (Item.IsPackage (type)) {		//otherwise it is in the simple switch
			PhysicalItemRender newObject = instance.packagePool.PooledObject ();
			newObject.parentPool = instance.packagePool;
			// The render shows the contents of the package, not the package type itself.
			newObject.LoadItem (Item.UnpackedItem(type));
			return newObject;
		}
		// While DebugCommands.isTestingIcons is set, PrefabForPhysicalItem returns null for every
		// non-package type, so all such items take the generic branch below.
		if (null != PrefabForPhysicalItem (type)) {

			DynamicPool<PhysicalItemRender> itemPool;
			// A pool is created only when the type has no entry yet, so each type builds its pool
			// at most once for the lifetime of the dictionary.
			if (!instance.specifiedPhysicalItemPools.TryGetValue (type, out itemPool)) {
				GameObject prefab = PrefabForPhysicalItem (type);
				// The prefab is looked up a second time here. If that lookup yields null, an error
				// is logged and the stone prefab is pooled under this type instead.
				if (null == prefab) {
					Debug.LogError ("Could not create prefab for physical item " + type.ToString ());
					prefab = Instance.itemStone;
				}
				// Initial size 5, the same as packagePool.
				itemPool = new DynamicPool<PhysicalItemRender> (prefab, 5, null);
				instance.specifiedPhysicalItemPools [type] = itemPool;
			}
			PhysicalItemRender newObject = itemPool.PooledObject ();

			newObject.parentPool = itemPool;

			return newObject;
		}
		else {
			// The generic pool is owned by AgentManager. Its renders get their appearance from
			// LoadItem, not from a type-specific prefab.
			PhysicalItemRender newObject = AgentManager.Instance.physicalItemComponentPool.PooledObject ();
			newObject.parentPool = AgentManager.Instance.physicalItemComponentPool;
			newObject.LoadItem (type);
			return newObject;
		}
	}

	/// <summary>
	/// Maps the six rail vehicle item types to their prefabs. Any other type returns null, so
	/// callers must check the result.
	/// </summary>
	public static GameObject PrefabForRailConveyor(ItemType t) {
		switch (t) {
		case ItemType.RailCartWooden:
			return instance.woodenRailCart;
		case ItemType.RailCart:
			return instance.railCart;
		case ItemType.SteamTrainEngine:
			return instance.steamTrainEngine;
		case ItemType.Boxcar:
			return instance.boxcar;
		case ItemType.TankCar:
			return instance.tankCar;
		case ItemType.HopperCar:
			return instance.hopperCar;
		default:
			return null;
		}
	}

	/// <summary>
	/// Returns itemPackage for any package type before anything else, so packages still get a
	/// prefab during icon testing. Twelve non-package types have a dedicated prefab; every other
	/// type returns null, which sends PooledItemRender to the generic pool.
	/// </summary>
	public static GameObject PrefabForPhysicalItem(ItemType type){
		if (Item.IsPackage (type)) {
			return instance.itemPackage;
		}

		// While icon testing is on, this forces non-package items onto the generic,
		// LoadItem-driven render path.
		if (DebugCommands.isTestingIcons) {
			return null;
		}

		switch (type) {
		case ItemType.Stone:
			return Instance.itemStone;
		case ItemType.Coal:
			return Instance.itemCoal;
		case ItemType.IronOre:
			return Instance.itemIronOre;
		case ItemType.GoldOre:
			return Instance.itemGoldOre;
		case ItemType.Grain:
			return Instance.itemGrain;
		case ItemType.StoneSlab:
			return Instance.itemStoneSlab;
		case ItemType.Plank:
			return Instance.itemPlank;
		case ItemType.Wood:
			return Instance.itemWood;
		// The four gem types reuse the coloured stone prefabs. Other gem colours fall through to
		// null.
		case ItemType.GemRed:
			return Instance.itemStoneRed;
		case ItemType.GemYellow:
			return Instance.itemStoneYellow;
		case ItemType.GemAqua:
			return Instance.itemStoneAqua;
		case ItemType.GemPurple:
			return Instance.itemStonePurple;
		default:
			return null;
		}
	}

	/// <summary>
	/// Keyed by StructureType with StructureEqualityComparer. It stays null until LoadItemPrefabs
	/// runs.
	/// </summary>
	private Dictionary<StructureType, GameObject> cachedWallSubPaths;
	/// <summary>
	/// Tests the structure type in order and returns the first match. Pipes, fences and walls
	/// return one prefab and ignore autoPathType. Powered rail and belts choose by shape, and
	/// anything unmatched returns null. Examples: (RailPowered, Corner) gives
	/// railPoweredPathCorner; (ConveyorBeltWooden, Ramp) gives beltWoodenPathRamp; any belt with
	/// Corner gives null, because the belt switches have no corner case.
	/// </summary>
	public static GameObject SubPathPrefab(StructureType pathStructure, AutoPathType autoPathType) {

		// Mana and omni pipes share the straight mana pipe piece.
		if(pathStructure == StructureType.ManaPipe) {
			return instance.manaPipePathStraight;
		}
		if (pathStructure == StructureType.OmniPipe) {
			return instance.manaPipePathStraight;
		}
		if (pathStructure == StructureType.SteamPipe) {
			return instance.steamPipeRender;
		}
		if (pathStructure == StructureType.WaterPipe) {
			return instance.waterPipeRender;
		}

		if(pathStructure == StructureType.Fence) {
			return instance.fencePost;
		}
		if (pathStructure == StructureType.HedgeWall) {
			return instance.hedgeEdge;
		}
		if (pathStructure == StructureType.StoneFence) {
			return instance.stoneFencePost;
		}
		if (pathStructure == StructureType.IronFence) {
			return instance.metalFencePost;
		}

		if (pathStructure == StructureType.BrickWall) {
			return instance.brickWallEdge;
		}
		if (pathStructure == StructureType.GoldWall) {
			return instance.goldWall;
		}
		if (pathStructure == StructureType.StoneParapet) {
			return instance.stoneParapetSide;
		}
		if (pathStructure == StructureType.IronWall) {
			return instance.ironWall;
		}
		if (pathStructure == StructureType.WoodWall) {
			return instance.woodWall;
		}
		if (pathStructure == StructureType.FramedStoneWall) {
			return instance.plankStoneWall;
		}
		if (pathStructure == StructureType.ReinforcedPlankWall) {
			return instance.reinforcedPlankWall;
		}
		if (pathStructure == StructureType.CheeseWall) {
			return instance.cheeseWall;
		}
		if (pathStructure == StructureType.ManaCrystalWall) {
			return instance.manaCrystalWall;
		}
		if (pathStructure == StructureType.FireCrystalWall) {
			return instance.fireCrystalWall;
		}
		if (pathStructure == StructureType.WaterCrystalWall) {
			return instance.waterCrystalWall;
		}
		if (pathStructure == StructureType.EarthCrystalWall) {
			return instance.earthCrystalWall;
		}
		if (pathStructure == StructureType.AirCrystalWall) {
			return instance.airCrystalWall;
		}
		if (pathStructure == StructureType.StoneBrickWall) {
			return instance.stoneBrickWall;
		}

		// Wooden, plain and magic rail get no sub-path prefab from this method; of the rail kinds,
		// only powered rail does.
		if(pathStructure == StructureType.RailWooden) {
			return null;
		}
		if(pathStructure == StructureType.Rail) {
			return null;
		}
		if(pathStructure == StructureType.RailPowered) {
			switch (autoPathType) {
			case AutoPathType.Straight:
				return instance.railPoweredPathStraight;
			case AutoPathType.Corner:
				return instance.railPoweredPathCorner;
			case AutoPathType.Ramp:
				return instance.railPoweredPathRamp;
			case AutoPathType.SteepRamp:
				return instance.railPoweredPathRampSteep;
			default:
				return null;
			}
		}
		if(pathStructure == StructureType.RailMagic) {
			return null;
		}
		// The wooden belt is tested before Structure.IsConveyorBelt, so it gets the wooden set
		// even if that check would also match it. Moving it below would hand it the standard belt
		// prefabs.
		if(pathStructure == StructureType.ConveyorBeltWooden) {
			switch (autoPathType) {
			case AutoPathType.Straight:
				return instance.beltWoodenPathStraight;
			case AutoPathType.Ramp:
				return instance.beltWoodenPathRamp;
			case AutoPathType.SteepRamp:
				return instance.beltWoodenPathRampSteep;
			default:
				return null;
			}
		}
		// Covers every remaining type that Structure.IsConveyorBelt accepts, using the standard
		// belt prefabs.
		if(Structure.IsConveyorBelt(pathStructure)) {
			switch (autoPathType) {
			case AutoPathType.Straight:
				return instance.beltPathStraight;
			case AutoPathType.Ramp:
				return instance.beltPathRamp;
			case AutoPathType.SteepRamp:
				return instance.beltPathRampSteep;
			default:
				return null;
			}
		}
		// Any structure type not listed above has no sub-path prefab.
		return null;
	}

}
