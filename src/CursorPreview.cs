/*
 * Builds the translucent placement previews shown under the custom cursor and exposes entry points
 * for clipboard items, planner items, buildings, workers and facing arrows to add to them. When
 * isHighlightStale is set, UpdatePreview clears the previous preview and then lets the cursor's
 * targeting action and its additional structures draw again. Each piece is drawn in one of two
 * ways: as PreviewRenderData entries (mesh, material, matrix) taken from GetNextRenderData, or as
 * PreviewRender GameObjects drawn from DynamicPools keyed by structure or building. Both come from
 * template prefabs that are built on demand or ahead of time by PreloadPreviewCache, stripped to
 * render-only components and parked under an inactive parent. Tints come from a small set of
 * materials made in Awake and chosen by validity and by whether the menu overlay is active.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class CursorPreview : MonoBehaviour
{
    /// <summary>
    /// Read through the singleton on every access rather than stored, so this component always sees
    /// whichever CustomCursor instance is current.
    /// </summary>
    private CustomCursor cursor => CustomCursor.Instance;

    /// <summary>
    /// Instantiated and hidden in Start; SetMovePreview shows it at the cursor's highlighted
    /// position and ResetPreview hides it again.
    /// </summary>
    private GameObject movePreview;
    /// <summary>
    /// Extra GameObjects added elsewhere for the current preview; ResetPreview destroys every one
    /// of them and clears the list, so nothing placed here survives a rebuild.
    /// </summary>
    public List<GameObject> additionalBuildPreviews;

    // Block Prefabs
    public GameObject blockCubePrefab;
    /// <summary>
    /// Half-block outline that CreateBlockPreviewWithSprite uses as the body for sprite-based
    /// previews such as conveyor belts, rail stops and overlay structures.
    /// </summary>
    public GameObject blockOutlineHalfPrefab;
    public GameObject lineRendererPrefab;

    // Connectors
    public GameObject connectorPrefab;
    /// <summary>
    /// Dome base that CreateConnectorPreviewWithModifier adds to every connector preview whose
    /// access type is not None.
    /// </summary>
    public GameObject connectorDomePrefab;
    /// <summary>
    /// Used on its own for connectors whose access type is None, which includes any connector
    /// placed at y 1000 or above.
    /// </summary>
    public GameObject circleConnectorPrefab;

    /// <summary>
    /// Template material; Awake and Start clone it with new Material for every tint, so changing
    /// one tint never alters the others or this asset.
    /// </summary>
    public Material previewMaterialPrefab;

    public List<NavData> previewNodes;
    public List<GridPos> previewPath;
    /// <summary>
    /// The four line renderers must be assigned in the inspector, because Awake writes their
    /// colours directly.
    /// </summary>
    public LineRenderer currentTargetLine;
    public LineRenderer itemTargetLine;
    public LineRenderer previewLine;
    public LineRenderer arcLine;

    /// <summary>
    /// Clone of the template tinted white, made in Start; it is not in previewMaterials, so
    /// UpdatePreviewMaterialForOverlayState does not switch it.
    /// </summary>
    private Material blockOutlineMaterial;

    /// <summary>
    /// Worker templates per item type, filled by GetCachedWorkerPreviewPrefab and compared with
    /// GameUtility.SharedEqualityComparer.
    /// </summary>
    private Dictionary<ItemType, PreviewRender> workerPreviewPrefabs;

    // Simple tuple to hash into cache buildingPreviewPrefabs
    private Dictionary<(BuildingType type, int level), PreviewRender> buildingPreviewPrefabs;

    // Paired reference to look up in the dictionary
    private Dictionary<StructureCacheKey, PreviewRender> structurePreviewPrefabs;
    /// <summary>
    /// structurePreviewPrefabs holds one hidden template per key, while these pools hold the
    /// visible instances cloned from it; a pool is created on the first GetPooledPreviewRender call
    /// for its key.
    /// </summary>
    private Dictionary<StructureCacheKey, DynamicPool<PreviewRender>> structurePreviewPools;
    /// <summary>
    /// Building instances pooled by CacheKey, whose type is read as a BuildingType and whose
    /// modifier as the render level.
    /// </summary>
    private Dictionary<CacheKey, DynamicPool<PreviewRender>> buildingPreviewPools;

    /// <summary>
    /// Six tints keyed Valid, Invalid, Neutral, Watered, ValidOverlay and InvalidOverlay; a lookup
    /// that misses leaves the target's material unchanged in SetDataMaterial and
    /// SetToPreviewMaterial.
    /// </summary>
    private Dictionary<PreviewMaterialType, Material> previewMaterials;

    private const float BuildPreviewScale = 1;

    /// <summary>
    /// Created inactive in Awake, so every template parented under it is inactive in the hierarchy
    /// and never renders; only pooled copies and PreviewRenderData entries appear on screen.
    /// </summary>
    private GameObject cursorPreviewPrefabParent;

    /// <summary>
    /// Set by other code when the preview must be rebuilt; UpdatePreview clears it only after a
    /// full rebuild and leaves it set while there is no primary action.
    /// </summary>
    public bool isHighlightStale;

    /// <summary>
    /// Reusable draw entries: only the first previewRenderCount belong to the current preview, and
    /// entries past that keep old values because GetNextRenderData reuses entries rather than
    /// clearing them.
    /// </summary>
    [NonSerialized]
    public List<PreviewRenderData> previewRenderData;
    /// <summary>
    /// Number of entries in previewRenderData handed out since the last ResetPreview, which sets it
    /// back to zero.
    /// </summary>
    public int previewRenderCount;

    private cakeslice.Outline additionalOutline;

    /// <summary>
    /// The three selection cubes are cloned in Awake, hidden in Start and hidden again by every
    /// ResetPreview.
    /// </summary>
    [NonSerialized]
    public GroupSelectionCube blockSelectionCursor;

    [NonSerialized]
    public GroupSelectionCube blockSelectionCube;

    [NonSerialized]
    public GroupSelectionCube columnSelectionCube;

    /// <summary>
    /// Creates the containers, tints and selection cubes; previewMaterialPrefab, the four line
    /// renderers and PrefabManager.Instance must already exist, since all are used here.
    /// </summary>
    void Awake()
    {
        cursorPreviewPrefabParent = new GameObject();
        cursorPreviewPrefabParent.name = "Preview Prefabs";
        cursorPreviewPrefabParent.SetActive(false);

        structurePreviewPools = new Dictionary<StructureCacheKey, DynamicPool<PreviewRender>>();
        buildingPreviewPools = new Dictionary<CacheKey, DynamicPool<PreviewRender>>();
        structurePreviewPrefabs = new Dictionary<StructureCacheKey, PreviewRender>();
        buildingPreviewPrefabs = new Dictionary<(BuildingType type, int), PreviewRender>();
        workerPreviewPrefabs = new Dictionary<ItemType, PreviewRender>(GameUtility.SharedEqualityComparer);
        previewPath = new List<GridPos>(100);
        previewNodes = new List<NavData>(100);
        previewRenderData = new List<PreviewRenderData>();
        additionalBuildPreviews = new List<GameObject>();

        currentTargetLine.startColor = Color.white;
        currentTargetLine.endColor = Color.white;

        itemTargetLine.startColor = Color.cyan;
        itemTargetLine.endColor = Color.cyan;

        previewLine.startColor = Color.green;
        previewLine.endColor = Color.green;

        arcLine.startColor = Color.white;
        arcLine.endColor = Color.white;

        // Enum keys go through PreviewTypeComparer instead of the default comparer.
        previewMaterials = new Dictionary<PreviewMaterialType, Material>(new PreviewTypeComparer());

        // The four base tints keep the template's depth test and render queue; only the overlay
        // pair below changes them.
        Material validMat = new Material(previewMaterialPrefab);
        validMat.color = ColorManager.previewTransparentGreen;
        previewMaterials[PreviewMaterialType.Valid] = validMat;

        Material invalidMat = new Material(previewMaterialPrefab);
        invalidMat.color = ColorManager.previewTransparentRed;
        previewMaterials[PreviewMaterialType.Invalid] = invalidMat;

        Material neutralMat = new Material(previewMaterialPrefab);
        neutralMat.color = ColorManager.previewTransparentWhite;
        previewMaterials[PreviewMaterialType.Neutral] = neutralMat;

        Material wateredMat = new Material(previewMaterialPrefab);
        wateredMat.color = ColorManager.waterColor;
        previewMaterials[PreviewMaterialType.Watered] = wateredMat;

        Material transparentOverlayValidMat = new Material(previewMaterialPrefab);
        transparentOverlayValidMat.color = ColorManager.previewTransparentGreen;
        // Queue 4030 draws after ordinary transparent geometry at 3000, and ZTest Always ignores
        // the depth buffer, so overlay previews show through terrain and buildings.
        transparentOverlayValidMat.renderQueue = 4030;
        // SetInt only has an effect if the template's shader exposes an _ZTest property.
        transparentOverlayValidMat.SetInt("_ZTest", (int) UnityEngine.Rendering.CompareFunction.Always);
        previewMaterials[PreviewMaterialType.ValidOverlay] = transparentOverlayValidMat;

        Material transparentOverlayInvalidMat = new Material(previewMaterialPrefab);
        transparentOverlayInvalidMat.color = ColorManager.previewTransparentRed;
        transparentOverlayInvalidMat.renderQueue = 4030;
        transparentOverlayInvalidMat.SetInt("_ZTest", (int) UnityEngine.Rendering.CompareFunction.Always);
        previewMaterials[PreviewMaterialType.InvalidOverlay] = transparentOverlayInvalidMat;

        blockSelectionCube = Instantiate(PrefabManager.Instance.groupSelectionCube).GetComponent<GroupSelectionCube>();
        blockSelectionCursor = Instantiate(PrefabManager.Instance.groupSelectionCube).GetComponent<GroupSelectionCube>();
        columnSelectionCube = Instantiate(PrefabManager.Instance.columnSelectionCube).GetComponent<GroupSelectionCube>();
    }

    /// <summary>
    /// Switches all six tints, not only the overlay pair, between drawing on top and normal depth
    /// testing; after the else branch even ValidOverlay and InvalidOverlay test with LessEqual at
    /// queue 3000 until overlay mode turns on again.
    /// </summary>
    public void UpdatePreviewMaterialForOverlayState()
    {
        // prepare preview material for the overlay
        if (Menu.Instance.OverlayState() != StructureOverlayLayer.None)
        {
            foreach (var keyValuePair in previewMaterials)
            {
                keyValuePair.Value.SetInt("_ZTest", (int) UnityEngine.Rendering.CompareFunction.Always);
                keyValuePair.Value.renderQueue = 4030;
            }
        }
        else
        {
            foreach (var keyValuePair in previewMaterials)
            {
                keyValuePair.Value.SetInt("_ZTest", (int) UnityEngine.Rendering.CompareFunction.LessEqual);
                keyValuePair.Value.renderQueue = 3000;
            }
        }
    }

    /// <summary>
    /// Runs after every Awake in the scene, so PrefabManager.Instance and the selection cubes
    /// cloned in Awake are ready here.
    /// </summary>
    private void Start()
    {
        blockOutlineMaterial = new Material(previewMaterialPrefab);
        blockOutlineMaterial.color = ColorManager.previewTransparentWhite;

        movePreview = Instantiate(PrefabManager.Instance.movePreviewPrefab);
        movePreview.SetActive(false);
        movePreview.name = "Move Preview";

        columnSelectionCube.gameObject.SetActive(false);
        blockSelectionCube.gameObject.SetActive(false);
        blockSelectionCursor.gameObject.SetActive(false);
    }

    /// <summary>
    /// Rebuilds only when isHighlightStale is set. The order is reset, then the main display, then
    /// the additional structures, so the additional previews are appended after the action's own
    /// entries and pooled objects.
    /// </summary>
    public void UpdatePreview()
    {
        if (cursor.primaryAction == null)
        {
            return;
        }
        if (isHighlightStale)
        {
            ResetPreview();
            UpdatePreviewDisplay();
            UpdateAdditionalPreviewPrefabs();
            isHighlightStale = false;
        }
    }

    /// <summary>
    /// The selection result is checked after TargetingAction is fetched; with SelectionResult.None
    /// nothing is drawn, so the preview cleared by ResetPreview stays empty.
    /// </summary>
    private void UpdatePreviewDisplay()
    {
        if (null == cursor || cursor.primaryAction == null)
        {
            return;
        }
            
        CursorAction action = cursor.TargetingAction();

        // Nothing to display when there is no selection result
        if (cursor.primarySelectionResult == SelectionResult.None)
        {
            return;
        }

        // Drawing is delegated to the action itself; this class only supplies the cleared state it
        // draws into.
        action.UpdatePreviewDisplay();
    }

    /// <summary>
    /// Dispatches on the runtime type of copiedData: a building is drawn as mesh data, a structure
    /// by its placement type, and an agent copy from attachData rather than from copiedData itself.
    /// Any other type draws nothing.
    /// </summary>
    public void UpdatePreviewDisplay(EntityClipboardItem clipboardItem, GridPos origin)
    {
        if (clipboardItem.copiedData == null)
        {
            return;
        }

        if (clipboardItem.copiedData is BuildingData buildingData)
        {
            // Buildings use the item's override position and rotation rather than the grid origin.
            ConfigurePreview(buildingData, clipboardItem.previewMaterialType, clipboardItem.overridePlacementPosition, clipboardItem.overridePlacementRotation);
        }
        else if (clipboardItem.copiedData is StructureData structureData)
        {
            ConfigurePreview(structureData, clipboardItem, origin);
        }
        else if (clipboardItem.copiedData is AgentData)
        {
            ConfigurePreview(clipboardItem.attachData, clipboardItem.previewMaterialType, clipboardItem.overridePlacementPosition, clipboardItem.overridePlacementRotation);
        }
    }

    /// <summary>
    /// Resolves the template for the building's render level and emits its meshes as draw entries,
    /// so no pooled object is used.
    /// </summary>
    private void ConfigurePreview(BuildingData data, PreviewMaterialType materialType, Vector3 previewWorldPos, Quaternion previewRotation)
    {
        PreviewRender buildingRenderPrefab = GetCachedPreviewPrefab(data.type, data.RenderLevel());
        LoadPreviewData(buildingRenderPrefab, previewWorldPos, previewRotation, materialType);
    }

    /// <summary>
    /// Workers are drawn as mesh entries from the agent type's template, so a worker preview needs
    /// no pool.
    /// </summary>
    public void ConfigurePreview(AttachData data, PreviewMaterialType materialType, Vector3 previewWorldPos, Quaternion previewRotation)
    {
        // Load preview from attach data
        var workerRenderPrefab = GetCachedWorkerPreviewPrefab(data.agentType);
        LoadPreviewData(workerRenderPrefab, previewWorldPos, previewRotation, materialType);
    }

    public void ConfigurePreview(StructureData data, EntityClipboardItem clipboardItem, GridPos origin)
    {
        // origin is not read; the grid position comes from the item's actualPlacementPos.
        GridPos position = clipboardItem.actualPlacementPos;

        PreviewMaterialType materialType = clipboardItem.previewMaterialType;
        // isValid feeds only the pipe case, which gets its material through MaterialManager; every
        // other case uses materialType.
        bool isValid = clipboardItem.IsValidPlacement();

        // In overlay mode validity overrides the item's own material type with one of the two
        // overlay tints.
        if (Menu.Instance.IsInOverlayState())
        {
            if (clipboardItem.IsValidPlacement())
            {
                materialType = PreviewMaterialType.ValidOverlay;
            }
            else
            {
                materialType = PreviewMaterialType.InvalidOverlay;
            }
        }

        var placementType = Structure.PlacementType(data.structureType);
        switch (placementType)
        {
            case PathPlacementType.Pipe:
                ShowPreviewPrefabPipe(data.structureType, position, data.GetInt("includedPaths"), isValid);
                break;
            case PathPlacementType.Connector:
                // A missing or unparsable accessType string leaves None, which selects the plain
                // circle connector.
                var accessType = AccessType.None;

                if (data.TryGetString("accessType", out string foundString) &&
                    Data.TryParse(foundString, out AccessType foundType))
                {
                    accessType = foundType;
                }

                ShowPreviewPrefabConnector(data.structureType, position, data.facingDir, accessType, materialType);
                break;

            case PathPlacementType.MultiDirectionBlock:
                ShowPreviewPrefabSpecifiedDirections(data.structureType, position, data.GetInt("includedPaths"), materialType);
                break;

            case PathPlacementType.SingleDirectionAutoPath:
                // Single-direction auto paths draw each stored path component with its facingDir,
                // while the multi-direction case below uses prefabOrientationDir; with no "pd"
                // summary nothing is drawn.
                if (data.TryGetPathSummary("pd", out PathSummaryData pathSummary))
                {
                    foreach (PathComponent path in pathSummary.paths)
                    {
                        ShowPreviewPrefabAutoPath(data.structureType, position, path.autoPathType, path.facingDir, materialType);
                    }
                }
                break;

            case PathPlacementType.MultiDirectionAutoPath:
                if (data.TryGetPathSummary("pd", out PathSummaryData pathSummary2))
                {
                    foreach (PathComponent path in pathSummary2.paths)
                    {
                        ShowPreviewPrefabAutoPath(data.structureType, position, path.autoPathType, path.prefabOrientationDir, materialType);
                    }
                }
                break;

            case PathPlacementType.NonDirectionalBlock:
            case PathPlacementType.FlexibleTile:
            case PathPlacementType.SingleDirectionBlock:
                ShowPreviewPrefabSingleDirection(data.structureType, position, data.facingDir, materialType);
                break;
            // Any other placement type draws nothing.
            default:
                return;
        }
    }

    public void AddWorkerPreview(ItemType workerType, GridPos actualPos, int facingDir)
    {
    }

    /// <summary>
    /// Prefers the RenderManager's mesh instancers for this key, emitting one draw entry per
    /// instancer mesh and no GameObject; only keys without instancers fall back to a pooled
    /// PreviewRender.
    /// </summary>
    private void ShowPreviewPrefabAutoPath(StructureType structureType, GridPos actualPos, AutoPathType autoPathType, int orientation, PreviewMaterialType materialType)
    {
        var cacheKey = new StructureCacheKey(structureType, autoPathType);

        Vector3 position = actualPos.WorldVectorPlus(0.1f);

        // Is there a cached data version of this object?
        var list = RenderManager.Instance.MeshInstancersForCacheKey(cacheKey);
        if (null != list)
        {
            foreach (var activeMeshData in list)
            {
                PreviewRenderData data = GetNextRenderData();
                data.mesh = activeMeshData.instanceMesh;
                SetDataMaterial(data, materialType);
                // Orientation 0 takes the translation only and skips the rotation lookup.
                if (orientation == 0)
                {
                    data.transformMatrix = Matrix4x4.Translate(position);
                }
                else
                {
                    Quaternion rotation = GridData.RotationForDir(orientation);
                    data.transformMatrix = Matrix4x4.TRS(position, rotation, Vector3.one);
                }
            }
        }
        else
        {
            PreviewRender render = GetPooledPreviewRender(cacheKey);

            Quaternion rotation = GridData.RotationForDir(orientation);
            render.transform.SetPositionAndRotation(position, rotation);
            SetToPreviewMaterial(render, materialType);
        }
    }

    /// <summary>
    /// Draws one planner item of a path being laid out. Items whose layer result is Ignore are
    /// skipped entirely, and the tint depends on whether invalidReason is None.
    /// </summary>
    public void ShowPlannerItemPrefab(PathPlannerItem pathPlannerItem)
    {
        PreviewMaterialType matType = PreviewMaterial(pathPlannerItem.invalidReason == InvalidReason.None);

        if (pathPlannerItem.layerResult == StructureLayerResult.Ignore)
        {
            return;
        }

        if (pathPlannerItem.placementType == PathPlacementType.Pipe)
        {
            ShowPreviewPrefabPipe(pathPlannerItem.type, pathPlannerItem.position, pathPlannerItem.includedPaths, pathPlannerItem.invalidReason == InvalidReason.None);
        }
        else if (pathPlannerItem.placementType == PathPlacementType.Connector)
        {
        }
        else if (pathPlannerItem.placementType == PathPlacementType.FlexibleTile)
        {

        }
        else if (pathPlannerItem.placementType == PathPlacementType.NonDirectionalBlock)
        {
            ShowPreviewPrefabSingleDirection(pathPlannerItem.type, pathPlannerItem.position, pathPlannerItem.facingDir, matType);
        }
        else if (pathPlannerItem.placementType == PathPlacementType.SingleDirectionBlock)
        {
            ShowPreviewPrefabSingleDirection(pathPlannerItem.type, pathPlannerItem.position, pathPlannerItem.facingDir, matType);
        }
        else if (pathPlannerItem.placementType == PathPlacementType.SingleDirectionAutoPath)
        {
            // Here a single-direction auto path is drawn as a plain single-direction prefab, not
            // from a path summary as in ConfigurePreview.
            ShowPreviewPrefabSingleDirection(pathPlannerItem.type, pathPlannerItem.position, pathPlannerItem.facingDir, matType);
        }
        else if (pathPlannerItem.placementType == PathPlacementType.MultiDirectionBlock)
        {
            ShowPreviewPrefabSpecifiedDirections(pathPlannerItem.type, pathPlannerItem.position, pathPlannerItem.includedPaths, matType);
        }
        else if (pathPlannerItem.placementType == PathPlacementType.MultiDirectionAutoPath)
        {
            // Bits 0 to 5 of includedPaths each mark a direction; for every set bit MultiPath
            // evaluates the path shape from the foundation data, and that shape and orientation
            // choose the auto-path prefab. For example, includedPaths 5 (bits 0 and 2) draws two
            // pieces.
            for (int i = 0; i < 6; ++i)
            {
                if (GameUtility.IsFlagSet(pathPlannerItem.includedPaths, i))
                {
                    PathEvaluation eval = MultiPath.GetPathEvaluation(i, pathPlannerItem.foundationData);

                    ShowPreviewPrefabAutoPath(pathPlannerItem.type, pathPlannerItem.position, eval.pathType, eval.prefabOrientationDir, matType);
                }
            }
        }
    }

    /// <summary>
    /// Draws a cardinal junction: an optional centre piece from key variant 0, plus one arm from
    /// variant 1 for each set bit among the low four bits of includedPaths, each arm placed and
    /// turned by MultiPathCardinal.
    /// </summary>
    private void ShowPreviewPrefabSpecifiedDirections(StructureType type, GridPos position, int includedPaths, PreviewMaterialType materialType)
    {
        bool showCenterPiece = true;
        // A stone parapet shows its centre post only at a junction; every other type always shows
        // it.
        if (type == StructureType.StoneParapet)
        {
            showCenterPiece = MultiPathCardinal.IsSummaryJunction(includedPaths);
        }

        if (showCenterPiece)
        {
            StructureCacheKey cacheKey = new StructureCacheKey(type, 0);

            PreviewRender render = GetPooledPreviewRender(cacheKey);

            render.transform.position = position.WorldVector;
            SetToPreviewMaterial(render, materialType);
        }

        // Calculate all flags of the junction, so we know what to draw
        for (int i = 0; i < 4; ++i)
        {
            // Example: includedPaths 0b0011 sets bits 0 and 1, so two arm instances are taken from
            // the same pool and configured for directions 0 and 1.
            if (GameUtility.IsFlagSet(includedPaths, i))
            {
                StructureCacheKey cacheKey = new StructureCacheKey(type, 1);

                PreviewRender render = GetPooledPreviewRender(cacheKey);

                MultiPathCardinal.ConfigurePathRender(render.gameObject, position, i);
                SetToPreviewMaterial(render, materialType);
            }
        }
    }

    /// <summary>
    /// Leaves the entry's previous material in place when the type has no tint, which matters
    /// because entries are reused between rebuilds.
    /// </summary>
    private void SetDataMaterial(PreviewRenderData data, PreviewMaterialType materialType)
    {
        if (previewMaterials.TryGetValue(materialType, out Material mat))
        {
            data.material = mat;
        }
    }

    /// <summary>
    /// Maps validity and overlay mode to one of four tints; Neutral and Watered are never returned.
    /// </summary>
    public PreviewMaterialType PreviewMaterial(bool isValid)
    {
        if (isValid)
        {
            if (Menu.Instance.IsInOverlayState())
            {
                return PreviewMaterialType.ValidOverlay;
            }
            else
            {
                return PreviewMaterialType.Valid;
            }
        }
        else
        {
            if (Menu.Instance.IsInOverlayState())
            {
                return PreviewMaterialType.InvalidOverlay;
            }
            else
            {
                return PreviewMaterialType.Invalid;
            }
        }
    }
    /// <summary>
    /// Hands out the next reusable entry. The count is raised first and index count minus one is
    /// used, so after ResetPreview the first call returns entry 0. A new entry is allocated only
    /// when the list is shorter than the count; for example, a count of 3 with 2 entries adds the
    /// third.
    /// </summary>
    private PreviewRenderData GetNextRenderData()
    {
        previewRenderCount++;
        int index = (previewRenderCount - 1);
        if (index >= previewRenderData.Count)
        {
            var renderData = new PreviewRenderData();
            previewRenderData.Add(renderData);
            return renderData;
        }
        else
        {
            return previewRenderData[index];
        }
    }

    /// <summary>
    /// Converts the facing direction with GridData.RotationForDir before delegating.
    /// </summary>
    public void LoadPreviewData(PreviewRender prefab, Vector3 worldPosition, int facingDir, PreviewMaterialType materialType)
    {
        LoadPreviewData(prefab, worldPosition, GridData.RotationForDir(facingDir), materialType);
    }

    /// <summary>
    /// Emits one draw entry for every attached renderer that has a MeshFilter; renderers without
    /// one, such as sprites, contribute nothing here.
    /// </summary>
    public void LoadPreviewData(PreviewRender prefab, Vector3 worldPosition, Quaternion worldRotation, PreviewMaterialType materialType)
    {
        foreach (Renderer renderer in prefab.attachedRenderers)
        {
            if (renderer.TryGetComponent(out MeshFilter filter))
            {
                PreviewRenderData data = GetNextRenderData();
                data.mesh = filter.sharedMesh;

                SetDataMaterial(data, materialType);

                // Then we need to find its world position
                Transform tfm = renderer.transform;
                Matrix4x4 move = Matrix4x4.Translate(worldPosition);
                Matrix4x4 rotation = Matrix4x4.Rotate(worldRotation);
                // Templates are cloned at the origin with no rotation under an untransformed
                // parent, so a renderer's world position, rotation and lossy scale here are its
                // placement inside the prefab. The product applies that placement first, then the
                // preview rotation about the origin, then the translation: a part at (0, 1, 0)
                // rotated 90 degrees about y and moved to (5, 0, 3) lands at (5, 1, 3).
                Matrix4x4 scale = Matrix4x4.TRS(tfm.position, tfm.rotation, tfm.lossyScale);

                // And set it
                data.transformMatrix = move * rotation * scale;
            }
        }
    }

    /// <summary>
    /// Mesh-only templates become draw entries. A template with a sprite renderer is drawn as a
    /// pooled instance instead, and its sprite gets the overlay logistic appearance for the current
    /// overlay state.
    /// </summary>
    private void ShowPreviewPrefabSingleDirection(StructureType type, GridPos position, int facingDir, PreviewMaterialType materialType)
    {
        StructureCacheKey renderPair = new StructureCacheKey(type);
        PreviewRender cachedPrefab = GetCachedPreviewPrefab(renderPair);

        // Append preview data
        if (null == cachedPrefab.spriteRenderer)
        {
            LoadPreviewData(cachedPrefab, position.WorldVector, facingDir, materialType);
        }
        else
        {
            PreviewRender render = GetPooledPreviewRender(renderPair);
            render.transform.SetPositionAndRotation(position.WorldVector, GridData.RotationForDir(facingDir));
            SetToPreviewMaterial(render, materialType);

            if (null != render.spriteRenderer)
            {
                MaterialManager.AssignToOverlayLogisticSprite(render.spriteRenderer, Menu.Instance.OverlayState());
            }
        }
    }

    public void ShowPreviewPrefabConnector(StructureType type, GridPos position, int facingDir, AccessType accessType, PreviewMaterialType materialType)
    {
        // Don't allow access to sky
        if (position.y >= 1000)
        {
            accessType = AccessType.None;
        }

        // The pool is keyed on the access type, so each access variant gets its own template.
        var renderPair = new StructureCacheKey(type, accessType);
        var previewRender = GetPooledPreviewRender(renderPair);

        previewRender.transform.SetPositionAndRotation(position.WorldVector, GridData.RotationForDir(facingDir));
        SetToPreviewMaterial(previewRender, materialType);
    }

    /// <summary>
    /// Draws a pipe cell from its summary. For each move direction, a PipePath summary value of 2
    /// places a straight piece running from that direction to its inverse, and 1 places a piece
    /// from that direction to itself; other values place nothing. All of these share the variant 0
    /// pool, and a junction summary adds a variant 1 centre piece.
    /// </summary>
    private void ShowPreviewPrefabPipe(StructureType type, GridPos position, int includedPaths, bool isValid)
    {
        StructureCacheKey straightKey = new StructureCacheKey(type, 0);
        foreach (var direction in GridData.moveDirections)
        {
            int summaryValue = PipePath.GetSummaryValue(includedPaths, direction);
            if (summaryValue == 2)
            {
                PreviewRender render = GetPooledPreviewRender(straightKey);
                PipePath.ConfigurePipeRender(render.gameObject, position, direction, direction.Inverse());

                // Pipe pieces get their material from MaterialManager, while the junction below
                // uses the shared preview tints.
                SetPipePreviewMaterial(render, isValid);
            }
            else if (summaryValue == 1)
            {
                PreviewRender render = GetPooledPreviewRender(straightKey);
                PipePath.ConfigurePipeRender(render.gameObject, position, direction, direction);

                SetPipePreviewMaterial(render, isValid);
            }
        }

        if (PipePath.IsSummaryJunction(includedPaths))
        {
            StructureCacheKey renderPair = new StructureCacheKey(type, 1);
            PreviewRender render = GetPooledPreviewRender(renderPair);
            render.transform.position = position.WorldVector;

            SetPreviewMaterial(render, isValid);
        }
    }

    /// <summary>
    /// Draws the primary action's extra structures. Connectors and single-direction or
    /// non-directional blocks are shown, while auto-path and multi-direction types are passed over.
    /// Each structure takes its tint from its own isValid flag.
    /// </summary>
    private void UpdateAdditionalPreviewPrefabs()
    {
        foreach (AdditionalStructure additional in cursor.primaryAction.additionalStructures)
        {
            var placementType = Structure.PlacementType(additional.structureType);

            PreviewMaterialType materialType = PreviewMaterial(additional.isValid);

            switch (placementType)
            {
                case PathPlacementType.Connector:
                    ShowPreviewPrefabConnector(additional.structureType, additional.position, additional.previewFacingDir, additional.accessType, materialType);
                    break;
                case PathPlacementType.NonDirectionalBlock:
                case PathPlacementType.SingleDirectionBlock:
                    ShowPreviewPrefabSingleDirection(additional.structureType, additional.position, additional.previewFacingDir, materialType);
                    break;
                case PathPlacementType.SingleDirectionAutoPath:
                    break;
                case PathPlacementType.MultiDirectionBlock:
                    break;
                case PathPlacementType.MultiDirectionAutoPath:
                    break;
            }
        }

        // Connection previews only outside the overlay
        if (!Menu.Instance.IsInOverlayState())
        {
            if (cursor.cursorStructureType == StructureType.OmniPipe || cursor.cursorStructureType == StructureType.OmniConnector)
            {
                // Preview the overlay structures we would be connected to
                PreviewOverlayConnections(StructureType.OmniConnector);
            }

            if (cursor.cursorStructureType == StructureType.ManaPipe || cursor.cursorStructureType == StructureType.ManaConsumer)
            {
                // Preview the overlay structures we would be connected to
                PreviewOverlayConnections(StructureType.ManaConsumer);
            }
            
            if (cursor.cursorStructureType == StructureType.SteamPipe || cursor.cursorStructureType == StructureType.SteamConnector)
            {
                // Preview the overlay structures we would be connected to
                PreviewOverlayConnections(StructureType.SteamConnector);
            }
            
            if (cursor.cursorStructureType == StructureType.WaterPipe || cursor.cursorStructureType == StructureType.WaterConnector)
            {
                // Preview the overlay structures we would be connected to
                PreviewOverlayConnections(StructureType.WaterConnector);
            }
        }
    }

    private void SetPipePreviewMaterial(PreviewRender previewRender, bool isValid)
    {
        MaterialManager.AssignToPipePreview(previewRender, isValid, Menu.Instance.IsInOverlayState());
    }

    /// <summary>
    /// Same four-way choice as PreviewMaterial, applied directly to a pooled render.
    /// </summary>
    private void SetPreviewMaterial(PreviewRender previewRender, bool isValid)
    {
        if (isValid)
        {
            if (Menu.Instance.IsInOverlayState())
            {
                SetToPreviewMaterial(previewRender, PreviewMaterialType.ValidOverlay);
            }
            else
            {
                SetToPreviewMaterial(previewRender, PreviewMaterialType.Valid);
            }
        }
        else
        {
            if (Menu.Instance.IsInOverlayState())
            {
                SetToPreviewMaterial(previewRender, PreviewMaterialType.InvalidOverlay);
            }
            else
            {
                SetToPreviewMaterial(previewRender, PreviewMaterialType.Invalid);
            }
        }
    }

    private void SetToPreviewMaterial(PreviewRender previewRender, PreviewMaterialType materialType)
    {
        if (previewMaterials.TryGetValue(materialType, out Material mat))
        {
            previewRender.AssignMaterial(mat);
        }
    }

    /// <summary>
    /// For every overlay-block structure of the given type that is a PipeTransmitterStructure,
    /// looks up the terrain block at its x and z. If that block is missing or its overlay structure
    /// is not of this type, an unrotated neutral connector with access None is drawn there.
    /// </summary>
    private void PreviewOverlayConnections(StructureType type)
    {
        var structures = BuildingManager.Instance.structures.GetList(type);
        if (null != structures)
        {
            foreach (var structure in structures)
            {
                if (structure.block.isOverlay && structure is PipeTransmitterStructure)
                {
                    GridPos blockPos = BlockManager.GetTerrainPos(structure.block.Position.x, structure.block.Position.z);
                    Block hasOverlayBlock = BlockManager.Instance.GetBlock(blockPos);
                    if (null == hasOverlayBlock || null == hasOverlayBlock.overlayStructure || hasOverlayBlock.overlayStructure.type != type)
                    {
                        StructureCacheKey renderPair = new StructureCacheKey(type, AccessType.None);

                        PreviewRender render = GetPooledPreviewRender(renderPair);

                        Transform tfm = render.transform;
                        tfm.position = blockPos.WorldVector;
                        tfm.rotation = Quaternion.identity;
                        
                        SetToPreviewMaterial(render, PreviewMaterialType.Neutral);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the worker template for an item type and builds it on first use: Worker uses
    /// PrefabManager's preview worker, and any other type falls back to AgentPrefab. Once built,
    /// the template is cached per type.
    /// </summary>
    public PreviewRender GetCachedWorkerPreviewPrefab(ItemType type)
    {
        if (workerPreviewPrefabs.TryGetValue(type, out PreviewRender cachedPrefab))
        {
            return cachedPrefab;
        }

        GameObject prefab = SpecifiedPreviewPrefab(type);
        if (null == prefab)
        {
            prefab = AgentPrefab(type);
        }

        cachedPrefab = ConvertedPreviewPrefab(prefab);
        HideDynamicPrefab(cachedPrefab.gameObject);

        workerPreviewPrefabs[type] = cachedPrefab;
        return cachedPrefab;
    }

    /// <summary>
    /// Builds templates ahead of time so the first hover does not pay for instantiating and
    /// stripping prefabs. Every building type in Crafting.buildingCache except None gets level 0,
    /// and Lodge and Base also get levels 1 to 9. Worker item types except None are cached, and
    /// structures get the keys their placement type requests later.
    /// </summary>
    public void PreloadPreviewCache()
    {
        foreach(var keyValuePair in Crafting.buildingCache)
        {
            var type = keyValuePair.Key;
            if (type != BuildingType.None)
            {
                GetCachedPreviewPrefab(type, 0);
                if (type == BuildingType.Lodge)
                {
                    for(int i=1;i<=9;i++)
                    {
                        GetCachedPreviewPrefab(type, i);
                    }
                }
                if (type == BuildingType.Base)
                {
                    for(int i=1;i<=9;i++)
                    {
                        GetCachedPreviewPrefab(type, i);
                    }
                }
            }
        }

        foreach(var item in Crafting.workerItemTypes)
        {
            if (item != ItemType.None)
            {
                GetCachedWorkerPreviewPrefab(item);
            }
        }

        foreach (var structure in Crafting.structureDefinitions)
        {
            StructureType type = structure.Key;
            PathPlacementType placementType = Structure.PlacementType(type);
            // Rail stops are cached only for In and Out access, matching the branches in
            // GetCachedPreviewPrefab.
            if (structure.Key.IsRailStop())
            {
                TryCachePreviewPrefab(new StructureCacheKey(type, AccessType.In));
                TryCachePreviewPrefab(new StructureCacheKey(type, AccessType.Out));
            }
            else
            {
                switch(placementType)
                {
                    case PathPlacementType.NonDirectionalBlock:
                    case PathPlacementType.FlexibleTile:
                    case PathPlacementType.SingleDirectionBlock:
                        TryCachePreviewPrefab(new StructureCacheKey(type));
                        break;

                    case PathPlacementType.Connector:
                        // Connector variants None, In, InOut and PowerIn; any other access type is
                        // still built on its first request.
                        TryCachePreviewPrefab(new StructureCacheKey(type, AccessType.None));
                        TryCachePreviewPrefab(new StructureCacheKey(type, AccessType.In));
                        TryCachePreviewPrefab(new StructureCacheKey(type, AccessType.InOut));
                        TryCachePreviewPrefab(new StructureCacheKey(type, AccessType.PowerIn));
                        break;

                    case PathPlacementType.SingleDirectionAutoPath:
                        TryCachePreviewPrefab(new StructureCacheKey(type, AutoPathType.Straight));
                        TryCachePreviewPrefab(new StructureCacheKey(type, AutoPathType.Ramp));
                        TryCachePreviewPrefab(new StructureCacheKey(type, AutoPathType.Ramp, 1));
                        TryCachePreviewPrefab(new StructureCacheKey(type, AutoPathType.SteepRamp, 1));
                        TryCachePreviewPrefab(new StructureCacheKey(type, AutoPathType.SteepRamp, 1));
                        break;

                    case PathPlacementType.MultiDirectionBlock:
                        TryCachePreviewPrefab(new StructureCacheKey(type, 0));
                        TryCachePreviewPrefab(new StructureCacheKey(type, 1));
                        break;

                    case PathPlacementType.MultiDirectionAutoPath:
                        TryCachePreviewPrefab(new StructureCacheKey(type, AutoPathType.Straight));
                        TryCachePreviewPrefab(new StructureCacheKey(type, AutoPathType.Corner));
                        TryCachePreviewPrefab(new StructureCacheKey(type, AutoPathType.Ramp));
                        TryCachePreviewPrefab(new StructureCacheKey(type, AutoPathType.SteepRamp));
                        break;

                    default:
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Looks up a building template by type and render level. When no level-specific prefab exists,
    /// the base building prefab is used but cached under the requested level, so level 5 of a
    /// building with no level prefabs maps to its base model. A null result is not cached, so the
    /// lookup repeats on every request.
    /// </summary>
    public PreviewRender GetCachedPreviewPrefab(BuildingType type, int renderLevel)
    {
        if (buildingPreviewPrefabs.TryGetValue((type, renderLevel), out PreviewRender render))
        {
            return render;
        }
        else
        {
            var prefab = Building.PrefabForBuildingLevel(type, renderLevel);
            if (null == prefab)
            {
                prefab = Building.PrefabForBuilding(type);
            }

            render = ConvertedPreviewPrefab(prefab);
            if (null == render)
            {
                return null;
            }
            HideDynamicPrefab(render.gameObject);

            buildingPreviewPrefabs[(type, renderLevel)] = render;

            return render;
        }
    }

    // Keep cached prefabs under the inactive preview parent
    private void HideDynamicPrefab(GameObject prefabToHide)
    {
        prefabToHide.transform.SetParent(cursorPreviewPrefabParent.transform);
    }

    /// <summary>
    /// Building pools are created lazily from the template for the key's type and modifier; the
    /// cast reads the key's type as a BuildingType value.
    /// </summary>
    public PreviewRender GetPooledBuildingRender(CacheKey buildingCacheKey)
    {
        if (!buildingPreviewPools.TryGetValue(buildingCacheKey, out var renderPool))
        {
            BuildingType type = (BuildingType) buildingCacheKey.type;
            renderPool = new DynamicPool<PreviewRender>(GetCachedPreviewPrefab(type, buildingCacheKey.modifier).gameObject.gameObject, 0, transform);
            buildingPreviewPools[buildingCacheKey] = renderPool;
        }

        return renderPool.PooledObject();
    }

    /// <summary>
    /// Returns an instance for the key from its pool and creates the pool from the cached template
    /// on first use.
    /// </summary>
    public PreviewRender GetPooledPreviewRender(StructureCacheKey renderPair)
    {
        if (!structurePreviewPools.TryGetValue(renderPair, out var renderPool))
        {
            renderPool = new DynamicPool<PreviewRender>(GetCachedPreviewPrefab(renderPair).gameObject, 0, transform);
            structurePreviewPools[renderPair] = renderPool;
        }

        return renderPool.PooledObject();
    }

    /// <summary>
    /// Skips keys that RenderManager already draws through mesh instancers, since an auto-path
    /// preview for such a key uses the instancers' meshes instead of a template.
    /// </summary>
    private void TryCachePreviewPrefab(StructureCacheKey cacheKey)
    {
        if (null != RenderManager.Instance.MeshInstancersForCacheKey(cacheKey))
        {
            return;
        }
        GetCachedPreviewPrefab(cacheKey);
    }

    /// <summary>
    /// Chooses the template source in a fixed order, so earlier tests win: conveyor belt, pipe,
    /// fence, rail stop, pipe connector, then a specified prefab, a sub-path prefab, an
    /// overlay-category sprite block and finally the default prefab. For example, a pipe whose key
    /// has extraValues 1 gets manaPipeBase whatever the pipe type.
    /// </summary>
    private PreviewRender GetCachedPreviewPrefab(StructureCacheKey type)
    {
        if (structurePreviewPrefabs.TryGetValue(type, out PreviewRender render))
        {
            return render;
        }

        StructureType structureType = type.structureType;
        AutoPathType pathType = type.autoPathType;
        GameObject specifiedPrefab = SpecifiedPreviewPrefab(structureType);
        // Both are looked up before the chain because several branches use them.
        GameObject subPathPrefab = PrefabManager.SubPathPrefab(structureType, pathType);
        if (Structure.IsConveyorBelt(structureType))
        {
            render = CreateBlockPreviewWithSprite(IconManager.SpriteForStructure(StructureType.OneWay));
        }
        else if (Structure.IsPipe(structureType))
        {
            if (type.extraValues == 1)
            {
                render = ConvertedPreviewPrefab(PrefabManager.Instance.manaPipeBase);
            }
            else
            {
                render = ConvertedPreviewPrefab(subPathPrefab);
            }
        }
        else if (Structure.IsFence(structureType))
        {
            // Fences with extraValues 0 use the structure's default prefab; other values take the
            // sub-path prefab for the key's auto-path type.
            if (type.extraValues == 0)
            {
                GameObject defaultPrefab = Data.Instance.defaultStructureDefs[structureType].prefab;
                render = ConvertedPreviewPrefab(defaultPrefab);
            }
            else
            {
                render = ConvertedPreviewPrefab(subPathPrefab);
            }
        }
        else if (structureType.IsRailStop())
        {
            if (type.accessType == AccessType.In)
            {
                render = CreateBlockPreviewWithSprite(IconManager.SpriteForConnectorAccess(type.accessType));
            }
            else if (type.accessType == AccessType.Out)
            {
                render = CreateBlockPreviewWithSprite(IconManager.SpriteForConnectorAccess(type.accessType));
            }
            else
            {
                render = CreateBlockPreviewWithSprite(IconManager.SpriteForStructure(StructureType.OneWay));
            }
        }
        else if (structureType.IsPipeConnector())
        {
            render = CreateConnectorPreviewWithModifier(type);
        }
        else if (null != specifiedPrefab)
        {
            render = ConvertedPreviewPrefab(specifiedPrefab);
        }
        else if (null != subPathPrefab)
        {
            render = ConvertedPreviewPrefab(subPathPrefab);
        }
        else if (Data.Instance.defaultStructureDefs[structureType].category == StructureCategory.Overlay)
        {
            render = CreateBlockPreviewWithSprite(IconManager.SpriteForStructure(structureType));
        }
        else
        {
            GameObject defaultPrefab = Data.Instance.defaultStructureDefs[structureType].prefab;
            render = ConvertedPreviewPrefab(defaultPrefab);
        }

        // A missing source is logged and not cached, so the warning repeats on every request for
        // the key.
        if (null == render)
        {
            Debug.LogWarning("Missing preview prefab for " + type.ToString());
            return null;
        }

        render.transform.SetParent(cursorPreviewPrefabParent.transform);

        structurePreviewPrefabs[type] = render;
        HideDynamicPrefab(render.gameObject);
        return render;
    }

    /// <summary>
    /// Places the arrow just outside the building's footprint: a footprint radius of 1.5 gives an
    /// offset of 1.75 along the facing direction. Rail stations also get an In marker 2.25 behind
    /// their position.
    /// </summary>
    public void AppendFacingDirectionArrow(BuildingType type, GridPos actionPos, int facingDir)
    {
        float buildingRadius = Crafting.GetCachedBuildingDef(type).FootprintBlockRadius();

        float arrowOffset = buildingRadius + 0.25f;

        Vector3 position = actionPos.WorldVector;
        AppendFacingDirectionArrow(position, GridData.RotationForDir(facingDir), arrowOffset);

        if (type == BuildingType.RailStation)
        {
            AppendFacingDirectionArrow(position, GridData.RotationForDir(facingDir), -2.25f, AccessType.In);
        }
    }
    
    /// <summary>
    /// Raises the arrow half a block and shifts it along the rotated local z axis, then draws the
    /// terrain preview mesh at 1.5 scale. Its material comes from MaterialManager for the access
    /// type, not from the preview tints, so validity and overlay changes do not recolour it.
    /// </summary>
    public void AppendFacingDirectionArrow(Vector3 position, Quaternion rotation, float zOffset, AccessType accessType = AccessType.In)
    {
        position.y += 0.5f;
        position += rotation * new Vector3(0, 0, zOffset);

        MeshFilter filter = PrefabManager.Instance.buildTerrainPreview.GetComponent<MeshFilter>();
        PreviewRenderData data = GetNextRenderData();

        data.material = MaterialManager.MaterialForAccess(accessType);
        data.mesh = filter.sharedMesh;
        data.transformMatrix = Matrix4x4.TRS(position, rotation, new Vector3(1.50f, 1.50f, 1.50f));
    }

    /// <summary>
    /// Builds a connector template. Access None uses a converted copy of the circle connector
    /// prefab. Every other type gets an empty parent holding a dome base, and In, Out, InOut and
    /// PowerIn also get a connector showing the access icon at 0.8 scale, raised 0.51. These
    /// children are instantiated directly, so ConvertedPreviewPrefab's component stripping is not
    /// applied to them.
    /// </summary>
    private PreviewRender CreateConnectorPreviewWithModifier(StructureCacheKey renderPair)
    {
        AccessType accessType = renderPair.accessType;
        if (accessType == AccessType.None)
        {
            return ConvertedPreviewPrefab(circleConnectorPrefab);
        }
        GameObject parent = new GameObject();
        PreviewRender parentRender = parent.AddComponent<PreviewRender>();
        parentRender.Init();

        parent.name = "Preview " + renderPair.ToString();

        // Primary Material

        if (accessType == AccessType.In
            || accessType == AccessType.Out
            || accessType == AccessType.InOut
            || accessType == AccessType.PowerIn)
        {
            var domeConnector = Instantiate(connectorPrefab, parent.transform);
            domeConnector.transform.localPosition = Vector3.zero;
            domeConnector.transform.rotation = Quaternion.identity;

            var renderer = domeConnector.GetComponentInChildren<SpriteRenderer>();
            renderer.sprite = IconManager.SpriteForConnectorAccess(accessType);
            renderer.enabled = true;

            Transform t = renderer.transform;
            t.localScale = new Vector3(0.8f, 0.8f, 0.8f);
            t.localPosition = new Vector3(0f, 0.51f, 0.25f);
        }

        GameObject domeBase = Instantiate(connectorDomePrefab, parent.transform);
        domeBase.transform.localPosition = Vector3.zero;
        domeBase.transform.rotation = Quaternion.identity;

        return parentRender;
    }

    /// <summary>
    /// Makes a half-block outline at the origin with a PreviewRender. The icon is set only when
    /// both the sprite renderer and the sprite exist; otherwise the prefab's own sprite stays.
    /// </summary>
    private PreviewRender CreateBlockPreviewWithSprite(Sprite iconSprite)
    {
        var newBlock = Instantiate(blockOutlineHalfPrefab, Vector3.zero, Quaternion.identity);

        PreviewRender render = newBlock.AddComponent<PreviewRender>();
        render.Init();

        if (null != render.spriteRenderer && null != iconSprite)
        {
            render.spriteRenderer.sprite = iconSprite;
        }
        return render;
    }

    /// <summary>
    /// Rail cart units use the rail conveyor prefab; every other worker type uses the ItemAgent
    /// prefab.
    /// </summary>
    public GameObject AgentPrefab(ItemType workerType)
    {
        if (Item.IsRailCartUnit(workerType))
        {
            return PrefabManager.PrefabForRailConveyor(workerType);
        }
        return ItemAgent.AgentPrefab(workerType);
    }

    private void RemoveColliders(GameObject go)
    {
        foreach (var c in go.GetComponentsInChildren<Collider>())
        {
            Destroy(c);
        }
    }

    /// <summary>
    /// Keeps only Transform, MeshFilter and Renderer components, including any Renderer subclass
    /// such as sprites. DestroyImmediate is used because Destroy is deferred to the end of the
    /// frame, and this way the components are gone before the caller adds PreviewRender and calls
    /// Init.
    /// </summary>
    private void RemoveNonRenderComponents(Transform t)
    {
        var renderComponents = t.GetComponents<Component>();
        foreach (var com in renderComponents)
        {
            if (!(com is MeshFilter) && !(com is Transform) && !(com is Renderer))
            {
                DestroyImmediate(com);
            }
        }
    }

    /// <summary>
    /// Strips the object and then every descendant, depth first.
    /// </summary>
    private void RemoveNonRenderComponentsRecursive(Transform target)
    {
        RemoveNonRenderComponents(target);
        foreach (Transform child in target)
        {
            RemoveNonRenderComponentsRecursive(child);
        }
    }

    /// <summary>
    /// Returns null for a null source. Otherwise it clones the source at the origin with no
    /// rotation, which LoadPreviewData relies on when it reads renderer transforms, and attaches an
    /// initialised PreviewRender.
    /// </summary>
    private PreviewRender ConvertedPreviewPrefab(GameObject sourcePrefab)
    {
        if (null == sourcePrefab)
        {
            return null;
        }
        var objectInstance = Instantiate(sourcePrefab.gameObject, Vector3.zero, Quaternion.identity);

        // Shouldn't be doing this each time.
        RemoveNonRenderComponentsRecursive(objectInstance.transform);

        // Add its PreviewRender template
        PreviewRender newRender = objectInstance.AddComponent<PreviewRender>();
        newRender.Init();

        return newRender;
    }

    private void ResetPreview()
    {
        // Zeroing the count makes GetNextRenderData start again at entry 0 without freeing the
        // list. The selection cubes and move preview are hidden, every pool is reset and the
        // additional build previews are destroyed.
        previewRenderCount = 0;
        columnSelectionCube.gameObject.SetActive(false);
        blockSelectionCube.gameObject.SetActive(false);
        blockSelectionCursor.gameObject.SetActive(false);
        SetMovePreview(false);

        foreach (var pool in structurePreviewPools)
        {
            pool.Value.Reset();
        }
        foreach (var pool in buildingPreviewPools)
        {
            pool.Value.Reset();
        }

        foreach (GameObject obj in additionalBuildPreviews)
        {
            Destroy(obj);
        }
        additionalBuildPreviews.Clear();
    }

    /// <summary>
    /// Adds a draw entry for the block cube mesh at the position, unrotated and scaled 1.1 times;
    /// nothing is drawn if the cube prefab has no MeshFilter.
    /// </summary>
    public void PositionBuildPreview(GridPos pos, PreviewMaterialType materialType)
    {
        if (blockCubePrefab.TryGetComponent(out MeshFilter filter))
        {
            PreviewRenderData data = GetNextRenderData();
            data.mesh = filter.sharedMesh;

            SetDataMaterial(data, materialType);
            Vector3 scale = new Vector3(1.1f, 1.1f, 1.1f);
            data.transformMatrix = Matrix4x4.TRS(pos.WorldVector, Quaternion.identity, scale);
        }
    }

    /// <summary>
    /// Picks a tint from the cursor's selection result. For a valid result the first match wins:
    /// overlay mode, then water adjacency, then the Hoe tool (Valid), then the Move tool, and
    /// otherwise Neutral. An invalid result gets Invalid, or InvalidOverlay in overlay mode.
    /// </summary>
    public void UpdatePreviewColorFromValidity(PreviewRender render)
    {
        if(null == render)
        {
            return;
        }

        if(cursor.primarySelectionResult == SelectionResult.Valid)
        {
            if (Menu.Instance.IsInOverlayState())
            {
                SetToPreviewMaterial(render, PreviewMaterialType.ValidOverlay);
            }
            else if(cursor.isBuildPlacementWaterAdjacent)
            {
                SetToPreviewMaterial(render, PreviewMaterialType.Watered);
            }
            // Only tint green in these two tools
            else if (cursor.cursorTool == CursorTool.Hoe)
            {
                SetToPreviewMaterial(render, PreviewMaterialType.Valid);
            }
            else if (cursor.cursorTool == CursorTool.Move)
            {
                // The overlay check above has already failed by this point, so this resolves to
                // Valid.
                SetPreviewMaterial(render, true);
            }
            else
            {
                SetToPreviewMaterial(render, PreviewMaterialType.Neutral);
            }
        }
        else
        {
            SetPreviewMaterial(render, false);
        }
    }

    public string LabelForPreviewType()
    {
        return CustomCursor.Instance.displayedPreviewType.ToString();
    }

    /// <summary>
    /// The six tints were cloned in Awake and belong to this component, so they are destroyed when
    /// it is disabled.
    /// </summary>
    void OnDisable()
    {
        foreach(var pair in previewMaterials)
        {
            Destroy(pair.Value);
        }
    }

    /// <summary>
    /// Shows the move marker at the cursor's highlighted action position, turned to the derived
    /// placement direction, or hides it.
    /// </summary>
    public void SetMovePreview(bool state)
    {
        if (state)
        {
            movePreview.gameObject.SetActive(true);
            movePreview.transform.position = BlockManager.CreateVectorForPos(cursor.highlightedActionPos, OffsetType.None);
            movePreview.transform.rotation = GridData.RotationForDir(cursor.derivedPlacementDir);
        }
        else
        {
            movePreview.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Only Worker has a dedicated preview prefab; null sends GetCachedWorkerPreviewPrefab on to
    /// AgentPrefab.
    /// </summary>
    public GameObject SpecifiedPreviewPrefab(ItemType agentType)
    {
        if (agentType == ItemType.Worker)
        {
            return PrefabManager.Instance.previewWorker;
        }

        return null;
    }

    /// <summary>
    /// PathGate is the only structure with a specified prefab; GetCachedPreviewPrefab tries it
    /// after its special-cased structure families.
    /// </summary>
    public GameObject SpecifiedPreviewPrefab(StructureType t)
    {
        if (t == StructureType.PathGate)
        {
            return Data.Instance.defaultStructureDefs[t].prefab;
        }

        return null;
    }
}
