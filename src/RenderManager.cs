/*
 * Draws resources, path structures, pipes and floating item sprites each frame through instanced
 * and direct renderers, and applies inspector toggles that show or hide scene objects. Awake
 * creates the collections and sets the static instance. Init must run next: it builds materials
 * and instancers from the assigned meshes and render defs, and fills a structure cache keyed by
 * structure type, path shape and variant. Each Update applies any changed toggle and then calls
 * Render, which draws everything and finally clears the overlay layers' stale flags. Callers fetch
 * or lazily create renderers through the Get and pipe lookup methods. Reset empties renderers
 * between sessions, and OnDisable disposes instancers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Rendering;
// ReSharper disable UseStringInterpolation

public class RenderManager : MonoBehaviour
{
    // singleton pattern
    static RenderManager _instance;

    // Most instances one instanced draw call takes; larger sets are drawn in batches.
    public const int MAX_INSTANCE_COUNT = 1023;

    // hide states
    bool _hideTerrain;
    /// <summary>
    /// Each underscored flag holds the value Update last applied for its public twin. Update acts
    /// only when the two differ, so the scene is touched once per change rather than every frame.
    /// They start false as the C# default, so a public flag already true in the inspector is
    /// applied on the first Update.
    /// </summary>
    bool _hideBuildings;
    bool _hideResources;
    bool _hideStructures;
    bool _hideOmniPlanters;
    bool _hideScaffolds;
    bool _hideStairs;
    bool _hideRails;
    bool _hideBridges;
    bool _hideBelts;
    bool _hideChutes;
    bool _hideRoads;
    bool _hideLogistic;
    bool _hideConveyors;
    bool _hidePlanters;
    bool _hideStone;
    bool _hideComputational;
    bool _hideLampLights;
    bool _hideRailCarts;
    bool _hideManaPipes;
    bool _hideFish;
    bool _hideTrees;
    bool _hideMinerals;
    bool _hideMana;
    bool _hideAgents;
    bool _hideWorkers;
    bool _hideWagons;
    bool _hideManaPipeItems;
    bool _useResourceLOD;
    bool _useTerrainShadows;
    bool _useTerrainHighRes;
    bool _useMeshInstancing;

    // inspector values for updating hide states
    public bool hideTerrain;
    /// <summary>
    /// Inspector switches. Most are mirrored by an underscored twin and applied on change in
    /// Update. hideGrain, hideMana, hideStone and hideTrees are also read directly by Render every
    /// frame to skip drawing those instanced resource types.
    /// </summary>
    public bool hideBuildings;
    public bool hideResources;
    public bool hideFish;
    public bool hideTrees;
    public bool hideMinerals;
    public bool hideMana;
    public bool hideStructures;
    public bool hideOmniPlanters;
    public bool hideScaffolds;
    public bool hideStairs;
    public bool hideRails;
    public bool hideGrain;
    public bool hideBridges;
    public bool hideBelts;
    public bool hideChutes;
    public bool hideRoads;
    public bool hideLogistic;
    public bool hideComputational;
    public bool hideConveyors;
    public bool hideAgents;
    public bool hideWorkers;
    public bool hideWagons;
    public bool hidePlanters;
    public bool hideStone;
    public bool hideLampLights;
    public bool hideRailCarts;
    public bool hideManaPipes;
    public bool hideManaPipeItems;
    public bool useResourceLOD;
    public bool useMeshInstancing;
    public bool skipDirectSprites;
    public bool skipMatrix;
    public bool useTerrainShadows;
    public bool useTerrainHighRes;
    public bool alwaysRecreateInstanceBuffers;
    public bool testToggle;
    public ShadowCastingMode shadowMode;

    // Not yet migrated; these mesh classes will be migrated to a new system.
    DictionaryList<ItemType, MeshInstancer> resourceInstancers;
    /// <summary>
    /// Along with resourceInstancers, maps an item type to a list of instancers, one per mesh
    /// registered in Init for that item. The detail instancers are drawn right after the main ones
    /// for the same item in Render.
    /// </summary>
    DictionaryList<ItemType, MeshInstancer> resourceDetailInstancers;
    /// <summary>
    /// Every pipe centre and path renderer made by GetPipeCenterInstancer and GetPipePathInstancer
    /// is added here, so Reset can reach all of them in one loop.
    /// </summary>
    List<DirectRenderer> pathDirectRenderers;

    // Basic fallback meshes
    public Mesh basicQuad;
    /// <summary>
    /// smallerQuad backs the per-layer item renderers from GetItemRenderer; basicQuad backs the
    /// faded underground renderers from GetFadedItemRenderer.
    /// </summary>
    public Mesh smallerQuad;

    // ********* MESHES *********

    // Established Meshes
    public ScriptableMeshDef airStone;
    /// <summary>
    /// Each mesh def supplies mesh, texture, metallic, smoothness and wind values that Init turns
    /// into wind-animated instancers. An item given two defs (stone and stone1, tree and tree1,
    /// each gem and its 1 variant) gets two variants, picked per cell by
    /// RandomInstancerForItemSource.
    /// </summary>
    public ScriptableMeshDef airStone1;
    public ScriptableMeshDef appleTree;
    public ScriptableMeshDef appleTreeDetail;
    public ScriptableMeshDef berryBush;
    public ScriptableMeshDef berryBushDetail;
    public ScriptableMeshDef coal;
    public ScriptableMeshDef cotton;
    public ScriptableMeshDef cottonDetail;
    public ScriptableMeshDef earthStone;
    public ScriptableMeshDef earthStone1;
    public ScriptableMeshDef fireStone;
    public ScriptableMeshDef fireStone1;
    public ScriptableMeshDef goldOre;
    public ScriptableMeshDef goldOreDetail;
    public ScriptableMeshDef grain;
    public ScriptableMeshDef carrot;
    public ScriptableMeshDef potato;
    public ScriptableMeshDef herb;
    public ScriptableMeshDef herbDetail;
    public ScriptableMeshDef ironOre;
    public ScriptableMeshDef mana;
    public ScriptableMeshDef mana1;
    public ScriptableMeshDef pearTree;
    public ScriptableMeshDef pearTreeDetail;
    public ScriptableMeshDef pricklyPearCactus;
    public ScriptableMeshDef dragonFruitDetail;
    public ScriptableMeshDef dragonFruitTree;
    public ScriptableMeshDef cactusFruit;
    public ScriptableMeshDef stone;
    public ScriptableMeshDef stone1;
    public ScriptableMeshDef sugar;
    public ScriptableMeshDef tomato;
    public ScriptableMeshDef tomatoFruitDetail;
    public ScriptableMeshDef tree;
    public ScriptableMeshDef tree1;
    public ScriptableMeshDef waterStone;
    public ScriptableMeshDef waterStone1;

    // Physically rendered items
    public ScriptableRenderDef physicalAirStone;
    /// <summary>
    /// Render defs for items shown on the non-omni, non-mining layers. ConfigureRenderer swaps the
    /// quad for the def's own mesh and material when an item has one of these, and uses an icon
    /// sprite otherwise.
    /// </summary>
    public ScriptableRenderDef physicalCoal;
    public ScriptableRenderDef physicalEarthStone;
    public ScriptableRenderDef physicalFireStone;
    public ScriptableRenderDef physicalGold;
    public ScriptableRenderDef physicalGrain;
    public ScriptableRenderDef physicalIronOre;
    public ScriptableRenderDef physicalPlank;
    public ScriptableRenderDef physicalStone;
    public ScriptableRenderDef physicalStoneBrick;
    public ScriptableRenderDef physicalWaterStone;
    public ScriptableRenderDef physicalWood;
    
    public ScriptableRenderDef physicalSprite;

    // Other assets
    public ScriptableMeshDef detailGrass;

    // Other game objects that need to be removed when we reset
    public HashSet<GameObject> tempRenderObjects;

    // Things that are currently rendered through mesh instancing
    public HashSet<StructureType> meshInstancedStructures;

    // Dictionary of existing renderers for various method-renderable resources
    public Dictionary<GameObject, DirectRenderer> resourcesRenderers;

    // Directly rendered entities (no item interactions)
    public Dictionary<ItemType, DirectRenderer> directRenderItems;
    /// <summary>
    /// One renderer per item type per overlay layer, chosen through SourceDictForLayer;
    /// directRenderItems also serves the None and Terrain layers. Render draws each layer's set
    /// only while that layer is visible.
    /// </summary>
    public Dictionary<ItemType, DirectRenderer> miningLayerRenderers;
    public Dictionary<ItemType, DirectRenderer> waterLayerRenderers;
    public Dictionary<ItemType, DirectRenderer> steamLayerRenderers;
    public Dictionary<ItemType, DirectRenderer> omniLayerRenderers;
    public Dictionary<ItemType, DirectRenderer> manaLayerRenderers;
    public Dictionary<ItemType, DirectRenderer> fadedUndergroundItemRenderers;

    // Instancers for structures, keyed by structure and path type
    Dictionary<StructureCacheKey, List<MeshInstancer>> cachedMeshInstancers;

    public const int InstanceMax = 1000;

    // Path structure render defs
    public ScriptableRenderDef railTiesStraight;
    /// <summary>
    /// Path structure defs for ties, chutes, rails, belt bases and farm tiles. LoadInstancerForDef
    /// stores a fresh instancer in each def.instancer, and Init then groups those instancers per
    /// structure cache key. Every one must be assigned, because the grouping reads def.instancer
    /// without a null check.
    /// </summary>
    public ScriptableRenderDef railTiesCorner;
    public ScriptableRenderDef railTiesRamp;
    public ScriptableRenderDef railTiesSteep;
    public ScriptableRenderDef chuteStraight;
    public ScriptableRenderDef chuteCorner;
    public ScriptableRenderDef chuteRamp;
    public ScriptableRenderDef chuteSteep;
    public ScriptableRenderDef railPathStraightMetal;
    public ScriptableRenderDef railPathStraightWooden;
    public ScriptableRenderDef railPathStraightMagic;
    public ScriptableRenderDef railPathStraightPowered;
    public ScriptableRenderDef railPathCurvedMetal;
    public ScriptableRenderDef railPathCurvedWooden;
    public ScriptableRenderDef railPathCurvedMagic;
    public ScriptableRenderDef railPathCurvedPowered;
    public ScriptableRenderDef railPathRampMetal;
    public ScriptableRenderDef railPathRampWooden;
    public ScriptableRenderDef railPathRampMagic;
    public ScriptableRenderDef railPathRampPowered;
    public ScriptableRenderDef railPathSteepRampMetal;
    public ScriptableRenderDef railPathSteepRampWooden;
    public ScriptableRenderDef railPathSteepRampMagic;
    public ScriptableRenderDef railPathSteepRampPowered;
    public ScriptableRenderDef conveyorBeltBaseStraight;
    public ScriptableRenderDef conveyorBeltBaseRamp;
    public ScriptableRenderDef conveyorBeltBaseSteep;
    public ScriptableRenderDef farmTileDirtWet;
    public ScriptableRenderDef farmTileDirtDry;
    public ScriptableRenderDef farmTileFurrowsFertilized;
    public ScriptableRenderDef farmTileFurrowsRegular;

    // Raw meshes for belts, pipes and powered rails
    public Mesh conveyorBeltTopStraight;
    /// <summary>
    /// Belt tops and powered-rail chains have no render def. Init pairs each of these meshes with a
    /// MaterialManager material through GetPathInstancer.
    /// </summary>
    public Mesh conveyorBeltTopRamp;
    public Mesh conveyorBeltTopSteep;
    public Mesh pipeJunction;
    public Mesh pipePathHorizontal;
    public Mesh pipePathVertical;
    public Mesh railPowerMeshStraight;
    public Mesh railPowerMeshRamp;
    public Mesh railPowerMeshSteep;
    public Mesh railPowerMeshCorner;

    /// <summary>
    /// Every material made by DynamicInstancedMaterial is appended here, so the list must exist
    /// before Init. Being a public serialized list, it is created by Unity rather than in Awake.
    /// </summary>
    public List<Material> dynamicInstancedMaterials;
    public List<Material> dynamicItemMaterials;

    /// <summary>
    /// Belt top instancers by material (cloth, metal, magic) and shape. The Inv ones use the
    /// inverted belt material and sit under cache keys whose third argument is 1. Powered-rail
    /// chain instancers come as a static and a Moving material pair, also told apart by that third
    /// argument.
    /// </summary>
    public MeshInstancer conveyorBeltInstancerClothStraight;
    public MeshInstancer conveyorBeltInstancerClothRamp;
    public MeshInstancer conveyorBeltInstancerClothRampInv;
    public MeshInstancer conveyorBeltInstancerClothSteep;
    public MeshInstancer conveyorBeltInstancerClothSteepInv;
    public MeshInstancer conveyorBeltInstancerMetalStraight;
    public MeshInstancer conveyorBeltInstancerMetalRamp;
    public MeshInstancer conveyorBeltInstancerMetalRampInv;
    public MeshInstancer conveyorBeltInstancerMetalSteep;
    public MeshInstancer conveyorBeltInstancerMetalSteepInv;
    public MeshInstancer conveyorBeltInstancerMagicStraight;
    public MeshInstancer conveyorBeltInstancerMagicRamp;
    public MeshInstancer conveyorBeltInstancerMagicRampInv;
    public MeshInstancer conveyorBeltInstancerMagicSteep;
    public MeshInstancer conveyorBeltInstancerMagicSteepInv;
    public MeshInstancer railPoweredStraight;
    public MeshInstancer railPoweredRamp;
    public MeshInstancer railPoweredSteep;
    public MeshInstancer railPoweredCorner;
    public MeshInstancer railPoweredStraightMoving;
    public MeshInstancer railPoweredRampMoving;
    public MeshInstancer railPoweredSteepMoving;
    public MeshInstancer railPoweredCornerMoving;

    /// <summary>
    /// Pipe renderers per layer: a centre junction, a horizontal path and a vertical path, plus
    /// overlay copies of the centre and horizontal path. Render flushes the plain ones every frame
    /// and draws the overlay ones only while their layer is visible. The lookup methods near the
    /// end hand them out by pipe structure type.
    /// </summary>
    public DirectRenderer pipeInstancerCenterMana;
    public DirectRenderer pipeInstancerCenterManaOverlay;
    public DirectRenderer pipeInstancerCenterSteam;
    public DirectRenderer pipeInstancerCenterSteamOverlay;
    public DirectRenderer pipeInstancerCenterWater;
    public DirectRenderer pipeInstancerCenterWaterOverlay;
    public DirectRenderer pipeInstancerCenterOmni;
    public DirectRenderer pipeInstancerCenterOmniOverlay;
    public DirectRenderer pipeInstancerPathMana;
    public DirectRenderer pipeInstancerPathManaVertical;
    public DirectRenderer pipeInstancerPathManaOverlay;
    public DirectRenderer pipeInstancerPathSteam;
    public DirectRenderer pipeInstancerPathSteamVertical;
    public DirectRenderer pipeInstancerPathSteamOverlay;
    public DirectRenderer pipeInstancerPathWater;
    public DirectRenderer pipeInstancerPathWaterVertical;
    public DirectRenderer pipeInstancerPathWaterOverlay;
    public DirectRenderer pipeInstancerPathOmni;
    public DirectRenderer pipeInstancerPathOmniVertical;
    public DirectRenderer pipeInstancerPathOmniOverlay;
    public DirectRenderer waterPipesRenderer;

    /// <summary>
    /// Sets the singleton and creates every collection except cachedMeshInstancers, which Init
    /// builds; Init and the Get methods assume this has already run. The layer dictionaries and
    /// meshInstancedStructures use custom equality comparers, while directRenderItems and
    /// resourcesRenderers use the default ones.
    /// </summary>
    void Awake()
    {
        _instance = this;
        resourceInstancers = new DictionaryList<ItemType, MeshInstancer>(GameUtility.SharedEqualityComparer, 100);
        resourceDetailInstancers = new DictionaryList<ItemType, MeshInstancer>(GameUtility.SharedEqualityComparer, 100);
        pathDirectRenderers = new List<DirectRenderer>(20);
        directRenderItems = new Dictionary<ItemType, DirectRenderer>();
        resourcesRenderers = new Dictionary<GameObject, DirectRenderer>();
        miningLayerRenderers = new Dictionary<ItemType, DirectRenderer>(new ItemEqualityComparer());
        waterLayerRenderers = new Dictionary<ItemType, DirectRenderer>(new ItemEqualityComparer());
        steamLayerRenderers = new Dictionary<ItemType, DirectRenderer>(new ItemEqualityComparer());
        omniLayerRenderers = new Dictionary<ItemType, DirectRenderer>(new ItemEqualityComparer());
        manaLayerRenderers = new Dictionary<ItemType, DirectRenderer>(new ItemEqualityComparer());
        fadedUndergroundItemRenderers = new Dictionary<ItemType, DirectRenderer>(new ItemEqualityComparer());
        meshInstancedStructures = new HashSet<StructureType>(new StructureEqualityComparer());
        tempRenderObjects = new HashSet<GameObject>();
    }

    /// <summary>
    /// Builds a junction-mesh renderer with the layer's shared pipe junction material and registers
    /// it in pathDirectRenderers so Reset clears it. Init calls it once per layer and overlay flag.
    /// </summary>
    DirectRenderer GetPipeCenterInstancer(StructureOverlayLayer layer, bool useOverlay)
    {
        Material mat = MaterialManager.SharedPipeJunctionMaterial(layer, useOverlay);
        DirectRenderer instancer = new DirectRenderer
        {
            mesh = pipeJunction,
            renderParams = new RenderParams(mat),
        };
        pathDirectRenderers.Add(instancer);
        return instancer;
    }

    /// <summary>
    /// Same as the centre version, but with a caller-chosen mesh (horizontal or vertical path) and
    /// the shared pipe material.
    /// </summary>
    DirectRenderer GetPipePathInstancer(StructureOverlayLayer layer, Mesh mesh, bool useOverlay)
    {
        Material mat = MaterialManager.SharedPipeMaterial(layer, useOverlay);
        DirectRenderer instancer = new DirectRenderer
        {
            mesh = mesh,
            renderParams = new RenderParams(mat),
        };
        pathDirectRenderers.Add(instancer);
        return instancer;
    }

    /// <summary>
    /// Wraps a mesh and material in a MeshInstancer, passing true as the third constructor
    /// argument, as the resource and path-def instancers also do.
    /// </summary>
    MeshInstancer GetPathInstancer(Mesh mesh, Material m)
    {
        return new MeshInstancer(mesh, m, true);
    }

    /// <summary>
    /// Empties the item renderer dictionaries of every layer, the faded ones included, so later Get
    /// calls build fresh renderers. Reset differs: it keeps the renderer objects and only resets
    /// their contents.
    /// </summary>
    public void ResetDirectRenderers()
    {
        directRenderItems.Clear();
        manaLayerRenderers.Clear();
        fadedUndergroundItemRenderers.Clear();
        waterLayerRenderers.Clear();
        steamLayerRenderers.Clear();
        omniLayerRenderers.Clear();
        miningLayerRenderers.Clear();
    }

    // Reload all mover renders
    public void ReloadDirectRenderers()
    {
        // Each mover still in use re-registers through its own AttachToRenderer, for example after
        // ResetDirectRenderers has dropped the old renderers.
        foreach (AutoMover mover in AgentManager.Instance.inUseAutoMovers)
        {
            mover.AttachToRenderer();
        }
    }

    /// <summary>
    /// Picks the item type a mover is drawn as. A pipe item carrying Water or UtilitySteamPower
    /// maps to the piped variants, which ConfigureRenderer draws with the pipe item sprites; any
    /// other pipe item uses its carried item. A physical mover uses its single inventory item, and
    /// any other mover gets None.
    /// </summary>
    public static ItemType DirectRenderIndex(AutoMover mover)
    {
        if(mover is ManaPipeItem pipeItem)
        {
            ItemType carried = pipeItem.carriedItem;
            if (carried == ItemType.Water)
            {
                return ItemType.UtilityPipedWater;
            }
            if(carried == ItemType.UtilitySteamPower)
            {
                return ItemType.UtilityPipedSteam;
            }
            return carried;
        }

        if (mover is PhysicalItemMover physicalMover)
            return physicalMover.singleItemInventory.singleItemType;
        return ItemType.None;
    }

    /// <summary>
    /// Packs item and layer into one int by giving each layer a block of 10000. An item value of 12
    /// on a layer value of 3 gives 12 + 3 * 10000 = 30012. The packing stays distinct only while
    /// item values stay below 10000.
    /// </summary>
    public static int DirectRenderIndex(ItemType t, StructureOverlayLayer layer)
    {
        return (int) t + (int) layer * 10000;
    }

    /// <summary>
    /// Registers a render def for an item on the default dictionary. A second call for the same
    /// item logs an error and keeps the first renderer. Every item except Wood ignores rotation.
    /// The packed index is used only in the error text.
    /// </summary>
    void AddDirectRenderer(ItemType t, ScriptableRenderDef renderDef)
    {
        int index = DirectRenderIndex(t, StructureOverlayLayer.None);
        if (directRenderItems.ContainsKey(t))
        {
            Debug.LogError("duplicate direct renderer for index " + index + " item " + t + ", should have cleared or reset renderers first");
            return;
        }
        DirectRenderer renderer = new DirectRenderer(renderDef);
        renderer.ignoreRotation = t != ItemType.Wood;
        directRenderItems[t] = renderer;
    }

    /// <summary>
    /// Order matters here. Path defs get their instancers first and the belt and chain instancers
    /// are made next, because the cache lists below read them. FinalizeMeshInstancedList comes last
    /// so it sees every key, including those from GenerateInstancerFromPrefab. Reads
    /// MaterialManager.Instance and Preferences.windMultiplier.
    /// </summary>
    public void Init()
    {
        _useMeshInstancing = useMeshInstancing;

        LoadInstancerForDef(farmTileDirtDry);
        LoadInstancerForDef(farmTileDirtWet);
        LoadInstancerForDef(farmTileFurrowsFertilized);
        LoadInstancerForDef(farmTileFurrowsRegular);

        LoadInstancerForDef(conveyorBeltBaseStraight);
        LoadInstancerForDef(conveyorBeltBaseRamp);
        LoadInstancerForDef(conveyorBeltBaseSteep);

        LoadInstancerForDef(chuteStraight);
        LoadInstancerForDef(chuteCorner);
        LoadInstancerForDef(chuteRamp);
        LoadInstancerForDef(chuteSteep);

        LoadInstancerForDef(railTiesStraight);
        LoadInstancerForDef(railTiesCorner);
        LoadInstancerForDef(railTiesRamp);
        LoadInstancerForDef(railTiesSteep);

        LoadInstancerForDef(railPathStraightMetal);
        LoadInstancerForDef(railPathStraightMagic);
        LoadInstancerForDef(railPathStraightWooden);
        LoadInstancerForDef(railPathStraightPowered);

        LoadInstancerForDef(railPathCurvedMetal);
        LoadInstancerForDef(railPathCurvedWooden);
        LoadInstancerForDef(railPathCurvedMagic);
        LoadInstancerForDef(railPathCurvedPowered);

        LoadInstancerForDef(railPathRampMetal  );
        LoadInstancerForDef(railPathRampWooden );
        LoadInstancerForDef(railPathRampMagic  );
        LoadInstancerForDef(railPathRampPowered);

        LoadInstancerForDef(railPathSteepRampMetal);
        LoadInstancerForDef(railPathSteepRampWooden);
        LoadInstancerForDef(railPathSteepRampMagic);
        LoadInstancerForDef(railPathSteepRampPowered);

        conveyorBeltInstancerClothStraight = GetPathInstancer(conveyorBeltTopStraight, MaterialManager.Instance.beltClothMaterialInstance);
        conveyorBeltInstancerClothRamp = GetPathInstancer(conveyorBeltTopRamp, MaterialManager.Instance.beltClothMaterialInstance);
        conveyorBeltInstancerClothRampInv = GetPathInstancer(conveyorBeltTopRamp, MaterialManager.Instance.beltClothMaterialInstanceInverted);
        conveyorBeltInstancerClothSteep = GetPathInstancer(conveyorBeltTopSteep, MaterialManager.Instance.beltClothMaterialInstance);
        conveyorBeltInstancerClothSteepInv = GetPathInstancer(conveyorBeltTopSteep, MaterialManager.Instance.beltClothMaterialInstanceInverted);
        conveyorBeltInstancerMetalStraight = GetPathInstancer(conveyorBeltTopStraight, MaterialManager.Instance.beltMaterialInstance);
        conveyorBeltInstancerMetalRamp = GetPathInstancer(conveyorBeltTopRamp, MaterialManager.Instance.beltMaterialInstance);
        conveyorBeltInstancerMetalRampInv = GetPathInstancer(conveyorBeltTopRamp, MaterialManager.Instance.beltMaterialInstanceInverted);
        conveyorBeltInstancerMetalSteep = GetPathInstancer(conveyorBeltTopSteep, MaterialManager.Instance.beltMaterialInstance);
        conveyorBeltInstancerMetalSteepInv = GetPathInstancer(conveyorBeltTopSteep, MaterialManager.Instance.beltMaterialInstanceInverted);
        conveyorBeltInstancerMagicStraight = GetPathInstancer(conveyorBeltTopStraight, MaterialManager.Instance.beltMagicMaterialInstance);
        conveyorBeltInstancerMagicRamp = GetPathInstancer(conveyorBeltTopRamp, MaterialManager.Instance.beltMagicMaterialInstance);
        conveyorBeltInstancerMagicRampInv = GetPathInstancer(conveyorBeltTopRamp, MaterialManager.Instance.beltMagicMaterialInstanceInverted);
        conveyorBeltInstancerMagicSteep = GetPathInstancer(conveyorBeltTopSteep, MaterialManager.Instance.beltMagicMaterialInstance);
        conveyorBeltInstancerMagicSteepInv = GetPathInstancer(conveyorBeltTopSteep, MaterialManager.Instance.beltMagicMaterialInstanceInverted);
        railPoweredStraight = GetPathInstancer(railPowerMeshStraight, MaterialManager.Instance.poweredRailChainMaterialInstance);
        railPoweredRamp = GetPathInstancer(railPowerMeshRamp, MaterialManager.Instance.poweredRailChainMaterialInstance);
        railPoweredSteep = GetPathInstancer(railPowerMeshSteep, MaterialManager.Instance.poweredRailChainMaterialInstance);
        railPoweredCorner = GetPathInstancer(railPowerMeshCorner, MaterialManager.Instance.poweredRailChainMaterialInstance);
        railPoweredStraightMoving = GetPathInstancer(railPowerMeshStraight, MaterialManager.Instance.poweredRailChainMaterialInstanceMoving);
        railPoweredRampMoving = GetPathInstancer(railPowerMeshRamp, MaterialManager.Instance.poweredRailChainMaterialInstanceMoving);
        railPoweredSteepMoving = GetPathInstancer(railPowerMeshSteep, MaterialManager.Instance.poweredRailChainMaterialInstanceMoving);
        railPoweredCornerMoving = GetPathInstancer(railPowerMeshCorner, MaterialManager.Instance.poweredRailChainMaterialInstanceMoving);

        pipeInstancerCenterSteam = GetPipeCenterInstancer(StructureOverlayLayer.Steam, false);
        pipeInstancerCenterSteamOverlay = GetPipeCenterInstancer(StructureOverlayLayer.Steam, true);

        pipeInstancerCenterMana = GetPipeCenterInstancer(StructureOverlayLayer.Mana, false);
        pipeInstancerCenterManaOverlay = GetPipeCenterInstancer(StructureOverlayLayer.Mana, true);
        
        pipeInstancerCenterWater = GetPipeCenterInstancer(StructureOverlayLayer.Water, false);
        pipeInstancerCenterWaterOverlay = GetPipeCenterInstancer(StructureOverlayLayer.Water, true);

        pipeInstancerCenterOmni = GetPipeCenterInstancer(StructureOverlayLayer.Omni, false);
        pipeInstancerCenterOmniOverlay = GetPipeCenterInstancer(StructureOverlayLayer.Omni, true);

        pipeInstancerPathSteam = GetPipePathInstancer(StructureOverlayLayer.Steam, pipePathHorizontal, false);
        pipeInstancerPathSteamOverlay = GetPipePathInstancer(StructureOverlayLayer.Steam, pipePathHorizontal, true);
        pipeInstancerPathSteamVertical = GetPipePathInstancer(StructureOverlayLayer.Steam, pipePathVertical, false);

        pipeInstancerPathMana = GetPipePathInstancer(StructureOverlayLayer.Mana, pipePathHorizontal, false);
        pipeInstancerPathManaOverlay = GetPipePathInstancer(StructureOverlayLayer.Mana, pipePathHorizontal, true);
        pipeInstancerPathManaVertical = GetPipePathInstancer(StructureOverlayLayer.Mana, pipePathVertical, false);

        pipeInstancerPathWater = GetPipePathInstancer(StructureOverlayLayer.Water, pipePathHorizontal, false);
        pipeInstancerPathWaterOverlay = GetPipePathInstancer(StructureOverlayLayer.Water, pipePathHorizontal, true);
        pipeInstancerPathWaterVertical = GetPipePathInstancer(StructureOverlayLayer.Water, pipePathVertical, false);

        pipeInstancerPathOmni = GetPipePathInstancer(StructureOverlayLayer.Omni, pipePathHorizontal, false);
        pipeInstancerPathOmniOverlay = GetPipePathInstancer(StructureOverlayLayer.Omni, pipePathHorizontal, true);
        pipeInstancerPathOmniVertical = GetPipePathInstancer(StructureOverlayLayer.Omni, pipePathVertical, false);

        // A key combines structure type, path shape and an optional third value. Each rail key
        // lists the track mesh plus the tie mesh, powered rails add a chain, chutes have one mesh,
        // and belts have a base and a top. The tie and belt base instancers appear under several
        // keys, so loops over the values reach them once per key that lists them.
        cachedMeshInstancers = new Dictionary<StructureCacheKey, List<MeshInstancer>>();
        
        // structure types which deal with pathing; match up both tie and the appropriate metal track
        cachedMeshInstancers[new StructureCacheKey(StructureType.Rail, AutoPathType.Straight)] = new List<MeshInstancer>{railPathStraightMetal.instancer, railTiesStraight.instancer};
        cachedMeshInstancers[new StructureCacheKey(StructureType.Rail, AutoPathType.Ramp)] = new List<MeshInstancer>{railPathRampMetal.instancer, railTiesRamp.instancer};
        cachedMeshInstancers[new StructureCacheKey(StructureType.Rail, AutoPathType.SteepRamp)] = new List<MeshInstancer>{railPathSteepRampMetal.instancer, railTiesSteep.instancer};
        cachedMeshInstancers[new StructureCacheKey(StructureType.Rail, AutoPathType.Corner)] = new List<MeshInstancer>{railPathCurvedMetal.instancer, railTiesCorner.instancer};

        cachedMeshInstancers[new StructureCacheKey(StructureType.RailWooden, AutoPathType.Straight)] = new List<MeshInstancer>{railPathStraightWooden.instancer, railTiesStraight.instancer};
        cachedMeshInstancers[new StructureCacheKey(StructureType.RailWooden, AutoPathType.Ramp)] = new List<MeshInstancer>{railPathRampWooden.instancer, railTiesRamp.instancer};
        cachedMeshInstancers[new StructureCacheKey(StructureType.RailWooden, AutoPathType.SteepRamp)] = new List<MeshInstancer>{railPathSteepRampWooden.instancer, railTiesSteep.instancer};
        cachedMeshInstancers[new StructureCacheKey(StructureType.RailWooden, AutoPathType.Corner)] = new List<MeshInstancer>{railPathCurvedWooden.instancer, railTiesCorner.instancer};

        cachedMeshInstancers[new StructureCacheKey(StructureType.RailMagic, AutoPathType.Straight)] = new List<MeshInstancer>{railPathStraightMagic.instancer, railTiesStraight.instancer};
        cachedMeshInstancers[new StructureCacheKey(StructureType.RailMagic, AutoPathType.Ramp)] = new List<MeshInstancer>{railPathRampMagic.instancer, railTiesRamp.instancer};
        cachedMeshInstancers[new StructureCacheKey(StructureType.RailMagic, AutoPathType.SteepRamp)] = new List<MeshInstancer>{railPathSteepRampMagic.instancer, railTiesSteep.instancer};
        cachedMeshInstancers[new StructureCacheKey(StructureType.RailMagic, AutoPathType.Corner)] = new List<MeshInstancer>{railPathCurvedMagic.instancer, railTiesCorner.instancer};

        cachedMeshInstancers[new StructureCacheKey(StructureType.RailPowered, AutoPathType.Straight)] = new List<MeshInstancer>{railPathStraightPowered.instancer, railTiesStraight.instancer, railPoweredStraight};
        cachedMeshInstancers[new StructureCacheKey(StructureType.RailPowered, AutoPathType.Ramp)] = new List<MeshInstancer>{railPathRampPowered.instancer, railTiesRamp.instancer, railPoweredRamp};
        cachedMeshInstancers[new StructureCacheKey(StructureType.RailPowered, AutoPathType.SteepRamp)] = new List<MeshInstancer>{railPathSteepRampPowered.instancer, railTiesSteep.instancer, railPoweredSteep};
        cachedMeshInstancers[new StructureCacheKey(StructureType.RailPowered, AutoPathType.Corner)] = new List<MeshInstancer>{railPathCurvedPowered.instancer, railTiesCorner.instancer, railPoweredCorner};

        // With a third argument of 1, the powered rail lists swap the chain for its
        // Moving-material instancer; track and ties stay the same.
        cachedMeshInstancers[new StructureCacheKey(StructureType.RailPowered, AutoPathType.Straight, 1)] = new List<MeshInstancer>{railPathStraightPowered.instancer, railTiesStraight.instancer, railPoweredStraightMoving};
        cachedMeshInstancers[new StructureCacheKey(StructureType.RailPowered, AutoPathType.Ramp, 1)] = new List<MeshInstancer>{railPathRampPowered.instancer, railTiesRamp.instancer, railPoweredRampMoving};
        cachedMeshInstancers[new StructureCacheKey(StructureType.RailPowered, AutoPathType.SteepRamp, 1)] = new List<MeshInstancer>{railPathSteepRampPowered.instancer, railTiesSteep.instancer, railPoweredSteepMoving};
        cachedMeshInstancers[new StructureCacheKey(StructureType.RailPowered, AutoPathType.Corner, 1)] = new List<MeshInstancer>{railPathCurvedPowered.instancer, railTiesCorner.instancer, railPoweredCornerMoving};


        cachedMeshInstancers[new StructureCacheKey(StructureType.Chute, AutoPathType.Straight)] = new List<MeshInstancer>{chuteStraight.instancer};
        cachedMeshInstancers[new StructureCacheKey(StructureType.Chute, AutoPathType.Ramp)] = new List<MeshInstancer>{chuteRamp.instancer};
        cachedMeshInstancers[new StructureCacheKey(StructureType.Chute, AutoPathType.SteepRamp)] = new List<MeshInstancer>{chuteSteep.instancer};
        cachedMeshInstancers[new StructureCacheKey(StructureType.Chute, AutoPathType.Corner)] = new List<MeshInstancer>{chuteCorner.instancer};

        // Belt straights have no variant-1 key, while ramps and steep ramps do, with the top using
        // the inverted material. Belts have no Corner key, so a corner lookup through
        // MeshInstancersForCacheKey returns null.
        cachedMeshInstancers[new StructureCacheKey(StructureType.ConveyorBeltCloth, AutoPathType.Straight)] = new List<MeshInstancer> { conveyorBeltBaseStraight.instancer, conveyorBeltInstancerClothStraight };
        cachedMeshInstancers[new StructureCacheKey(StructureType.ConveyorBeltCloth, AutoPathType.Ramp)] = new List<MeshInstancer> { conveyorBeltBaseRamp.instancer, conveyorBeltInstancerClothRamp };
        cachedMeshInstancers[new StructureCacheKey(StructureType.ConveyorBeltCloth, AutoPathType.Ramp, 1)] = new List<MeshInstancer> { conveyorBeltBaseRamp.instancer, conveyorBeltInstancerClothRampInv };
        cachedMeshInstancers[new StructureCacheKey(StructureType.ConveyorBeltCloth, AutoPathType.SteepRamp)] = new List<MeshInstancer> { conveyorBeltBaseSteep.instancer, conveyorBeltInstancerClothSteep };
        cachedMeshInstancers[new StructureCacheKey(StructureType.ConveyorBeltCloth, AutoPathType.SteepRamp, 1)] = new List<MeshInstancer> { conveyorBeltBaseSteep.instancer, conveyorBeltInstancerClothSteepInv };

        cachedMeshInstancers[new StructureCacheKey(StructureType.ConveyorBelt, AutoPathType.Straight)] = new List<MeshInstancer> { conveyorBeltBaseStraight.instancer, conveyorBeltInstancerMetalStraight };
        cachedMeshInstancers[new StructureCacheKey(StructureType.ConveyorBelt, AutoPathType.Ramp)] = new List<MeshInstancer> { conveyorBeltBaseRamp.instancer, conveyorBeltInstancerMetalRamp };
        cachedMeshInstancers[new StructureCacheKey(StructureType.ConveyorBelt, AutoPathType.Ramp, 1)] = new List<MeshInstancer> { conveyorBeltBaseRamp.instancer, conveyorBeltInstancerMetalRampInv };
        cachedMeshInstancers[new StructureCacheKey(StructureType.ConveyorBelt, AutoPathType.SteepRamp)] = new List<MeshInstancer> { conveyorBeltBaseSteep.instancer, conveyorBeltInstancerMetalSteep };
        cachedMeshInstancers[new StructureCacheKey(StructureType.ConveyorBelt, AutoPathType.SteepRamp, 1)] = new List<MeshInstancer> { conveyorBeltBaseSteep.instancer, conveyorBeltInstancerMetalSteepInv };

        cachedMeshInstancers[new StructureCacheKey(StructureType.ConveyorBeltMagic, AutoPathType.Straight)] = new List<MeshInstancer> { conveyorBeltBaseStraight.instancer, conveyorBeltInstancerMagicStraight };
        cachedMeshInstancers[new StructureCacheKey(StructureType.ConveyorBeltMagic, AutoPathType.Ramp)] = new List<MeshInstancer> { conveyorBeltBaseRamp.instancer, conveyorBeltInstancerMagicRamp };
        cachedMeshInstancers[new StructureCacheKey(StructureType.ConveyorBeltMagic, AutoPathType.Ramp, 1)] = new List<MeshInstancer> { conveyorBeltBaseRamp.instancer, conveyorBeltInstancerMagicRampInv };
        cachedMeshInstancers[new StructureCacheKey(StructureType.ConveyorBeltMagic, AutoPathType.SteepRamp)] = new List<MeshInstancer> { conveyorBeltBaseSteep.instancer, conveyorBeltInstancerMagicSteep };
        cachedMeshInstancers[new StructureCacheKey(StructureType.ConveyorBeltMagic, AutoPathType.SteepRamp, 1)] = new List<MeshInstancer> { conveyorBeltBaseSteep.instancer, conveyorBeltInstancerMagicSteepInv };

        // Farm tiles use a key with the structure type only, and its list holds all four tile
        // looks; which one receives a given tile is decided by the code that reads this list.
        cachedMeshInstancers[new StructureCacheKey(StructureType.FarmTile)] = new List<MeshInstancer>{farmTileDirtDry.instancer, farmTileDirtWet.instancer, farmTileFurrowsFertilized.instancer,  farmTileFurrowsRegular.instancer};

        // Registering the same item twice (Stone, Wood, each gem) appends a second variant to that
        // item's list rather than replacing the first. Variants keep registration order, which the
        // white-noise pick in RandomInstancerForItemSource indexes into.
        AddInstancerForDef(ItemType.Coal, coal);
        AddInstancerForDef(ItemType.Grain, grain);
        AddInstancerForDef(ItemType.Carrot, carrot);
        AddInstancerForDef(ItemType.Potato, potato);
        AddInstancerForDef(ItemType.IronOre, ironOre);
        AddInstancerForDef(ItemType.Mana, mana);
        AddInstancerForDef(ItemType.Stone, stone);
        AddInstancerForDef(ItemType.Stone, stone1);
        AddInstancerForDef(ItemType.Sugar, sugar);
        AddInstancerForDef(ItemType.Wood, tree);
        AddInstancerForDef(ItemType.Wood, tree1);

        AddInstancerForDef(ItemType.GemRed, fireStone);
        AddInstancerForDef(ItemType.GemYellow, airStone);
        AddInstancerForDef(ItemType.GemPurple, earthStone);
        AddInstancerForDef(ItemType.GemAqua, waterStone);

        AddInstancerForDef(ItemType.GemRed, fireStone1);
        AddInstancerForDef(ItemType.GemYellow, airStone1);
        AddInstancerForDef(ItemType.GemPurple, earthStone1);
        AddInstancerForDef(ItemType.GemAqua, waterStone1);

        // Items with a detail mesh get a matching entry in resourceDetailInstancers, and Render
        // draws both lists for each of these items.
        AddInstancerForDef(ItemType.Apple, appleTree);
        AddDetailInstancerForDef(ItemType.Apple, appleTreeDetail);
        AddInstancerForDef(ItemType.Berries, berryBush);
        AddDetailInstancerForDef(ItemType.Berries, berryBushDetail);
        AddInstancerForDef(ItemType.Cotton, cotton);
        AddDetailInstancerForDef(ItemType.Cotton, cottonDetail);
        AddInstancerForDef(ItemType.GoldOre, goldOre);
        AddDetailInstancerForDef(ItemType.GoldOre, goldOreDetail);
        AddInstancerForDef(ItemType.Herb, herb);
        AddDetailInstancerForDef(ItemType.Herb, herbDetail);
        AddInstancerForDef(ItemType.Pear, pearTree);
        AddDetailInstancerForDef(ItemType.Pear, pearTreeDetail);
        AddInstancerForDef(ItemType.CactusFruit, pricklyPearCactus);
        AddDetailInstancerForDef(ItemType.CactusFruit, cactusFruit);
        AddInstancerForDef(ItemType.DragonFruit, dragonFruitTree);
        AddDetailInstancerForDef(ItemType.DragonFruit, dragonFruitDetail);
        AddInstancerForDef(ItemType.Tomato, tomato);
        AddDetailInstancerForDef(ItemType.Tomato, tomatoFruitDetail);

        // ********* SPECIAL RENDERERS *********

        // Scaffolds and stuff
        foreach (SupportStructureMaterial material in System.Enum.GetValues(typeof(SupportStructureMaterial)))
        {
            // Builds one prefab instancer per support material and model pair that maps to a real
            // structure type. Fence and Wall models, and pairs that yield None, are skipped.
            foreach (SupportStructureModel model in System.Enum.GetValues(typeof(SupportStructureModel)))
            {
                if (model == SupportStructureModel.Fence || model == SupportStructureModel.Wall)
                    continue;

                StructureType structure = Structure.SupportStructure(material, model);
                if(structure == StructureType.None)
                    continue;

                GenerateInstancerFromPrefab(structure);
            }
        }

        // Decorative and planter structures also get a single prefab instancer each, under a key
        // with no path shape.
        GenerateInstancerFromPrefab(StructureType.WoodBench);
        GenerateInstancerFromPrefab(StructureType.StoneBench);
        GenerateInstancerFromPrefab(StructureType.PottedPlant);
        GenerateInstancerFromPrefab(StructureType.FlowerPlanterRect);
        GenerateInstancerFromPrefab(StructureType.SignPost);
        GenerateInstancerFromPrefab(StructureType.OmniPlanter);
        GenerateInstancerFromPrefab(StructureType.TreePlanter);

        FinalizeMeshInstancedList();
    }

    /// <summary>
    /// Records every structure type that has at least one cache key. That covers the path
    /// structures, farm tiles and each prefab structure whose instancer was built. Since it is a
    /// HashSet, a type with several keys appears once.
    /// </summary>
    private void FinalizeMeshInstancedList()
    {
        foreach (var cacheKey in cachedMeshInstancers.Keys)
        {
            StructureType t = cacheKey.structureType;
            meshInstancedStructures.Add(t);
        }
    }

    /// <summary>
    /// Builds a new wind material from the def's texture, copies metallic, smoothness and wind
    /// strength into it, and appends a detail instancer for the item. The current wind multiplier
    /// is applied at once, so instancers made after a preference change start in step; later
    /// changes arrive through SetWindMultiplier.
    /// </summary>
    void AddDetailInstancerForDef(ItemType itemType, ScriptableMeshDef meshDef)
    {
        Material instancedMaterial = DynamicInstancedMaterial(
            meshDef.texture, InstanceRotationMethod.SpecifiedWind);
        instancedMaterial.name = "Resource " + itemType + " - detail - wind";
        float wind = meshDef.wind;
        instancedMaterial.SetFloat("_Metallic", meshDef.metallic);
        instancedMaterial.SetFloat("_Glossiness", meshDef.smoothness);
        instancedMaterial.SetFloat("_Wind", wind);
        MeshInstancer instancer = new MeshInstancer(
            meshDef.mesh,
             instancedMaterial,
             true
        );
        instancer.SetWindMultiplier(Preferences.windMultiplier);
        resourceDetailInstancers.Add(itemType, instancer);
    }

    /// <summary>
    /// Same steps as the detail version, except that the instancer goes into resourceInstancers and
    /// the material name says main.
    /// </summary>
    void AddInstancerForDef(ItemType itemType, ScriptableMeshDef meshDef)
    {
        Material instancedMaterial = DynamicInstancedMaterial(
            meshDef.texture, InstanceRotationMethod.SpecifiedWind);
        instancedMaterial.name = "Resource " + itemType + " - main - wind";
        float wind = meshDef.wind;
        instancedMaterial.SetFloat("_Metallic", meshDef.metallic);
        instancedMaterial.SetFloat("_Glossiness", meshDef.smoothness);
        instancedMaterial.SetFloat("_Wind", wind);
        MeshInstancer instancer = new MeshInstancer(
            meshDef.mesh, instancedMaterial, true
        ); 
        instancer.SetWindMultiplier(Preferences.windMultiplier);
        resourceInstancers.Add(itemType, instancer);
    }

    /// <summary>
    /// Copies one float shader property, addressed by property ID, from one material to another.
    /// </summary>
    void CopyProperty(Material from, Material to, int propertyInt)
    {
        float f = from.GetFloat(propertyInt);
        to.SetFloat(propertyInt, f);
    }

    /// <summary>
    /// Returns without touching def when def is null. The material is chosen in this order: an
    /// override is used as given; otherwise a source material in a render queue above 2000 (Unity's
    /// Geometry queue) gets a transparent instanced material, and any other gets a directional one.
    /// Colour, emission colour when _EMISSION is on, metallic and glossiness are then copied onto
    /// it, which also writes onto an override.
    /// </summary>
    void LoadInstancerForDef(ScriptableRenderDef def, Material overrideMaterial = null)
    {
        if (def == null)
            return;

        Material instancedMaterial;

        if (null != overrideMaterial)
        {
            instancedMaterial = overrideMaterial;
        }
        else if (def.material.renderQueue > 2000)
        {
            instancedMaterial = DynamicInstancedMaterial((Texture2D)def.material.mainTexture, InstanceRotationMethod.Transparent);
            instancedMaterial.name = def.name + " - transparent";
        }
        else
        {
            instancedMaterial = DynamicInstancedMaterial((Texture2D)def.material.mainTexture, InstanceRotationMethod.Specified); 
            instancedMaterial.name = def.name + " - rotation";
        }

        instancedMaterial.SetColor(ShaderPropertyColor, def.material.GetColor(ShaderPropertyColor));

        if (def.material.IsKeywordEnabled("_EMISSION"))
        {
            instancedMaterial.SetColor(ShaderPropertyEmissionColor, def.material.GetColor(ShaderPropertyEmissionColor));
        }

        CopyProperty(def.material, instancedMaterial, ShaderPropertyMetallic);
        CopyProperty(def.material, instancedMaterial, ShaderPropertyGlossiness);

        MeshInstancer newInstancer = new MeshInstancer(def.mesh, instancedMaterial, true);
        def.instancer = newInstancer;
    }

    /// <summary>
    /// Clones a MaterialManager prefab material chosen by rotation method. SpecifiedWind, Specified
    /// and Transparent each have their own prefab, and None or any other value falls to the plain
    /// instanced prefab. The texture is set on the clone, and the clone is recorded in
    /// dynamicInstancedMaterials.
    /// </summary>
    Material DynamicInstancedMaterial(Texture2D meshTexture, InstanceRotationMethod rotationMethod)
    {
        Material basicInstancingMaterial;

        if (rotationMethod == InstanceRotationMethod.SpecifiedWind)
        {
            basicInstancingMaterial = new Material(MaterialManager.Instance.instancedResourceMaterialPrefab);
        }
        else if(rotationMethod == InstanceRotationMethod.Specified)
        {
            basicInstancingMaterial = new Material(MaterialManager.Instance.instancedDirectionalMaterialPrefab);
        } else if (rotationMethod == InstanceRotationMethod.Transparent)
        {
            basicInstancingMaterial = new Material(MaterialManager.Instance.instancedTransparentMaterialPrefab);
        }
        else
        {
            basicInstancingMaterial = new Material(MaterialManager.Instance.instancedMaterialPrefab);
        }

        basicInstancingMaterial.mainTexture = meshTexture;

        dynamicInstancedMaterials.Add(basicInstancingMaterial);
        return basicInstancingMaterial;
    }

    /// <summary>
    /// Same block packing as DirectRenderIndex: a structure value of 7 with a path type value of 2
    /// gives 7 + 2 * 10000 = 20007.
    /// </summary>
    public int KeyForStructurePath(StructureType t, AutoPathType pathType)
    {
        return (int)t + (int)pathType * 10000;
    }

    /// <summary>
    /// Uses the first MeshRenderer and first MeshFilter in the default prefab's hierarchy. These
    /// are looked up separately, so they need not sit on the same child. Direction-agnostic
    /// structures get the None material and false as the instancer's third argument; the rest get
    /// Specified and true. If either component is missing, no key is added, so
    /// FinalizeMeshInstancedList leaves the type out.
    /// </summary>
    void GenerateInstancerFromPrefab(StructureType structureType)
    {
        bool directional = !Structure.IsDirectionAgnostic(structureType);
        GameObject structurePrefab = Data.Instance.defaultStructureDefs[structureType].prefab;
        MeshRenderer renderer = structurePrefab.GetComponentInChildren<MeshRenderer>();
        MeshFilter mesh = structurePrefab.GetComponentInChildren<MeshFilter>();
        InstanceRotationMethod method = directional ? InstanceRotationMethod.Specified : InstanceRotationMethod.None;
        if (null != renderer && null != mesh)
        {
            Material instancedMaterial = DynamicInstancedMaterial((Texture2D)renderer.sharedMaterial.mainTexture, method);
            instancedMaterial.name = "Structure " + structureType + " - " + method;
            MeshInstancer instancer = new MeshInstancer(mesh.sharedMesh, instancedMaterial, directional);
            cachedMeshInstancers[new StructureCacheKey(structureType)] = new List<MeshInstancer> {instancer};
        } else {
            Debug.LogError("Instancer couldn't find mesh or material for " + structureType);
        }
    }

    // C# boilerplate
    public static RenderManager Instance { get { return _instance; } }

    /// <summary>
    /// Applies each toggle only when it differs from its stored twin, then renders. Render runs
    /// every frame whether or not any toggle changed.
    /// </summary>
    void Update()
    {
        // shadow state
        if (useTerrainShadows != _useTerrainShadows)
        {
            // Terrain shadow and resolution settings are passed to TerrainManager once per change.
            _useTerrainShadows = useTerrainShadows;

            TerrainManager.Instance.SetShadows(useTerrainShadows);
        }

        // HD state
        if(useTerrainHighRes != _useTerrainHighRes)
        {
            _useTerrainHighRes = useTerrainHighRes;

            TerrainManager.Instance.SetHighRes(useTerrainHighRes);
            
        }

        // terrain visibility
        if (hideTerrain != _hideTerrain)
        {
            // Enables or disables the terrain member of every loaded terrain entry; the terrain
            // GameObjects themselves stay active.
            _hideTerrain = hideTerrain;
            foreach (var item in TerrainManager.Instance.terrainDictionary)
            {
                item.Value.terrain.enabled = !hideTerrain;
            }
        }

        // Buildings
        if(hideBuildings != _hideBuildings)
        {
            // Buildings are hidden by deactivating their GameObjects, which also stops their
            // scripts' Update calls and their colliders while hidden.
            _hideBuildings = hideBuildings;
            foreach (var buildingSet in BuildingManager.Instance.buildings.dictionary)
            {
                foreach (Building building in buildingSet.Value)
                {
                    building.gameObject.SetActive(!hideBuildings);
                }
            }
        }

        // Resources
        if(hideResources != _hideResources)
        {
            // Only targets that are ItemSource instances are switched; other targets in the
            // dictionary are left alone.
            _hideResources = hideResources;
            foreach (var item in TargetManager.targetDictionary)
            {
                if(item.Value is ItemSource source)
                {
                    source.gameObject.SetActive(!hideResources);
                }

            }
        }

        // hideAgents switches every agent, then hideWorkers and hideWagons switch only their own
        // agent type. When several change in the same frame, the later block decides for workers
        // and wagons.
        if(hideAgents != _hideAgents)
        {
            _hideAgents = hideAgents;
            foreach (ItemAgent agent in AgentManager.Instance.agents)
            {
                agent.gameObject.SetActive(!hideAgents);
            }
        }

        if(hideWorkers != _hideWorkers)
        {
            _hideWorkers = hideWorkers;
            foreach (ItemAgent agent in AgentManager.Instance.agents)
            {
                if(agent.type == ItemType.Worker)
                    agent.gameObject.SetActive(!hideWorkers);
            }
        }

        if(hideWagons != _hideWagons)
        {
            _hideWagons = hideWagons;
            foreach (ItemAgent agent in AgentManager.Instance.agents)
            {
                if(agent.type == ItemType.Wagon)
                    agent.gameObject.SetActive(!hideWagons);
            }
        }

        if(hideFish != _hideFish)
        {
            // Fish, minerals and mana go through SetResourceEnabled, which scans every target once
            // per item type. The mineral block therefore walks the whole target dictionary four
            // times and the mana block five times.
            _hideFish = hideFish;
            SetResourceEnabled(ItemType.Fish, !hideFish);
        }

        if(hideTrees != _hideTrees)
        {
            // Trees are not hidden here; Render reads hideTrees each frame and skips the Wood
            // instancers instead.
            _hideTrees = hideTrees;
        }

        if(hideMinerals != _hideMinerals)
        {
            _hideMinerals = hideMinerals;
            SetResourceEnabled(ItemType.Stone, !hideMinerals);
            SetResourceEnabled(ItemType.Coal, !hideMinerals);
            SetResourceEnabled(ItemType.IronOre, !hideMinerals);
            SetResourceEnabled(ItemType.Gold, !hideMinerals);
        }

        if(hideMana != _hideMana)
        {
            _hideMana = hideMana;
            SetResourceEnabled(ItemType.Mana, !hideMana);
            SetResourceEnabled(ItemType.GemRed, !hideMana);
            SetResourceEnabled(ItemType.GemYellow, !hideMana);
            SetResourceEnabled(ItemType.GemBlue, !hideMana);
            SetResourceEnabled(ItemType.GemPurple, !hideMana);
        }


        // Structures
        if (hideStructures != _hideStructures)
        {
            // backup use this for showing tons of conveyor belts at once
            _hideStructures = hideStructures;
            // Deactivates every structure of every type. The per-type toggles below act on the
            // same GameObjects, so a later block in the same frame can re-show what this one hid.
            foreach (var structureSet in BuildingManager.Instance.structures.dictionary)
            {
                foreach (Structure structure in structureSet.Value)
                {
                    structure.gameObject.SetActive(!hideStructures);
                }
            }
        }

        // Individual structures
        if (hideOmniPlanters != _hideOmniPlanters)
        {
            // Looks up the planter set directly by type instead of scanning every structure as
            // SetEnabled does; a missing entry means there is nothing to switch.
            _hideOmniPlanters = hideOmniPlanters;
            if(BuildingManager.Instance.structures.dictionary.TryGetValue(StructureType.OmniPlanter, out var omniPlanters))
            {
                foreach (Structure structure in omniPlanters)
                {
                    structure.gameObject.SetActive(!hideOmniPlanters);
                }
            }
        }
        if (hideScaffolds != _hideScaffolds)
        {
            _hideScaffolds = hideScaffolds;
            // SetEnabled matches exact structure types, so every variant that should follow a
            // toggle must be listed by name here.
            SetEnabled(StructureType.SupportHalf, !hideScaffolds);
            SetEnabled(StructureType.HalfSupportRamp, !hideScaffolds);
        }
        if (hideStairs != _hideStairs)
        {
            _hideStairs = hideStairs;
            SetEnabled(StructureType.HalfStairs, !hideStairs);
        }
        if (hideRails != _hideRails)
        {
            _hideRails = hideRails;
            SetEnabled(StructureType.RailWooden, !hideRails);
            SetEnabled(StructureType.Rail, !hideRails);
            SetEnabled(StructureType.RailPowered, !hideRails);
            SetEnabled(StructureType.RailMagic, !hideRails);
        }
        if (hideBridges != _hideBridges)
        {
            _hideBridges = hideBridges;
            SetEnabled(StructureType.StoneBridge, !hideBridges);
            SetEnabled(StructureType.WoodBridge, !hideBridges);
            SetEnabled(StructureType.LogBridge, !hideBridges);
            SetEnabled(StructureType.StoneArch, !hideBridges);
            SetEnabled(StructureType.SupportWalkable, !hideBridges);
        }
        if (hideBelts != _hideBelts)
        {
            _hideBelts = hideBelts;
            SetEnabled(StructureType.ConveyorBeltWooden, !hideBelts);
            SetEnabled(StructureType.ConveyorBeltCloth, !hideBelts);
            SetEnabled(StructureType.ConveyorBelt, !hideBelts);
            SetEnabled(StructureType.ConveyorBeltMagic, !hideBelts);
        }
        if (hideChutes != _hideChutes)
        {
            _hideChutes = hideChutes;
            SetEnabled(StructureType.Chute, !hideChutes);
        }
        if (hideRoads != _hideRoads)
        {
            _hideRoads = hideRoads;
            SetEnabled(StructureType.FootPath, !hideRoads);
            SetEnabled(StructureType.Road, !hideRoads);
        }

        if (hidePlanters != _hidePlanters)
        {
            _hidePlanters = hidePlanters;
            SetEnabled(StructureType.FarmTile, !hidePlanters);
            SetEnabled(StructureType.TreePlanter, !hidePlanters);
            SetEnabled(StructureType.MineShaft, !hidePlanters);
            
        }

        if(hideManaPipes != _hideManaPipes)
        {
            _hideManaPipes = hideManaPipes;

            SetEnabled(StructureType.ManaPipe, !hideManaPipes);
            SetEnabled(StructureType.ManaConsumer, !hideManaPipes);
        }

        if(hideManaPipeItems != _hideManaPipeItems)
        {
            _hideManaPipeItems = hideManaPipeItems;
            // Only pooled pipe item objects that are active in the hierarchy are switched.
            foreach (var renderer in AgentManager.Instance.pipeItemComponentPool.inUseObjects.Values)
            {
                if (renderer.gameObject.activeInHierarchy)
                {
                    renderer.gameObject.SetActive(!hideManaPipeItems);
                }
            }
        }

        if (hideStone != _hideStone)
        {
            _hideStone = hideStone;
            SetEnabled(StructureType.StoneWall, !hideStone);
        }

        if(useResourceLOD != _useResourceLOD)
        {
            // this is still pretty costly, consider moving 3d prefabs out of the way when we do this
            _useResourceLOD = useResourceLOD;
            // When a source already has an LODGroup, the toggle just enables or disables it.
            // Without one, turning LOD on adds a group whose single level holds all child
            // renderers, shown down to 2% of screen height, below which Unity culls them. Turning
            // it off leaves sources without a group untouched.
            foreach (var resource in TargetManager.targetDictionary)
            {
                if(resource.Value is ItemSource source)
                {
                    LODGroup lodGroup = source.gameObject.GetComponent<LODGroup>();
                    if(null != lodGroup)
                    {
                        lodGroup.enabled = useResourceLOD;
                    } else
                    {
                        if (useResourceLOD)
                        {
                            lodGroup = source.gameObject.AddComponent<LODGroup>() as LODGroup;
                            Renderer[] lodRenderers = source.gameObject.GetComponentsInChildren<Renderer>();
                            lodGroup.SetLODs(new[] {
                                new LOD(0.02f, lodRenderers)
                            });
                            // Bounds are recalculated so the new group covers the renderers
                            // collected from the source's children.
                            lodGroup.RecalculateBounds();
                        }
                    }
                }
            }
        }

        if(hideLogistic != _hideLogistic)
        {
            _hideLogistic = hideLogistic;

            // Matches by runtime class rather than by structure type, so any subclass of the three
            // listed classes is switched too.
            foreach (var buildingSet in BuildingManager.Instance.structures.dictionary)
            {
                foreach (Structure structure in buildingSet.Value)
                {
                    // just some examples; anything that's got a direct connection
                    if (structure is PathLogicStructure || structure is SensorStructure || structure is Grabber)
                    {
                        structure.gameObject.SetActive(!hideLogistic);
                    }
                }
            }
        }

        if(hideComputational != _hideComputational)
        {
            _hideComputational = hideComputational;

            // A structure counts as computational when its logicStructure reference is non-null. A
            // structure that is also logistic is switched by both blocks, and the later one wins
            // within a frame.
            foreach (var buildingSet in BuildingManager.Instance.structures.dictionary)
            {
                foreach (Structure structure in buildingSet.Value)
                {
                    // just some examples; anything that's part of a computational circuit
                    if (structure.logicStructure != null)
                    {
                        structure.gameObject.SetActive(!hideComputational);
                    }
                }
            }
        }

        // show all the physical items that are carried either on belts or upped from pathing logic
        if(hideConveyors != _hideConveyors)
        {
            _hideConveyors = hideConveyors;

            // Only pooled physical item objects that are active in the hierarchy are switched.
            foreach (var mover in AgentManager.Instance.physicalItemComponentPool.inUseObjects.Values)
            {
                if(mover.gameObject.activeInHierarchy)
                {
                    mover.gameObject.SetActive(!hideConveyors);
                }
            }
        }

        if(hideLampLights != _hideLampLights)
        {
            _hideLampLights = hideLampLights;

            // GetList's result is used only if it is a HashSet<Structure>; the pattern test is
            // also false for null. Only each lantern's attached light is toggled, and the lantern
            // objects stay as they are.
            if (BuildingManager.Instance.structures.GetList(StructureType.DecorativeLantern) is HashSet<Structure> structures)
            {
                foreach (var m in structures)
                {
                    if (m.entityComponent is LightComponent component)
                    {
                        component.attachedLight.enabled = !hideLampLights;
                    }
                }
            }
        }

        // hide all railcarts
        if(hideRailCarts != _hideRailCarts)
        {
            _hideRailCarts = hideRailCarts;

            // Every rail cart GameObject is switched, whatever its state.
            foreach (var cart in AgentManager.Instance.railCarts)
            {
                cart.gameObject.SetActive(!hideRailCarts); // same renderer as resources, should be good
            }
        }

        if(useMeshInstancing != _useMeshInstancing)
        {
            _useMeshInstancing = useMeshInstancing;

            //noop
        }
        Render();
    }

    /// <summary>
    /// Draw order: instanced resources, every cached structure instancer, prefab resource
    /// renderers, each overlay layer's item renderers, default-layer items, pipes per layer, then
    /// the cursor preview. Stale flags are cleared only at the end, after every DirectRenderLayer
    /// call has had its chance to refresh the layer alpha.
    /// </summary>
    public void Render()
    {

        // ********* RESOURCE RENDERING *********

        // -- Most resources are now rendered via direct rendering--

        DrawInstancedResource(ItemType.GemYellow);
        // Every item type given instancers in Init needs its own call here; a type registered
        // there but missing from this list is never drawn. A type without instancers draws
        // nothing, because the lookup yields no list.
        DrawInstancedResource(ItemType.Apple);
        DrawInstancedResourceDetail(ItemType.Apple);
        DrawInstancedResource(ItemType.Berries);
        DrawInstancedResourceDetail(ItemType.Berries);
        DrawInstancedResource(ItemType.Coal);
        DrawInstancedResource(ItemType.Cotton);
        DrawInstancedResource(ItemType.Carrot);
        DrawInstancedResource(ItemType.Potato);
        DrawInstancedResourceDetail(ItemType.Cotton);
        DrawInstancedResource(ItemType.GemPurple);
        DrawInstancedResource(ItemType.GemRed);
        DrawInstancedResource(ItemType.GoldOre);
        DrawInstancedResourceDetail(ItemType.GoldOre);
        // hideGrain, hideMana, hideStone and hideTrees are read live here, so they take effect on
        // the frame they change.
        if (!hideGrain)
        {
            DrawInstancedResource(ItemType.Grain);
        }
        DrawInstancedResource(ItemType.Herb);
        DrawInstancedResourceDetail(ItemType.Herb);
        DrawInstancedResource(ItemType.IronOre);
        if (!hideMana)
        {
            DrawInstancedResource(ItemType.Mana);
        }
        DrawInstancedResource(ItemType.Pear);
        DrawInstancedResourceDetail(ItemType.Pear);
        DrawInstancedResource(ItemType.DragonFruit);
        DrawInstancedResourceDetail(ItemType.DragonFruit);
        if (!hideStone)
        {
            DrawInstancedResource(ItemType.Stone);
        }
        DrawInstancedResource(ItemType.Sugar);
        DrawInstancedResource(ItemType.Tomato);
        DrawInstancedResourceDetail(ItemType.Tomato);
        if (!hideTrees)
        {
            DrawInstancedResource(ItemType.Wood);
        }
        DrawInstancedResource(ItemType.GemAqua);
        DrawInstancedResource(ItemType.CactusFruit);
        DrawInstancedResourceDetail(ItemType.CactusFruit);

        // ********* STRUCTURE RENDERING *********



        //NOTE: This is not checking if the structure is completely directionally agnostic at the moment - some structures with instancing
        //do render rotated and some don't, so we need to maintain a list of those that do or don't.

        // note, this doesn't actually write out the whole set of things we need to cache; it's just all these values that don't have to change a lot.
        foreach (var meshList in cachedMeshInstancers.Values)
        {
            // Each instancer is drawn once per key that lists it, so the shared tie and belt base
            // instancers receive several Draw calls per frame.
            foreach (var instancer in meshList)
            {
                instancer.Draw();
            }

        }

        // Resource renderers are flushed without a layer check or a render data refresh, unlike
        // the layer renderers below.
        DirectRenderResources();
        Menu menu = Menu.Instance;
        DirectRenderLayer(menu.miningLayerState, miningLayerRenderers);
        // Faded underground items follow the mining layer's visibility and fade, the same state as
        // the mining renderers.
        DirectRenderLayer(menu.miningLayerState, fadedUndergroundItemRenderers);
        DirectRenderLayer(menu.waterLayerState, waterLayerRenderers);
        DirectRenderLayer(menu.steamLayerState, steamLayerRenderers);
        DirectRenderLayer(menu.omniLayerState, omniLayerRenderers);
        DirectRenderLayer(menu.manaLayerState, manaLayerRenderers);
        // Default-layer items, which also serve the Terrain layer, are drawn regardless of overlay
        // state.
        DirectRenderV3();
        
        // give batched items to a temporary render list in case we need to fill it out from different layers at the end of the render frame
        // note: this is being written to from structures rendered in the terrain layer - we could just use the omni layer instead if that ever gives us problems
        pipeInstancerCenterMana.Flush();
        // The plain pipe renderers are flushed every frame without refreshing render data. Only
        // the overlay centre and horizontal path renderers go through DirectRenderLayer, so only
        // they appear and fade with their layer. Vertical paths have no overlay renderer.
        pipeInstancerPathMana.Flush();
        pipeInstancerPathManaVertical.Flush();
        DirectRenderLayer(menu.manaLayerState, pipeInstancerCenterManaOverlay);
        DirectRenderLayer(menu.manaLayerState, pipeInstancerPathManaOverlay);

        pipeInstancerCenterSteam.Flush();
        pipeInstancerPathSteam.Flush();
        pipeInstancerPathSteamVertical.Flush();
        DirectRenderLayer(menu.steamLayerState, pipeInstancerCenterSteamOverlay);
        DirectRenderLayer(menu.steamLayerState, pipeInstancerPathSteamOverlay);
        
        pipeInstancerCenterWater.Flush();
        pipeInstancerPathWater.Flush();
        pipeInstancerPathWaterVertical.Flush();
        DirectRenderLayer(menu.waterLayerState, pipeInstancerCenterWaterOverlay);
        DirectRenderLayer(menu.waterLayerState, pipeInstancerPathWaterOverlay);

        pipeInstancerCenterOmni.Flush();
        pipeInstancerPathOmni.Flush();
        pipeInstancerPathOmniVertical.Flush();
        DirectRenderLayer(menu.omniLayerState, pipeInstancerCenterOmniOverlay);
        DirectRenderLayer(menu.omniLayerState, pipeInstancerPathOmniOverlay);

        // ********* OTHER RENDERS *********
        CursorPreview preview = CustomCursor.Instance.cursorPreview;
        // Each preview entry is drawn at once with its own material, mesh and matrix as submesh 0,
        // and only the first previewRenderCount entries of the buffer are read.
        if (preview.previewRenderCount > 0)
        {
            for (int i = 0; i < preview.previewRenderCount; i++)
            {
                var item = preview.previewRenderData[i];
                RenderParams rp = new RenderParams(item.material);
                Graphics.RenderMesh(ref rp, item.mesh, 0, item.transformMatrix);
            }
        }

        // reset layer stale states (since we don't do it anywhere else)
        menu.miningLayerState.isInstancedMaterialStale = false;
        // Because the flags are cleared here, a layer's new fade alpha is applied once per change,
        // by whichever DirectRenderLayer calls ran this frame. A layer hidden on that frame
        // returns early from those calls and skips the colour update.
        menu.omniLayerState.isInstancedMaterialStale = false;
        menu.steamLayerState.isInstancedMaterialStale = false;
        menu.manaLayerState.isInstancedMaterialStale = false;
        menu.waterLayerState.isInstancedMaterialStale = false;

    }

    /// <summary>
    /// Flushes every prefab-keyed resource renderer created by GetResourceRenderer.
    /// </summary>
    void DirectRenderResources()
    {
        foreach (DirectRenderer renderer in resourcesRenderers.Values)
        {
            renderer.Flush();
        }
    }

    /// <summary>
    /// Returns at once while the layer is hidden. When the layer is stale, the material alpha
    /// becomes the layer's plane animation times the renderer's baseline alpha, while rgb keep the
    /// baseline: a faded baseline of 0.6 at animation 0.5 gives 0.3. Every registered source then
    /// refreshes its render data before the flush.
    /// </summary>
    void DirectRenderLayer(OverlayLayerState layer, DirectRenderer render)
    {
        if (!layer.currentVisibilityState)
            return;

        if (layer.isInstancedMaterialStale)
        {
            float anim = layer.planeAnimation;
            render.renderParams.material.color = new Color(render.baselineColor.r, render.baselineColor.g, render.baselineColor.b, anim * render.baselineColor.a);
        }

        // refresh all renderer positions with stale refs
        // Untracked/Unguaranteed - the layers don't keep track of staleness, and we don't mark this dirty when we move meshes around, unless the scale changes
        for (int i = 0; i < render.instanceCount; i++)
        {
            // Positions are refreshed every frame because moves are not tracked; renderSources is
            // read only up to instanceCount.
            render.renderSources[i].UpdateRenderData();
        }

        render.Flush();
    }

    /// <summary>
    /// Same steps for every renderer in a layer's dictionary, with the visibility check done once
    /// up front for the whole layer.
    /// </summary>
    void DirectRenderLayer(OverlayLayerState layer, Dictionary<ItemType, DirectRenderer> renders)
    {
        if (!layer.currentVisibilityState)
            return;

        foreach (DirectRenderer render in renders.Values)
        {
            if (layer.isInstancedMaterialStale)
            {
                float anim = layer.planeAnimation;
                render.renderParams.material.color = new Color(render.baselineColor.r, render.baselineColor.g, render.baselineColor.b, anim * render.baselineColor.a);
            }

            // refresh all renderer positions with stale refs
            // Untracked/Unguaranteed - the layers don't keep track of staleness, and we don't mark this dirty when we move meshes around, unless the scale changes
            for (int i = 0; i < render.instanceCount; i++)
            {
                render.renderSources[i].UpdateRenderData();
            }

            render.Flush();
        }
    }

    /// <summary>
    /// Skips renderers that have no instances or are marked hidden. There is no layer gate, so
    /// default-layer items draw in every view.
    /// </summary>
    void DirectRenderV3()
    {
        foreach (DirectRenderer render in directRenderItems.Values)
        {
            if (render.instanceCount == 0 || render.isHidden)
                continue;

            for (int i = 0; i < render.instanceCount; i++)
            {
                render.renderSources[i].UpdateRenderData();
            }

            render.Flush();
        }
    }

    /// <summary>
    /// Pushes a new multiplier to every main and detail resource instancer. The null checks let it
    /// run before Awake has made the lists, in which case nothing happens. Instancers made later
    /// read Preferences.windMultiplier instead.
    /// </summary>
    public void SetWindMultiplier(float multiplier)
    {
        if(null != resourceInstancers)
        {
            foreach (var instancerList in resourceInstancers.dictionary)
            {
                foreach (var instancer in instancerList.Value)
                {
                    instancer.SetWindMultiplier(multiplier);
                }
            }
        }
        if(null != resourceDetailInstancers)
        {
            foreach (var instancerList in resourceDetailInstancers.dictionary)
            {
                foreach (var instancer in instancerList.Value)
                {
                    instancer.SetWindMultiplier(multiplier);
                }
            }
        }

    }

    /// <summary>
    /// Clears the contents of every instancer and renderer but keeps the objects and dictionary
    /// entries, so the next session reuses the same renderers. ResetDirectRenderers differs: it
    /// drops the entries instead.
    /// </summary>
    public void Reset()
    {
        foreach (var instancerList in resourceInstancers.dictionary)
        {
            foreach (var instancer in instancerList.Value)
            {
                instancer.Reset();
            }
        }

        foreach (var instancerList in resourceDetailInstancers.dictionary)
        {
            foreach (var instancer in instancerList.Value)
            {
                instancer.Reset();
            }
        }

        foreach (var instancerList in cachedMeshInstancers.Values)
        {
            foreach (var instancer in instancerList)
            {
                instancer.Reset();
            }
                
        }

        foreach (var pathRenderer in pathDirectRenderers)
        {
            pathRenderer.Reset();
        }

        foreach (var miningRenderer in miningLayerRenderers.Values)
        {
            miningRenderer.Reset();
        }

        foreach (var tempRenderObject in tempRenderObjects)
        {
            // some things need to be destroyed to get their structure/target/other data removed from the caches and make room for new ones when we switch colonies
            Destroy(tempRenderObject.gameObject);
        }
        // Unity defers Destroy to the end of the frame, so the set is not changed while it is
        // iterated; clearing it afterwards drops the references.
        tempRenderObjects.Clear();

        foreach (var kp in resourcesRenderers.Values)
        {
            kp.Reset();
        }

        // The layer resets go through SourceDictForLayer, where Terrain maps to directRenderItems.
        // The faded renderers live in their own dictionary and are reset separately below.
        ResetDirectRenders(StructureOverlayLayer.Mana);
        ResetDirectRenders(StructureOverlayLayer.Omni);
        ResetDirectRenders(StructureOverlayLayer.Steam);
        ResetDirectRenders(StructureOverlayLayer.Mining);
        ResetDirectRenders(StructureOverlayLayer.Water);
        ResetDirectRenders(StructureOverlayLayer.Terrain);

        foreach(var fadedItemRenderer in fadedUndergroundItemRenderers.Values)
        {
            fadedItemRenderer.Reset();
        }
    }

    /// <summary>
    /// Resets each renderer in the dictionary that SourceDictForLayer picks for the layer, keeping
    /// the entries in place.
    /// </summary>
    private void ResetDirectRenders(StructureOverlayLayer layer)
    {
        Dictionary<ItemType, DirectRenderer> renders = SourceDictForLayer(layer);
        foreach (var render in renders.Values)
        {
            render.Reset();
        }
    }

    /// <summary>
    /// Draws every variant instancer registered for the item; an item with no list draws nothing.
    /// </summary>
    void DrawInstancedResource(ItemType type)
    {
        List<MeshInstancer> instancers = resourceInstancers.GetList(type);
        if (null != instancers)
        {
            foreach (var instancer in instancers)
            {
                instancer.Draw();
            }
        }

    }

    void DrawInstancedResourceDetail(ItemType type)
    {
        List<MeshInstancer> instancers = resourceDetailInstancers.GetList(type);
        if (null != instancers)
        {
            foreach (MeshInstancer instancer in instancers)
            {
                instancer.Draw();
            }
        }
    }
    
    /// <summary>
    /// Walks every structure of every type and switches those whose type matches, so its cost grows
    /// with the total structure count, not with the count of the requested type.
    /// </summary>
    void SetEnabled(StructureType t, bool enable)
    {
        foreach (var structureSet in BuildingManager.Instance.structures.dictionary)
        {
            foreach (Structure structure in structureSet.Value)
            {
                if (structure.type == t)
                    structure.gameObject.SetActive(enable);
            }
        }
    }

    /// <summary>
    /// Matches ItemSource targets by their item field and switches their GameObjects; targets that
    /// are not sources are ignored.
    /// </summary>
    void SetResourceEnabled(ItemType t, bool enable)
    {
        foreach (var item in TargetManager.targetDictionary)
        {
            if(item.Value is ItemSource source)
            {
                if (source.item == t)
                    source.gameObject.SetActive(enable);
            }
        }
    }

    // free up the indirect renderer buffers when we exit the game scene or destroy the renderer
    void OnDisable()
    {

        // Disposes the main, detail and cached structure instancers; pipe and item direct
        // renderers are not disposed here. Shared instancers are reached once per key that lists
        // them.
        foreach (var instancerList in resourceInstancers.dictionary)
        {
            foreach (var instancer in instancerList.Value)
            {
                instancer.Dispose();
            }
        }

        foreach (var instancerList in resourceDetailInstancers.dictionary)
        {
            foreach (var instancer in instancerList.Value)
            {
                instancer.Dispose();
            }
        }

        foreach (var instancerList in cachedMeshInstancers.Values)
        {
            foreach (var instancer in instancerList)
            {
                instancer.Dispose();
            }
        }
    }

    /// <summary>
    /// Returns null for a source not yet grown, for an item without instancers, or for an empty
    /// list. A single variant is returned without computing noise. With several variants, the index
    /// is the white-noise value of the cell's x and z modulo the count: for Stone, registered as
    /// stone then stone1, a noise value of 7 gives 7 % 2 = 1, so stone1.
    /// </summary>
    public MeshInstancer RandomInstancerForItemSource(ItemType itemType, bool isGrown, GridPos p)
    {
        if (!isGrown)
            return null;

        List<MeshInstancer> list = resourceInstancers.GetList(itemType);

        if (null != list)
        {
            if (list.Count == 0)
                return null;
            if (list.Count == 1)
                return list[0];
            int index = GameUtility.GetWhiteNoise(p.x, p.z) % list.Count;
            return list[index];
        }
        return null;
    }

    /// <summary>
    /// Same per-cell pick as the main version, but from the detail lists and without the growth
    /// check.
    /// </summary>
    public MeshInstancer RandomDetailInstancerForItemSource(ItemType itemType, GridPos p)
    {
        var list = resourceDetailInstancers.GetList(itemType);
        if(null != list)
        {
            if (list.Count == 0)
                return null;
            if (list.Count == 1)
                return list[0];
            int index = GameUtility.GetWhiteNoise(p.x, p.z) % list.Count;
            return list[index];
        }
        return null;
    }

    /// <summary>
    /// Reads every instancer's instance count into locals so the values can be inspected in a
    /// debugger; no state changes.
    /// </summary>
    public void DebugPrintInstancerDetails()
    {
        foreach (var list in resourceInstancers.dictionary)
        {
            foreach(var obj in list.Value)
            {
                int n = obj.numInstances; // we just want to see them in the debugger for now
            }
        }
        foreach (var list in resourceDetailInstancers.dictionary)
        {
            foreach(var obj in list.Value)
            {
                int n = obj.numInstances; // same here
            }
        }
    }

    /// <summary>
    /// Re-runs ConfigureRenderer on every layer renderer that already exists for the item, plus the
    /// faded one with its faded flag. Layers with no renderer for the item are skipped, and none
    /// are created.
    /// </summary>
    public void ConfirmItemSprites(ItemType item)
    {
        ConfirmItemSprite(item, StructureOverlayLayer.Mana);
        ConfirmItemSprite(item, StructureOverlayLayer.Steam);
        ConfirmItemSprite(item, StructureOverlayLayer.Omni);
        ConfirmItemSprite(item, StructureOverlayLayer.Water);
        ConfirmItemSprite(item, StructureOverlayLayer.Mining);
        ConfirmItemSprite(item, StructureOverlayLayer.Terrain);
        if (fadedUndergroundItemRenderers.TryGetValue(item, out DirectRenderer dr))
        {
            ConfigureRenderer(dr, item, StructureOverlayLayer.Mining, true);
        }
    }

    /// <summary>
    /// Reconfigures the item's renderer on the layer's dictionary only if one already exists.
    /// </summary>
    public void ConfirmItemSprite(ItemType item, StructureOverlayLayer layer)
    {
        if (SourceDictForLayer(layer).TryGetValue(item, out DirectRenderer dr))
        {
            ConfigureRenderer(dr, item, layer);
        }
    }

    /// <summary>
    /// Chooses the look in order of precedence. The mining layer always uses the mining-layer
    /// sprite. Next, the piped steam and water items use the pipe sprites, and the omni layer uses
    /// the plain item icon. The remaining layers use a physical render def for the items listed in
    /// the switch and the item icon for everything else.
    /// </summary>
    void ConfigureRenderer(DirectRenderer dr, ItemType item, StructureOverlayLayer layer, bool isFaded = false)
    {
        Sprite sprite = null;
        ScriptableRenderDef rdef = null;
        if (layer == StructureOverlayLayer.Mining)
        {
            sprite = IconManager.SpriteForMiningLayer(item);
        } else if (item == ItemType.UtilityPipedSteam)
        {
            sprite = IconManager.Instance.steamPipeItem;
        } else if (item == ItemType.UtilityPipedWater)
        {
            sprite = IconManager.Instance.waterPipeItem;
        }
        else if (layer == StructureOverlayLayer.Omni)
        {
            sprite = IconManager.SpriteForItem(item);
        }
        else
        {
            switch (item)
            {
                case ItemType.Grain:
                    rdef = physicalGrain;
                    break;
                case ItemType.Stone:
                    rdef = physicalStone;
                    break;
                case ItemType.Coal:
                    rdef = physicalCoal;
                    break;
                case ItemType.IronOre:
                    rdef = physicalIronOre;
                    break;
                case ItemType.GoldOre:
                    rdef = physicalGold;
                    break;
                case ItemType.IronPlate:
                    sprite = IconManager.SpriteForItem(item);
                    break;
                case ItemType.GoldIngot:
                    sprite = IconManager.SpriteForItem(item);
                    break;
                case ItemType.StoneSlab:
                    rdef = physicalStoneBrick;
                    break;
                case ItemType.Plank:
                    rdef = physicalPlank;
                    break;
                case ItemType.Wood:
                    rdef = physicalWood;
                    break;
                case ItemType.GemRed:
                    rdef = physicalFireStone;
                    break;
                case ItemType.GemYellow:
                    rdef = physicalAirStone;
                    break;
                case ItemType.GemOrange:
                    sprite = IconManager.SpriteForItem(item);
                    break;
                case ItemType.GemGreen:
                    sprite = IconManager.SpriteForItem(item);
                    break;
                case ItemType.GemAqua:
                    rdef = physicalWaterStone;
                    break;
                case ItemType.GemBlue:
                    sprite = IconManager.SpriteForItem(item);
                    break;
                case ItemType.GemPurple:
                    rdef = physicalEarthStone;
                    break;
                default:
                    sprite = IconManager.SpriteForItem(item);
                    break;
            }
            
        }

        // A change token: the sprite's hash for a sprite look, or the fixed value 1 for any render
        // def. When the stored token is positive and equal, the renderer already has this look and
        // is left alone, so repeated confirms are cheap. A stored value of 0 or less never
        // matches, so a sprite whose hash is not positive is rebuilt on each call.
        int newSourceObject = 0;
        if (null != sprite)
        {
            newSourceObject = sprite.GetHashCode();
        }
        else if (null != rdef)
        {
            newSourceObject = 1;
        }
        else
        {
            // With neither a sprite nor a def, the error is logged and the renderer keeps its
            // previous mesh, material and token.
            Debug.LogError("Null sprite and renderDef on " + item + " layer " + layer);
            return;
        }

        if (dr.materialHashCode > 0 && dr.materialHashCode == newSourceObject)
        {
            return;
        }
        dr.materialHashCode = newSourceObject;

        // A render def replaces both mesh and material with the def's own. The baseline colour and
        // the faded tint are not set on this path.
        if (null != rdef)
        {
            dr.mesh = rdef.mesh;
            dr.renderParams = new RenderParams(rdef.material);
            return;
        }

        if(null == sprite)
        {
            Debug.LogError("Null sprite in configureRenderer");
            return;
        }

        // Maps the quad onto the sprite's rectangle within its texture by dividing by the texture
        // size: a 32 by 32 sprite at (64, 0) in a 256 by 256 texture gives offset (0.25, 0) and
        // scale (0.125, 0.125). A new material is made on every configure that gets this far.
        Texture2D t = sprite.texture;
        int tw = t.width;
        int th = t.height;
        Material m = new Material(MaterialManager.Instance.instancedSpriteMaterialPrefab) {
            enableInstancing = true,
            mainTexture = sprite.texture,
            mainTextureOffset = new Vector2(sprite.textureRect.x / tw, sprite.textureRect.y / th),
            mainTextureScale = new Vector2(sprite.textureRect.width / tw, sprite.textureRect.height / th),
        };

        // Default and Terrain sprites sit in queue 2501, just past Unity's opaque range that ends
        // at 2500, and depth-test normally, so terrain and structures can hide them. Overlay
        // sprites use queue 4010, after Unity's Overlay queue at 4000, with depth test Always, so
        // they draw over all scene geometry. Neither case writes depth.
        switch (layer)
        {
            case StructureOverlayLayer.None:
            case StructureOverlayLayer.Terrain:
                m.renderQueue = 2501;
                m.SetInt("_ZWrite", 0);
                m.SetInt("_ZTest", (int)CompareFunction.LessEqual); // less or equal (4)
                break;
            default:
                m.renderQueue = 4010;
                m.SetInt("_ZWrite", 0);
                m.SetInt("_ZTest", (int)CompareFunction.Always); // (Always)
                break;
        }

        // Faded renderers get a grey 0.6 baseline, alpha included, which DirectRenderLayer later
        // multiplies by the layer fade.
        if (isFaded)
        {
            dr.baselineColor = new Color(.6f, .6f, .6f, .6f);
        }

        dr.renderParams = new RenderParams(m);
    }

    /// <summary>
    /// Mana, Steam, Omni, Water and Mining each have their own dictionary; every other layer value,
    /// None and Terrain included, shares directRenderItems.
    /// </summary>
    Dictionary<ItemType, DirectRenderer> SourceDictForLayer(StructureOverlayLayer layer)
    {
        if (layer == StructureOverlayLayer.Mana)
        {
            return manaLayerRenderers;
        }else if(layer == StructureOverlayLayer.Steam)
        {
            return steamLayerRenderers;
        } else if(layer == StructureOverlayLayer.Omni)
        {
            return omniLayerRenderers;
        } else if(layer == StructureOverlayLayer.Water)
        {
            return waterLayerRenderers;
        }
        if (layer == StructureOverlayLayer.Mining)
        {
            return miningLayerRenderers;
        }
        return directRenderItems;
    }

    /// <summary>
    /// On the first request for an item, creates the faded renderer with the full-size quad, no
    /// rotation and mining-layer styling. Every later call returns the cached renderer.
    /// </summary>
    public DirectRenderer GetFadedItemRenderer(ItemType item)
    {
        if (fadedUndergroundItemRenderers.TryGetValue(item, out DirectRenderer renderer))
            return renderer;

        DirectRenderer newRenderer = new DirectRenderer
        {
            mesh = basicQuad,
            ignoreRotation = true,
        };
        ConfigureRenderer(newRenderer, item, StructureOverlayLayer.Mining, true);
        fadedUndergroundItemRenderers[item] = newRenderer;

        return newRenderer;
    }

    /// <summary>
    /// Lazily creates one renderer per item per layer dictionary on the smaller quad; only
    /// None-layer renderers follow rotation. Because None and Terrain share a dictionary, whichever
    /// asks first for an item fixes that renderer's rotation flag and material.
    /// </summary>
    public DirectRenderer GetItemRenderer(ItemType item, StructureOverlayLayer layer)
    {

        Dictionary<ItemType, DirectRenderer> sourceDict = SourceDictForLayer(layer);
        if (sourceDict.TryGetValue(item, out var renderer))
            return renderer;

        DirectRenderer newRenderer = new DirectRenderer
        {
            mesh = smallerQuad,
            ignoreRotation = layer != StructureOverlayLayer.None
        };
        ConfigureRenderer(newRenderer, item, layer);
        sourceDict[item] = newRenderer;

        return newRenderer;

    }

    /// <summary>
    /// Keeps one renderer per prefab, built from the MeshFilter and MeshRenderer on the prefab root
    /// only, not its children. A missing component is logged, but the renderer is still cached, so
    /// later calls return it unchanged.
    /// </summary>
    public DirectRenderer GetResourceRenderer(GameObject prefab)
    {
        if (resourcesRenderers.TryGetValue(prefab, out var renderer))
            return renderer;
        DirectRenderer newRenderer = new DirectRenderer();

        if (prefab.TryGetComponent<MeshFilter>(out MeshFilter mf)) {
            newRenderer.mesh = mf.sharedMesh;
        }
        else
        {
            Debug.LogError("No mesh filter on prefab " + prefab);
        }

        if (prefab.TryGetComponent<MeshRenderer>(out MeshRenderer mr))
        {
            newRenderer.renderParams = new RenderParams(mr.sharedMaterial);
        } else
        {
            Debug.LogError("No mesh renderer on prefab " + prefab);
        }

        resourcesRenderers[prefab] = newRenderer;
        return newRenderer;
    }

    // These aren't currently easy to dig out direct mesh renderers from; probably from prefabs instead.
    public DirectRenderer PipeJunctionInstancer(StructureType pipeType, bool isOverlay)
    {
        // Returns the centre renderer for the four pipe types, overlay or plain; any other
        // structure type gets null.
        switch (pipeType)
        {
            case StructureType.SteamPipe:
                return isOverlay ? pipeInstancerCenterSteamOverlay : pipeInstancerCenterSteam;
            case StructureType.WaterPipe:
                return isOverlay ? pipeInstancerCenterWaterOverlay : pipeInstancerCenterWater;
            case StructureType.OmniPipe:
                return isOverlay ? pipeInstancerCenterOmniOverlay : pipeInstancerCenterOmni;
            case StructureType.ManaPipe:
                return isOverlay ? pipeInstancerCenterManaOverlay : pipeInstancerCenterMana;
            default:
                return null;
        }
    }

    public DirectRenderer PipePathInstancerVertical(StructureType pipeType)
    {
        // Vertical paths have no overlay variant; a type other than the four pipes gets null.
        switch (pipeType)
        {
            case StructureType.SteamPipe:
                return pipeInstancerPathSteamVertical;
            case StructureType.WaterPipe:
                return pipeInstancerPathWaterVertical;
            case StructureType.OmniPipe:
                return pipeInstancerPathOmniVertical;
            case StructureType.ManaPipe:
                return pipeInstancerPathManaVertical;
            default:
                return null;
        }
    }

    public DirectRenderer PipePathInstancer(StructureType pipeType, bool isOverlay)
    {
        // Returns the horizontal path renderer for the four pipe types, overlay or plain; any
        // other structure type gets null.
        switch (pipeType)
        {
            case StructureType.SteamPipe:
                return isOverlay ? pipeInstancerPathSteamOverlay : pipeInstancerPathSteam;
            case StructureType.WaterPipe:
                return isOverlay ? pipeInstancerPathWaterOverlay : pipeInstancerPathWater;
            case StructureType.OmniPipe:
                return isOverlay ? pipeInstancerPathOmniOverlay : pipeInstancerPathOmni;
            case StructureType.ManaPipe:
                return isOverlay ? pipeInstancerPathManaOverlay : pipeInstancerPathMana;
            default:
                return null;
        }
    }

    /// <summary>
    /// Returns the cached list itself, so changes made to it change what Render draws. Null means
    /// no instancers exist for that key, as with a belt corner. Init must have run first, because
    /// the dictionary is created there.
    /// </summary>
    public List<MeshInstancer> MeshInstancersForCacheKey(StructureCacheKey cacheKey)
    {
        if (cachedMeshInstancers.TryGetValue(cacheKey, out var list))
            return list;

        return null;
    }

    // shared property IDs
    static readonly int ShaderPropertyColor = Shader.PropertyToID("_Color");
    /// <summary>
    /// Property IDs are resolved once, when the class is first used, and reused by the material
    /// copies in LoadInstancerForDef.
    /// </summary>
    static readonly int ShaderPropertyEmissionColor = Shader.PropertyToID("_EmissionColor");
    static readonly int ShaderPropertyMetallic = Shader.PropertyToID("_Metallic");
    static readonly int ShaderPropertyGlossiness = Shader.PropertyToID("_Glossiness");
}
