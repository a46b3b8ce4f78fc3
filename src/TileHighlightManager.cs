/*
 * Builds every transient world highlight for the cursor and the selection: per-cell tile tints,
 * area-of-effect cubes and spheres, arcs and path lines, entity outline flags and overlay-layer
 * planes. The work is split into a static tier and a dynamic tier, each with its own pools,
 * outline set and position dictionary. The static tier is rebuilt only when
 * areStaticHighlightsStale is raised; the dynamic tier is rebuilt whenever isHighlightStale is
 * raised. Draw calls merge cell flags into a dictionary that keeps the higher HighlightType, and
 * each tier's dictionary becomes one DynamicMesh at the end of its pass. UpdateInterface fixes the
 * order: static, overlay, dynamic, then outline refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// this script manages all the grid effects in the world
public class TileHighlightManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and read through Instance; if more than one manager wakes, the last one wins.
    /// The static HighlightExistingLink goes through it, so it must not be called before Awake has
    /// run.
    /// </summary>
    private static TileHighlightManager _instance;

    /// <summary>
    /// Maps each cell to its highlight type for the static tier. TryStaticFlag only writes when the
    /// cell is new or the incoming type compares greater, so the strongest flag wins whatever the
    /// call order. Emptied by ClearStaticEffects and turned into megaMeshStatic by
    /// DrawTerrainHighlights. DrawPreviewTiles also checks it to spot cells that already carry a
    /// static flag.
    /// </summary>
    private Dictionary<GridPos, HighlightType> staticFlaggedPositions;
    /// <summary>
    /// Dynamic-tier counterpart of staticFlaggedPositions. It is merged the same way through
    /// TryDynamicHighlight, emptied by ClearDynamicEffects and drawn into megaMeshDynamic at the
    /// end of DrawDynamicEffects.
    /// </summary>
    private Dictionary<GridPos, HighlightType> dynamicHighlightPositions; // stores positions that need highlighting in any given frame

    // We pool tile prefabs since there are a LOT of them and we don't want a bunch of redundant
    // transform handles etc hanging around when the player isn't using a build tool
    // Make sure to use pools with a maximum object count that can handle your worst case scenario

    public DynamicPool<PreviewTile> debugTilePool;

    /// <summary>
    /// Handed out by GetPooledPreviewTile for the static tier, for example the affinity tiles drawn
    /// by StaticFlagAffinity. It is reset only in ClearStaticEffects, so its tiles stay in place
    /// between static rebuilds.
    /// </summary>
    public FastPool<PreviewTile> tilePoolStatic;// for highlights that don't change per-frame, pre-allocated for performance + not garbage collected
    /// <summary>
    /// Dynamic counterpart of tilePoolStatic; it is reset on every dynamic rebuild, so tiles taken
    /// from it last one dynamic pass.
    /// </summary>
    public FastPool<PreviewTile> tilePoolHighlight;

    /// <summary>
    /// Not built in Awake; DrawDebugOccupied creates it with 20 objects on first use.
    /// </summary>
    public DynamicPool<PreviewTile> tilePoolDebug;
    /// <summary>
    /// Holds the rail access arrows placed by DrawPreviewTiles and is reset together with the other
    /// dynamic pools.
    /// </summary>
    public DynamicPool<PreviewTile> accessTypeTilePoolDynamic;

    /// <summary>
    /// Only read here: each dynamic pass draws one arc for every entry whose source and target
    /// entities are both set. This class neither adds nor removes entries.
    /// </summary>
    public List<LogicLink> highlightedLogicLinks;

    /// <summary>
    /// Line pools are split by tier so that resetting one tier leaves the other tier's arcs
    /// untouched; GetPooledPreviewLine picks between them by duration.
    /// </summary>
    public DynamicPool<PreviewLine> previewLinePoolDynamic;
    public DynamicPool<PreviewLine> previewLinePoolStatic;
    /// <summary>
    /// Sphere pools are paired the same way as the line pools. GetPooledSphereAreaOfEffect chooses
    /// between them by duration, and each is reset only with its own tier.
    /// </summary>
    public DynamicPool<AreaOfEffect> areaOfEffectSpherePoolDynamic; // for highlighting the range of various effects
    public DynamicPool<AreaOfEffect> areaOfEffectSpherePoolStatic; // for highlighting the range of various effects
    /// <summary>
    /// Cube pools back DrawAreaOfEffect; GetPooledAreaOfEffectCube chooses between them by
    /// duration.
    /// </summary>
    public DynamicPool<AreaOfEffect> areaOfEffectCubePoolDynamic;
    public DynamicPool<AreaOfEffect> areaOfEffectCubePoolStatic;

    // we don't bother with pooling the persistent plane highlights since they are infrequently drawn at once

    List<PreviewTile> manaPlaneHighlights;

    /// <summary>
    /// Entities outlined during the dynamic pass. An entity that is also in staticHighlights keeps
    /// its outline when this set is cleared, because ClearDynamicEffects checks the static set
    /// first.
    /// </summary>
    public HashSet<WorldEntity> dynamicHighlights; // stores all worldentities that are adjacent to the placed building with a differnet highlight
    /// <summary>
    /// Entities outlined by the static pass. SetSecondaryHighlight refuses dynamic outlines for any
    /// member, so hover effects cannot overwrite a static outline until the static tier is cleared.
    /// </summary>
    public HashSet<WorldEntity> staticHighlights;  // stores all worldentities that are adjacent to the placed building with a differnet highlight
    /// <summary>
    /// Read by HighlightValidDropoffTargets, which expects a block at every stored position; this
    /// class only creates the set.
    /// </summary>
    public HashSet<GridPos> validDropoffTargets;   // every structure that is adjacent to the placed building, may double up with other highlight lists

    /// <summary>
    /// Buildings whose area of effect and linked water cells must be drawn in the static pass.
    /// Several flagging methods add to it and DrawStaticAreaOfEffectForFlaggedBuildings reads it
    /// afterwards. Because it is a set, a building added twice is drawn once.
    /// </summary>
    private HashSet<Building> staticAreaOfEffectBuildings;

    /// <summary>
    /// Raised by callers, and also by UpdateInterface itself after a static or overlay rebuild, so
    /// the dynamic tier is redrawn on top of the fresh static state.
    /// </summary>
    public bool isHighlightStale;           // if someone asks for an update, we raise this flag
    public bool areStaticHighlightsStale;   // if true, the next update cycle will recalc the static highlights 
    /// <summary>
    /// Makes the next UpdateInterface run CreateOverlayPlaneHighlights with the menu's current
    /// overlay layer, followed by a dynamic rebuild.
    /// </summary>
    public bool areOverlayHighlightsStale; // if true, the next update cycle will recalc the static highlights 

    /// <summary>
    /// Filled through FlagStaleHighlight and flushed at the end of UpdateInterface. Because it is a
    /// set, an entity touched by several clear and draw steps in one frame recalculates its outline
    /// once, with its final flags.
    /// </summary>
    private HashSet<WorldEntity> staleHighlights; // which WorldEntities require an outline update

    /// <summary>
    /// Created on first use by TestOverlayHighlight without a pool; after that it is only shown,
    /// moved or hidden, never destroyed here.
    /// </summary>
    public PreviewTile undergroundSelectionTile;

    /// <summary>
    /// Scratch buffers for the path builders. They are cleared at the start of each use and shared
    /// by ShowSkyPath and ShowPreviewPath, so neither may call the other in the middle of a build.
    /// </summary>
    private List<Vector3> tempVectorList;
    private List<GridPos> tempGridPosList;

    /// <summary>
    /// Per-call dedupe sets for DrawStaticPreviewLines, so several agents running between the same
    /// pair of targets produce one arc.
    /// </summary>
    private HashSet<BehaviorTarget> tempInputTargets;
    private HashSet<BehaviorTarget> tempOutputTargets;

    private List<Int32> networkTargetingSources;

    private const bool useMegaMesh = true;

    /// <summary>
    /// One combined mesh per tier, filled from the matching position dictionary by
    /// DrawTerrainHighlights; each tier's clear hides its mesh.
    /// </summary>
    private DynamicMesh megaMeshStatic;
    private DynamicMesh megaMeshDynamic;

    /// <summary>
    /// Passed to DynamicMesh.SetMeshFromValues when a tier is drawn. Because it is a shared field,
    /// only its value at the moment DrawTerrainHighlights runs matters. The static pass sets it
    /// from the primary action. The dynamic pass resets it to false, and methods such as
    /// DrawHighlightsForCursorTarget and DrawDynamicHighlightsForPlaceBuilding set it to true when
    /// called after that.
    /// </summary>
    private bool clampHighlightsToSeaLevel;

    private CustomCursor cursor => CustomCursor.Instance;
    public static TileHighlightManager Instance => _instance;
    private GameManager gm => GameManager.Instance;
    private void Awake()
    {
        // Every pool and tile is parented to this object's transform. PrefabManager.Instance must
        // already exist, since every prefab comes from it.
        var parentTransform = this.transform;
        _instance = this;

        staticFlaggedPositions = new Dictionary<GridPos, HighlightType>();
        dynamicHighlightPositions = new Dictionary<GridPos, HighlightType>();

        // Both FastPools are sized at 10000 tiles on creation, the worst case the pooling note
        // above asks for; the DynamicPools below start small.
        tilePoolHighlight = new FastPool<PreviewTile>(PrefabManager.Instance.buildTerrainPreview, 10000, parentTransform); // aprox bag size
        tilePoolStatic = new FastPool<PreviewTile>(PrefabManager.Instance.buildTerrainPreview, 10000, parentTransform); // aprox bag size   

        debugTilePool = new DynamicPool<PreviewTile>(PrefabManager.Instance.buildTerrainPreview, 20, parentTransform);             
        accessTypeTilePoolDynamic = new DynamicPool<PreviewTile>(PrefabManager.Instance.buildTerrainPreview, 5, parentTransform);
        // These pools start with a single object and grow when more are shown at once.
        previewLinePoolDynamic = new DynamicPool<PreviewLine>(PrefabManager.Instance.previewLinePrefab, 1, parentTransform); 
        previewLinePoolStatic = new DynamicPool<PreviewLine>(PrefabManager.Instance.previewLinePrefab, 1, parentTransform); 
        areaOfEffectSpherePoolDynamic = new DynamicPool<AreaOfEffect>(PrefabManager.Instance.areaOfEffectPrefab, 1, parentTransform); 
        areaOfEffectSpherePoolStatic = new DynamicPool<AreaOfEffect>(PrefabManager.Instance.areaOfEffectPrefab, 1, parentTransform); 
        areaOfEffectCubePoolDynamic = new DynamicPool<AreaOfEffect>(PrefabManager.Instance.areaOfEffectCubePrefab, 1, parentTransform); // for the AreaOfEffect cube prefabs 
        areaOfEffectCubePoolStatic = new DynamicPool<AreaOfEffect>(PrefabManager.Instance.areaOfEffectCubePrefab, 1, parentTransform); // for the AreaOfEffect cube prefabs 

        manaPlaneHighlights = new List<PreviewTile>();

        dynamicHighlights = new HashSet<WorldEntity>();
        staticHighlights = new HashSet<WorldEntity>();

        validDropoffTargets = new HashSet<GridPos>();

        staticAreaOfEffectBuildings = new HashSet<Building>();

        staleHighlights = new HashSet<WorldEntity>();
        tempVectorList = new List<Vector3>();
        tempGridPosList = new List<GridPos>();

        tempInputTargets = new HashSet<BehaviorTarget>();
        tempOutputTargets = new HashSet<BehaviorTarget>();

        networkTargetingSources = new List<Int32>(10);

        highlightedLogicLinks = new List<LogicLink>();

        // Prefab megamesh before use
        megaMeshDynamic = Instantiate(PrefabManager.Instance.previewTileVertexLit).GetComponent<DynamicMesh>();
        // The meshes start inactive and are renamed so the two tiers can be told apart in the
        // scene hierarchy.
        megaMeshDynamic.gameObject.SetActive(false);
        megaMeshDynamic.gameObject.name = "DynamicMesh Dynamic";

        megaMeshStatic = Instantiate(PrefabManager.Instance.previewTileVertexLit).GetComponent<DynamicMesh>();
        megaMeshStatic.gameObject.SetActive(false);
        megaMeshStatic.gameObject.name = "DynamicMesh Static";
    }

    // this will be done by an external script once per frame
    public void UpdateInterface()
    {
        // The static tier is cleared and redrawn first because the dynamic pass consults
        // staticHighlights and staticFlaggedPositions. Each static or overlay rebuild then raises
        // isHighlightStale, so the dynamic tier is redrawn on the same frame.
        if (areStaticHighlightsStale)
        {
            ClearStaticEffects();
            DrawStaticEffects();
            areStaticHighlightsStale = false;
            isHighlightStale = true;
        }

        if (areOverlayHighlightsStale)
        {
            // Overlay planes are rebuilt from scratch for whatever layer the Menu reports at this
            // moment.
            CreateOverlayPlaneHighlights(Menu.Instance.OverlayState());
            areOverlayHighlightsStale = false;
            isHighlightStale = true;
        }

        if (isHighlightStale)
        {
            ClearDynamicEffects();
            DrawDynamicEffects();
            isHighlightStale = false;
        }

        foreach (WorldEntity we in staleHighlights)
        {
            we.CalcOutlineDisplay();
        }
        staleHighlights.Clear();
    }

    /// <summary>
    /// Clears both tiers at once without lowering any stale flag. Entities whose outlines change
    /// here are only recalculated on the next UpdateInterface.
    /// </summary>
    public void Clear()
    {
        ClearStaticEffects();
        ClearDynamicEffects();
    }

    /// <summary>
    /// Debug view of node occupancy. Every agent and rail cart gets one tile per assigned node, and
    /// each node kind has its own highlight type and height offset: 0.25 and 0.35 for item agents,
    /// 1.05 to 1.25 for rail carts. This keeps several tiles on the same cell visible. The pool is
    /// reset first, so repeated calls redraw rather than pile up.
    /// </summary>
    private void DrawDebugOccupied()
    {
        if (tilePoolDebug == null)
        {
            tilePoolDebug = new DynamicPool<PreviewTile>(PrefabManager.Instance.buildTerrainPreview, 20, transform);           
        }

        tilePoolDebug.Reset();

        foreach (ItemAgent ia in AgentManager.Instance.agents)
        {
            if (ia.occupiedNode != null)
            {
                PreviewTile pt = tilePoolDebug.PooledObject();
                pt.AdjustMeshAndMaterial(ia.occupiedNode.position, HighlightType.Glowing, 0);
                pt.transform.localPosition += new Vector3(0, 0.25f, 0);
            }

            if (ia.secondaryOccupyingNode != null)
            {
                PreviewTile pt = tilePoolDebug.PooledObject();
                pt.AdjustMeshAndMaterial(ia.secondaryOccupyingNode.position, HighlightType.Default, 0);
                pt.transform.localPosition += new Vector3(0, 0.35f, 0);

            }

            if (ia.terrainNode != null)
            {
                PreviewTile pt = tilePoolDebug.PooledObject();
                pt.AdjustMeshAndMaterial(ia.terrainNode.position, HighlightType.Hydrated, 0);
                pt.transform.localPosition += new Vector3(0, 0.25f, 0);
            }
        }

        foreach (RailCart rc in AgentManager.Instance.railCarts)
        {
            if (rc.nextPathNode != null)
            {
                PreviewTile pt = tilePoolDebug.PooledObject();
                pt.AdjustMeshAndMaterial(rc.nextPathNode.position, HighlightType.Default, 0);
                pt.transform.localPosition += new Vector3(0, 1.05f, 0);
            }

            if (rc.occupiedNode != null)
            {
                PreviewTile pt = tilePoolDebug.PooledObject();
                pt.AdjustMeshAndMaterial(rc.occupiedNode.position, HighlightType.Glowing, 0);
                pt.transform.localPosition += new Vector3(0, 1.1f, 0);
            }

            if (rc.lastPathNode != null)
            {
                PreviewTile pt = tilePoolDebug.PooledObject();
                pt.AdjustMeshAndMaterial(rc.lastPathNode.position, HighlightType.Input, 0);
                pt.transform.localPosition += new Vector3(0, 1.15f, 0);
            }

            if (rc.secondaryOccupyingNode != null)
            {
                PreviewTile pt = tilePoolDebug.PooledObject();
                pt.AdjustMeshAndMaterial(rc.secondaryOccupyingNode.position, HighlightType.Hydrated, 0);
                pt.transform.localPosition += new Vector3(0, 1.2f, 0);
            }

            if (rc.secondaryPreviousNode != null)
            {
                PreviewTile pt = tilePoolDebug.PooledObject();
                pt.AdjustMeshAndMaterial(rc.secondaryPreviousNode.position, HighlightType.Output, 0);
                pt.transform.localPosition += new Vector3(0, 1.25f, 0);
            }
        }
    }

    /// <summary>
    /// In overlay state, one unpooled tile marks the cursor's target. If the primary entity is an
    /// ItemSource (checked before Structure) or a Structure, the tile goes to that entity's arrow
    /// position. Failing that, it goes to the highlighted target's action position when a structure
    /// type is on the cursor. With neither, the tile is hidden but still moved to the highlighted
    /// action position. Outside overlay state the tile, if it exists, is hidden.
    /// </summary>
    private void TestOverlayHighlight()
    {
        if (Menu.Instance.IsInOverlayState())
        {
            WorldEntity primary = cursor.PrimaryEntity();

            if (undergroundSelectionTile == null)
            {
                undergroundSelectionTile = GetPreviewTileUnpooled();
                undergroundSelectionTile.transform.localScale = new Vector3(1, 1, 1);

                MaterialManager.AssignToOverlayHighlight(undergroundSelectionTile.tileRenderer);
            }
            else
            {
                undergroundSelectionTile.gameObject.SetActive(true);
            }

            if (primary is ItemSource isrc)
            {
                undergroundSelectionTile.transform.position = isrc.ArrowTargetPosition();
                return;
            }

            if (primary is Structure s)
            {
                undergroundSelectionTile.transform.position = s.ArrowTargetPosition();
                return;
            }
            else if (cursor.cursorStructureType != StructureType.None)
            {
                undergroundSelectionTile.transform.position = cursor.highlightedTarget.actionPosition.WorldVector;
            }
            else
            {
                undergroundSelectionTile.gameObject.SetActive(false);

                undergroundSelectionTile.transform.position = cursor.highlightedActionPos.WorldVector;
            }           
        }        
        else if(undergroundSelectionTile != null)
        {
            undergroundSelectionTile.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// For each additional structure of the primary action whose dirTowardsLink is not -1, the
    /// building at its linkedPosition, if one exists, gets a dynamic LinkPreview outline.
    /// </summary>
    private void DrawDynamicLinkPreviews()
    {
        PreviewDuration duration = PreviewDuration.Dynamic;

        if (cursor.primaryAction?.additionalStructures != null)
        {
            foreach (AdditionalStructure addStructure in cursor.primaryAction.additionalStructures)
            {
                if (addStructure.dirTowardsLink != -1)
                {
                    Building houseBuilding = BlockManager.Instance.TryGetBuilding(addStructure.linkedPosition, false);
                    if (houseBuilding != null)
                    {
                        SetSecondaryHighlight(houseBuilding, SecondaryHighlightType.LinkPreview, duration);
                    }
                }
            }
        }            
    }

    /// <summary>
    /// Passes each target slot on in turn; empty slots are null and return at once. The clamp flag
    /// set here is read when a tier's mesh is built. DrawDynamicEffects resets it to false before
    /// the action draws and builds the dynamic mesh afterwards. A conveyor target also outlines its
    /// whole chain, both up and down.
    /// </summary>
    public void DrawHighlightsForCursorTarget(CursorTarget target)
    {
        clampHighlightsToSeaLevel = true;

        DrawHighlightsForWorldEntity(target.building, PreviewDuration.Dynamic);
        DrawHighlightsForWorldEntity(target.itemSource, PreviewDuration.Dynamic);
        DrawHighlightsForWorldEntity(target.structure, PreviewDuration.Dynamic);
        DrawHighlightsForWorldEntity(target.pathStructure, PreviewDuration.Dynamic);
        DrawHighlightsForWorldEntity(target.overlayStructure, PreviewDuration.Dynamic);

        if(target.conveyor != null)
        {
            if (target.conveyor.parentMover != null)
            {
                HighlightParentMoversRecursively(target.conveyor.parentMover);
            }

            if (target.conveyor.childMover != null)
            {
                HighlightChildMoversRecursively(target.conveyor.childMover);
            }
        }      
    }

    /// <summary>
    /// Walks from the given conveyor through parentMover links, outlining each one, so recursion
    /// depth equals the chain length. A conveyor that names itself as its own parent logs a warning
    /// and ends the walk after its own outline.
    /// </summary>
    private void HighlightParentMoversRecursively(ItemConveyor conveyor)
    {
        PreviewDuration duration = PreviewDuration.Dynamic;

        SetSecondaryHighlight(conveyor, SecondaryHighlightType.ExistingLinkIndicator, duration);

        if (conveyor.parentMover != null)
        {
            if (conveyor.parentMover == conveyor)
            {
                Debug.LogWarning("Conveyor is linked to itself as a parent!");
                return;
            }

            HighlightParentMoversRecursively(conveyor.parentMover);
        }
    }

    /// <summary>
    /// Mirror of HighlightParentMoversRecursively along childMover links, with the same self-link
    /// check.
    /// </summary>
    private void HighlightChildMoversRecursively(ItemConveyor conveyor)
    {
        PreviewDuration duration = PreviewDuration.Dynamic;

        SetSecondaryHighlight(conveyor, SecondaryHighlightType.ExistingLinkIndicator, duration);

        if (conveyor.childMover != null)
        {
            if (conveyor.childMover == conveyor)
            {
                Debug.LogWarning("Conveyor is linked to itself as a child!");
                return;
            }

            HighlightChildMoversRecursively(conveyor.childMover);
        }
    }

    /// <summary>
    /// Outlines the network's base building and flags each cell of its influence network Solid in
    /// the given tier; does nothing when there is no base.
    /// </summary>
    private void HighlightNetworkBases(HouseNetwork parentHouseNetwork, PreviewDuration duration)
    {
        if (parentHouseNetwork.baseBuilding != null)
        {
            SetSecondaryHighlight(parentHouseNetwork.baseBuilding, SecondaryHighlightType.ExistingLinkIndicator, duration);

            foreach (GridPos pos in parentHouseNetwork.baseBuilding.cachedInfluenceNetwork)
            {
                TryFlag(pos, HighlightType.Solid, duration);
            }
        }
    }

    /// <summary>
    /// Like HighlightNetworkBases, but takes the base directly and flags its town road cells
    /// instead of its influence network.
    /// </summary>
    private void HighlightNetworkBase(Base baseBuilding, PreviewDuration duration)
    {
        if (baseBuilding != null)
        {
            SetSecondaryHighlight(baseBuilding, SecondaryHighlightType.ExistingLinkIndicator, duration);

            foreach (GridPos pos in baseBuilding.townRoadPositions)
            {
                TryFlag(pos, HighlightType.Solid, duration);
            }
        }
    }

    /// <summary>
    /// Each market is outlined as an existing link, and its influence network cells are flagged
    /// Solid.
    /// </summary>
    private void HighlightNetworkMarkets(List<Market> markets, PreviewDuration duration)
    {
        foreach (Market market in markets)
        {
            SetSecondaryHighlight(market, SecondaryHighlightType.ExistingLinkIndicator, duration);

            foreach (GridPos pos in market.cachedInfluenceNetwork)
            {
                TryFlag(pos, HighlightType.Solid, duration);
            }
        }
    }

    private void HighlightNetworkHouses(List<House> houses, PreviewDuration duration)
    {
        foreach (House house in houses)
        {
            SetSecondaryHighlight(house, SecondaryHighlightType.ExistingLinkIndicator, duration);
        }
    }

    /// <summary>
    /// Always works in the static tier. A building flags its influence network Glowing; a market
    /// outlines its linked houses and a house its linked markets. The logic-target step does not
    /// depend on e: it runs when the single selected entity has a logic structure that is waiting
    /// for a target or asks for highlights. In that case every unselected logic structure is
    /// outlined as a potential target. This method runs once per selected entity, and repeated
    /// outlines merge in the static set.
    /// </summary>
    public void DrawSelectionEffectsForWorldEntity(WorldEntity e)
    {
        PreviewDuration duration = PreviewDuration.Static;

        if (e is Building b)
        {
            if(b.cachedInfluenceNetwork != null)
            {
                foreach (GridPos influencePosition in b.cachedInfluenceNetwork)
                {
                    TryFlag(influencePosition, HighlightType.Glowing, PreviewDuration.Static);
                }
            }

            if (b is Market m)
            {
                HighlightNetworkHouses(m.linkedHouses, duration);
            }
            else if (b is House h)
            {
                HighlightNetworkMarkets(h.linkedMarkets, duration);
                ShowNetworkTargeting(b, h.linkedMarkets, h.parentBaseBuilding, duration);
            }
        }

        LogicStructure ls = cursor.selectedWorldEntities.SingleSelectedEntity()?.GetLogicStructure();
        if (ls != null)
        {
            if (cursor.selectionTool.isWaitingForLogicTarget || ls.ShouldHighlightTargets())
            {
                foreach (LogicStructure logicStructure in BuildingManager.Instance.logicStructures)
                {
                    if (!logicStructure.entity.isSelected)
                    {
                        SetSecondaryHighlight(logicStructure.entity, SecondaryHighlightType.PotentialTargetIndicator, PreviewDuration.Static);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Draws the highlights for one entity in either tier; null is ignored. Buildings outline their
    /// links, town links, spheres and connected items, while item sources and structures outline
    /// their own links. The Structure check is a separate if, not part of the else chain, so it is
    /// tested for every non-null entity.
    /// </summary>
    public void DrawHighlightsForWorldEntity(WorldEntity e, PreviewDuration duration)
    {
        if (e == null)
        {
            return;
        }

        // On a dynamic pass we ignore selected things as they receive static highlights
        if (duration == PreviewDuration.Dynamic && e.isSelected)
        {
            return;
        }

        if (e is Building building)
        {
            building.HighlightAllEntityLinks(duration);

            HighlightTownLinks(building, duration);

            if (building is Base house)
            {
                // The sphere scale is a diameter, twice the radius MaxInfluenceRadius returns for
                // the base's upgrade count. A radius of 6 would give a sphere 12 units across.
                DrawCircularAreaOfEffect(building.block.Position, Base.MaxInfluenceRadius(house.primaryUpgradeCount) * 2, true, duration);               
            }

            if (building is Market m)
            {                
                foreach (GridPos influencePosition in m.cachedInfluenceNetwork)
                {
                    TryFlag(influencePosition, HighlightType.Glowing, duration);
                }

                DrawCircularAreaOfEffect(building.block.Position, Data.MarketMaxBlockRadius * 2, true, duration);

                if(m.parentBaseBuilding != null)
                {
                    // The parent base's influence sphere is drawn with the inactive material, next
                    // to the market's own active sphere.
                    DrawCircularAreaOfEffect(m.parentBaseBuilding.block.Position, Base.MaxInfluenceRadius(m.parentBaseBuilding.primaryUpgradeCount) * 2, false, duration);
                }
            }

            if (GameManager.allowSoloHouseBonuses && building.HasBordersIndependentOfTown())
            {
                foreach (GridPos pos in building.cachedTownBorderEffect)
                {
                    TryFlag(pos, HighlightType.Default, duration);
                }
            }

            // Mine shaft cells are projected to the terrain surface at their x and z before
            // flagging. The static tier marks them Glowing and the dynamic tier Solid.
            if (building is Mine mine)
            {
                foreach (GridPos pos in mine.cachedMineShaftNetwork)
                {
                    GridPos surfacePos = new GridPos(pos.x, TerrainManager.MinBlockYForGlobalCoord(pos.x, pos.z), pos.z);

                    if (duration == PreviewDuration.Static)
                    {
                        TryStaticFlag(surfacePos, HighlightType.Glowing);
                    }
                    else
                    {
                        TryDynamicHighlight(surfacePos, HighlightType.Solid);
                    }
                }

                HighlightConnectedToBuilding(building, duration);
            }
            else
            {
                HighlightConnectedToBuilding(building, duration);
            }
        }
        else if (e is ItemSource i)
        {
            i.HighlightAllEntityLinks(duration);
        }

        if (e is Structure s)
        {
            s.HighlightAllEntityLinks(duration);
        }
    }

    /// <summary>
    /// Flags the town a building belongs to. A base flags its influence network Glowing, its roads
    /// Solid and its town cells Default, and outlines its markets. Any other building with a parent
    /// base outlines that base and flags the base's town cells Light. Solo-house links and
    /// house–market links are added afterwards for any building type.
    /// </summary>
    private void HighlightTownLinks(Building b, PreviewDuration duration)
    {
        if (b is Base bbase)
        {
            foreach (GridPos g in bbase.cachedInfluenceNetwork)
            {
                TryFlag(g, HighlightType.Glowing, duration);
            }

            foreach (GridPos g in bbase.townRoadPositions)
            {
                TryFlag(g, HighlightType.Solid, duration);
            }

            foreach (GridPos g in bbase.actualTownPositions)
            {
                TryFlag(g, HighlightType.Default, duration);
            }

            foreach (Market m in bbase.townNetwork.markets)
            {
                HighlightExistingLink(m, duration);
            }
        }
        else if (b.parentBaseBuilding != null)
        {
            HighlightExistingLink(b.parentBaseBuilding, duration);

            // The parent's whole road network is flagged only when GridPos.IsSetInSet holds for
            // the road positions and this building's footprint.
            if (GridPos.IsSetInSet(b.parentBaseBuilding.townRoadPositions, b.cachedFootprint))
            {
                // Add the highlights for the entire road network if we are a part of it
                foreach (GridPos g in b.parentBaseBuilding.townRoadPositions)
                {
                    TryFlag(g, HighlightType.Solid, duration);
                }
            }
                       
            foreach (GridPos g in b.parentBaseBuilding.actualTownPositions)
            {
                TryFlag(g, HighlightType.Light, duration);
            }
        }

        // linkedSoloHouses may be null. When it is set, each child house is outlined and its
        // border cells are flagged Light.
        if (b.linkedSoloHouses != null)
        {
            foreach (House soloHouse in b.linkedSoloHouses.childEntities)
            {
                HighlightExistingLink(soloHouse, duration);

                foreach (GridPos g in soloHouse.cachedTownBorderEffect)
                {
                    TryFlag(g, HighlightType.Light, duration);
                }
            }
        }

        // Flag any houses or markets we are connected to
        if(b is House h)
        {
            foreach (Market m in h.linkedMarkets)
            {
                HighlightExistingLink(m, duration);
            }

            foreach(Building associatedBuilding in h.linkedSoloBuildings.childEntities)
            {
                HighlightExistingLink(associatedBuilding, duration);
            }
        }
        else if (b is Market m)
        {
            foreach (House soloHouse in m.linkedHouses)
            {
                HighlightExistingLink(soloHouse, duration);
            }
        }
    }

    private void ShowNetworkTargeting(GridPos housePosition, HashSet<GridPos> houseFootprint, Building m, List<Market> markets, Base baseBuilding, PreviewDuration duration)
    {
    }

    private void ShowNetworkTargeting(Building house, List<Market> markets, Base baseBuilding, PreviewDuration duration)
    {
        if (house is House h)
        {
            foreach (Market m in markets)
            {
                ShowNetworkTargeting(house.block.Position, house.cachedFootprint, m, markets, baseBuilding, duration);
            }
        }
    }

    /// <summary>
    /// Only cells the place-resource tool accepts as action targets get a Default highlight; the
    /// rest of the drag set stays plain.
    /// </summary>
    public void DrawPlaceResourceHighlightsForCursor()
    {
        // Highlight all the tiles that will be explored by the drag
        foreach(GridPos pos in cursor.placeResourceTool.tempGridPosSet)
        {
            bool isValid = cursor.placeResourceTool.IsValidActionTarget(pos);
            if(isValid)
            {
                TryDynamicHighlight(pos, HighlightType.Default);
            }
        }
    }

    /// <summary>
    /// Turns a building type's radius into a cube width covering the centre cell plus radius cells
    /// on each side: radius 3 gives 3 * 2 + 1 = 7. Types with a radius of 0 or less draw nothing.
    /// </summary>
    private void DrawBuildingAreaOfEffect(BuildingType buildingType, GridPos center, bool active, PreviewDuration duration)
    {
        int radius = Building.AreaOfEffectRadius(buildingType);

        if(radius <= 0)
        {
            return;
        }

        float priceScale = (float)radius * 2.0f + 1;

        DrawAreaOfEffect(center, priceScale, active, duration);
    }

    /// <summary>
    /// Draws one cube 100 units tall and scale cells wide on x and z, centred on p. A position with
    /// y of 1000 or more gets the overlay material whatever the active flag says; otherwise active
    /// picks between the active and inactive materials.
    /// </summary>
    public void DrawAreaOfEffect(GridPos p, float scale, bool active, PreviewDuration duration)
    {
        float height = 100.0f;

        AreaOfEffect areaOfEffect = GetPooledAreaOfEffectCube(duration);

        Transform t = areaOfEffect.transform;
        t.position = p.WorldVector;
        t.localScale = new Vector3(scale, height, scale);

        if(p.y >= 1000)
        {
            areaOfEffect.attachedRenderer.sharedMaterial = MaterialManager.Instance.areaOfEffectOverlay;
        }
        else if (active)
        {
            areaOfEffect.attachedRenderer.sharedMaterial = MaterialManager.Instance.areaOfEffectActive;
        }
        else
        {
            areaOfEffect.attachedRenderer.sharedMaterial = MaterialManager.Instance.areaOfEffectInactive;
        }
    }

    /// <summary>
    /// Draws a uniform sphere whose scale is its full width, so callers pass twice a radius. Unlike
    /// the cube, only the active flag chooses the material.
    /// </summary>
    public void DrawCircularAreaOfEffect(GridPos p, float scale, bool active, PreviewDuration duration = PreviewDuration.Dynamic)
    {      
        AreaOfEffect areaOfEffect = GetPooledSphereAreaOfEffect(duration);

        Transform t = areaOfEffect.transform;
        t.position = p.WorldVector;
        t.localScale = new Vector3(scale, scale, scale);

        if (active)
        {
            areaOfEffect.attachedRenderer.sharedMaterial = MaterialManager.Instance.areaOfEffectActive;            
        }
        else
        {
            areaOfEffect.attachedRenderer.sharedMaterial = MaterialManager.Instance.areaOfEffectInactive;
        }      
    }    

    /// <summary>
    /// Dynamic preview for placing a building at the cursor. Cell flags come first from the
    /// cursor's precomputed sets. Then every potential linked building is flagged and outlined, and
    /// type-specific extras follow. Lodge, Base and market types return early, so only other types
    /// reach the structure links, water links, hydration and area-of-effect steps at the end.
    /// </summary>
    public void DrawDynamicHighlightsForPlaceBuilding(BuildingType buildingType)
    {
        clampHighlightsToSeaLevel = true;

        PreviewDuration duration = PreviewDuration.Dynamic;

        // Highlight the placement of the building
        foreach (GridPos g in cursor.highlightedFootprintPositions)
        {
            TryDynamicHighlight(g, HighlightType.Solid);
        }

        // Only a base being placed shows the full town road and border cells it would produce.
        if(buildingType == BuildingType.Base)
        {
            foreach (GridPos g in cursor.highlightedTotalTownRoadPositions)
            {
                TryDynamicHighlight(g, HighlightType.Default);
            }

            foreach (GridPos g in cursor.highlightedTotalTownBorders)
            {
                TryDynamicHighlight(g, HighlightType.Default);
            }
        }        

        foreach(GridPos g in cursor.highlightedBorderEffectPositions)
        {
            TryDynamicHighlight(g, HighlightType.Default);
        }

        foreach (GridPos g in cursor.highlightedInfluenceNetworkPositions)
        {
            TryDynamicHighlight(g, HighlightType.Solid);
        }

        networkTargetingSources.Clear();

        // Highlight the positions affected per building system
        foreach (var kvp in cursor.potentialLinkedBuildings.dictionary)
        {
            // potentialLinkedBuildings maps each type to its buildings; every building in every
            // list goes through the steps below.
            foreach (Building b in kvp.Value)
            {
                if (b.cachedInfluenceNetwork != null)
                {
                    foreach (GridPos influencePosition in b.cachedInfluenceNetwork)
                    {
                        TryDynamicHighlight(influencePosition, HighlightType.Glowing);
                    }
                }

                // Give Bases a different highlight on their primary town tiles
                if (b is Base bBase)
                {
                    foreach (GridPos g in bBase.actualTownPositions)
                    {
                        TryDynamicHighlight(g, HighlightType.Solid);
                    }
                }              

                // Highlight the positions of any connected buildings
                if (b.type != BuildingType.Lodge && b.cachedFootprint != null)
                {
                    foreach (GridPos g in b.cachedFootprint)
                    {
                        TryDynamicHighlight(g, HighlightType.Glowing);
                    }
                }

                // An existing lodge gets no link preview while a lodge is being placed; every
                // other pairing does.
                if (!(b.type == BuildingType.Lodge && buildingType == BuildingType.Lodge))
                {
                    // Don't link an existing lodge to a lodge being placed
                    SetSecondaryHighlight(b, SecondaryHighlightType.LinkPreview, duration);
                }

                // With solo-house bonuses on and a production town building being placed, houses
                // whose borders stand apart from a town show those borders as Solid.
                if (GameManager.allowSoloHouseBonuses && BuildingExtensions.IsProductionTownBuilding(buildingType))
                {
                    if(b is House house && house.HasBordersIndependentOfTown())
                    {
                        foreach(GridPos pos in house.cachedTownBorderEffect)
                        {
                            TryDynamicHighlight(pos, HighlightType.Solid);
                        }
                    }                                          
                }

                if (buildingType == BuildingType.Lodge && b.isMarket)
                {
                    List<Market> existingMarkets = null;

                    if (b.parentBaseBuilding != null)
                    {
                        existingMarkets = b.parentBaseBuilding.townNetwork.markets;
                    }

                    ShowNetworkTargeting(cursor.highlightedActionPos, cursor.highlightedFootprintPositions, b, existingMarkets, b.parentBaseBuilding, PreviewDuration.Dynamic);
                }
            }
        }

        // Add area of effect renders for town influence
        if (BuildingExtensions.IsTownBuilding(buildingType))
        {
            // Town buildings show every base's influence sphere, and only bases among the
            // potential links use the active material.
            foreach (Base b in BuildingManager.Instance.cachedBases)
            {
                bool hot = cursor.potentialLinkedBuildings.Contains(BuildingType.Base, b);

                DrawCircularAreaOfEffect(b.block.Position, Base.MaxInfluenceRadius(b.primaryUpgradeCount) * 2.0f, hot, PreviewDuration.Dynamic);
            }
        }
        
        // Don't do building specific highlights when placing Lodges for now, they have special considerations for markets
        if (buildingType == BuildingType.Lodge)
        {           
            // Lodges stop here, after the shared link and sphere steps.
            return;
        }

        // Show the influence network the foundation will provide       
        if (buildingType == BuildingType.Base)
        {
            // Moving an existing base keeps its upgrade level for the preview radius; a new base
            // uses level 0.
            if(cursor.cursorTool == CursorTool.Move)
            {
                Building existingBase = cursor.selectedWorldEntities.SingleBuilding();

                if (existingBase != null)
                {
                    int baseRadius = Base.MaxInfluenceRadius(existingBase.primaryUpgradeCount);

                    DrawCircularAreaOfEffect(cursor.highlightedActionPos, baseRadius * 2.0f, true, PreviewDuration.Dynamic);
                }
            }           
            else
            {
                int baseRadius = Base.MaxInfluenceRadius(0);

                DrawCircularAreaOfEffect(cursor.highlightedActionPos, baseRadius * 2.0f, true, PreviewDuration.Dynamic);
            }

            // Bases reapply LinkPreview to the potential links and return, so the structure, water
            // and area-of-effect steps below never run for them.
            foreach (var kvp in cursor.potentialLinkedBuildings.dictionary)
            {
                foreach (Building b in kvp.Value)
                {
                    if (cursor.potentialLinkedBuildings.Contains(b))
                    {
                        SetSecondaryHighlight(b, SecondaryHighlightType.LinkPreview, duration);
                    }
                }
            }

            return;
        }
        else if (BuildingExtensions.IsMarket(buildingType))
        {
            // Markets show a sphere of twice MarketMaxBlockRadius around the cursor and return.
            float scale = Data.MarketMaxBlockRadius * 2.0f;
            DrawCircularAreaOfEffect(cursor.highlightedActionPos, scale, true, PreviewDuration.Dynamic);

            return;
        }

        else if (buildingType == BuildingType.Mine)
        {
            // For mines, each highlighted column is flagged Solid at its terrain surface height
            // instead of at the cursor cell.
            foreach (GridPos g in cursor.highlightedPositions)
            {
                HighlightType t = HighlightType.Solid;

                GridPos selectionPos = new GridPos(g.x, TerrainManager.MinBlockYForGlobalCoord(g.x, g.z), g.z);

                TryDynamicHighlight(selectionPos, t);
            }
        }        
        else
        {
            if (buildingType != BuildingType.PowerGear)
            {
                foreach (var kvp in cursor.potentialLinkedBuildings.dictionary)
                {
                    foreach (Building b in kvp.Value)
                    {
                        SetSecondaryHighlight(b, SecondaryHighlightType.LinkPreview, duration);
                    }
                }
            }
        }        

        // Reached by every type except Lodge, Base and markets.
        foreach (Structure s in cursor.potentialLinkedStructures)
        {
            SetSecondaryHighlight(s, SecondaryHighlightType.LinkPreview, duration);
        }

        foreach (GridPos g in cursor.potentialWaterLinks)
        {
            TryDynamicHighlight(g, HighlightType.Hydrated);
        }

        foreach (GridPos g in cursor.potentialHydratedPositions)
        {
            TryDynamicHighlight(g, HighlightType.Hydrated);
        }

        // Show the area of effect the building will provide
        if (Building.ShouldDisplayAreaOfEffect(buildingType))
        {
            DrawBuildingAreaOfEffect(buildingType, cursor.highlightedActionPos, true, duration);

            // This would make buildings appear hydrated on bediked ground
            foreach (GridPos g in cursor.highlightedPositions)
            {
                // Only ground-level cells (y of 0) over terrain whose surface lies below 0 count
                // as hydrated. A cell at y 0 with a surface at -1 becomes Hydrated; one with a
                // surface at 0 stays Default.
                if(g.y == 0 && TerrainManager.MinBlockYForGlobalCoord(g.x, g.z) < 0)
                {
                    TryDynamicHighlight(g, HighlightType.Hydrated);
                }
                else
                {
                    TryDynamicHighlight(g, HighlightType.Default);
                }                
            }

            foreach (GridPos g in cursor.potentialLinkedPositions)
            {
                // Linked positions at y 1000 or more are moved to the terrain surface and flagged
                // Glowing. Other positions outline the block's item source when there is one, and
                // otherwise flag the cell Glowing.
                if (g.y >= 1000)
                {
                    GridPos actualPositon = new GridPos(g.x, TerrainManager.MinBlockYForGlobalCoord(g.x, g.z), g.z);

                    TryDynamicHighlight(actualPositon, HighlightType.Glowing);
                }
                else
                {
                    var block = BlockManager.Instance.GetBlock(g);
                    if(block != null && block.itemSource != null)
                    {
                        SetSecondaryHighlight(block.itemSource, SecondaryHighlightType.LinkPreview, duration);
                    }
                    else
                    {
                        TryDynamicHighlight(g, HighlightType.Glowing);
                    }                   
                }
            }
        }

        // Fisheries and water pumps also run the cursor-centred preview scan, with radius 8 and 5
        // respectively. That scan has no distance cap and keeps statically flagged cells,
        // recoloured Glowing.
        if (buildingType == BuildingType.Fishery)
        {
            // Scan for terrain highlights that will be combined with the static ones
            QueueTerrainHighlights(8);

            foreach (GridPos g in cursor.potentialLinkedPositions)
            {
                TryDynamicHighlight(g, HighlightType.Glowing);
            }
        }
        else if (buildingType == BuildingType.WaterPump)
        {
            // Scan for terrain highlights that will be combined with the static ones
            QueueTerrainHighlights(5);
        }      
    }

    /// <summary>
    /// Static shortcut for an existing-link outline; it needs Instance to be set.
    /// </summary>
    public static void HighlightExistingLink(WorldEntity e, PreviewDuration duration)
    {
        Instance.SetSecondaryHighlight(e, SecondaryHighlightType.ExistingLinkIndicator, duration);
    }

    /// <summary>
    /// Sets outline precedence. A static call always adds the entity to staticHighlights and sets
    /// its type. A dynamic call on an entity already in staticHighlights returns without changing
    /// anything. A static call on an entity already in dynamicHighlights leaves it there too, and
    /// ClearDynamicEffects then keeps its outline because it is in the static set. Every accepted
    /// call marks the entity stale; null is ignored.
    /// </summary>
    public void SetSecondaryHighlight(WorldEntity e, SecondaryHighlightType highlightType, PreviewDuration duration)
    {
        if(e == null)
        {
            return;
        }

        if (duration == PreviewDuration.Static)
        {
            // Static highlights supercede dynamic highlights
            staticHighlights.Add(e);
        }
        else
        {
            // Don't highlight anything that is flagged as statically worked with
            if (staticHighlights.Contains(e))
            {
                return;
            }

            dynamicHighlights.Add(e);
        }

        e.secondaryHighlightType = highlightType;
        e.isHighlightArray = true;

        FlagStaleHighlight(e);
    }

    private void FlagStaleHighlight(WorldEntity e)
    {
        staleHighlights.Add(e);
    }

    /// <summary>
    /// Every stored position must have a block, since the result is used without a check. Buildings
    /// get a dynamic PotentialTargetIndicator outline. Path structures get a one-cell static cube,
    /// which stays until the next static clear rather than the next dynamic one.
    /// </summary>
    public void HighlightValidDropoffTargets()
    {
        PreviewDuration duration = PreviewDuration.Dynamic;

        foreach(GridPos p in validDropoffTargets)
        {
            Block block = BlockManager.Instance.GetBlock(p);
            
            if(block.building != null)
            {
                SetSecondaryHighlight(block.building, SecondaryHighlightType.PotentialTargetIndicator, duration);
            }

            if(block.pathStructure != null)
            {
                // Highlight with a static flag that will overlap with other static flags
                DrawAreaOfEffect(p, 1, true, PreviewDuration.Static);
            }
        }
    }

    /// <summary>
    /// Flags the building's linked water cells Hydrated and draws its area-of-effect cube when its
    /// type shows one. It also outlines linked structures for a PowerGear, and every linked item
    /// source for any building.
    /// </summary>
    private void HighlightConnectedToBuilding(Building b, PreviewDuration duration)
    {
        if (b.linkedWaterPositions != null)
        {
            foreach (GridPos linkedWaterPos in b.linkedWaterPositions)
            {
                TryFlag(linkedWaterPos, HighlightType.Hydrated, duration);
            }
        }

        if (Building.ShouldDisplayAreaOfEffect(b.type))
        {
            DrawBuildingAreaOfEffect(b.type, b.block.Position, true, duration);
        }

        if (b.type == BuildingType.PowerGear)
        {
            foreach (Structure s in b.linkedStructures.childEntities)
            {
                SetSecondaryHighlight(s, SecondaryHighlightType.ExistingLinkIndicator, duration);
            }
        }

        foreach (ItemSource itemSource in b.linkedItemSources.childEntities)
        {
            SetSecondaryHighlight(itemSource, SecondaryHighlightType.ExistingLinkIndicator, duration);
        }
    }

    /// <summary>
    /// Rail access arrows come from their own pool, so they are reset together with the dynamic
    /// tier.
    /// </summary>
    private static PreviewTile GetAccessTypePreviewTilePooled()
    {
        return Instance.accessTypeTilePoolDynamic.PooledObject();
    }

    /// <summary>
    /// The tile belongs to no pool, so the caller owns it. The overlay plane code records its tiles
    /// in manaPlaneHighlights and destroys them on each rebuild.
    /// </summary>
    public static PreviewTile GetPreviewTileUnpooled()
    {
        return Instantiate(PrefabManager.Instance.buildTerrainPreview).GetComponent<PreviewTile>();
    }

    /// <summary>
    /// Adds static flags not tied to the selection. The primary action adds its flags first through
    /// its callback. Then one affinity layer is drawn for each data overlay the menu is showing;
    /// the four checks are independent, so several layers can show at once.
    /// </summary>
    private void DrawStaticFlaggedPositions()
    {
        // Allow additional flags by the action
        cursor.primaryAction?.CalcStaticAreasOfEffect(this);

        if (Menu.Instance.IsShowingData(DataOverlayAttribute.Crops))
        {
            StaticFlagAffinity(ItemType.FilterFarmOutput);
        }

        if (Menu.Instance.IsShowingData(DataOverlayAttribute.Trees))
        {
            StaticFlagAffinity(ItemType.FilterForesterOutput);
        }

        if (Menu.Instance.IsShowingData(DataOverlayAttribute.Ore))
        {
            StaticFlagAffinity(ItemType.FilterMineOutput);
        }

        if (Menu.Instance.IsShowingData(DataOverlayAttribute.Fish))
        {
            StaticFlagAffinity(ItemType.Fish);
        }
    }

    /// <summary>
    /// Only fishing boats add anything here: the fish affinity tiles.
    /// </summary>
    public void CalcStaticAreasOfEffect(ItemType workerType)
    {
        if (workerType == ItemType.FishingBoat)
        {
            this.StaticFlagAffinity(ItemType.Fish);          
        }
    }

    /// <summary>
    /// Static backdrop for placing a building type. Flags are added by town role first (base,
    /// market, lodge, production), then by production type, then any area of effect. Last come
    /// structures, parent buildings and child buildings linked to the type in the Crafting tables.
    /// A type missing from a table just skips that step.
    /// </summary>
    public void DrawStaticHighlightsForPlaceBuilding(BuildingType buildingType)
    {
        // negative the repetition, scan the target ahead of time for the locations needed
        if (buildingType == BuildingType.Base)
        {
            // Placing a base flags the footprints of all town buildings and every market's
            // influence cells Solid.
            StaticFlagFootprints();
            StaticFlagMarketInfluenceGrid();
        }
        else if(BuildingExtensions.IsMarket(buildingType))
        {
            // We want to show all possible house positions for markets
            foreach (House house in BuildingManager.Instance.cachedHouses)
            {
                // Placing a market flags the footprint of every house Solid, so all candidate
                // houses stand out.
                foreach (GridPos pos in house.cachedFootprint)
                {
                    TryStaticFlag(pos, HighlightType.Solid);
                }
            }
            // conditional on allowing bases to join markets
            if (GameManager.allowBasesToJoinMarkets)
            {
                // show bases as well
                foreach (Base baseBuilding in BuildingManager.Instance.cachedBases)
                {
                    foreach (GridPos pos in baseBuilding.cachedFootprint)
                    {
                        TryStaticFlag(pos, HighlightType.Solid);
                    }

                    foreach (GridPos pos in baseBuilding.cachedInfluenceNetwork)
                    {
                        TryStaticFlag(pos, HighlightType.Solid);
                    }

                    foreach (GridPos pos in baseBuilding.actualTownPositions)
                    {
                        // TryFlag with Static routes to TryStaticFlag, so this is the same merge
                        // as the direct calls above.
                        TryFlag(pos, HighlightType.Default, PreviewDuration.Static);
                    }
                }
            }
        }
        else if (buildingType == BuildingType.Lodge)
        {
            this.StaticFlagMarketInfluenceGrid();
            if (GameManager.allowBasesToJoinMarkets)
            {
                this.StaticFlagInfluenceGrid(BuildingType.Base);
            }
            foreach (Base baseBuilding in BuildingManager.Instance.cachedBases)
            {
                foreach (GridPos pos in baseBuilding.actualTownPositions)
                {
                    TryFlag(pos, HighlightType.Default, PreviewDuration.Static);
                }

                foreach (GridPos pos in baseBuilding.townRoadPositions)
                {
                    TryFlag(pos, HighlightType.Solid, PreviewDuration.Static);
                }
            }
        }
        else if (BuildingExtensions.IsProductionTownBuilding(buildingType))
        {
            // Production town buildings see every base's town cells, plus the borders of houses
            // that stand apart from a town when solo-house bonuses are on.
            foreach (Base baseBuilding in BuildingManager.Instance.cachedBases)
            {
                foreach (GridPos pos in baseBuilding.actualTownPositions)
                {
                    TryFlag(pos, HighlightType.Default, PreviewDuration.Static);
                }
            }

            if (GameManager.allowSoloHouseBonuses)
            {
                foreach (House house in BuildingManager.Instance.cachedHouses)
                {
                    if (house.HasBordersIndependentOfTown())
                    {
                        foreach (GridPos pos in house.cachedTownBorderEffect)
                        {
                            TryFlag(pos, HighlightType.Default, PreviewDuration.Static);
                        }
                    }
                }
            }
        }

        // A second chain, independent of the first, so one type can collect flags from both.
        if (buildingType == BuildingType.Mine)
        {
            StaticFlagMiningInfluenceGrid();
            StaticFlagStructuresOfType(StructureType.MineShaft);
            StaticFlagAffinity(ItemType.FilterMineOutput);
        }
        else if (buildingType == BuildingType.EarthShrine)
        {
            StaticFlagMiningInfluenceGrid();
            StaticFlagStructuresOfType(StructureType.MineShaft);
        }
        else if (buildingType == BuildingType.PowerGear)
        {
            StaticFlagStructuresOfType(StructureType.RailPowered);
        }
        else if (buildingType == BuildingType.Fishery)
        {
            // Scan for terrain highlights
            StaticFlagAffinity(ItemType.Fish);
        }
        else if (buildingType == BuildingType.Farm)
        {
            StaticFlagAffinity(ItemType.FilterFarmOutput);
        }
        else if (buildingType == BuildingType.Forester)
        {
            StaticFlagAffinity(ItemType.FilterForesterOutput);
        }

        // Only existing buildings of this type are added to staticAreaOfEffectBuildings; the
        // building being placed has its area drawn by the dynamic pass.
        if (Building.ShouldDisplayAreaOfEffect(buildingType))
        {
            AddStaticAreaOfEffectFlag(buildingType);
        }
       
        // We shouldn't need to hydrate the grid since that's where it would come from

        if (Crafting.buildingPotentialStructureLinks.TryGetValue(buildingType, out HashSet<StructureType> structures))
        {
            foreach (StructureType structureType in structures)
            {
                StaticFlagStructuresOfType(structureType);
            }
        }

        // Parent buildings contribute their area of effect, while child buildings below are
        // outlined instead.
        if (Crafting.linkableParentBuildings.TryGetValue(buildingType, out HashSet<BuildingType> parents))
        {
            foreach (BuildingType b in parents)
            {
                AddStaticAreaOfEffectFlag(b);
            }
        }

        if (Crafting.linkableChildBuildings.TryGetValue(buildingType, out HashSet<BuildingType> children))
        {
            foreach (BuildingType t in children)
            {
                AddStaticHighlightFlag(t);
            }
        }      
    }

    /// <summary>
    /// Static backdrop while placing a structure type. The planter and mine-shaft branches return
    /// after their own flags. House–market connectors flag town footprints and market influence,
    /// plus base influence when bases may join markets. Other types flag nothing.
    /// </summary>
    public void CalcStaticAreasOfEffect(StructureType structureType)
    {
        if(structureType == StructureType.FarmTile)
        {
            StaticFlagPositionsForBuildingType(BuildingType.Farm);
            StaticFlagAffinity(ItemType.FilterFarmOutput);
            return;
        }

        if (structureType == StructureType.TreePlanter)
        {
            StaticFlagPositionsForBuildingType(BuildingType.Forester);
            StaticFlagAffinity(ItemType.FilterForesterOutput);
            return;
        }

        if (structureType == StructureType.OmniPlanter)
        {
            StaticFlagPositionsForBuildingType(BuildingType.Mine);
            StaticFlagPositionsForBuildingType(BuildingType.EarthShrine);           
            StaticFlagAffinity(ItemType.FilterMineOutput);
            StaticFlagMiningInfluenceGrid();
            return;
        }

        if (structureType == StructureType.MineShaft)
        {
            this.StaticFlagMiningInfluenceGrid();
            return;
        }

        if (Structure.IsHouseMarketConnector(structureType))
        {
            if (GameManager.allowBasesToJoinMarkets)
            {
                this.StaticFlagInfluenceGrid(BuildingType.Base);
            }
            this.StaticFlagFootprints();
            this.StaticFlagMarketInfluenceGrid();
        }
    }

    /// <summary>
    /// Planting nothing does nothing. A planted item may match several output filters, and each
    /// match adds its own buildings; affinity tiles for the item itself are always drawn.
    /// </summary>
    public void StaticFlagPlantingTargets(ItemType plantedItem)
    {
        if(plantedItem != ItemType.None)
        {
            if (Item.MatchesFilterCache(plantedItem, ItemType.FilterFarmOutput))
            {
                AddStaticAreaOfEffectFlag(BuildingType.Farm);
            }

            if (Item.MatchesFilterCache(plantedItem, ItemType.FilterForesterOutput))
            {
                AddStaticAreaOfEffectFlag(BuildingType.Forester);
            }

            if (Item.MatchesFilterCache(plantedItem, ItemType.FilterMineOutput))
            {
                StaticFlagPositionsForBuildingType(BuildingType.Mine);
            }

            if (plantedItem == ItemType.Fish)
            {
                StaticFlagPositionsForBuildingType(BuildingType.Fishery);
            }

            StaticFlagAffinity(plantedItem);
        }
    }

    /// <summary>
    /// Picks the mesh and dictionary of one tier and rebuilds the mesh from it, reading
    /// clampHighlightsToSeaLevel as it stands at this moment. Both passes call this last, after
    /// every cell flag is in.
    /// </summary>
    private void DrawTerrainHighlights(float heightOffset, PreviewDuration duration)
    {
        DynamicMesh mesh = duration == PreviewDuration.Dynamic ? megaMeshDynamic : megaMeshStatic;
        Dictionary<GridPos, HighlightType> dictionary = duration == PreviewDuration.Dynamic ? dynamicHighlightPositions : staticFlaggedPositions;

        mesh.SetMeshFromValues(dictionary, clampHighlightsToSeaLevel);
        mesh.transform.position = new Vector3(0, heightOffset, 0);
    }

    private void DrawStaticHighlightPositions()
    {
    }

    /// <summary>
    /// Runs StaticFlagInfluenceGrid for every type listed in Crafting.marketTypes.
    /// </summary>
    public void StaticFlagMarketInfluenceGrid()
    {
        foreach (BuildingType t in Crafting.marketTypes)
        {
            StaticFlagInfluenceGrid(t);
        }       
    }

    /// <summary>
    /// Routes a flag to the static or dynamic dictionary by duration.
    /// </summary>
    private void TryFlag(GridPos p, HighlightType t, PreviewDuration d)
    {
        if(d == PreviewDuration.Static)
        {
            TryStaticFlag(p, t);
            return;
        }

        TryDynamicHighlight(p, t);
    }

    /// <summary>
    /// Keeps the larger HighlightType per cell under the enum's ordering. When a later call brings
    /// a type that compares greater, it replaces the stored one; a type that compares lower is
    /// ignored. The final value is the same whatever the call order.
    /// </summary>
    private void TryStaticFlag(GridPos p, HighlightType t)
    {
        if (!staticFlaggedPositions.TryGetValue(p, out HighlightType existingFlagType) || existingFlagType < t)
        {
            staticFlaggedPositions[p] = t;
        }
    }

    /// <summary>
    /// Same max-merge rule as TryStaticFlag, applied to the dynamic dictionary.
    /// </summary>
    public void TryDynamicHighlight(GridPos p, HighlightType t)
    {
        if (!dynamicHighlightPositions.TryGetValue(p, out HighlightType existingFlagType) || existingFlagType < t)
        {
            dynamicHighlightPositions[p] = t;
        }
    }

    /// <summary>
    /// Every building filed under Mine is cast to Mine, and its shaft cells are flagged Default at
    /// their stored heights. Unlike DrawHighlightsForWorldEntity, this does not project them to the
    /// surface.
    /// </summary>
    public void StaticFlagMiningInfluenceGrid()
    {
        HashSet<Building> mineShafts = BuildingManager.Instance.buildings.GetList(BuildingType.Mine);

        if (mineShafts != null)
        {
            foreach (Building s in mineShafts)
            {
                foreach (GridPos p in ((Mine)s).cachedMineShaftNetwork)
                {
                    TryStaticFlag(p, HighlightType.Default);
                }
            }
        }
    }

    /// <summary>
    /// Flags every footprint cell of every town building type Solid; buildings without a cached
    /// footprint are skipped.
    /// </summary>
    public void StaticFlagFootprints()
    {
        foreach (var kvp in BuildingManager.Instance.buildings.dictionary)
        {
            if (BuildingExtensions.IsTownBuilding(kvp.Key))
            {
                foreach (Building b in kvp.Value)
                {
                    if (b.cachedFootprint != null)
                    {
                        foreach (GridPos p in b.cachedFootprint)
                        {
                            TryStaticFlag(p, HighlightType.Solid);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Works for any building type despite the local variable's name. Each building's influence
    /// network cells are flagged Solid, and buildings without one are skipped.
    /// </summary>
    public void StaticFlagInfluenceGrid(BuildingType t)
    {
        if (BuildingManager.Instance.buildings.dictionary.TryGetValue(t, out HashSet<Building> markets))
        {
            foreach (Building m in markets)
            {
                if (m.cachedInfluenceNetwork != null)
                {
                    foreach (GridPos p in m.cachedInfluenceNetwork)
                    {
                        TryStaticFlag(p, HighlightType.Solid);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Overlay structures are flagged at the terrain surface below them with the Overlay type; all
    /// others are flagged Default at their own cell.
    /// </summary>
    public void StaticFlagStructuresOfType(StructureType type)
    {
        HashSet<Structure> structures = BuildingManager.Instance.structures.GetList(type);

        if (structures != null)
        {
            foreach (Structure s in structures)
            {
                if (s.block.isOverlay)
                {
                       int minY = TerrainManager.MinBlockYForGlobalCoord(s.block.Position.x, s.block.Position.z);

                    TryStaticFlag(s.block.Position.WithGridHeight(minY), HighlightType.Overlay);
                }
                else
                {
                    TryStaticFlag(s.block.Position, HighlightType.Default);
                }               
            }
        }
    }

    /// <summary>
    /// Outlines every existing building of a type in the static tier.
    /// </summary>
    private void AddStaticHighlightFlag(BuildingType t)
    {
        HashSet<Building> buildingList = BuildingManager.Instance.buildings.GetList(t);

        if (buildingList != null)
        {
            foreach (Building b in buildingList)
            {
                SetSecondaryHighlight(b, SecondaryHighlightType.ExistingLinkIndicator, PreviewDuration.Static);
            }
        }
    }

    /// <summary>
    /// Queues every existing building of a type for DrawStaticAreaOfEffectForFlaggedBuildings.
    /// </summary>
    private void AddStaticAreaOfEffectFlag(BuildingType type)
    {
        var buildingList = BuildingManager.Instance.buildings.GetList(type);

        if (buildingList != null)
        {
            foreach (Building b in buildingList)
            {
                staticAreaOfEffectBuildings.Add(b);
            }
        }
    }

    /// <summary>
    /// Draws affinity directly as pooled static tiles rather than through staticFlaggedPositions,
    /// so these tiles bypass the mesh and its merge. Only purchased terrain containers are scanned,
    /// and each local affinity key is shifted by the container's minimum grid coordinate. Fish
    /// tiles lie flat at y 0 with scale 0.2. Other matches sit at the terrain height of their cell
    /// and are scaled by the growth value divided by 1000, so 750 gives 0.75; with no growth entry
    /// the scale is 1.
    /// </summary>
    public void StaticFlagAffinity(ItemType t)
    {
        foreach (var kvp in TerrainManager.Instance.terrainDictionary)
        {
            TerrainContainer tc = kvp.Value;
            if (!tc.isPurchased)
            {
                continue;
            }

            // Check each affinity value
            foreach (var affinityValue in tc.affinityMap)
            {
                if (Item.MatchesFilterCache(affinityValue.Value, t))
                {
                    Coord localPos = affinityValue.Key;

                    if (t == ItemType.Fish)
                    {
                        // Fish are not in the terrain footprint
                        GridPos globalPos = new GridPos(localPos.x + tc.minGridPosCoord.x, 0, localPos.z + tc.minGridPosCoord.z);
                        GetPooledPreviewTile(PreviewDuration.Static).DrawFlatTile(globalPos, HighlightType.Glowing, 0.2f);
                    }
                    else
                    {
                        int posTerrainHeight = kvp.Value.minHeights[localPos.x, localPos.z];
                        GridPos globalPos = new GridPos(localPos.x + tc.minGridPosCoord.x, posTerrainHeight, localPos.z + tc.minGridPosCoord.z);

                        PreviewTile previewTile = GetPooledPreviewTile(PreviewDuration.Static);

                        float scale = 1.0f;

                        if (tc.affinityGrowthMap.TryGetValue(affinityValue.Key, out int growthPercent))
                        {
                            scale = growthPercent / 1000f;
                        }

                        previewTile.AdjustMeshAndMaterial(globalPos, HighlightType.Affinity, scale);
                    }
                }
            }
        }
    }

    // This does not pull in the affiliated buildings areas of effects, just the positions of the building
    public void StaticFlagPositionsForBuildingType(BuildingType type)
    {
        // For each building of the type, its potential linked cells are recomputed into a fresh
        // set from type, position, facing and upgrade count, then flagged Default. The building is
        // also queued so its area of effect and water cells are drawn later.
        HashSet<Building> relevantBuildings = BuildingManager.Instance.buildings.GetList(type);

        if(relevantBuildings != null)
        {
            foreach (Building b in relevantBuildings)
            {
                HashSet<GridPos> relevantBuildingPositions = GameUtility.GetFreshGridPosSet();
                Building.LoadPotentialLinkedPositions(relevantBuildingPositions, type, b.block.Position, b.facingDir, b.primaryUpgradeCount);

                foreach (GridPos pos in relevantBuildingPositions)
                {
                    TryStaticFlag(pos, HighlightType.Default);
                }

                staticAreaOfEffectBuildings.Add(b);
            }
        }
    }

    /// <summary>
    /// Must run after every static flagging step, since those steps add to
    /// staticAreaOfEffectBuildings. Draws each building's cube when its type shows one and flags
    /// its linked water cells Hydrated.
    /// </summary>
    private void DrawStaticAreaOfEffectForFlaggedBuildings()
    {
        foreach (var b in staticAreaOfEffectBuildings)
        {
            if (Building.ShouldDisplayAreaOfEffect(b.type))
            {
                DrawBuildingAreaOfEffect(b.type, b.block.Position, true, PreviewDuration.Static);
            }

            if (b.linkedWaterPositions != null)
            {
                foreach (GridPos hydroPos in b.linkedWaterPositions)
                {
                    TryStaticFlag(hydroPos, HighlightType.Hydrated);
                }
            }
        }
    }

    /// <summary>
    /// Only structures whose block sits exactly at terrain surface height get a connection
    /// indicator, of diameter 1, at their transform position.
    /// </summary>
    private void AddOverlayHighlightForGroundedStructures(StructureType structureType)
    {
        HashSet<Structure> structures = BuildingManager.Instance.structures.GetList(structureType);

        if (structures != null)
        {
            foreach (Structure s in structures)
            {
                int minY = TerrainManager.MinBlockYForGlobalCoord(s.block.Position.x, s.block.Position.z);

                // Find the connectors on the surface
                if(s.block.Position.y == minY)
                {
                    AddOverlayConnectionIndicator(s.transform.position, true, 1);
                }
                
            }
        }
    }

    /// <summary>
    /// Creates an unpooled tile and records it in manaPlaneHighlights so
    /// CreateOverlayPlaneHighlights can destroy it later. It then applies the overlay connection
    /// material with the given highlight state.
    /// </summary>
    private void AddOverlayConnectionIndicator(Vector3 position, Boolean highlight, Single diameter)
    {
        PreviewTile t = GetPreviewTileUnpooled();
        Transform transform = t.transform;
        transform.position = position;
        transform.localScale = new Vector3(diameter, 1, diameter);
        manaPlaneHighlights.Add(t);

        MaterialManager.AssignToOverlayConnectionIndicator(t.tileRenderer, highlight);
    }

    /// <summary>
    /// Each foundation cell at terrain surface height gets a 0.9-wide indicator at world height
    /// -0.5. If there is at least one, a background plane is added at y -1 under the building: 1.2
    /// wide when footprintOverride is 1, 3 wide otherwise. Buildings with no grounded foundation
    /// cell get nothing.
    /// </summary>
    private void TryAddBuildingOverlayHighlights(Building b)
    {
        Boolean containsHighlight = false;

        bool highlight = b.ShouldHighlightForLayer(Menu.Instance.OverlayState());

        foreach (GridPos p in Building.FoundationPositions(b.type, b.block.Position, b.facingDir))
        {
            // Find the ground positions
            int minY = TerrainManager.MinBlockYForGlobalCoord(p.x, p.z);
            if (p.y == minY)
            {
                containsHighlight = true;
                var conHighlight = p.WithWorldHeight(-0.5f);
                AddOverlayConnectionIndicator(conHighlight, highlight, 0.9f);
            }
        }

        if (containsHighlight)
        {
            // Add the underlying plane
            PreviewTile t = GetPreviewTileUnpooled();
            t.transform.position = new Vector3(b.block.Position.x, -1, b.block.Position.z);

            if (b.def.footprintOverride == 1)
            {
                t.transform.localScale = new Vector3(1.2f, 1, 1.2f);
            }
            else
            {
                t.transform.localScale = new Vector3(3, 1, 3);
            }

            manaPlaneHighlights.Add(t);
            MaterialManager.AssignToOverlayBackground(t.tileRenderer);
        }
    }

    /// <summary>
    /// Rebuilds the overlay planes from nothing, destroying every previous tile first. The Steam,
    /// Omni, Water and Mana layers process all buildings plus the grounded connectors of their
    /// matching structure type. Mining processes only mines. Any other layer leaves the planes
    /// cleared.
    /// </summary>
    private void CreateOverlayPlaneHighlights(StructureOverlayLayer layer)
    {
        // Cleanup the existing highlights
        foreach (var i in manaPlaneHighlights)
        {
            Destroy(i.gameObject);
        }

        manaPlaneHighlights.Clear();

        switch (layer)
        {
            case StructureOverlayLayer.Steam:
                foreach (var kvp in BuildingManager.Instance.buildings.dictionary)
                {
                    foreach (Building b in kvp.Value)
                    {
                        TryAddBuildingOverlayHighlights(b);
                    }
                }

                AddOverlayHighlightForGroundedStructures(StructureType.SteamConnector);

                break;
            case StructureOverlayLayer.Omni:
                foreach (var kvp in BuildingManager.Instance.buildings.dictionary)
                {
                    foreach (Building b in kvp.Value)
                    {
                        TryAddBuildingOverlayHighlights(b);
                    }
                }

                AddOverlayHighlightForGroundedStructures(StructureType.OmniConnector);

                break;
            case StructureOverlayLayer.Water:
                foreach (var kvp in BuildingManager.Instance.buildings.dictionary)
                {
                    foreach (Building b in kvp.Value)
                    {
                        TryAddBuildingOverlayHighlights(b);
                    }
                }

                AddOverlayHighlightForGroundedStructures(StructureType.WaterConnector);

                break;
            case StructureOverlayLayer.Mana:
                foreach (var kvp in BuildingManager.Instance.buildings.dictionary)
                {
                    foreach (Building b in kvp.Value)
                    {
                        TryAddBuildingOverlayHighlights(b);
                    }
                }

                AddOverlayHighlightForGroundedStructures(StructureType.ManaConsumer);

                break;
            case StructureOverlayLayer.Mining:
                HashSet<Building> mines = BuildingManager.Instance.buildings.GetList(BuildingType.Mine);

                if(mines != null)
                {
                    foreach(Building b in mines)
                    {
                        TryAddBuildingOverlayHighlights(b);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Runs a cursor-centred scan of the given radius with no diamond cap (Int32.MaxValue distance)
    /// that also keeps statically flagged cells.
    /// </summary>
    public void QueueTerrainHighlights(int radius)
    {
        DrawPreviewTiles(radius, Int32.MaxValue, true);
    }

    /// <summary>
    /// Goes by the fill state alone: returns false only when the cell's foundation data is
    /// EmptyButSupported, and true for every other state.
    /// </summary>
    public static Boolean SkipHighlightDueToUnevenFillState(GridPos topPos)
    {
        if(BlockManager.Instance.FoundationDataForPos(topPos).fillState == GroundFillState.EmptyButSupported)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Flags a (2r+1) by (2r+1) square, offsetting origin by x and z with zero y, so radius 2
    /// covers 25 cells. A column is skipped when its terrain surface lies above the cursor's action
    /// position.
    /// </summary>
    public void DrawFlatPreviewTiles(GridPos origin, int radius, HighlightType highlightType)
    {
        for (int x = -radius; x <= radius; x++)
        {
            for (int z = -radius; z <= radius; z++)
            {
                GridPos pos = origin.Offset(new GridPos(x, 0, z));
                                    
                var relevantPosY = TerrainManager.MinBlockYForGlobalCoord(pos.x, pos.z);
                // Don't show potential target zones above our tool's radius
                if (relevantPosY <= cursor.highlightedTarget.actionPosition.y)
                {
                    TryDynamicHighlight(pos, highlightType);
                }
            }
        }
    }

    /// <summary>
    /// Draws the square as pooled dynamic tiles straight away, not through the dictionary, all with
    /// the Overlay type at origin's height.
    /// </summary>
    public void DrawOverlayTiles(GridPos origin, int radius)
    {
        for (int x = -radius; x <= radius; x++)
        {
            for (int z = -radius; z <= radius; z++)
            {
                GridPos pos = new GridPos(origin.x + x, origin.y, origin.z + z);

                GetPooledPreviewTile(PreviewDuration.Dynamic).DrawFlatTile(pos, HighlightType.Overlay, 1);
            }
        }
    }

    /// <summary>
    /// Scans a square of radius cells around the cursor's action position, cut to a diamond by
    /// maxBlockDistance on |x| + |z|. Radius 5 with distance 3 keeps 25 of 121 cells.
    /// TryGetPreviewActionPos moves each cell to a nearby surface cell, and the primary action
    /// colours it, so the action must be non-null here. The debug hide switch skips the whole scan.
    /// </summary>
    public void DrawPreviewTiles(int radius, int maxBlockDistance, Boolean highlightFlaggedTiles)
    {
        if (DebugCommands.hideHighlightTiles)
        {
            return;
        }

        Boolean considerHydration = cursor.primaryAction.HighlightWaterTiles();
        
        for (int x = -radius; x <= radius; x++)
        {
            for (int z = -radius; z <= radius; z++)
            {
                if (Mathf.Abs(x) + Mathf.Abs(z) > maxBlockDistance)
                {
                    continue;
                }

                GridPos pos = new GridPos(x, 0, z);

                pos = cursor.highlightedTarget.actionPosition.Offset(pos);

                if (TryGetPreviewActionPos(in pos, out GridPos previewPosition))
                {
                    // Without highlightFlaggedTiles, cells already in the static dictionary are
                    // left to the static mesh; with it, they are kept and recoloured Glowing.
                    if (highlightFlaggedTiles || !staticFlaggedPositions.ContainsKey(previewPosition))
                    {
                        HighlightType highlightType = cursor.primaryAction.HighlightTypeForPosition(previewPosition);

                        // A Default answer from the action means nothing is drawn for this cell,
                        // not even an access arrow.
                        if (highlightType != HighlightType.Default)
                        {
                            // If it conflicts with the default highlights, we probably should highlight it in gold and solid to indicate an established link
                            if (highlightFlaggedTiles && staticFlaggedPositions.ContainsKey(previewPosition))
                            {
                                highlightType = HighlightType.Glowing;
                            }

                            // Hydrated tiles provide 3 mana to their base, expensive...
                            else if (considerHydration && BlockManager.Instance.IsWaterAdjacent(previewPosition))
                            {
                                highlightType = HighlightType.Hydrated;
                            }

                            TryDynamicHighlight(previewPosition, highlightType);

                            // While placing rail, cells whose default access is In or Out get an
                            // arrow raised 0.25 above the cell. An In arrow faces the returned
                            // direction and an Out arrow its inverse; other access types draw no
                            // arrow.
                            if (StructureExtensions.IsRail(cursor.cursorStructureType))
                            {
                                AccessType type = BlockManager.Instance.DefaultAccessForPos(cursor.cursorStructureType, previewPosition, out int direction);

                                if (type == AccessType.In)
                                {
                                    PreviewTile pt = GetAccessTypePreviewTilePooled();
                                    pt.LoadAccessType(type);
                                    pt.transform.position = previewPosition.WorldVectorPlus(0.25f);
                                    pt.transform.rotation = GridData.RotationForDir(direction);
                                }
                                else if (type == AccessType.Out)
                                {
                                    PreviewTile pt = GetAccessTypePreviewTilePooled();
                                    pt.LoadAccessType(type);
                                    pt.transform.position = previewPosition.WorldVectorPlus(0.25f);
                                    pt.transform.rotation = GridData.RotationForDir(GridData.Inverse(direction));
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Finds where a preview should land within five cells of initialPos. At or below the terrain
    /// surface, it searches upwards from initialPos itself for the first cell whose combined fill
    /// is not Full. Above the surface, it searches downwards for the first cell with foundation
    /// fill. For y 3 with the surface at 5, it checks y 3 to 7. With no hit it returns false and
    /// GridPos.Zero.
    /// </summary>
    public Boolean TryGetPreviewActionPos(in GridPos initialPos, out GridPos previewPos)
    {
        int initialPosY = initialPos.y;

        int minY = TerrainManager.MinBlockYForGlobalCoord(initialPos.x, initialPos.z);
        if (initialPosY <= minY)
        {
            // attempt to highlight position ahead
            for (int i = 0; i < 5; i++)
            {
                GridPos newPos = new GridPos(initialPos.x, initialPosY + i, initialPos.z);

                var combinedFillData = BlockManager.Instance.CombinedFillDataForPos(newPos);

                if (combinedFillData.fillState != GroundFillState.Full)
                {
                    previewPos = newPos;
                    return true;
                }
            }
        }
        else if (initialPosY > minY)
        {
            for (int d = 0; d < 5; d++)
            {
                GridPos newPos = new GridPos(initialPos.x, initialPosY - d, initialPos.z);

                if (BlockManager.Instance.FoundationDataForPos(newPos).IsFoundationFill())
                {
                    previewPos = newPos;
                    return true;
                }
            }
        }

        previewPos = GridPos.Zero;
        return false;
    }

    /// <summary>
    /// Static outlines lose their flag and are queued for recalculation, but their
    /// secondaryHighlightType is left as it was. All static pools, flags and queued area buildings
    /// are emptied, and the static mesh is hidden until the next draw.
    /// </summary>
    private void ClearStaticEffects()
    {
        // Static highlights fade out first to prevent a frame where there are no highlights
        foreach (WorldEntity e in staticHighlights)
        {
            e.isHighlightArray = false;
            FlagStaleHighlight(e);
        }
                
        staticHighlights.Clear();

        tilePoolStatic.Reset();
        areaOfEffectCubePoolStatic.Reset();
        previewLinePoolStatic.Reset();
        
        staticAreaOfEffectBuildings.Clear();
        staticFlaggedPositions.Clear();

        areaOfEffectSpherePoolStatic.Reset();

        if(null != megaMeshStatic)
        {
            megaMeshStatic.gameObject.SetActive(false);
        }        
    }

    /// <summary>
    /// Resets the dynamic pools and the dictionary. Each dynamically outlined entity keeps its
    /// outline only when it is also statically outlined; otherwise both its outline flag and its
    /// type are cleared. Every one of them is queued for recalculation.
    /// </summary>
    private void ClearDynamicEffects()
    {
        tilePoolHighlight.Reset();
        accessTypeTilePoolDynamic.Reset();
        previewLinePoolDynamic.Reset();

        dynamicHighlightPositions.Clear();

        foreach (WorldEntity e in dynamicHighlights)
        {
            // Don't flip off highlights shared with static flags
            e.isHighlightArray = staticHighlights.Contains(e);

            if (!e.isHighlightArray)
            {
                e.secondaryHighlightType = SecondaryHighlightType.None;
            }
            
            FlagStaleHighlight(e);            
        }

        dynamicHighlights.Clear();

        areaOfEffectSpherePoolDynamic.Reset();
        areaOfEffectCubePoolDynamic.Reset();

        if (null != megaMeshDynamic)
        {
            megaMeshDynamic.gameObject.SetActive(false);
        }        
    }

    /// <summary>
    /// The GetPooled methods below share one rule: Static draws from the static pool and any other
    /// duration from the dynamic one. Each object stays out until its tier is next reset.
    /// </summary>
    public AreaOfEffect GetPooledAreaOfEffectCube(PreviewDuration duration)
    {
        if (duration == PreviewDuration.Static)
        {
            return areaOfEffectCubePoolStatic.PooledObject();
        }

        return areaOfEffectCubePoolDynamic.PooledObject();
    }

    public AreaOfEffect GetPooledSphereAreaOfEffect(PreviewDuration duration)
    {
        if (duration == PreviewDuration.Static)
        {
            return areaOfEffectSpherePoolStatic.PooledObject();
        }

        return areaOfEffectSpherePoolDynamic.PooledObject();
    }

    public PreviewTile GetPooledPreviewTile(PreviewDuration duration)
    {
        if(duration == PreviewDuration.Static)
        {
            return tilePoolStatic.PooledObject();
        }

        return tilePoolHighlight.PooledObject();
    }

    public PreviewLine GetPooledPreviewLine(PreviewDuration duration)
    {
        if (duration == PreviewDuration.Static)
        {
            return previewLinePoolStatic.PooledObject();
        }

        return previewLinePoolDynamic.PooledObject();
    }

    /// <summary>
    /// For the selected building, scans every agent that has both a start and an end transform.
    /// Agents starting at the building are outlined as selection indicators and get an output arc
    /// from the building to their end target. Agents ending there get a link-preview outline and an
    /// input arc from their start. tempOutputTargets and tempInputTargets allow one arc per
    /// distinct target, while every matching agent is still outlined.
    /// </summary>
    private void DrawStaticPreviewLines(Building b)
    {
        tempInputTargets.Clear();
        tempOutputTargets.Clear();

        foreach (ItemAgent ia in AgentManager.Instance.agents)
        {
            if (ia.targetTransformStart != null && ia.targetTransformEnd != null)
            {                
                if (ia.targetTransformStart.behaviorTarget == b)
                {
                    SetSecondaryHighlight(ia, SecondaryHighlightType.SelectionIndicator, PreviewDuration.Static);

                    BehaviorTarget target = ia.targetTransformEnd.behaviorTarget;

                    if (target != null && !tempOutputTargets.Contains(target))
                    {
                        tempOutputTargets.Add(target);
                        CreatePooledArc(b.ArrowTargetPosition(), target.ArrowTargetPosition(), ColorManager.outputColor, PreviewDuration.Static);
                    }                    
                }
                else if (ia.targetTransformEnd.behaviorTarget == b)
                {
                    SetSecondaryHighlight(ia, SecondaryHighlightType.LinkPreview, PreviewDuration.Static);

                    BehaviorTarget target = ia.targetTransformStart.behaviorTarget;

                    if (target != null && !tempInputTargets.Contains(target))
                    {
                        tempInputTargets.Add(target);
                        CreatePooledArc(target.ArrowTargetPosition(), b.ArrowTargetPosition(), ColorManager.inputColor, PreviewDuration.Static);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Draws one coloured arc from start to end using a line from the given tier's pool.
    /// </summary>
    private void CreatePooledArc(Vector3 start, Vector3 end, Color color, PreviewDuration duration)
    {
        PreviewLine.SetArc(GetPooledPreviewLine(duration).lineRenderer, start, end, color);
    }

    /// <summary>
    /// The static pass. The primary entity adds agent arcs if it is a building, or worker-type
    /// flags if it is an agent. Each selected entity then adds its highlights, unless the Move tool
    /// is active. Data overlays and action flags follow, then the flagged buildings' areas, which
    /// must come after the steps that queue them. The clamp flag is set from the action just before
    /// the mesh is built from every collected flag.
    /// </summary>
    private void DrawStaticEffects()
    {
        if (cursor.selectedWorldEntities.TryGetPrimaryEntity(out WorldEntity entity))
        {
            if (entity is Building building)
            {
                DrawStaticPreviewLines(building);
            }

            if (entity is ItemAgent agent)
            {
                CalcStaticAreasOfEffect(agent.type);
            }            
        }

        if(cursor.cursorTool != CursorTool.Move)
        {
            networkTargetingSources.Clear();

            foreach (WorldEntity we in cursor.selectedWorldEntities.worldEntities)
            {
                DrawHighlightsForWorldEntity(we, PreviewDuration.Static);

                DrawSelectionEffectsForWorldEntity(we);
            }
        }
        
        DrawStaticFlaggedPositions();
        DrawStaticAreaOfEffectForFlaggedBuildings();

        clampHighlightsToSeaLevel = false;
        if(cursor.primaryAction != null)
        {
            clampHighlightsToSeaLevel = cursor.primaryAction.ShouldClampStaticHighlightsToSeaLevel();
        }        

        DrawTerrainHighlights(0.1f, PreviewDuration.Static);
    }

    /// <summary>
    /// True while the cursor is over menus, except when the hovered element sits under a
    /// TargetInventoryPanel, so targeting effects still show while pointing at that panel.
    /// </summary>
    private Boolean HideTargetingEffects()
    {
        if(cursor.isOverMenus)
        {
            if(cursor.highlightedMenuElement != null && cursor.highlightedMenuElement.GetComponentInParent<TargetInventoryPanel>())
            {
                return false;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// The dynamic pass. Lines and link previews come first. Then the clamp flag is reset, and the
    /// action draws its cell highlights if the cursor target is assigned and menus don't hide it.
    /// The dynamic mesh is built last so it includes every flag added above.
    /// </summary>
    private void DrawDynamicEffects()
    {
        DrawDynamicLinkPreviews();
        TestOverlayHighlight();

        DrawDynamicPaths();
        DrawDynamicPreviewLines();

        clampHighlightsToSeaLevel = false;

        if (cursor.highlightedTarget.isAssigned && !HideTargetingEffects())
        {
            cursor.primaryAction?.DrawActionHighlights(this);
        }       

        DrawTerrainHighlights(0.1f, PreviewDuration.Dynamic);
    }

    /// <summary>
    /// Paths only show while assigning worker behaviour, when menus don't hide them and no drag
    /// onto another target is in progress. Pickup, harvest and dropoff previews need at least two
    /// path points; a Move preview draws the path as it is.
    /// </summary>
    private void DrawDynamicPaths()
    {
        if (cursor.IsAssigningWorkerBehavior() && !HideTargetingEffects() && cursor.targetDragDirection != TargetDragDirection.TargetingOther)
        {
            if (cursor.displayedPreviewType == PreviewType.ItemPickup || cursor.displayedPreviewType == PreviewType.Harvest)
            {
                // Show the destination
                ShowWorkerPreviewPath(PreviewDuration.Dynamic);
            }
            else if (cursor.displayedPreviewType == PreviewType.ItemDropoff)
            {
                // Show the destination
                ShowWorkerPreviewPath(PreviewDuration.Dynamic);
            }
            else if (cursor.displayedPreviewType == PreviewType.Move)
            {
                ShowPreviewPath(PreviewDuration.Dynamic, Color.white);
            }            
        }
    }

    /// <summary>
    /// A structure drag in progress draws its drag line and returns, so logic links, worker lines
    /// and sensor arcs are skipped that frame. Otherwise every applicable line is drawn:
    /// highlighted logic links, worker assignment lines, edit arcs for the primary logic entity,
    /// and the links of each selected or hovered logic structure.
    /// </summary>
    private void DrawDynamicPreviewLines()
    {
        PreviewDuration duration = PreviewDuration.Dynamic;

        LogicStructure ls = cursor.highlightedTarget.GetLogicStructure();

        if (cursor.primaryAction is CursorActionCreateStructure csa && csa.primaryDragDirection != StructureDragDirection.None)
        {
            ShowStructureDragLine(csa);
            return;
        }

        foreach (LogicLink logicLink in highlightedLogicLinks)
        {
            if (logicLink.HasSourceEntity() && logicLink.HasTargetEntity())
            {
                CreatePooledArc(logicLink.cachedSource.LogicLinkPosition().WorldVector, logicLink.cachedTarget.LogicLinkPosition().WorldVector, ColorManager.logicMessageColor, duration);
            }
        }

        // Workers setting behavior        
        if (cursor.IsAssigningWorkerBehavior() && !HideTargetingEffects())
        {
            if (cursor.behaviorStartTarget.isAssigned)
            {
                DrawPreviewLineFromAgentToStartTarget();
                DrawPreviewLineFromStartTargetToHighlight();
            }
            else
            {
                // User might be preferring to append instead of clearing commands
                DrawPreviewLineFromLastBehaviorToHighlight();
            }
        }

        if (cursor.PrimaryEntity() is ItemAgent ia)
        {
            // We have to check both conditions to account for a 1 frame delay when selection state is displaying
            bool showAssignment = ia.isSelected ? !cursor.behaviorStartTarget.isAssigned : ia.isHighlighted;

            if (showAssignment)
            {
                DrawPreviewLineForCurrentAssignment(ia);                    
            }
        }

        if (cursor.PrimaryEntity() is WorldEntity we && we.GetLogicStructure() != null)
        {
            if (cursor.displayedPreviewType == PreviewType.SelectSensorOffset)
            {
                CreatePooledArc(we.transform.position, cursor.highlightedTarget.WorldVector(), ColorManager.sensorOffsetColor, duration);
            }
            else if (cursor.displayedPreviewType == PreviewType.RemoveSensorOffset)
            {
                CreatePooledArc(we.transform.position, cursor.highlightedTarget.WorldVector(), ColorManager.logicDestroyColor, duration);
            }
            else if (cursor.displayedPreviewType == PreviewType.AddLogicLink)
            {
                CreatePooledArc(we.transform.position, cursor.highlightedTarget.WorldVector(), ColorManager.logicCreateColor, duration);
            }
            else if (cursor.displayedPreviewType == PreviewType.RemoveLogicLink)
            {
                CreatePooledArc(we.transform.position, cursor.highlightedTarget.WorldVector(), ColorManager.logicDestroyColor, duration);
            }
            else if(cursor.selectionTool.logicLinkBeingModified != null)
            {
                CreatePooledArc(we.transform.position, cursor.highlightedTarget.WorldVector(), ColorManager.logicDestroyColor, duration);
            }
        }

        // Links of every selected logic structure are drawn, and then those of the hovered one
        // read at the top of this method.
        foreach (WorldEntity selectedEntity in cursor.selectedWorldEntities.worldEntities)
        {
            LogicStructure logicStructure = selectedEntity.GetLogicStructure();

            if (logicStructure != null)
            {
                ShowLogicLinksExceptSelected(logicStructure);
            }
        }

        if (ls != null)
        {
            ShowLogicLinksExceptSelected(ls);
        }        
    }

    /// <summary>
    /// While assigning with queued behaviours, an arc runs from the last behaviour's target to the
    /// cursor. With one behaviour, an arc also runs from the agent to that target. With more,
    /// consecutive valid targets are joined and invalid ones skipped. The segment into the current
    /// behaviour is green, or the segment after it when the current one is the first valid target.
    /// Example: A current, then B and C, gives A to B green and B to C white; B current gives the
    /// same colours.
    /// </summary>
    private void DrawPreviewLineForCurrentAssignment(ItemAgent agent)
    {
        Behavior firstValidBehavior = null;

        Boolean highlightNext = false;

        int behaviorCount = agent.commandBehaviors.Count;

        if (agent.isAssigningBehaviors && behaviorCount > 0)
        {
            TargetData currentStartTttd = agent.commandBehaviors[behaviorCount - 1].CurrentTarget();

            if (TargetData.IsValid(currentStartTttd))
            {
                CreatePooledArc(currentStartTttd.GetTargetingVector(), CustomCursor.Instance.highlightedTarget.WorldVector(), Color.green, PreviewDuration.Dynamic);
            }
        }
        // We need to handle this special case so they draw the path for predictual target to assign
        if (behaviorCount == 1)
        {
            TargetData firstBehavior = agent.commandBehaviors[0].CurrentTarget();

            if (TargetData.IsValid(firstBehavior))
            {
                CreatePooledArc(agent.gameObject.transform.position, firstBehavior.GetTargetingVector(), Color.green, PreviewDuration.Dynamic);

                SetSecondaryHighlight(firstBehavior.behaviorTarget, SecondaryHighlightType.ExistingLinkIndicator, PreviewDuration.Dynamic);
            }
        }
        // Draw the assigned behaviors in sequence
        else if (behaviorCount > 1)
        {
            foreach (Behavior b in agent.commandBehaviors)
            {
                bool isCurrentBehavior = agent.currentBehavior == b;

                TargetData end = b.CurrentTarget();

                if (TargetData.IsValid(end))
                {
                    if (null != firstValidBehavior)
                    {
                        TargetData start = firstValidBehavior.CurrentTarget();

                        if (TargetData.IsValid(start))
                        {
                            Color c = (isCurrentBehavior || highlightNext) ? Color.green : Color.white;
                            highlightNext = false;

                            CreatePooledArc(start.GetTargetingVector(), end.GetTargetingVector(), c, PreviewDuration.Dynamic);
                            SetSecondaryHighlight(end.behaviorTarget, SecondaryHighlightType.ExistingLinkIndicator, PreviewDuration.Dynamic);
                        }
                    }
                    else
                    {
                        // If our first assignment is our initial navigation, we need to find the second and connect it to our agent start
                        if (isCurrentBehavior)
                        {
                            highlightNext = true;
                        }
                    }

                    firstValidBehavior = b;
                }
            }
        }
    }

    /// <summary>
    /// Skips paths with fewer than two points.
    /// </summary>
    private void ShowWorkerPreviewPath(PreviewDuration duration)
    {
        if (cursor.cursorPreview.previewPath.Count >= 2)
        {
            ShowPreviewPath(duration, Color.white);
        }
    }

    /// <summary>
    /// Runs once for each selected agent. When appending to existing commands and the agent has
    /// some, the arc runs from its last behaviour's target to the action position. Otherwise the
    /// arc starts at the agent: green for pickup, dropoff and harvest previews, and the terrain
    /// colour for the rest.
    /// </summary>
    private void DrawPreviewLineFromLastBehaviorToHighlight()
    {
        foreach (WorldEntity we in cursor.selectedWorldEntities.worldEntities)
        {
            if (we is ItemAgent ia)
            {
                if (cursor.isAppendingToExistingCommands && ia.commandBehaviors.Count > 0)
                {
                    TargetData tttd = ia.commandBehaviors[ia.commandBehaviors.Count - 1].CurrentTarget();

                    if (tttd != null)
                    {
                        CreatePooledArc(tttd.GetTargetingVector(), cursor.highlightedActionPos.WorldVector, ColorManager.targetingTerrainColor, PreviewDuration.Dynamic);
                    }
                }
                else
                {
                    Color lineColor;

                    if (cursor.displayedPreviewType == PreviewType.ItemDropoff || cursor.displayedPreviewType == PreviewType.ItemPickup || cursor.displayedPreviewType == PreviewType.Harvest)
                    {
                        lineColor = Color.green;
                    }
                    else
                    {
                        lineColor = ColorManager.targetingTerrainColor;
                    }

                    CreatePooledArc(ia.ArrowTargetPosition(), cursor.highlightedTarget.WorldVector(), lineColor, PreviewDuration.Dynamic);
                }
            }
        }
    }

    /// <summary>
    /// Only draws while dragging onto another target. The arc goes to the hovered behaviour target
    /// in the output colour, or to the bare action position in the terrain colour when nothing is
    /// hovered.
    /// </summary>
    private void DrawPreviewLineFromStartTargetToHighlight()
    {
        if (cursor.targetDragDirection == TargetDragDirection.TargetingOther)
        {
            if (cursor.highlightedBehaviorTarget == null)
            {
                CreatePooledArc(cursor.behaviorStartTarget.ArrowTargetPosition(), cursor.highlightedActionPos.WorldVector, ColorManager.targetingTerrainColor, PreviewDuration.Dynamic);
            }
            else
            {
                CreatePooledArc(cursor.behaviorStartTarget.ArrowTargetPosition(), cursor.highlightedBehaviorTarget.ArrowTargetPosition(), ColorManager.outputColor, PreviewDuration.Dynamic);
            }
        }
    }

    /// <summary>
    /// Draws one input-coloured arc from every selected agent to the behaviour start target.
    /// </summary>
    private void DrawPreviewLineFromAgentToStartTarget()
    {
        foreach (WorldEntity we in cursor.selectedWorldEntities.worldEntities)
        {
            if (we is ItemAgent ia)
            {
                CreatePooledArc(ia.ArrowTargetPosition(), cursor.behaviorStartTarget.ArrowTargetPosition(), ColorManager.inputColor, PreviewDuration.Dynamic);
            }
        }
    }

    /// <summary>
    /// Pipes and prefab-path structures draw nothing here. Every other type shows its path as
    /// tiles. Unless the type ignores direction, it also gets a directional line: green for a valid
    /// selection, red otherwise.
    /// </summary>
    private void ShowStructureDragLine(CursorActionCreateStructure createStructure)
    {
        if (Structure.IsPipe(createStructure.structureType))
        {
            return;
        }

        // Prefab path is used instead for rails
        if (Structure.UsesPrefabPathRenders(createStructure.structureType))
        {
            return;
        }

        Color c = cursor.primarySelectionResult == SelectionResult.Valid ? Color.green : Color.red;

        // We don't need this to display the direction in highlighting an existing structure
        if (!Structure.IsDirectionAgnostic(createStructure.structureType))
        {
            ShowPreviewPath(PreviewDuration.Dynamic, cursor.cursorPreview.previewPath, c, showDirectional: true);
        }

        ShowPreviewPathAsTiles(PreviewDuration.Dynamic, cursor.cursorPreview.previewPath);
    }

    private void ShowPreviewPath(PreviewDuration duration, Color c)
    {
        ShowPreviewPath(duration, cursor.cursorPreview.previewPath, c, showDirectional: true);
    }

    /// <summary>
    /// Splits the path into straight polylines, starting a new one wherever the direction changes;
    /// the turn point ends one line and starts the next. Positions with no direction to their
    /// successor are left out, and the last position closes the final line.
    /// </summary>
    private void ShowSkyPath(PreviewDuration duration, List<GridPos> inputPositions, Color c)
    {
        tempVectorList.Clear();

        int dirTracking = -1;

        List<GridPos> positions = inputPositions;

        for (int i = 0; i < positions.Count; i++)
        {
            GridPos currentPos = positions[i];
            Boolean isLast = false;

            Int32 dir;

            if (i == positions.Count - 1)
            {
                dir = dirTracking;
                isLast = true;
            }
            else
            {
                GridPos nextPos = positions[i + 1];

                dir = currentPos.DirTo(nextPos);

                // When the next position is no further than 1 block in any direction, we can't calc a dir and want to hide the pos
                if(dir == -1)
                {
                    continue;
                }
            }         

            Vector3 posVector = currentPos.WorldVector;

            tempVectorList.Add(posVector);

            if (isLast)
            {
                DrawSkyPath(tempVectorList, duration, c);
                return;
            }

            // At directional changes, make a new line
            if (dir != dirTracking)
            {
                DrawSkyPath(tempVectorList, duration, c);

                tempVectorList.Clear();
                tempVectorList.Add(posVector);
            }

            dirTracking = dir;         
        }
    }

    /// <summary>
    /// In overlay state, tiles come straight from the pool with the Overlay type. Otherwise each
    /// cell is flagged PlacingPath in the chosen tier's dictionary.
    /// </summary>
    private void ShowPreviewPathAsTiles(PreviewDuration duration, List<GridPos> inputPositions)
    {
        foreach (GridPos p in inputPositions)
        {
            if (Menu.Instance.IsInOverlayState())
            {
                GetPooledPreviewTile(duration).AdjustMeshAndMaterial(p, HighlightType.Overlay, 0);
            }
            else
            {
                TryFlag(p, HighlightType.PlacingPath, duration);
            }
        }
    }

    /// <summary>
    /// First collapses repeated consecutive cells, so [a, a, b, b, a] becomes [a, b, a];
    /// non-adjacent repeats stay. Each cell then gives an entry point and an exit point on opposite
    /// edges along its cardinal direction of travel. Each point holds grid x, grid z and the
    /// negated foundation corner height on that side, the layout DrawPreviewPath passes to
    /// PreviewLine.FormatFacingUp. A new polyline starts at each direction change.
    /// </summary>
    private void ShowPreviewPath(PreviewDuration duration, List<GridPos> inputPositions, Color c, Boolean showDirectional)
    {
        tempVectorList.Clear();
        tempGridPosList.Clear();

        GridPos prevPos = GridPos.Zero;

        // Remove duplicate steps
        for (int i = 0; i < inputPositions.Count; i++)
        {
            GridPos currentPos = inputPositions[i];

            if (i <= 0 || !currentPos.Equals(prevPos))
            {
                tempGridPosList.Add(currentPos);
                prevPos = currentPos;
            }
        }

        List<GridPos> positions = tempGridPosList;

        int dirTracking = -1;
        Vector3 lastRightVector = Vector3.zero;

        for (int i = 0; i < positions.Count; i++)
        {
            GridPos currentPos = positions[i];
            Boolean isLast = false;

            Int32 dir;

            if (i == positions.Count - 1)
            {
                dir = dirTracking;
                isLast = true;
            }
            else
            {
                GridPos nextPos = positions[i + 1];

                dir = currentPos.CardinalDirTo(nextPos);

                // Cells whose next cell is not a cardinal step are dropped from the line.
                if (dir == -1)
                {
                    continue;
                }
            }

            Single min = 0.0f;
            Single max = 0.0f;

            Single leftCoordinate = 0.0f;
            Single forwardCoordinate = 0.0f;

            if (dir == 0)
            {
                forwardCoordinate = -0.5f;
            }
            else if (dir == 2)
            {
                forwardCoordinate = 0.5f;
            }
            else if (dir == 1)
            {
                leftCoordinate = -0.5f;
            }
            else if (dir == 3)
            {
                leftCoordinate = 0.5f;
            }
            
            // Cells at y 1000 or more stay at zero height. Other cells take corner heights from
            // the proposed foundation, and any height below -0.125 is raised to 0.
            if(currentPos.y >= 1000)
            {
                // Make sure rails are always in position
                min = 0.0f;
                max = 0.0f;
            }
            else
            {
                GroundFillData proposedPreviewData = BlockValidator.ProposedFoundationDataForPos(currentPos);
                min = proposedPreviewData.MaxCornerInDirection(GridData.Inverse(dir));
                max = proposedPreviewData.MaxCornerInDirection(dir);
            }            

            if (min < -0.125f)
            {
                min = 0.0f;
            }

            if (max < -0.125f)
            {
                max = 0.0f;
            }

            Vector3 posVectorRight = new Vector3(currentPos.x + leftCoordinate, currentPos.z + forwardCoordinate, -min);
            Vector3 posVectorLeft = new Vector3(currentPos.x - leftCoordinate, currentPos.z - forwardCoordinate, -max);

            // Example: cells A and B run straight, then C follows a turn. A starts a list with its
            // entry point. At B the direction changes, so A's exit, kept in lastRightVector even
            // though it holds the left point, closes [A entry, A exit]; B's entry then starts a
            // new list. C, the last cell, adds its entry and exit and draws [B entry, C entry, C
            // exit].
            if (isLast)
            {
                tempVectorList.Add(posVectorRight);
                tempVectorList.Add(posVectorLeft);
                DrawPreviewPath(tempVectorList, duration, c, showDirectional);
                return;
            }

            if (tempVectorList.Count == 0)
            {
                tempVectorList.Add(posVectorRight);
            }
            // At directional changes, make a new line
            else if (dir != dirTracking)
            {
                tempVectorList.Add(lastRightVector);

                DrawPreviewPath(tempVectorList, duration, c, showDirectional);

                tempVectorList.Clear();
                tempVectorList.Add(posVectorRight);
            }
            // Straight runs should just add another vertex
            else
            {
                tempVectorList.Add(posVectorRight);
            }

            lastRightVector = posVectorLeft;
            dirTracking = dir;
        }
    }

    /// <summary>
    /// Sets every point of one polyline with sky formatting and a single colour.
    /// </summary>
    private void DrawSkyPath(List<Vector3> positions, PreviewDuration duration, Color c)
    {
        LineRenderer lr = GetPooledPreviewLine(duration).lineRenderer;
        lr.positionCount = positions.Count;

        PreviewLine.FormatSky(lr);
        lr.startColor = c;
        lr.endColor = c;
        lr.SetPositions(positions.ToArray());
    }

    /// <summary>
    /// Sets every point of one polyline with upward-facing formatting, passing the overlay state
    /// and whether direction markers show.
    /// </summary>
    private void DrawPreviewPath(List<Vector3> positions, PreviewDuration duration, Color c, Boolean showDirectionals)
    {
        LineRenderer lr = GetPooledPreviewLine(duration).lineRenderer;
        lr.positionCount = positions.Count;

        PreviewLine.FormatFacingUp(lr, Menu.Instance.IsInOverlayState(), showDirectionals);
        lr.startColor = c;
        lr.endColor = c;
        lr.SetPositions(positions.ToArray());
    }

    /// <summary>
    /// Outgoing links are drawn only to unselected targets, and incoming ones only from unselected
    /// sources, always from source to target in the logic start colour. A sensor with a non-zero
    /// offset also gets an arc to its offset cell, at half colour strength while an offset is being
    /// chosen.
    /// </summary>
    private void ShowLogicLinksExceptSelected(LogicStructure structure)
    {
        PreviewDuration duration = PreviewDuration.Dynamic;

        if (structure.linkedStructures != null)
        {
            foreach (LogicLink l in structure.linkedStructures)
            {
                if (l != null && l.HasTargetEntity() && !l.cachedTarget.entity.isSelected)
                {
                    CreatePooledArc(structure.entity.ArrowTargetPosition(), l.cachedTarget.entity.ArrowTargetPosition(), ColorManager.logicStartColor, duration);
                }
            }
        }

        if (structure.parentLinks != null)
        {
            foreach (LogicLink l in structure.parentLinks)
            {
                if (!l.cachedSource.entity.isSelected)
                {
                    CreatePooledArc(l.cachedSource.entity.ArrowTargetPosition(), structure.entity.ArrowTargetPosition(), ColorManager.logicStartColor, duration);
                }
            }
        }

        if (structure.entity is SensorStructure ss)
        {
            if(!ss.sensorOffset.value.Matches(GridPos.Zero))
            {
                Color c;

                if (cursor.displayedPreviewType == PreviewType.SelectSensorOffset)
                {
                    c = ColorManager.sensorOffsetColor * 0.5f;
                }
                else
                {
                    c = ColorManager.sensorOffsetColor;
                }

                CreatePooledArc(ss.ArrowTargetPosition(), ss.block.Position.Offset(ss.sensorOffset.value).WorldVector, c, duration);
            }
        }
    }
}
