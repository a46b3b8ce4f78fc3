/*
 * Builds and owns the game's shared runtime materials and hands them out to renderers. Awake
 * stores the singleton, copies each inspector-assigned prefab material with `new Material(...)`,
 * and sets each copy's shader, blend mode, depth settings, keywords and render queue. Many
 * renderers then share one material through the static Assign and Shared methods, which read the
 * `instance` set in Awake. Update animates those shared materials each frame: it fades the overlay
 * layers that `Menu` marks stale, scrolls the pipe emission, and offsets the belt textures.
 * `LoadPhysicalItemMaterials` is separate from Awake and creates the item, worker, sprite and
 * water-plane materials. OnDisable destroys the copies.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class MaterialManager : MonoBehaviour
{

    #region MATERIALS
    // Material summary
    /*
	All materials, and their instance modifications, are generated in MaterialManager.
	To use a new material data type, material "prefabs" are set in the inspector.
	When the game starts, the unmodified prefabs are used to create instanced materials.
	Any effects on the prefabs does not propogate to the instances.
	This is a workaround to easily adjust meta properties of an object (CW / CCW, Blend Mode, Alpha Test, etc.).
	To change these material properties, set the appropraite Awake in MaterialManager, or by reference when creating/changing the object.
	This should not be necessary in most cases, because the Shader is set to allow preconfigured options.
	Common changes (color, texture, etc.) can be set in the prefab in the inspector or in MaterialManager's Awake.
	Several special cases occur where the source of the material changes during runtime (swapping prefabs is not desirable):
		-Invertable: the direction of an object can change, so the Material must also change. The material is set through SetInverted().
		-Animation: some manipulation must be done to offset the texture.
	*/
    [Header("Physical Items")]
    public Material physicalGrain;
    /// <summary>
    /// Template material for physical items. `LoadPhysicalItemMaterials` copies it once for each
    /// item type in `Crafting.physicalItemTypes` and once more for `missingSprite`.
    /// </summary>
    public Material physicalItemMaterialPrefab;
    /// <summary>
    /// Maps each physical item type to its own material copy, which differs only in main texture.
    /// It stays null until `LoadPhysicalItemMaterials` creates it. On later calls the existing
    /// materials are reused, and only their texture is reassigned.
    /// </summary>
    public Dictionary<ItemType, Material> physicalItemMaterials;

    /// <summary>
    /// Created in Awake with `StructureEqualityComparer` and filled lazily by
    /// `CachedStructureMaterial`. OnDisable enumerates it without a null check, so it relies on
    /// Awake having run.
    /// </summary>
    public Dictionary<StructureType, Material> structureMaterials;

    [Header("Terrain")]
    public Material terrainMaterialPrefab;
    public List<Texture2D> grassTexturePrefabs;
    public List<GameObject> grassMeshPrefabs;
    public List<Texture2D> terrainSplatTextures;

    [Header("Worker")]
    public Material workerSkinPrefab;
    [NonSerialized]
    public Material workerSkinInstance;
    public Material workerShirtPrefab;
    [NonSerialized]
    public Material workerShirtInstance;
    /// <summary>
    /// One block shared by `AssignWorkerShirt`, `AssignWorkerSkin` and `AssignHairColor`, created
    /// lazily on first use. A call that sets no color passes on whatever color an earlier call left
    /// in the block. For example, a skin value that clamps to 4 hits the default case and sets
    /// nothing.
    /// </summary>
    MaterialPropertyBlock colorPropertyBlock;

    [Header("Pipes")]
    public Material omniPipeMaterialPrefab;
    public Material omniJunctionMaterialPrefab;
    public Material manaPipeMaterialPrefab;
    public Material manaJunctionMaterialPrefab;
    public Material steamPipeMaterialPrefab;
    public Material steamJunctionMaterialPrefab;
    public Material waterPipeMaterialPrefab;
    public Material waterJunctionMaterialPrefab;
    public Material previewPipeMaterialPrefab;
    /// <summary>
    /// Both `miningPathOverlay` and `miningResourceOverlay` are copied from this prefab. Awake
    /// dereferences it, so it must be assigned in the inspector.
    /// </summary>
    public Material miningPathPrefab = null;
    /// <summary>
    /// Swapped in by `SetOpaque` for the terrain-level pipe and junction materials.
    /// `transparentPipeShader` is swapped in by `SetPipeOverlay` for their overlay versions.
    /// </summary>
    public Shader opaquePipeShader;
    public Shader transparentPipeShader;
    /// <summary>
    /// The square prefab is the source for the overlay highlight, the overlay background and the
    /// preview line overlay. The circle prefab is the source for both connection indicators.
    /// </summary>
    public Material overlayHighlightSquare;
    public Material overlayHighlightCircle;

    /// <summary>
    /// Template for all mover and logistic sprite materials built in Awake and its helper methods.
    /// </summary>
    public Material spriteMaterialPrefab;
    public Material poweredRailMaterial;

    [Header("Belts")]
    public Material beltWoodenMaterialPrefab;
    public Material beltMaterialPrefab;
    public Material beltClothMaterialPrefab;
    public Material beltMagicMaterialPrefab;
    /// <summary>
    /// Copied twice through `MeshInstancerMaterial`. Only the "Moving" copy gets its texture offset
    /// advanced in Update.
    /// </summary>
    public Material poweredRailChainMaterialPrefab;

    [NonSerialized]
    public Material beltMaterialInstance;
    [NonSerialized]
    public Material beltMaterialInstanceInverted;
    [NonSerialized]
    public Material beltClothMaterialInstance;
    [NonSerialized]
    public Material beltClothMaterialInstanceInverted;
    [NonSerialized]
    public Material beltWoodenMaterialInstance;
    [NonSerialized]
    public Material beltWoodenMaterialInstanceInverted;
    [NonSerialized]
    public Material beltMagicMaterialInstance;
    [NonSerialized]
    public Material beltMagicMaterialInstanceInverted;
    [NonSerialized]
    public Material poweredRailChainMaterialInstance;
    [NonSerialized]
    public Material poweredRailChainMaterialInstanceMoving;

    /// <summary>
    /// Set in Awake. Every static accessor dereferences it, so calling them before this component's
    /// Awake throws a NullReferenceException.
    /// </summary>
    static MaterialManager instance;

    public static MaterialManager Instance
    {
        get { return instance; }
    }

    [Header("Utility")]
    public Material debugMaterialPrefab;
    public Material logicPlaneMaterialPrefab;
    public Material areaOfEffectMaterialPrefab;
    public Texture2D debugSpriteTexture;

    [NonSerialized]
    public Material debugWhite;
    [NonSerialized]
    public Material debugGrey;
    [NonSerialized]
    public Material debugYellow;
    [NonSerialized]
    public Material debugCyan;
    [NonSerialized]
    public Material debugMagenta;
    [NonSerialized]
    public Material debugBlue;
    [NonSerialized]
    public Material debugRed;
    [NonSerialized]
    public Material debugGreen;

    [NonSerialized]
    public Material areaOfEffectInactive;
    [NonSerialized]
    public Material areaOfEffectActive;
    [NonSerialized]
    public Material areaOfEffectOverlay;

    [NonSerialized]
    public Material missingSprite;
    [NonSerialized]
    public Material fadedTerrainMaterial;

    /// <summary>
    /// Unity draws lower render queue values first. By its conventions 2000 is Geometry, 2450
    /// AlphaTest, 3000 Transparent and 4000 Overlay. Several constants share a value (2000, 4000,
    /// 4004), and materials in the same queue have no fixed order between them.
    /// </summary>
    public const int RenderQueueGeometry = 2000;
    public const int RenderQueuePhysicalItemSpritesOpaque = 2000;
    /// <summary>
    /// 2998 is just below the Transparent queue (3000), so these sprites draw before the other
    /// transparent materials.
    /// </summary>
    public const int RenderQueuePhysicalItemSpritesTransparent = 2998;
    public const int RenderQueuePhysicalItemSpritesOpaqueAlphaTest = 2501;
    /// <summary>
    /// 2999 places the logic block materials after the item sprites (2998) but before the standard
    /// transparent queue (3000).
    /// </summary>
    public const int RenderQueueLogicBlocks = 2999;
    public const int RenderQueueTransparent = 3000;
    public const int RenderQueueShrineFire = 3010;
    public const int RenderQueueShrineWater = 3011;
    public const int RenderQueueShrineEarth = 3012;
    public const int RenderQueueShrineAir = 3013;
    /// <summary>
    /// A sorting order for text meshes, not a render queue value.
    /// </summary>
    public const int TextMeshOrderInLayer = 1;
    public const int RenderQueueWaterPlane = 3100;
    public const int RenderQueueFishBubbles = 3101;
    public const int RenderQueueLogicPlane = 4000;
    public const int RenderQueueOverlayMiningPath = 4000;
    public const int RenderQueueOverlayBackground = 4001;
    public const int RenderQueueOverlayHighlights = 4002;
    /// <summary>
    /// Plain connectors (4003) draw beneath highlighted connectors (4004). The overlay preview tile
    /// and the preview line overlay share 4004.
    /// </summary>
    public const int RenderQueueConnectorPlain = 4003;
    public const int RenderQueueConnectorHighlighted = 4004;
    public const int RenderQueuePreviewTile = 4004;
    /// <summary>
    /// Pipe overlays stack as path (4008), then junction structures (4009), then item sprites
    /// (4010), then logic and font overlays (4020), then logistic icons (4025), then the cursor
    /// preview (4030).
    /// </summary>
    public const int RenderQueuePipePath = 4008;
    public const int RenderQueuePipeStructures = 4009;
    public const int RenderQueuePipeItems = 4010;
    public const int RenderQueuePipeOverlays = 4020;
    public const int RenderQueueLogisticIconOverlays = 4025;
    public const int RenderQueueCursorPreview = 4030;

    [NonSerialized]
    public Material logicTransparentOn;
    [NonSerialized]
    public Material logicTransparentOff;
    [NonSerialized]
    public Material logicLampOn;
    public Material logicTransparentPrefab;
    public Material logicTransparentOverlayPrefab;

    [NonSerialized]
    public Material logicTransparentManaOverlayOn;
    [NonSerialized]
    public Material logicTransparentManaOverlayOff;
    [NonSerialized]
    public Material logicTransparentOmniOverlayOn;
    [NonSerialized]
    public Material logicTransparentOmniOverlayOff;
    [NonSerialized]
    public Material logicTransparentSteamOverlayOn;
    [NonSerialized]
    public Material logicTransparentSteamOverlayOff;
    [NonSerialized]
    public Material logicTransparentWaterOverlayOn;
    [NonSerialized]
    public Material logicTransparentWaterOverlayOff;
    [NonSerialized]
    public Material logicTransparentMiningOverlayOn;
    [NonSerialized]
    public Material logicTransparentMiningOverlayOff;
    [NonSerialized]
    public Material logisticOverlayFont;

    public Material instancedMaterialPrefab;
    /// <summary>
    /// The only instanced prefab used here. `MeshInstancerMaterial` copies it for each belt and
    /// rail-chain material.
    /// </summary>
    public Material instancedDirectionalMaterialPrefab;
    public Material instancedTransparentMaterialPrefab;
    public Material instancedResourceMaterialPrefab;
    public Material instancedDetailMaterialPrefab;
    public Material instancedSpriteMaterialPrefab;

    public Material logisticFontPrefab;
    public Shader logisticFontShader;

    public Material defaultSprite;
    /// <summary>
    /// Both are copies of `defaultSprite` in the Geometry queue. Modified has GPU instancing off
    /// and Instanced has it on. Both are created by `LoadPhysicalItemMaterials`, not Awake.
    /// </summary>
    [NonSerialized]
    public Material defaultSpriteModified;
    [NonSerialized]
    public Material defaultSpriteInstanced;

    public Material waterPlaneMaterialPrefab;
    /// <summary>
    /// Null until `LoadPhysicalItemMaterials` copies the prefab into queue 3100, above the
    /// transparent queue.
    /// </summary>
    [NonSerialized]
    public Material waterPlaneMaterialModified;

    public Material groupSelectionCubePrefab;
    /// <summary>
    /// Default keeps the prefab's depth test. Overlay uses ZTest Always in queue 4030, so the
    /// selection cube shows through geometry.
    /// </summary>
    Material groupSelectionCubeDefault;
    Material groupSelectionCubeOverlay;
    #endregion

    #region BELT

    // Speed Control
    public static float BaseBeltSpeed = 1.05f;
    /// <summary>
    /// Multiplies game time to get each frame's belt texture advance, before the clamp to 0.2 and
    /// the 0.95 factor in Update.
    /// </summary>
    public float beltSpeed;

    // Offset Animation
    float beltOffset = 0;
    float beltOffsetWooden = 0;
    float beltOffsetCloth = 0;
    float beltOffsetMagic = 0;
    float beltOffsetPoweredRail = 0;

    // Shared Materials
    public static bool useCameras = false;

    #endregion

    #region LOGIC
    public Material logicOn;
    public Material logicOff;
    public Material logicStateOn;
    public Material logicStateOff;

    public Material logicOR;
    public Material logicAND;
    public Material logicNOT;
    public Material logicNOR;
    public Material logicNAND;
    public Material logicXOR;

    public Material signalGateOpen;
    public Material signalGateClosed;

    #endregion

    #region PLANES

    // Access Blocks
    public Material accessIn, accessOut, accessInOut;

    #endregion

    #region PREVIEW
    // Preview Materials
    // Material should be set to rendering mode "Transparent" to have alpha control
    public Material previewTileValid;
    /// <summary>
    /// Returned directly by `MaterialForHighlightType` for Solid highlights when mesh instancing is
    /// off.
    /// </summary>
    public Material previewTileSolid;

    public Texture previewLineTexture;
    public Texture previewLineTextureNoArrow;

    /// <summary>
    /// Despite its name, this "_Color" property is also used for worker shirt, skin and hair
    /// colors, overlay tints and pipe preview colors.
    /// </summary>
    public const string PreviewTileColorProperty = "_Color";

    /// <summary>
    /// Non-instanced copies of `previewTileValid` that differ in `_Color`. Only the Overlay copy
    /// also changes its depth and queue settings.
    /// </summary>
    Material previewTileDefault;
    Material previewTileGlowing;
    Material previewTileHydrated;
    Material previewTileInvalid;
    Material previewTileOverlay;

    public Material farmFurrowsDry;
    public Material farmFurrowsWatered;
    public Material farmTilePlain;
    public Material farmTileFertilized;

    #endregion

    #region PIPES
    /// <summary>
    /// Drawn in queue 4000, below the overlay background (4001). Update sets its color alpha to 0.7
    /// times the mining layer's animation value.
    /// </summary>
    private Material miningPathOverlay = null;

    [NonSerialized]
    public Material miningResourceOverlay;

    // Water
    Material waterPipe;
    Material waterPipeOverlay;
    Material waterJunction;
    Material waterJunctionOverlay;

    // Steam
    Material steamPipe;
    Material steamPipeOverlay;
    Material steamJunction;
    Material steamJunctionOverlay;

    // Mana
    Material manaJunction;
    Material manaJunctionOverlay;
    Material manaPipe;
    Material manaPipeOverlay;

    // Omni
    Material omniJunction;
    Material omniJunctionOverlay;
    Material omniPipe;
    Material omniPipeOverlay;

    // Pipe Preview
    Material pipePreviewValid;
    Material pipePreviewValidOverlay;
    Material pipePreviewInvalid;
    Material pipePreviewInvalidOverlay;

    // Overlays

    Material defaultMoverSpriteMaterial;
    Material defaultLogisticSpriteMaterial;

    /// <summary>
    /// One sprite material per overlay layer, so Update can fade each layer's sprites independently
    /// through their color alpha.
    /// </summary>
    Material manaOverlaySpriteMaterial;
    Material steamOverlaySpriteMaterial;
    Material waterOverlaySpriteMaterial;
    Material omniOverlaySpriteMaterial;
    Material miningOverlaySpriteMaterial;

    Material manaLogisticSpriteMaterial;
    Material steamLogisticSpriteMaterial;
    Material omniLogisticSpriteMaterial;
    Material waterLogisticSpriteMaterial;
    Material miningLogisticSpriteMaterial;

    /// <summary>
    /// Update sets the highlight's alpha to the largest animation value among the layers updated
    /// that frame.
    /// </summary>
    Material overlayHighlightMaterial;
    Material overlayBackgroundMaterial;

    Material overlayConnectionIndicatorHighlighted;
    Material overlayConnectionIndicatorPlain;
    #endregion

    #region SUPPORT

    /// <summary>
    /// Runs once before any Update. It sets `instance` first so later statics can resolve, then
    /// builds every shared material from its prefab. Each block copies a prefab, names the copy,
    /// and then applies blend, depth and queue settings. The shader property IDs are also computed
    /// here, because Update reads them from the first frame on.
    /// </summary>
    private void Awake()
    {
        Debug.Log("Material Manager Awake");
        instance = this;

        structureMaterials = new Dictionary<StructureType, Material>(new StructureEqualityComparer());

        // Create Mana Pipe Materials
        manaJunction = new Material(manaJunctionMaterialPrefab);
        manaJunction.name = "Mana Junction";
        // `SetOpaque` swaps in `opaquePipeShader`, turns depth write on and uses the Geometry
        // queue, so the terrain junction is occluded normally.
        SetOpaque(manaJunction);
        manaJunctionOverlay = new Material(manaJunctionMaterialPrefab);
        manaJunctionOverlay.name = "Mana Junction Overlay";
        // `SetPipeOverlay` leaves the queue alone, so it is set afterwards. Junction overlays use
        // 4009, one above the pipe path queue (4008) used by `PipeOverlayMaterial`, so junctions
        // draw over pipe segments.
        SetPipeOverlay(manaJunctionOverlay);
        manaJunctionOverlay.renderQueue = RenderQueuePipeStructures;
        manaPipe = new Material(manaPipeMaterialPrefab);
        manaPipe.name = "Mana Animated";
        // The terrain-level pipe starts non-inverted: cull value 2, with invert and emission
        // display off. `PipeOverlayMaterial` sets inverted on for the overlay versions.
        SetInverted(manaPipe, false);
        SetOpaque(manaPipe);
        // The fourth color component is the alpha of the emission color passed to
        // `PipeOverlayMaterial`.
        manaPipeOverlay = PipeOverlayMaterial("Mana Animated Overlay", manaPipeMaterialPrefab, new Color(0f, 0.75f, 1f, 0.85f));

        // Create Omni Pipe Materials
        omniJunction = new Material(omniJunctionMaterialPrefab);
        omniJunction.name = "Omni Junction (Static)";
        SetOpaque(omniJunction);
        omniJunctionOverlay = new Material(omniJunctionMaterialPrefab);
        omniJunctionOverlay.name = "Omni Junction Overlay (Static)";
        SetPipeOverlay(omniJunctionOverlay);
        omniJunctionOverlay.renderQueue = RenderQueuePipeStructures;
        // Only the omni junction overlay gets its emission color overridden here. The other
        // junction overlays keep the color from their prefab.
        omniJunctionOverlay.SetColor("_EmissionColor", new Color(0.35f, 0f, 0.9f, 0.9f));
        omniPipe = new Material(omniPipeMaterialPrefab);
        omniPipe.name = "Omni Pipe Terrain (Animated)";
        SetInverted(omniPipe, false);
        SetOpaque(omniPipe);
        omniPipeOverlay = PipeOverlayMaterial("Omni Pipe Overlay (Animated)", omniPipeMaterialPrefab, new Color(0.8f, 0f, 1f, 0.75f));

        // Create Pipe Preview Materials
        Color previewValidColor = new Color(0f, 1f, 0f, 0.5f);
        Color previewInvalidColor = new Color(1f, 0f, 0f, 0.5f);
        pipePreviewValid = new Material(previewPipeMaterialPrefab);
        pipePreviewValid.name = "Pipe Preview Valid";
        pipePreviewValid.SetColor(PreviewTileColorProperty, previewValidColor);
        pipePreviewValidOverlay = PipePreviewOverlayMaterial("Pipe Preview Valid Overlay", previewValidColor);
        pipePreviewInvalid = new Material(previewPipeMaterialPrefab);
        pipePreviewInvalid.name = "Pipe Preview Invalid";
        pipePreviewInvalid.SetColor(PreviewTileColorProperty, previewInvalidColor);
        pipePreviewInvalidOverlay = PipePreviewOverlayMaterial("Pipe Preview Invalid Overlay", previewInvalidColor);

        // Create Water Pipe Materials
        waterPipe = new Material(waterPipeMaterialPrefab);
        waterPipe.name = "Water Pipe Terrain";
        SetInverted(waterPipe, false);
        SetOpaque(waterPipe);
        // Water and steam overlays both use white emission at 0.44 alpha, unlike the colored mana
        // and omni overlays.
        waterPipeOverlay = PipeOverlayMaterial("Water Pipe Overlay", waterPipeMaterialPrefab, new Color(1f, 1, 1, .44f));
        waterJunction = new Material(waterJunctionMaterialPrefab);
        waterJunction.name = "Water Junction";
        SetOpaque(waterJunction);
        waterJunctionOverlay = new Material(waterJunctionMaterialPrefab);
        waterJunctionOverlay.name = "Water Junction Overlay";
        SetPipeOverlay(waterJunctionOverlay);
        waterJunctionOverlay.renderQueue = RenderQueuePipeStructures;

        // Create Steam Pipe Materials
        steamPipe = new Material(steamPipeMaterialPrefab);
        steamPipe.name = "Steam Pipe Terrain";
        SetInverted(steamPipe, false);
        SetOpaque(steamPipe);
        steamPipeOverlay = PipeOverlayMaterial("Steam Pipe Overlay", steamPipeMaterialPrefab, new Color(1f, 1f, 1f, .44f));
        steamJunction = new Material(steamJunctionMaterialPrefab);
        steamJunction.name = "Steam Junction";
        SetOpaque(steamJunction);
        steamJunctionOverlay = new Material(steamJunctionMaterialPrefab);
        steamJunctionOverlay.name = "Steam Junction Overlay";
        SetPipeOverlay(steamJunctionOverlay);
        steamJunctionOverlay.renderQueue = RenderQueuePipeStructures;

        // Create Mining Path Materials
        miningPathOverlay = new Material(miningPathPrefab);
        miningPathOverlay.name = "Mining Path Overlay";
        SetFadedOverlay(miningPathOverlay);
        miningPathOverlay.renderQueue = RenderQueueOverlayMiningPath;

        miningResourceOverlay = new Material(miningPathPrefab);
        miningResourceOverlay.name = "Mining Resource Overlay";
        SetFadedOverlay(miningResourceOverlay);
        miningResourceOverlay.renderQueue = RenderQueuePipeOverlays;

        // Create Overlay Mover Sprite Materials
        defaultMoverSpriteMaterial = new Material(spriteMaterialPrefab);
        defaultMoverSpriteMaterial.name = "Default Mover Sprite";
        defaultMoverSpriteMaterial.renderQueue = RenderQueueGeometry;
        defaultMoverSpriteMaterial.SetInt("_ZWrite", 1);
        defaultMoverSpriteMaterial.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.LessEqual);

        // Transparent queue with instancing off. `AssignToOverlayLogisticSprite` uses it as the
        // fallback for layers it does not handle.
        defaultLogisticSpriteMaterial = new Material(spriteMaterialPrefab);
        defaultLogisticSpriteMaterial.name = "Default Logistic Sprite";
        defaultLogisticSpriteMaterial.renderQueue = RenderQueueTransparent;
        defaultLogisticSpriteMaterial.enableInstancing = false;

        // Each layer gets its own copy, even though all five are configured identically, so their
        // colors can fade separately.
        manaOverlaySpriteMaterial = OverlaySpriteMaterial("Mana Overlay Sprite");
        steamOverlaySpriteMaterial = OverlaySpriteMaterial("Steam Overlay Sprite");
        waterOverlaySpriteMaterial = OverlaySpriteMaterial("Water Overlay Sprite");
        omniOverlaySpriteMaterial = OverlaySpriteMaterial("Omni Overlay Sprite");
        miningOverlaySpriteMaterial = OverlaySpriteMaterial("Mining Overlay Sprite");

        manaLogisticSpriteMaterial = OverlayLogisticMaterial("Mana Overlay Logistics Sprite");
        steamLogisticSpriteMaterial = OverlayLogisticMaterial("Steam Overlay Logistics Sprite");
        waterLogisticSpriteMaterial = OverlayLogisticMaterial("Water Overlay Logistics Sprite");
        omniLogisticSpriteMaterial = OverlayLogisticMaterial("Omni Overlay Logistics Sprite");
        miningLogisticSpriteMaterial = OverlayLogisticMaterial("Mining Overlay Logistics Sprite");

        // Create Overlay Highlight Materials
        overlayHighlightMaterial = new Material(overlayHighlightSquare);
        overlayHighlightMaterial.name = "Overlay Highlight";
        overlayHighlightMaterial.SetColor(PreviewTileColorProperty, Color.white);
        overlayHighlightMaterial.SetColor("_EmissionColor", Color.white);
        SetFadedOverlay(overlayHighlightMaterial);
        overlayHighlightMaterial.renderQueue = RenderQueueOverlayHighlights;

        // Create Overlay Background Materials
        overlayBackgroundMaterial = new Material(overlayHighlightSquare);
        overlayBackgroundMaterial.name = "Overlay Background";
        overlayBackgroundMaterial.SetColor(PreviewTileColorProperty, new Color(0.5f, 0.5f, 0.5f, 1f));
        overlayBackgroundMaterial.SetColor("_EmissionColor", Color.black);
        SetFadedOverlay(overlayBackgroundMaterial);
        overlayBackgroundMaterial.renderQueue = RenderQueueOverlayBackground;

        // Overlay Connection Indicator Material
        overlayConnectionIndicatorHighlighted = new Material(overlayHighlightCircle);
        overlayConnectionIndicatorHighlighted.name = "Overlay Connection Indicator Highlighted";
        overlayConnectionIndicatorHighlighted.SetColor(PreviewTileColorProperty, new Color(0.25f, 1f, .25f, 1));
        overlayConnectionIndicatorHighlighted.SetColor("_EmissionColor", new Color(0.25f, 1f, .25f, 1));
        SetFadedOverlay(overlayConnectionIndicatorHighlighted);
        overlayConnectionIndicatorHighlighted.renderQueue = RenderQueueConnectorHighlighted;

        overlayConnectionIndicatorPlain = new Material(overlayHighlightCircle);
        overlayConnectionIndicatorPlain.name = "Overlay Connection Indicator Plain";
        overlayConnectionIndicatorPlain.SetColor(PreviewTileColorProperty, new Color(0.5f, 0.5f, 0.5f, 1f));
        overlayConnectionIndicatorPlain.SetColor("_EmissionColor", new Color(0.2f, 0.2f, 0.2f, 1f));
        SetFadedOverlay(overlayConnectionIndicatorPlain);
        overlayConnectionIndicatorPlain.renderQueue = RenderQueueConnectorPlain;

        // Preview Tile Materials (non-instanced)
        previewTileGlowing = new Material(previewTileValid);
        previewTileGlowing.name = "Preview Tile Glowing";
        previewTileGlowing.SetColor(PreviewTileColorProperty, ColorManager.PreviewGlowing);

        previewTileDefault = new Material(previewTileValid);
        previewTileDefault.name = "Preview Tile Default";
        previewTileDefault.SetColor(PreviewTileColorProperty, ColorManager.PreviewDefault);

        // The only preview tile that ignores depth. ZWrite 0, ZTest Always and queue 4004 let it
        // show through any geometry.
        previewTileOverlay = new Material(previewTileValid);
        previewTileOverlay.name = "Preview Tile Overlay";
        previewTileOverlay.SetColor(PreviewTileColorProperty, ColorManager.PreviewDefault);
        previewTileOverlay.renderQueue = RenderQueueConnectorHighlighted;
        previewTileOverlay.SetInt("_ZWrite", 0);
        previewTileOverlay.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.Always);

        previewTileHydrated = new Material(previewTileValid);
        previewTileHydrated.name = "Preview Tile Hydrated";
        previewTileHydrated.SetColor(PreviewTileColorProperty, ColorManager.PreviewHydrated);

        previewTileInvalid = new Material(previewTileValid);
        previewTileInvalid.name = "Preview Tile Invalid";
        previewTileInvalid.SetColor(PreviewTileColorProperty, ColorManager.PreviewInvalid);



        // Create Belt Materials
        beltWoodenMaterialInstance = new Material(beltWoodenMaterialPrefab);
        beltWoodenMaterialInstance.name = "Woode Belt";
        beltWoodenMaterialInstanceInverted = new Material(beltWoodenMaterialPrefab);
        beltWoodenMaterialInstanceInverted.name = "Metal Belt Inverted";
        beltWoodenMaterialInstanceInverted.mainTextureScale = new Vector2(1, -1);

        beltMaterialInstance = MeshInstancerMaterial(beltMaterialPrefab);
        beltMaterialInstanceInverted = MeshInstancerMaterial(beltMaterialPrefab, true);

        beltClothMaterialInstance = MeshInstancerMaterial(beltClothMaterialPrefab);
        beltClothMaterialInstanceInverted = MeshInstancerMaterial(beltClothMaterialPrefab, true);

        beltMagicMaterialInstance = MeshInstancerMaterial(beltMagicMaterialPrefab);
        beltMagicMaterialInstanceInverted = MeshInstancerMaterial(beltMagicMaterialPrefab, true);

        poweredRailChainMaterialInstance = MeshInstancerMaterial(poweredRailChainMaterialPrefab);
        // Both rail-chain copies are identical when created. Only the Moving one is scrolled in
        // Update, so the other stays at its initial offset.
        poweredRailChainMaterialInstanceMoving = MeshInstancerMaterial(poweredRailChainMaterialPrefab);

        // Create Grid Plane Material
        gridPlaneMaterialInstance = new Material(logicPlaneMaterialPrefab);

        // Create Debug Materials
        debugBlue = new Material(debugMaterialPrefab);
        debugBlue.color = Color.blue;
        debugCyan = new Material(debugMaterialPrefab);
        debugCyan.color = Color.cyan;
        debugGrey = new Material(debugMaterialPrefab);
        debugGrey.color = Color.gray;
        debugMagenta = new Material(debugMaterialPrefab);
        debugMagenta.color = Color.magenta;
        debugWhite = new Material(debugMaterialPrefab);
        debugWhite.color = Color.white;
        debugYellow = new Material(debugMaterialPrefab);
        debugYellow.color = Color.yellow;
        debugRed = new Material(debugMaterialPrefab);
        debugRed.color = Color.red;
        debugGreen = new Material(debugMaterialPrefab);
        debugGreen.color = Color.green;

        // Create Logic Materials
        logicTransparentOn = new Material(logicTransparentPrefab);
        logicTransparentOn.color = ColorManager.logicTransparentOn;
        logicTransparentOn.name = "Logic On";
        logicTransparentOn.renderQueue = RenderQueueLogicBlocks;

        logicTransparentOff = new Material(logicTransparentPrefab);
        logicTransparentOff.color = ColorManager.logicTransparentOff;
        // Only the Off material gets `_Metallic` set to 1. On and the lamp keep the prefab's
        // value.
        logicTransparentOff.SetFloat("_Metallic", 1);
        logicTransparentOff.renderQueue = RenderQueueLogicBlocks;
        logicTransparentOff.name = "Logic Off";

        logicLampOn = new Material(logicTransparentPrefab);
        logicLampOn.color = ColorManager.logicLampOn;
        logicLampOn.renderQueue = RenderQueueLogicBlocks;
        logicLampOn.name = "Logic Lamp On";


        // Each call with `true` yields a name ending in " On" colored with `logicTransparentOn`.
        // Each call with `false` yields " Off" colored with `logicTransparentOff`.
        logicTransparentManaOverlayOn = OverlayStateMaterial("Mana Overlay Logic", true);
        logicTransparentManaOverlayOff = OverlayStateMaterial("Mana Overlay Logic", false);
        logicTransparentOmniOverlayOn = OverlayStateMaterial("Omni Overlay Logic", true);
        logicTransparentOmniOverlayOff = OverlayStateMaterial("Omni Overlay Logic", false);
        logicTransparentSteamOverlayOn = OverlayStateMaterial("Steam Overlay Logic", true);
        logicTransparentSteamOverlayOff = OverlayStateMaterial("Steam Overlay Logic", false);
        logicTransparentWaterOverlayOn = OverlayStateMaterial("Water Overlay Logic", true);
        logicTransparentWaterOverlayOff = OverlayStateMaterial("Water Overlay Logic", false);
        logicTransparentMiningOverlayOn = OverlayStateMaterial("Mining Overlay Logic", true);
        logicTransparentMiningOverlayOff = OverlayStateMaterial("Mining Overlay Logic", false);

        // The shader is replaced after copying the font prefab. The queue is then set to 4020.
        logisticOverlayFont = new Material(logisticFontPrefab);
        logisticOverlayFont.name = "Logistic Overlay Font";
        logisticOverlayFont.shader = logisticFontShader;
        logisticOverlayFont.renderQueue = RenderQueuePipeOverlays;

        areaOfEffectInactive = new Material(areaOfEffectMaterialPrefab);
        areaOfEffectInactive.SetColor("_GlowColor", new Color(0.95f, 1f, 0.6f, 0.6f));
        areaOfEffectInactive.SetFloat("_FadeLength", 4);

        areaOfEffectActive = new Material(areaOfEffectMaterialPrefab);
        areaOfEffectActive.SetColor("_GlowColor", new Color(0.39f, 1f, 0.39f, 1f));
        areaOfEffectActive.SetFloat("_FadeLength", 10);

        areaOfEffectOverlay = new Material(areaOfEffectMaterialPrefab);
        areaOfEffectOverlay.SetColor("_GlowColor", new Color(0.39f, 1f, 0.39f, 1f));
        areaOfEffectOverlay.SetFloat("_FadeLength", 10);
        areaOfEffectOverlay.renderQueue = RenderQueuePipeOverlays;

        // `_Fade` at 0.45 is the only property changed from the terrain prefab.
        fadedTerrainMaterial = new Material(terrainMaterialPrefab);
        fadedTerrainMaterial.SetFloat("_Fade", 0.45f);

        groupSelectionCubeDefault = new Material(groupSelectionCubePrefab);
        groupSelectionCubeDefault.name = "Group Selection Cube Default";
        groupSelectionCubeOverlay = new Material(groupSelectionCubePrefab);
        groupSelectionCubeOverlay.name = "Group Selection Cube Overlay";
        groupSelectionCubeOverlay.renderQueue = RenderQueueCursorPreview;
        groupSelectionCubeOverlay.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.Always);

        // These are looked up once so Update can set properties by integer ID each frame instead
        // of by string name.
        shaderID_EmissionOffset = Shader.PropertyToID("_EmissionOffset");
        shaderID_MainTex = Shader.PropertyToID("_MainTex");

        // Three copies of `previewLine`, each tagged Transparent in queue 3000. Normal and NoArrow
        // are identical when created. Only Animated is scrolled by Update.
        previewLineNormal = new Material(previewLine);
        previewLineNormal.name = "Preview Line Normal";
        previewLineNormal.SetOverrideTag("RenderType", "Transparent");
        previewLineNormal.renderQueue = RenderQueueTransparent;

        previewLineNormalNoArrow = new Material(previewLine);
        previewLineNormalNoArrow.name = "Preview Line Normal Nondirectional";
        previewLineNormalNoArrow.SetOverrideTag("RenderType", "Transparent");
        previewLineNormalNoArrow.renderQueue = RenderQueueTransparent;

        previewLineAnimated = new Material(previewLine);
        previewLineAnimated.name = "Preview Line Animated";
        previewLineAnimated.SetOverrideTag("RenderType", "Transparent");
        previewLineAnimated.renderQueue = RenderQueueTransparent;

        // Built from the square highlight, not from `previewLine`. It uses `previewLineTexture`
        // for both `_MainTex` and `_Emission`, then faded-overlay blending in queue 4004.
        previewLineOverlay = new Material(overlayHighlightSquare);
        previewLineOverlay.name = "Preview Line Overlay";
        previewLineOverlay.SetColor(PreviewTileColorProperty, Color.white);
        previewLineOverlay.SetColor("_EmissionColor", Color.white);
        previewLineOverlay.SetTexture("_MainTex", previewLineTexture);
        previewLineOverlay.SetTexture("_Emission", previewLineTexture);
        SetFadedOverlay(previewLineOverlay);
        previewLineOverlay.renderQueue = RenderQueueConnectorHighlighted;
    }

    /// <summary>
    /// Copies the preview pipe prefab. It applies alpha blending with no depth write and an Always
    /// depth test, puts it in the pipe path queue (4008), and tints `_Color` with the given color.
    /// </summary>
    Material PipePreviewOverlayMaterial(string name, Color color)
    {
        Material material = new Material(previewPipeMaterialPrefab);
        material.name = name;
        SetPipePreviewOverlay(material);
        material.renderQueue = RenderQueuePipePath;
        material.SetColor(PreviewTileColorProperty, color);

        return material;
    }

    /// <summary>
    /// Builds a pipe overlay by swapping in the transparent pipe shader and setting the inverted
    /// flags. The inverted flags are cull 1 with invert and emission display on. The material uses
    /// the pipe path queue (4008) and the given emission color. `SetInverted` runs after
    /// `SetPipeOverlay`, so its properties are written after the shader swap.
    /// </summary>
    Material PipeOverlayMaterial(string name, Material prefabMaterial, Color emissionColor)
    {
        Material material = new Material(prefabMaterial);
        material.name = name;
        SetPipeOverlay(material);
        SetInverted(material, true);
        material.renderQueue = RenderQueuePipePath;
        material.SetColor("_EmissionColor", emissionColor);

        return material;
    }

    /// <summary>
    /// Sprite copy for overlay pipe items. It uses queue 4010, above pipe paths and junctions, with
    /// no depth write and an Always depth test so it shows through terrain. Instancing is off.
    /// </summary>
    Material OverlaySpriteMaterial(string materialName)
    {
        Material material = new Material(spriteMaterialPrefab)
        {
            name = materialName,
            renderQueue = RenderQueuePipeItems
        };
        material.SetInt("_ZWrite", 0);
        material.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.Always);
        material.enableInstancing = false;

        return material;
    }

    /// <summary>
    /// Sprite copy in the standard transparent queue with a LessEqual depth test. Unlike the
    /// overlay variants, geometry in front of it hides it.
    /// </summary>
    Material WorldLogisticMaterial(string materialName)
    {
        Material material = new Material(spriteMaterialPrefab)
        {
            name = materialName,
            renderQueue = RenderQueueTransparent
        };
        material.SetInt("_ZWrite", 0);
        material.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.LessEqual);

        return material;
    }

    /// <summary>
    /// Like `OverlaySpriteMaterial`, but in the logistic icon queue (4025) and with the prefab's
    /// instancing setting left unchanged.
    /// </summary>
    Material OverlayLogisticMaterial(string materialName)
    {
        Material material = new Material(spriteMaterialPrefab)
        {
            name = materialName,
            renderQueue = RenderQueueLogisticIconOverlays
        };
        material.SetInt("_ZWrite", 0);
        material.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.Always);

        return material;
    }

    /// <summary>
    /// For example, ("Mana Overlay Logic", false) returns a material named "Mana Overlay Logic
    /// Off", colored `logicTransparentOff`, in queue 4020.
    /// </summary>
    Material OverlayStateMaterial(string materialName, bool state)
    {
        Color clr = state ? ColorManager.logicTransparentOn : ColorManager.logicTransparentOff;
        string name = state ? materialName + " On" : materialName + " Off";

        return new Material(logicTransparentOverlayPrefab)
        {
            color = clr,
            name = name,
            renderQueue = RenderQueuePipeOverlays
        };
    }

    /// <summary>
    /// Makes a material draw as solid geometry. It swaps in the opaque pipe shader, enables depth
    /// write, turns off all three alpha keywords and uses queue 2000. It also writes 0.25 to
    /// `_Alpha`.
    /// </summary>
    void SetOpaque(Material materialInstance)
    {
        materialInstance.shader = opaquePipeShader;
        materialInstance.SetInt("_ZWrite", 1);
        materialInstance.DisableKeyword("_ALPHATEST_ON");
        materialInstance.DisableKeyword("_ALPHABLEND_ON");
        materialInstance.DisableKeyword("_ALPHAPREMULTIPLY_ON");
        materialInstance.renderQueue = RenderQueueGeometry;
        materialInstance.SetFloat("_Alpha", 0.25f);
    }

    /// <summary>
    /// Standard alpha blend: the result is the source times its alpha plus the destination times
    /// one minus that alpha. Depth write is off and the depth test is Always. The shader and render
    /// queue are left as they were, so callers set the queue themselves.
    /// </summary>
    void SetPipePreviewOverlay(Material materialInstance)
    {
        materialInstance.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
        materialInstance.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
        materialInstance.SetInt("_ZWrite", 0);
        materialInstance.DisableKeyword("_ALPHATEST_ON");
        materialInstance.EnableKeyword("_ALPHABLEND_ON");
        materialInstance.DisableKeyword("_ALPHAPREMULTIPLY_ON");
        materialInstance.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.Always);
        materialInstance.SetOverrideTag("RenderType", "Transparent");
    }

    /// <summary>
    /// Same blend and depth setup as `SetPipePreviewOverlay`. It also swaps in
    /// `transparentPipeShader` and turns GPU instancing on. It does not set the queue.
    /// </summary>
    void SetPipeOverlay(Material materialInstance)
    {
        materialInstance.shader = transparentPipeShader;
        materialInstance.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
        materialInstance.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
        materialInstance.SetInt("_ZWrite", 0);
        materialInstance.DisableKeyword("_ALPHATEST_ON");
        materialInstance.EnableKeyword("_ALPHABLEND_ON");
        materialInstance.DisableKeyword("_ALPHAPREMULTIPLY_ON");
        materialInstance.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.Always);
        materialInstance.SetOverrideTag("RenderType", "Transparent");
        materialInstance.enableInstancing = true;
    }

    /// <summary>
    /// Same blend and depth setup as `SetPipePreviewOverlay`. It keeps the material's shader and
    /// turns GPU instancing off.
    /// </summary>
    void SetFadedOverlay(Material materialInstance)
    {
        materialInstance.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
        materialInstance.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
        materialInstance.SetInt("_ZWrite", 0);
        materialInstance.DisableKeyword("_ALPHATEST_ON");
        materialInstance.EnableKeyword("_ALPHABLEND_ON");
        materialInstance.DisableKeyword("_ALPHAPREMULTIPLY_ON");
        materialInstance.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.Always);
        materialInstance.SetOverrideTag("RenderType", "Transparent");
        materialInstance.enableInstancing = false;
    }

    /// <summary>
    /// Premultiplied-alpha blend: the source is added at full weight and the destination is scaled
    /// by one minus the source alpha. Unlike the overlay setups it keeps a LessEqual depth test and
    /// uses queue 3000.
    /// </summary>
    void SetTransparent(Material materialInstance)
    {
        materialInstance.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
        materialInstance.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
        materialInstance.SetInt("_ZWrite", 0);
        materialInstance.DisableKeyword("_ALPHATEST_ON");
        materialInstance.DisableKeyword("_ALPHABLEND_ON");
        materialInstance.EnableKeyword("_ALPHAPREMULTIPLY_ON");
        materialInstance.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.LessEqual);
        materialInstance.SetOverrideTag("RenderType", "Transparent");
        materialInstance.renderQueue = RenderQueueTransparent;
    }
    #endregion

    #region PUBLIC METHODS

    /// <summary>
    /// Must be called separately from Awake. Until it runs, the worker, default-sprite and
    /// water-plane materials and the item map are null. Each call creates fresh worker, sprite,
    /// water-plane and `missingSprite` copies and replaces the field references. Existing item
    /// materials are reused.
    /// </summary>
    public void LoadPhysicalItemMaterials()
    {
        workerSkinInstance = new Material(workerSkinPrefab);
        workerShirtInstance = new Material(workerShirtPrefab);
        defaultSpriteModified = new Material(defaultSprite);
        defaultSpriteModified.renderQueue = RenderQueueGeometry;
        defaultSpriteModified.name = "Sprites-Default (Modified)";
        defaultSpriteModified.enableInstancing = false;

        defaultSpriteInstanced = new Material(defaultSprite);
        defaultSpriteInstanced.renderQueue = RenderQueueGeometry;
        defaultSpriteInstanced.name = "Sprites-Default (Instanced)";
        defaultSpriteInstanced.enableInstancing = true;

        waterPlaneMaterialModified = new Material(waterPlaneMaterialPrefab);
        waterPlaneMaterialModified.renderQueue = RenderQueueWaterPlane;
        waterPlaneMaterialModified.name = "Water Plane (Modified)";

        // Created only once. Later calls keep the existing entries so renderers already holding
        // those materials see the texture update.
        if (physicalItemMaterials == null)
        {
            physicalItemMaterials = new Dictionary<ItemType, Material>(GameUtility.SharedEqualityComparer);
        }
        foreach (ItemType type in Crafting.physicalItemTypes)
        {
            // If exists, do just set the MainTexture
            if (!physicalItemMaterials.TryGetValue(type, out Material material))
            {
                // If not, create a new instanced material
                material = new Material(physicalItemMaterialPrefab);
            }
            // `GetCachedItemDef` must return a definition for every type in `physicalItemTypes`,
            // because its texture is read without a null check.
            material.mainTexture = Crafting.GetCachedItemDef(type).physicalItemTexture;

            // Stores newly created materials. For an existing entry it writes back the same
            // object.
            physicalItemMaterials[type] = material;
        }
        // Fallback item material textured with the alert icon from `IconManager`.
        missingSprite = new Material(physicalItemMaterialPrefab);
        missingSprite.mainTexture = IconManager.TextureFromSprite(IconManager.Instance.basicAlert);
    }

    /// <summary>
    /// Per frame, it first applies the fade of each overlay layer that `Menu` flagged as stale,
    /// then scrolls the preview line using menu time. If the game is not paused, it then advances
    /// the pipe emission phases and the belt offsets using game time. Because the shared materials
    /// are changed in place, every renderer using them updates together.
    /// </summary>
    private void Update()
    {
        // Largest animation value among the layers updated this frame. For example, mana updated
        // at 0.4 and water at 0.9 give 0.9.
        float max = 0;
        if (Menu.Instance.manaLayerState.isMaterialStale)
        {
            // The flag is cleared before the materials are written, so each change of
            // `planeAnimation` costs one material update.
            Menu.Instance.manaLayerState.isMaterialStale = false;
            float p = Menu.Instance.manaLayerState.planeAnimation;
            UpdateMaterialAlpha(p, manaPipeOverlay, manaJunctionOverlay);
            UpdateMaterialColorClear(p, logicTransparentManaOverlayOn, logicTransparentManaOverlayOff);
            UpdateMaterialColorWhite(p, manaOverlaySpriteMaterial, manaLogisticSpriteMaterial);
            max = Mathf.Max(max, p);
        }
        if (Menu.Instance.omniLayerState.isMaterialStale)
        {
            Menu.Instance.omniLayerState.isMaterialStale = false;
            float p = Menu.Instance.omniLayerState.planeAnimation;
            UpdateMaterialAlpha(p, omniJunctionOverlay, omniPipeOverlay);
            UpdateMaterialColorClear(p, logicTransparentOmniOverlayOn, logicTransparentOmniOverlayOff);
            UpdateMaterialColorWhite(p, omniOverlaySpriteMaterial, omniLogisticSpriteMaterial);
            max = Mathf.Max(max, p);
        }
        if (Menu.Instance.steamLayerState.isMaterialStale)
        {
            Menu.Instance.steamLayerState.isMaterialStale = false;
            float p = Menu.Instance.steamLayerState.planeAnimation;
            UpdateMaterialAlpha(p, steamJunctionOverlay, steamPipeOverlay);
            UpdateMaterialColorClear(p, logicTransparentSteamOverlayOn, logicTransparentSteamOverlayOff);
            UpdateMaterialColorWhite(p, steamOverlaySpriteMaterial, steamLogisticSpriteMaterial);
            max = Mathf.Max(max, p);
        }
        if (Menu.Instance.waterLayerState.isMaterialStale)
        {
            Menu.Instance.waterLayerState.isMaterialStale = false;
            float p = Menu.Instance.waterLayerState.planeAnimation;
            UpdateMaterialAlpha(p, waterJunctionOverlay, waterPipeOverlay);
            UpdateMaterialColorClear(p, logicTransparentWaterOverlayOn, logicTransparentWaterOverlayOff);
            UpdateMaterialColorWhite(p, waterOverlaySpriteMaterial, waterLogisticSpriteMaterial);
            max = Mathf.Max(max, p);
        }
        if (Menu.Instance.miningLayerState.isMaterialStale)
        {
            Menu.Instance.miningLayerState.isMaterialStale = false;
            float p = Menu.Instance.miningLayerState.planeAnimation;
            // The mining layer has no pipe overlays using `_Alpha`, so its path and resource
            // colors are set directly. At p = 1 the path alpha is 0.7 and the resource alpha is 1.
            miningPathOverlay.color = new Color(1, 1, 1, p * 0.7f);
            miningResourceOverlay.color = new Color(1, 1, 1, p * 1f);
            UpdateMaterialColorClear(p, logicTransparentMiningOverlayOn, logicTransparentMiningOverlayOff);
            UpdateMaterialColorWhite(p, miningOverlaySpriteMaterial, miningLogisticSpriteMaterial);
            max = Mathf.Max(max, p);
        }
        // When every updated layer is at 0, or no layer was stale, the highlight keeps its
        // previous alpha.
        if (max > 0)
        {
            Color planeColor = new Color(1, 1, 1, max);
            overlayHighlightMaterial.color = planeColor;
        }

        // Uses menu time, so the preview line keeps scrolling while paused. The phase wraps within
        // [0, 1): for example, 0.95 + 0.1 gives 0.05. The negated value is written as the U
        // offset.
        previewLineAnimation = (previewLineAnimation + TimeManager.deltaMenuTime) % 1f;
        previewLineAnimated.SetTextureOffset(shaderID_MainTex, new Vector2(-previewLineAnimation, 0f));

        if (!TimeManager.isPaused)
        {
            float delta = TimeManager.deltaGameTime;
            // Scaled by 8 and capped. For example, dt 0.016 gives 0.128, dt 0.05 gives 0.4 capped
            // to 0.2, and a negative dt gives 0.
            delta = Mathf.Clamp(delta * 8, 0, 0.2f);
            manaPipeAnimation = (manaPipeAnimation + delta) % 1f;
            omniPipeAnimation = (omniPipeAnimation + delta) % 1f;
            waterPipeAnimation = (waterPipeAnimation + delta) % 1f;
            steamPipeAnimation = (steamPipeAnimation + delta) % 1f;

            manaPipe.SetFloat(shaderID_EmissionOffset, manaPipeAnimation);
            manaPipeOverlay.SetFloat(shaderID_EmissionOffset, manaPipeAnimation);

            omniPipeOverlay.SetFloat(shaderID_EmissionOffset, omniPipeAnimation);
            omniPipe.SetFloat(shaderID_EmissionOffset, omniPipeAnimation);

            waterPipeOverlay.SetFloat(shaderID_EmissionOffset, waterPipeAnimation);
            waterPipe.SetFloat(shaderID_EmissionOffset, waterPipeAnimation);

            steamPipeOverlay.SetFloat(shaderID_EmissionOffset, steamPipeAnimation);
            steamPipe.SetFloat(shaderID_EmissionOffset, steamPipeAnimation);

            // The four preview materials reuse the water pipe's phase, so previews scroll in step
            // with water pipes.
            pipePreviewValid.SetFloat(shaderID_EmissionOffset, waterPipeAnimation);
            pipePreviewValidOverlay.SetFloat(shaderID_EmissionOffset, waterPipeAnimation);
            pipePreviewInvalid.SetFloat(shaderID_EmissionOffset, waterPipeAnimation);
            pipePreviewInvalidOverlay.SetFloat(shaderID_EmissionOffset, waterPipeAnimation);

            // A value of 0 or less freezes every belt offset. A value of 1 moves all tiers at the
            // same rate. Any other value applies the per-tier multipliers below.
            if (Preferences.BeltAnimationSpeed > 0)
            {
                // Capped at 0.2 and then scaled by 0.95, so the largest per-frame step is 0.19.
                // For example, beltSpeed 2 and dt 0.02 give 0.04, then 0.038.
                float bDelta = Mathf.Clamp(TimeManager.deltaGameTime * beltSpeed, 0, 0.2f);
                bDelta *= 0.95f;
                if (Preferences.BeltAnimationSpeed == 1)
                {
                    beltOffsetWooden = (beltOffsetWooden + bDelta) % 1f;
                    beltOffsetCloth = (beltOffsetCloth + bDelta) % 1f;
                    beltOffset = (beltOffset + bDelta) % 1f;
                    beltOffsetMagic = (beltOffsetMagic + bDelta) % 1f;
                    beltOffsetPoweredRail = (beltOffsetPoweredRail + bDelta) % 1f;
                }
                else
                {
                    // Tier multipliers: wooden 0.5, cloth 1.25, standard 2, magic 4, rail 1. With
                    // bDelta 0.038, magic advances 0.152 per frame and wooden 0.019.
                    beltOffsetWooden = (beltOffsetWooden + bDelta * 0.5f) % 1f;
                    beltOffsetCloth = (beltOffsetCloth + bDelta * 1.25f) % 1f;
                    beltOffset = (beltOffset + bDelta * 2.0f) % 1f;
                    beltOffsetMagic = (beltOffsetMagic + bDelta * 4.0f) % 1f;
                    beltOffsetPoweredRail = (beltOffsetPoweredRail + bDelta * 1.0f) % 1f;
                }

                // Each normal and inverted pair receives the same V offset. The inverted copy's -1
                // V scale makes its texture move the opposite way on screen.
                beltMaterialInstance.SetTextureOffset(shaderID_MainTex, new Vector2(0f, beltOffset));
                beltMaterialInstanceInverted.SetTextureOffset(shaderID_MainTex, new Vector2(0f, beltOffset));
                beltWoodenMaterialInstance.SetTextureOffset(shaderID_MainTex, new Vector2(0f, beltOffsetWooden));
                beltWoodenMaterialInstanceInverted.SetTextureOffset(shaderID_MainTex, new Vector2(0f, beltOffsetWooden));
                beltClothMaterialInstance.SetTextureOffset(shaderID_MainTex, new Vector2(0f, beltOffsetCloth));
                beltClothMaterialInstanceInverted.SetTextureOffset(shaderID_MainTex, new Vector2(0f, beltOffsetCloth));
                beltMagicMaterialInstance.SetTextureOffset(shaderID_MainTex, new Vector2(0f, beltOffsetMagic));
                beltMagicMaterialInstanceInverted.SetTextureOffset(shaderID_MainTex, new Vector2(0f, beltOffsetMagic));
                poweredRailChainMaterialInstanceMoving.SetTextureOffset(shaderID_MainTex, new Vector2(0f, beltOffsetPoweredRail));
            }
        }
    }

    /// <summary>
    /// Writes `_Alpha` on every material given. Update passes the pipe and junction overlays of one
    /// layer. An empty list does nothing.
    /// </summary>
    void UpdateMaterialAlpha(float animationValue, params Material[] materials)
    {
        for (int i = 0; i < materials.Length; i++)
        {
            materials[i].SetFloat("_Alpha", animationValue);
        }
    }

    void UpdateMaterialColorWhite(float animationValue, params Material[] materials)
    {
        // White with the animation value as its alpha, so sprites fade in and out without changing
        // tint.
        Color color = new Color(1, 1, 1, animationValue);
        for (int i = 0; i < materials.Length; i++)
        {
            materials[i].color = color;
        }
    }

    /// <summary>
    /// Interpolates from fully clear (0, 0, 0, 0) to `logicTransparentOn`. At 0.5 each channel,
    /// alpha included, is halfway. The On and Off materials passed in both receive this color.
    /// </summary>
    void UpdateMaterialColorClear(float animationValue, params Material[] materials)
    {
        Color color = Color.Lerp(Color.clear, ColorManager.logicTransparentOn, animationValue);
        for (int i = 0; i < materials.Length; i++)
        {
            materials[i].color = color;
        }
    }

    /// <summary>
    /// Changes the terrain-level pipe and junction materials of one layer in place, so every
    /// renderer sharing them flips together. The overlay versions are not affected. Layers with no
    /// pipe materials make both lookups return null, which the private overload ignores.
    /// </summary>
    public static void SetInverted(StructureOverlayLayer layer, bool state)
    {
        if (layer == StructureOverlayLayer.Terrain)
        {
            return;
        }
        Material materialForPipe = SharedPipeMaterial(layer, false);
        SetInverted(materialForPipe, state);

        Material materialForPipeJunction = SharedPipeJunctionMaterial(layer, false);
        SetInverted(materialForPipeJunction, state);
    }

    /// <summary>
    /// Cull values 1 and 2 are the Front and Back members of Unity's `CullMode` enum. Invert and
    /// emission display are both 1 when inverted and both 0 otherwise. A null material is ignored.
    /// </summary>
    static void SetInverted(Material m, bool state)
    {
        if (null == m) { return; }
        if (state)
        {
            m.SetInt(ShaderPropertyCull, 1);
            m.SetFloat(ShaderPropertyInvert, 1f);
            m.SetFloat(ShaderPropertyShowEmission, 1f);
        }
        else
        {
            m.SetInt(ShaderPropertyCull, 2);
            m.SetFloat(ShaderPropertyInvert, 0f);
            m.SetFloat(ShaderPropertyShowEmission, 0f);
        }
    }

    /// <summary>
    /// Gets the cached StructureMaterial for a StructureType. Caches using the Data.cs defaultStructureDefs prefab
    /// </summary>
    /// <param name="t"></param>
    /// <returns></returns>
    public static Material CachedStructureMaterial(StructureType t)
    {
        // Returns the same cached copy on every later call for a given type, so all callers share
        // it.
        if (instance.structureMaterials.TryGetValue(t, out Material structureMaterial))
        {
            return structureMaterial;
        }
        // The first call for a type copies the shared material of the first `MeshRenderer` that
        // `GetComponentInChildren` finds on that type's default prefab. `GetComponentInChildren`
        // also checks the root object. The prefab's own material is not changed.
        structureMaterial = new Material(Data.Instance.defaultStructureDefs[t].prefab.GetComponentInChildren<MeshRenderer>().sharedMaterial);
        instance.structureMaterials[t] = structureMaterial;
        structureMaterial.name = structureMaterial.name + " CACHED";
        // The copy has the INSTANCING_ON keyword disabled and " CACHED" appended to its name.
        structureMaterial.DisableKeyword("INSTANCING_ON");
        return structureMaterial;
    }

    /// <summary>
    /// Assigns the shared preview line material. Because it is shared, every line set this way
    /// scrolls together with the offset written in Update.
    /// </summary>
    public static void SetLineRendererAnimated(LineRenderer r)
    {
        r.sharedMaterial = Instance.previewLineAnimated;
    }

    public static void SetLineRendererNormalNoArrow(LineRenderer r)
    {
        r.sharedMaterial = Instance.previewLineNormalNoArrow;
    }

    public static void SetLineRendererNormal(LineRenderer r)
    {
        r.sharedMaterial = Instance.previewLineNormal;
    }

    public static void SetLineRendererOverlay(LineRenderer r)
    {
        r.sharedMaterial = Instance.previewLineOverlay;
    }

    /// <summary>
    /// Every shirt renderer shares `workerShirtInstance`, and the per-worker color goes into
    /// `_Color` through the property block. Gray and any unlisted value both use `workerShirt7`.
    /// Before `LoadPhysicalItemMaterials` runs, the assigned material is null.
    /// </summary>
    public void AssignWorkerShirt(MeshRenderer r, WorkerShirt workerShirt)
    {
        if (colorPropertyBlock == null)
        {
            colorPropertyBlock = new MaterialPropertyBlock();
        }
        r.sharedMaterial = workerShirtInstance;
        switch (workerShirt)
        {
            case WorkerShirt.Green:
                colorPropertyBlock.SetColor(PreviewTileColorProperty, ColorManager.workerShirt1);
                break;
            case WorkerShirt.Blue:
                colorPropertyBlock.SetColor(PreviewTileColorProperty, ColorManager.workerShirt2);
                break;
            case WorkerShirt.Red:
                colorPropertyBlock.SetColor(PreviewTileColorProperty, ColorManager.workerShirt3);
                break;
            case WorkerShirt.Pink:
                colorPropertyBlock.SetColor(PreviewTileColorProperty, ColorManager.workerShirt4);
                break;
            case WorkerShirt.Yellow:
                colorPropertyBlock.SetColor(PreviewTileColorProperty, ColorManager.workerShirt5);
                break;
            case WorkerShirt.Purple:
                colorPropertyBlock.SetColor(PreviewTileColorProperty, ColorManager.workerShirt6);
                break;
            case WorkerShirt.Gray:
                colorPropertyBlock.SetColor(PreviewTileColorProperty, ColorManager.workerShirt7);
                break;
            default:
                colorPropertyBlock.SetColor(PreviewTileColorProperty, ColorManager.workerShirt7);
                break;
        }
        r.SetPropertyBlock(colorPropertyBlock);
    }

    public void AssignWorkerSkin(MeshRenderer r, WorkerSkin skin)
    {
        if (colorPropertyBlock == null)
        {
            colorPropertyBlock = new MaterialPropertyBlock();
        }
        r.sharedMaterial = workerSkinInstance;
        // The enum's integer value minus 1 is clamped to 0..4. An integer of 0 or less maps to 0
        // and `workerSkin1`. An integer of 5 or more maps to 4, which hits the default case and
        // sets no color, so the block's previous color is applied.
        int intSkin = (int)skin - 1;
        switch (Mathf.Clamp(intSkin, 0, 4))
        {
            case 0:
                colorPropertyBlock.SetColor(PreviewTileColorProperty, ColorManager.workerSkin1);
                break;
            case 1:
                colorPropertyBlock.SetColor(PreviewTileColorProperty, ColorManager.workerSkin2);
                break;
            case 2:
                colorPropertyBlock.SetColor(PreviewTileColorProperty, ColorManager.workerSkin3);
                break;
            case 3:
                colorPropertyBlock.SetColor(PreviewTileColorProperty, ColorManager.workerSkin4);
                break;
            default:
                break;
        }
        r.SetPropertyBlock(colorPropertyBlock);
    }

    /// <summary>
    /// Changes only the property block, not the renderer's shared material. The enum's integer
    /// value minus 1 is clamped to 0..5, so every value lands on one of the six colors. For
    /// example, 0 maps to blonde and 9 maps to black.
    /// </summary>
    public void AssignHairColor(MeshRenderer r, WorkerHairColor hairColor)
    {
        if (colorPropertyBlock == null)
        {
            colorPropertyBlock = new MaterialPropertyBlock();
        }
        int intColor = (int)hairColor - 1;
        switch (Mathf.Clamp(intColor, 0, 5))
        {
            case 0:
                colorPropertyBlock.SetColor(PreviewTileColorProperty, ColorManager.hairColorBlonde);
                break;
            case 1:
                colorPropertyBlock.SetColor(PreviewTileColorProperty, ColorManager.hairColorLightBrown);
                break;
            case 2:
                colorPropertyBlock.SetColor(PreviewTileColorProperty, ColorManager.hairColorMedBrown);
                break;
            case 3:
                colorPropertyBlock.SetColor(PreviewTileColorProperty, ColorManager.hairColorRed);
                break;
            case 4:
                colorPropertyBlock.SetColor(PreviewTileColorProperty, ColorManager.hairColorDarkBrown);
                break;
            case 5:
                colorPropertyBlock.SetColor(PreviewTileColorProperty, ColorManager.hairColorBlack);
                break;
            default:
                break;
        }
        r.SetPropertyBlock(colorPropertyBlock);
    }

    public void SetOverlayFont(TextMeshPro textMesh)
    {
        textMesh.fontMaterial = logisticOverlayFont;
    }

    /// <summary>
    /// Handles only the four conveyor belt types. Any other structure type, powered rails included,
    /// leaves the renderer's material unchanged.
    /// </summary>
    public static void AssignToBelt(StructureType type, MeshRenderer r, bool inverted)
    {
        if (type == StructureType.ConveyorBelt)
        {
            r.sharedMaterial = (inverted) ? instance.beltMaterialInstanceInverted : instance.beltMaterialInstance;
        }
        else if (type == StructureType.ConveyorBeltCloth)
        {
            r.sharedMaterial = (inverted) ? instance.beltClothMaterialInstanceInverted : instance.beltClothMaterialInstance;
        }
        else if (type == StructureType.ConveyorBeltWooden)
        {
            r.sharedMaterial = (inverted) ? instance.beltWoodenMaterialInstanceInverted : instance.beltWoodenMaterialInstance;
        }
        else if (type == StructureType.ConveyorBeltMagic)
        {
            r.sharedMaterial = (inverted) ? instance.beltMagicMaterialInstanceInverted : instance.beltMagicMaterialInstance;
        }
    }

    public static void AssignToManaIcon(MeshRenderer r, ItemType elementType)
    {
    }

    public static void AssignToOverlayBackground(MeshRenderer r)
    {
        r.sharedMaterial = instance.overlayBackgroundMaterial;
    }

    public static void AssignToOverlayConnectionIndicator(MeshRenderer r, bool highlight)
    {
        if (highlight)
        {
            r.sharedMaterial = instance.overlayConnectionIndicatorHighlighted;
        }
        else
        {
            r.sharedMaterial = instance.overlayConnectionIndicatorPlain;
        }
    }

    public static void AssignToOverlayHighlight(MeshRenderer r)
    {
        r.sharedMaterial = instance.overlayHighlightMaterial;
    }

    public static void AssignToDefaultMoverSprite(SpriteRenderer r)
    {
        r.sharedMaterial = instance.defaultMoverSpriteMaterial;
    }

    /// <summary>
    /// Layers not listed, such as Terrain, leave the renderer's current material in place. This
    /// differs from `AssignToOverlayLogisticSprite`, which falls back to a default.
    /// </summary>
    public static void AssignToOverlayMoverSprite(SpriteRenderer r, StructureOverlayLayer layer)
    {
        switch (layer)
        {
            case StructureOverlayLayer.Mana:
                r.sharedMaterial = instance.manaOverlaySpriteMaterial;
                break;
            case StructureOverlayLayer.Steam:
                r.sharedMaterial = instance.steamOverlaySpriteMaterial;
                break;
            case StructureOverlayLayer.Omni:
                r.sharedMaterial = instance.omniOverlaySpriteMaterial;
                break;
            case StructureOverlayLayer.Water:
                r.sharedMaterial = instance.waterOverlaySpriteMaterial;
                break;
            case StructureOverlayLayer.Mining:
                r.sharedMaterial = instance.miningOverlaySpriteMaterial;
                break;
            default:
                break;
        }
    }

    public static void AssignToOverlayLogisticSprite(SpriteRenderer r, StructureOverlayLayer layer)
    {
        switch (layer)
        {
            case StructureOverlayLayer.Mana:
                r.sharedMaterial = instance.manaLogisticSpriteMaterial;
                break;
            case StructureOverlayLayer.Steam:
                r.sharedMaterial = instance.steamLogisticSpriteMaterial;
                break;
            case StructureOverlayLayer.Omni:
                r.sharedMaterial = instance.omniLogisticSpriteMaterial;
                break;
            case StructureOverlayLayer.Water:
                r.sharedMaterial = instance.waterLogisticSpriteMaterial;
                break;
            case StructureOverlayLayer.Mining:
                r.sharedMaterial = instance.miningLogisticSpriteMaterial;
                break;
            default:
                r.sharedMaterial = instance.defaultLogisticSpriteMaterial;
                break;
        }
    }

    /// <summary>
    /// Assigns the layer's On or Off overlay logic material. Layers not listed are left unchanged.
    /// </summary>
    public static void AssignToOverlayLogisticState(MeshRenderer r, StructureOverlayLayer layer, bool state)
    {
        switch (layer)
        {
            case StructureOverlayLayer.Mana:
                r.sharedMaterial = (state) ? Instance.logicTransparentManaOverlayOn : Instance.logicTransparentManaOverlayOff;
                break;
            case StructureOverlayLayer.Steam:
                r.sharedMaterial = (state) ? Instance.logicTransparentSteamOverlayOn : Instance.logicTransparentSteamOverlayOff;
                break;
            case StructureOverlayLayer.Omni:
                r.sharedMaterial = (state) ? Instance.logicTransparentOmniOverlayOn : Instance.logicTransparentOmniOverlayOff;
                break;
            case StructureOverlayLayer.Water:
                r.sharedMaterial = (state) ? Instance.logicTransparentWaterOverlayOn : Instance.logicTransparentWaterOverlayOff;
                break;
            case StructureOverlayLayer.Mining:
                r.sharedMaterial = (state) ? Instance.logicTransparentMiningOverlayOn : Instance.logicTransparentMiningOverlayOff;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Returns the terrain-level or overlay junction material for a pipe layer. Terrain, Mining and
    /// any other layer without pipe materials return null, which callers treat as "no change".
    /// </summary>
    public static Material SharedPipeJunctionMaterial(StructureOverlayLayer layer, bool useOverlay)
    {
        switch (layer)
        {
            case StructureOverlayLayer.Steam:
                if (!useOverlay)
                {
                    return instance.steamJunction;
                }
                else
                {
                    return instance.steamJunctionOverlay;
                }
            case StructureOverlayLayer.Mana:
                if (!useOverlay)
                {
                    return instance.manaJunction;
                }
                else
                {
                    return instance.manaJunctionOverlay;
                }
            case StructureOverlayLayer.Omni:
                if (!useOverlay)
                {
                    return instance.omniJunction;
                }
                else
                {
                    return instance.omniJunctionOverlay;
                }
            case StructureOverlayLayer.Water:
                if (!useOverlay)
                {
                    return instance.waterJunction;
                }
                else
                {
                    return instance.waterJunctionOverlay;
                }
            case StructureOverlayLayer.Terrain:
            default:
                return null;
        }
    }

    /// <summary>
    /// Same mapping as `SharedPipeJunctionMaterial`, but for pipe segments. Null is returned for
    /// layers with no pipe materials.
    /// </summary>
    public static Material SharedPipeMaterial(StructureOverlayLayer layer, bool useOverlay)
    {
        switch (layer)
        {
            case StructureOverlayLayer.Steam:
                if (!useOverlay)
                {
                    return instance.steamPipe;
                }
                else
                {
                    return instance.steamPipeOverlay;
                }
            case StructureOverlayLayer.Mana:
                if (!useOverlay)
                {
                    return instance.manaPipe;
                }
                else
                {
                    return instance.manaPipeOverlay;
                }
            case StructureOverlayLayer.Omni:
                if (!useOverlay)
                {
                    return instance.omniPipe;
                }
                else
                {
                    return instance.omniPipeOverlay;
                }
            case StructureOverlayLayer.Water:
                if (!useOverlay)
                {
                    return instance.waterPipe;
                }
                else
                {
                    return instance.waterPipeOverlay;
                }
            case StructureOverlayLayer.Terrain:
            default:
                return null;
        }
    }

    /// <summary>
    /// Skipped entirely when `useCameras` is set or the renderer is null. A null lookup result also
    /// leaves the renderer's existing material in place.
    /// </summary>
    public static void AssignToPipe(MeshRenderer r, bool useOverlay, StructureOverlayLayer layer)
    {
        if (useCameras || null == r) { return; }

        Material sharedMaterial = SharedPipeMaterial(layer, useOverlay);
        if (null != sharedMaterial)
        {
            r.sharedMaterial = sharedMaterial;
        }
    }

    /// <summary>
    /// Picks one of four shared preview materials from the valid and overlay flags. All four scroll
    /// with the water pipe phase.
    /// </summary>
    public static void AssignToPipePreview(PreviewRender previewRender, bool isValid, bool isOverlay)
    {
        if (isValid)
        {
            if (isOverlay)
            {
                previewRender.AssignMaterial(Instance.pipePreviewValidOverlay);
            }
            else
            {
                previewRender.AssignMaterial(Instance.pipePreviewValid);
            }
        }
        else
        {
            if (isOverlay)
            {
                previewRender.AssignMaterial(Instance.pipePreviewInvalidOverlay);
            }
            else
            {
                previewRender.AssignMaterial(Instance.pipePreviewInvalid);
            }
        }
    }

    public static void AssignToPipeJunction(MeshRenderer r, bool useOverlay, StructureOverlayLayer layer)
    {
        if (useCameras || null == r) { return; }

        Material sharedMaterial = SharedPipeJunctionMaterial(layer, useOverlay);
        if (null != sharedMaterial)
        {
            r.sharedMaterial = sharedMaterial;
        }
    }

    /// <summary>
    /// Overlay selection uses the Always-depth-test cube in queue 4030. Otherwise the cube uses
    /// default depth testing.
    /// </summary>
    public static void AssignToBlockSelect(Renderer r, bool isOverlay)
    {
        if (isOverlay)
        {
            r.sharedMaterial = instance.groupSelectionCubeOverlay;
        }
        else
        {
            r.sharedMaterial = instance.groupSelectionCubeDefault;
        }
    }

    public static void AssignToMiningPath(Renderer r)
    {
        if (useCameras)
        {
            return;
        }

        if (null != r)
            r.sharedMaterial = instance.miningPathOverlay;
    }

    public static void AssignToMiningResource(Renderer r)
    {
        if (useCameras)
        {
            return;
        }

        if (null != r)
            r.sharedMaterial = instance.miningResourceOverlay;
    }

    /// <summary>
    /// Input and Output return plain white. `Overlay` and any other unlisted type fall through to
    /// `PreviewDefault`.
    /// </summary>
    public static Color PreviewTileColor(HighlightType type)
    {
        switch (type)
        {
            case HighlightType.Glowing:
                return ColorManager.PreviewGlowing;
            case HighlightType.Hydrated:
                return ColorManager.PreviewHydrated;
            case HighlightType.Light:
                return ColorManager.PreviewLight;
            case HighlightType.Solid:
                return ColorManager.PreviewSolid;
            case HighlightType.PlacingPath:
                return ColorManager.PreviewPlacingPath;
            case HighlightType.Invalid:
                return ColorManager.PreviewInvalid;
            case HighlightType.Input:
            case HighlightType.Output:
                return Color.white;
            default:
                return ColorManager.PreviewDefault;
        }
    }

    /// <summary>
    /// Solid depends on the render mode: the instanced path gets `previewTileDefault` and the other
    /// path gets the inspector's `previewTileSolid`. Input and Output delegate to
    /// `MaterialForAccess`. Light, PlacingPath and unlisted types fall back to
    /// `previewTileDefault`, although `PreviewTileColor` gives Light and PlacingPath their own
    /// colors.
    /// </summary>
    public static Material MaterialForHighlightType(HighlightType type)
    {
        switch (type)
        {
            case HighlightType.Glowing:
                return instance.previewTileGlowing;
            case HighlightType.Hydrated:
                return instance.previewTileHydrated;
            case HighlightType.Solid:
                return (RenderManager.Instance.useMeshInstancing) ? instance.previewTileDefault : instance.previewTileSolid;
            case HighlightType.Input:
                return MaterialForAccess(AccessType.In);
            case HighlightType.Output:
                return MaterialForAccess(AccessType.Out);
            case HighlightType.Overlay:
                return instance.previewTileOverlay;
            case HighlightType.Invalid:
                return instance.previewTileInvalid;
            default:
                return instance.previewTileDefault;
        }
    }

    /// <summary>
    /// Any access type other than In or Out, including combined or unlisted values, returns
    /// `accessInOut`.
    /// </summary>
    public static Material MaterialForAccess(AccessType type)
    {
        switch (type)
        {
            case AccessType.In:
                return instance.accessIn;
            case AccessType.Out:
                return instance.accessOut;
            default:
                return instance.accessInOut;
        }
    }
    #endregion

    #region GRID
    Material gridPlaneMaterialInstance;

    public void AssignGridPlaneMaterial(MeshRenderer r)
    {
        r.sharedMaterial = gridPlaneMaterialInstance;
    }

    /// <summary>
    /// p drives both `_MainAlpha` and the color's alpha argument. For example, p = 0.5 writes 0.5
    /// to `_MainAlpha` and passes 30, 30, 30 and 95 to `ColorFromRGBA`.
    /// </summary>
    public void SetGridPlaneMaterialAnimation(float p)
    {
        gridPlaneMaterialInstance.SetFloat("_MainAlpha", p);
        gridPlaneMaterialInstance.color = ColorManager.ColorFromRGBA(30f, 30f, 30f, p * 190f);
    }
    #endregion

    #region CLEANUP
    /// <summary>
    /// OnDisable also runs when the object is destroyed or its scene unloads, so this is where the
    /// runtime material copies are released. Inspector prefab materials are never destroyed here,
    /// only the copies made with `new Material`.
    /// </summary>
    void OnDisable()
    {

        if (physicalItemMaterials != null)
        {
            foreach (KeyValuePair<ItemType, Material> entry in physicalItemMaterials)
            {
                Destroy(entry.Value);
            }
        }

        // Enumerated without a null check, so it depends on Awake having created the dictionary.
        foreach (KeyValuePair<StructureType, Material> entry in structureMaterials)
        {
            Destroy(entry.Value);
        }

        Destroy(missingSprite);
        Destroy(manaJunction);
        Destroy(manaJunctionOverlay);
        Destroy(manaPipe);
        Destroy(manaPipeOverlay);
        Destroy(omniJunction);
        Destroy(omniJunctionOverlay);
        Destroy(omniPipe);
        Destroy(omniPipeOverlay);
        Destroy(pipePreviewValid);
        Destroy(pipePreviewValidOverlay);
        Destroy(pipePreviewInvalid);
        Destroy(pipePreviewInvalidOverlay);

        Destroy(manaOverlaySpriteMaterial);
        Destroy(omniOverlaySpriteMaterial);
        Destroy(steamOverlaySpriteMaterial);
        Destroy(waterOverlaySpriteMaterial);
        Destroy(miningOverlaySpriteMaterial);

        Destroy(manaLogisticSpriteMaterial);
        Destroy(omniLogisticSpriteMaterial);
        Destroy(steamLogisticSpriteMaterial);
        Destroy(waterLogisticSpriteMaterial);
        Destroy(miningLogisticSpriteMaterial);

        Destroy(defaultMoverSpriteMaterial);
        Destroy(defaultLogisticSpriteMaterial);
        Destroy(defaultSpriteModified);
        Destroy(defaultSpriteInstanced);
        Destroy(waterPlaneMaterialModified);
        Destroy(workerSkinInstance);
        Destroy(workerShirtInstance);

        Destroy(overlayHighlightMaterial);
        Destroy(overlayBackgroundMaterial);
        Destroy(overlayConnectionIndicatorHighlighted);
        Destroy(overlayConnectionIndicatorPlain);

        Destroy(waterJunction);
        Destroy(waterJunctionOverlay);
        Destroy(waterPipe);
        Destroy(waterPipeOverlay);
        Destroy(steamJunction);
        Destroy(steamJunctionOverlay);
        Destroy(steamPipe);
        Destroy(steamPipeOverlay);

        Destroy(miningPathOverlay);
        
        Destroy(previewTileDefault);
        Destroy(previewTileGlowing);
        Destroy(previewTileHydrated);
        Destroy(previewTileInvalid);
        Destroy(previewTileOverlay);

        Destroy(gridPlaneMaterialInstance);

        Destroy(debugBlue);
        Destroy(debugCyan);
        Destroy(debugGreen);
        Destroy(debugGrey);
        Destroy(debugMagenta);
        Destroy(debugRed);
        Destroy(debugWhite);
        Destroy(debugYellow);

        Destroy(beltMaterialInstance);
        Destroy(beltMaterialInstanceInverted);
        Destroy(beltClothMaterialInstance);
        Destroy(beltClothMaterialInstanceInverted);
        Destroy(beltWoodenMaterialInstance);
        Destroy(beltWoodenMaterialInstanceInverted);
        Destroy(beltMagicMaterialInstance);
        Destroy(beltMagicMaterialInstanceInverted);
        Destroy(poweredRailChainMaterialInstanceMoving);

        Destroy(logicTransparentOn);
        Destroy(logicTransparentOff);
        Destroy(logicLampOn);
        Destroy(logicTransparentManaOverlayOn);
        Destroy(logicTransparentManaOverlayOff);
        Destroy(logicTransparentOmniOverlayOn);
        Destroy(logicTransparentOmniOverlayOff);
        Destroy(logicTransparentSteamOverlayOn);
        Destroy(logicTransparentSteamOverlayOff);
        Destroy(logicTransparentWaterOverlayOn);
        Destroy(logicTransparentWaterOverlayOff);
        Destroy(logicTransparentMiningOverlayOn);
        Destroy(logicTransparentMiningOverlayOff);

        Destroy(areaOfEffectInactive);
        Destroy(areaOfEffectActive);
        Destroy(areaOfEffectOverlay);

        Destroy(fadedTerrainMaterial);

        Destroy(groupSelectionCubeDefault);
        Destroy(groupSelectionCubeOverlay);

        Destroy(previewLineNormal);
        Destroy(previewLineNormalNoArrow);
        Destroy(previewLineOverlay);
        Destroy(previewLineAnimated);
    }
    #endregion

    #region SHADER PROPERTIES
    /// <summary>
    /// Property names written by the private `SetInverted` to switch culling, inversion and
    /// emission display on pipe materials.
    /// </summary>
    public const string ShaderPropertyShowEmission = "_ShowEmission";
    public const string ShaderPropertyInvert = "_Invert";
    public const string ShaderPropertyCull = "_Cull";
    #endregion

    #region MESH INSTANCING MATERIALS
    /// <summary>
    /// Builds an instanced copy of the directional prefab that takes only the source's name (plus "
    /// (Instanced)") and its main texture. All other source settings are ignored. For example, a
    /// source named "Belt" becomes "Belt (Instanced)". With `inverted` set, the texture's V scale
    /// is -1.
    /// </summary>
    Material MeshInstancerMaterial(Material source, bool inverted = false)
    {
        Material m = new Material(instancedDirectionalMaterialPrefab);
        m.name = source.name + " (Instanced)";
        m.mainTexture = source.mainTexture;
        if (inverted)
        {
            m.mainTextureScale = new Vector2(1, -1);
        }
        return m;
    }
    #endregion

    #region PREVIEW LINES
    /// <summary>
    /// Inspector template for the Normal, NoArrow and Animated preview lines built in Awake.
    /// </summary>
    public Material previewLine;
    Material previewLineNormal;
    Material previewLineNormalNoArrow;
    Material previewLineOverlay;
    Material previewLineAnimated;
    #endregion

    #region ANIMATIONS
    /// <summary>
    /// Property IDs filled in Awake. They are 0 until then.
    /// </summary>
    int shaderID_EmissionOffset;
    int shaderID_MainTex;
    /// <summary>
    /// Animation phases advanced in Update and kept in [0, 1) by `% 1f`. Pipes use game time and
    /// the preview line uses menu time.
    /// </summary>
    float previewLineAnimation = 0f;
    float manaPipeAnimation = 0f;
    float omniPipeAnimation = 0f;
    float steamPipeAnimation = 0f;
    float waterPipeAnimation = 0f;
    #endregion

    #region INSTANCING
    /// <summary>
    /// Compile-time constant that is false.
    /// </summary>
    public const bool USE_SPRITE_RENDER_INSTANCING = false;
    #endregion
}
