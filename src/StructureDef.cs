using System.Collections.Generic;

/// <summary>
/// The definition of one structure type (paths, rails, belts, pipes, walls and the rest): the
/// placement and navigation values of its ScriptableStructureDef, with its cost and the values
/// the simulation reads. Loaded from the content file; Crafting.structureDefinitions holds the
/// copies the rule set edits.
/// </summary>
[System.Serializable]
public class StructureDef
{
    public StructureType type;
    public bool enabled = true;
    public BuildCategoryType buildCategory;
    public ItemList cost;

    public bool isDirectionAgnostic;
    public bool requiresTerrainBase;
    public StructureCategory category;
    public GroundFillState fillState;
    public AnchorPattern anchorPattern;
    public AnchorPattern externalAnchorPattern;
    public StructureOverlayLayer overlayLayer;
    public StructureOverlayLayer pathTypeLayer = StructureOverlayLayer.Terrain;
    public StructureEquivalenceLayer equivalenceLayer;
    public NavPathType navTypeForCenter;
    public NavPathType navTypeForTop;
    public WaterPermeability waterPermeability;
    public TerrainType terrainTextureOverwrite;
    public SupportStructureMaterial supportStructureMaterial;
    public SupportStructureModel supportStructureModel;

    public bool isSolid;
    public bool needsSimulationStep;
    public bool requiresFoundationSupport;
    public ItemType fixedItemFilter;
    // The kinds of path traffic the structure carries.
    public NavPathType pathFilter;

    // Derived from the anchor patterns by CalcDerivedData, as local directions.
    [System.NonSerialized]
    public List<int> internalAnchorPoints;
    [System.NonSerialized]
    public List<int> externalAnchorPoints;
    [System.NonSerialized]
    public bool hasBaseAnchor;
    [System.NonSerialized]
    public ScriptableStructureDef baseScriptableDef;

    public StructureDef()
    {
        cost = new ItemList();
        internalAnchorPoints = new List<int>();
        externalAnchorPoints = new List<int>();
    }

    public StructureDef(StructureType type) : this()
    {
        this.type = type;
    }

    public StructureDef GetCopy()
    {
        StructureDef copy = (StructureDef)MemberwiseClone();
        copy.cost = new ItemList();
        copy.cost.AddList(cost);
        copy.CalcDerivedData();
        return copy;
    }

    /// <summary>
    /// Derives the anchor directions and the scriptable def from the data values.
    /// </summary>
    public void CalcDerivedData()
    {
        internalAnchorPoints = AnchorDirsForPattern(anchorPattern);
        externalAnchorPoints = AnchorDirsForPattern(externalAnchorPattern);
        hasBaseAnchor = internalAnchorPoints.Contains(9);
        if (baseScriptableDef == null)
        {
            baseScriptableDef = ToScriptableDef();
        }
    }

    /// <summary>
    /// Local directions an anchor pattern holds on to: 0 front, 1 right, 2 back, 3 left, 8 top,
    /// 9 base.
    /// </summary>
    public static List<int> AnchorDirsForPattern(AnchorPattern pattern)
    {
        switch (pattern)
        {
            case AnchorPattern.All: return new List<int> { 0, 1, 2, 3, 8, 9 };
            case AnchorPattern.BaseOnly: return new List<int> { 9 };
            case AnchorPattern.BaseAndTop: return new List<int> { 9, 8 };
            case AnchorPattern.BaseAndFront: return new List<int> { 9, 0 };
            case AnchorPattern.BaseAndBack: return new List<int> { 9, 2 };
            case AnchorPattern.FrontAndBack: return new List<int> { 0, 2 };
            case AnchorPattern.LeftAndRight: return new List<int> { 1, 3 };
            case AnchorPattern.Lateral: return new List<int> { 0, 1, 2, 3 };
            case AnchorPattern.Ramp: return new List<int> { 9, 0, 2 };
        }
        return new List<int>();
    }

    /// <summary>
    /// The placement values as the ScriptableStructureDef the editor would hold; prefab and icon
    /// are art and stay empty.
    /// </summary>
    public ScriptableStructureDef ToScriptableDef()
    {
        ScriptableStructureDef s = UnityEngine.ScriptableObject.CreateInstance<ScriptableStructureDef>();
        s.name = type.ToString();
        s.type = type.ToString();
        s.enabled = enabled;
        s.isDirectionAgnostic = isDirectionAgnostic;
        s.requiresTerrainBase = requiresTerrainBase;
        s.category = category;
        s.fillState = fillState;
        s.anchorPattern = anchorPattern;
        s.externalAnchorPattern = externalAnchorPattern;
        s.overlayLayer = overlayLayer;
        s.equivalenceLayer = equivalenceLayer;
        s.navTypeForCenter = navTypeForCenter;
        s.navTypeForTop = navTypeForTop;
        s.waterPermeability = waterPermeability;
        s.terrainTextureOverwrite = terrainTextureOverwrite;
        s.supportStructureMaterial = supportStructureMaterial;
        s.supportStructureModel = supportStructureModel;
        return s;
    }
}
