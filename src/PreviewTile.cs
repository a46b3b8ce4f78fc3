/*
 * Places one preview quad over a grid cell and shapes it to the ground below. Each load method
 * moves the transform, sets scale through TrySetScale and fills four corner heights measured from
 * the tile's own world height. It then passes those heights either to SetInstancedProperties as
 * per-renderer values when instancing is on, or into this tile's own mesh through CreateCustomMesh
 * and MeshManager. The material is swapped only when the highlight type differs from
 * loadedHighlightType. Corner heights go into an array shared through GameUtility, so each method
 * fills and uses it within one call.
 */
using UnityEngine;
using UnityEngine.Rendering;
using Random = UnityEngine.Random;

[SelectionBase]
public class PreviewTile : MonoBehaviour
{
    public MeshRenderer tileRenderer;
    public MeshFilter surfaceMeshFilter;

    Mesh surfaceMeshInstance;
    MeshData meshData;

    public string debugHeightString;
    public GridPos debugPos;
    public GroundFillState debugFillState;

    public HighlightType loadedHighlightType;
    
    /// <summary>
    /// True while this tile's mesh holds non-flat heights. SetInstancedProperties uses it to
    /// flatten that mesh once instancing takes over. It is only set right after CreateCustomMesh,
    /// so meshData exists whenever it is true.
    /// </summary>
    bool hasCustomizedMesh;

    /// <summary>
    /// Read on every call, so a change to the instancing setting applies the next time each tile is
    /// loaded.
    /// </summary>
    private bool useInstancing => RenderManager.Instance.useMeshInstancing;

    Transform cachedTransform;

    private void Awake()
    {
        // Every positioning method goes through this cached transform, so none of them may run
        // before Awake.
        cachedTransform = gameObject.transform;
    }

    private void CreateCustomMesh()
    {
        // Runs once per tile. Replacing sharedMesh with a new Mesh sends later height edits to
        // this tile's own mesh rather than the one the filter started with.
        if (meshData == null)
        {
            surfaceMeshFilter.sharedMesh = new Mesh();
            surfaceMeshInstance = surfaceMeshFilter.sharedMesh;
            meshData = new MeshData(surfaceMeshInstance);
        }
    }

    public void FitToTerrain(GridPos p, HighlightType highlightType)
    {
        debugPos = p;

        Vector3 worldVector = p.WorldVector;
        cachedTransform.position = worldVector;
        TrySetScale(1);

        float pointHeight = worldVector.y;

        float[] heightCorners = GameUtility.reusableHeightCorners;
        // A y of 1000 or more is treated as having no ground: the corners stay flat at the tile's
        // own height and the fill state is recorded as None.
        if (p.y >= 1000)
        {
            debugFillState = GroundFillState.None;

            for (int i = 0; i < 4; i++)
            {
                heightCorners[i] = 0;
            }
        }
        else
        {
            for (int i = 0; i < 4; i++)
            {
                // Terrain corner values are halved and measured from the tile's height. Example: a
                // corner value of 6 gives 3, and with the tile at world y 2 that corner is stored
                // as 1. Unlike the other loaders, no offset is added here.
                float baseHeight = TerrainManager.GridHeightForCorner(new Coord(p.x, p.z), i) * 0.5f;
                heightCorners[i] = baseHeight - pointHeight;
            }
        }

        if (useInstancing)
        {
            SetInstancedProperties(heightCorners, highlightType);
        }
        else
        {
            CreateCustomMesh();
            MeshManager.AssignQuadHeights(meshData, heightCorners);
            hasCustomizedMesh = true;
        }

        cachedTransform.rotation = Quaternion.identity;

        if (highlightType != loadedHighlightType)
        {
            tileRenderer.sharedMaterial = MaterialManager.MaterialForHighlightType(highlightType);
            loadedHighlightType = highlightType;
        }
    }

    public void AdjustTerrainMeshAndMaterial(Coord c, HighlightType highlightType, float affinityAmount = 0f)
    {
        // If no terrain container covers the coordinate, the tile is left exactly as it was.
        if (!TerrainManager.TryGetContainerForGlobalCoord(c, out TerrainContainer container))
        {
            return;
        }

        Coord localCoord = container.GetLocalCoord(c);
        // The tile rests at the cell's lowest height, cast to an int, and its corners are measured
        // from there.
        var p = new GridPos(c.x, (int)container.minHeights[localCoord.x, localCoord.z], c.z);
        
        debugPos = p;

        Vector3 worldVector = p.WorldVector;
        cachedTransform.position = worldVector;
        TrySetScale(1);

        float pointHeight = worldVector.y;

        // Lifts the corners 0.25 above the surface when grass is enabled and 0.1 otherwise.
        float offset = TerrainManager.Instance.isGrassEnabled ? 0.25f : 0.1f;

        float[] heightCorners = GameUtility.reusableHeightCorners;
        for (int i = 0; i < 4; i++)
        {
            float baseHeight = container.GridHeightForCorner(localCoord, i) * 0.5f;
            heightCorners[i] = (baseHeight - pointHeight) + offset;
        }

        if (useInstancing)
        {
            SetInstancedProperties(heightCorners, highlightType, affinityAmount);
        }
        else
        {
            CreateCustomMesh();
            MeshManager.AssignQuadHeights(meshData, heightCorners);
            hasCustomizedMesh = true;
        }

        cachedTransform.rotation = Quaternion.identity;

        if (highlightType != loadedHighlightType)
        {
            tileRenderer.sharedMaterial = MaterialManager.MaterialForHighlightType(highlightType);
            loadedHighlightType = highlightType;
        }
    }

    /// <summary>
    /// Calls with two arguments or a float third argument resolve here. An int literal as the third
    /// argument selects the facing-direction overload instead.
    /// </summary>
    public void AdjustMeshAndMaterial(GridPos p, HighlightType highlightType, float affinityAmount = 0f)
    {
        debugPos = p;

        Vector3 worldVector = p.WorldVector;
        cachedTransform.position = worldVector;
        TrySetScale(1);

        float pointHeight = worldVector.y;

        float offset = TerrainManager.Instance.isGrassEnabled ? 0.25f : 0.1f;

        float[] heightCorners = GameUtility.reusableHeightCorners;
        // In this overload the no-ground case stays at 0 with no offset, whereas the
        // facing-direction overload uses the offset.
        if (p.y >= 1000)
        {
            for (int i = 0; i < 4; i++)
            {
                heightCorners[i] = 0;
            }
        }
        else
        {
            // Fills the shared BlockValidator.reusableCorners for this position, and the loop
            // below reads them. The load therefore has to come just before that loop.
            BlockValidator.LoadCurrentAndAdditionalPlacementCorners(p);

            for (int i = 0; i < 4; i++)
            {
                heightCorners[i] = BlockValidator.reusableCorners[i] - pointHeight + offset;
            }
        }

        if (useInstancing)
        {
            SetInstancedProperties(heightCorners, highlightType, affinityAmount);
        }
        else
        {
            CreateCustomMesh();
            MeshManager.AssignQuadHeights(meshData, heightCorners);
            hasCustomizedMesh = true;
        }

        cachedTransform.rotation = Quaternion.identity;

        if (highlightType != loadedHighlightType)
        {
            tileRenderer.sharedMaterial = MaterialManager.MaterialForHighlightType(highlightType);
            loadedHighlightType = highlightType;
        }
    }

    public void AdjustMeshAndMaterial(GridPos p, HighlightType highlightType, int facingDir)
    {
        debugPos = p;

        Vector3 worldVector = p.WorldVector;
        cachedTransform.position = worldVector;
        TrySetScale(1);

        float pointHeight = worldVector.y;

        float offset = TerrainManager.Instance.isGrassEnabled ? 0.25f : 0.1f;

        float[] heightCorners = GameUtility.reusableHeightCorners;
        if (p.y >= 1000)
        {
            debugFillState = GroundFillState.None;

            for (int i = 0; i < 4; i++)
            {
                // Each height is stored under the index rotated by minus facingDir. This undoes
                // the rotation given to the transform further down, so each height stays over the
                // same world corner.
                heightCorners[GridData.Rotate(i, -facingDir)] = offset;
            }
        }
        else
        {
            GroundFillData fillData = BlockManager.Instance.FoundationDataForPos(p);
            GroundFillState fillState = fillData.fillState;
            debugFillState = fillState;

            for (int i = 0; i < 4; i++)
            {
                heightCorners[GridData.Rotate(i, -facingDir)] = (fillData.GetGlobalCornerHeight(i) - pointHeight) + offset;
            }
        }

        if (useInstancing)
        {
            SetInstancedProperties(heightCorners, highlightType);
        }
        else
        {
            CreateCustomMesh();
            MeshManager.AssignQuadHeights(meshData, heightCorners);
            hasCustomizedMesh = true;
        }

        // Turns the tile to the facing direction that the corner indices above were adjusted for.
        cachedTransform.rotation = GridData.RotationForDir(facingDir);

        if (highlightType != loadedHighlightType)
        {
            tileRenderer.sharedMaterial = MaterialManager.MaterialForHighlightType(highlightType);
            loadedHighlightType = highlightType;
        }
    }

    public void DrawFlatTile(GridPos p, HighlightType highlightType, float heightOffset)
    {
        Vector3 worldVector = p.WorldVector;
        // The offset raises or lowers the whole quad while its corners stay flat.
        cachedTransform.position = worldVector + new Vector3(0, heightOffset, 0);
        TrySetScale(1);

        float[] heightCorners = GameUtility.flatHeightCorners;
        if (useInstancing)
        {
            SetInstancedProperties(heightCorners, highlightType);
        }
        else
        {
            CreateCustomMesh();
            MeshManager.AssignQuadHeights(meshData, heightCorners);
            // With flat corners the mesh carries no ground shape, so SetInstancedProperties has
            // nothing to undo later.
            hasCustomizedMesh = false;
        }

        cachedTransform.rotation = Quaternion.identity;

        if (highlightType != loadedHighlightType)
        {
            tileRenderer.sharedMaterial = MaterialManager.MaterialForHighlightType(highlightType);
            loadedHighlightType = highlightType;
        }
    }

    public void LoadDirectional(ItemConveyor conveyor)
    {
        Transform thisTransform = cachedTransform;
        // Once parented, the tile follows the conveyor. It sits half a unit up and one unit
        // forward in the conveyor's space, and its scale and rotation are not changed.
        thisTransform.SetParent(conveyor.transform);
        thisTransform.localPosition = new Vector3
        {
            x = 0,
            y = 0.5f,
            z = 1
        };

        tileRenderer.sharedMaterial = MaterialManager.MaterialForAccess(AccessType.In);
    }

    public void LoadAccessPoint(AccessPoint a)
    {
        tileRenderer.sharedMaterial = MaterialManager.MaterialForAccess(AccessType.In);

        Transform thisTransform = cachedTransform;
        // A scale code of 15 becomes 1.5 in TrySetScale.
        TrySetScale(15);
        thisTransform.position = a.worldVector + new Vector3(0, 0.5f, 0);
        // After the tile is placed above the access point in world space, it is shifted by minus a
        // quarter of the direction vector for the access point's facing, applied to the local
        // position.
        thisTransform.localPosition += GridPos.VectorForBlockDir(a.localFacingDir) * -0.25f;
        thisTransform.rotation = a.IconRotation();
    }

    public void LoadAccessType(AccessType accessType)
    {
        tileRenderer.sharedMaterial = MaterialManager.MaterialForAccess(accessType);
    }

    public void LoadFacingDirection(AccessType accessType)
    {
        tileRenderer.sharedMaterial = MaterialManager.MaterialForAccess(accessType);

        Transform thisTransform = cachedTransform;
        TrySetScale(15);
        // Only the material, scale and local rotation change here; the position is kept.
        thisTransform.localRotation = Quaternion.identity;
    }

    void TrySetScale(int scalarInt)
    {
        // cachedScale starts at 0, so the first call always writes the scale. The exception is a
        // first request for 0, which equals that starting value and is skipped.
        if (scalarInt == cachedScale)
        {
            return;
        }
        
        if (scalarInt == 1)
        {
            cachedTransform.localScale = Vector3.one;
        }
        else
        {
            // Values other than 1 are read as tenths: 15 gives 1.5 on every axis.
            float scalar = scalarInt / 10f;
            cachedTransform.localScale = new Vector3
            {
                x = scalar,
                y = scalar,
                z = scalar
            };
        }

        cachedScale = scalarInt;
    }

    int cachedScale = 0;

    public void LoadFillData(GridPos p, GroundFillData fillData)
    {
        Vector3 worldVector = p.WorldVector;
        cachedTransform.position = worldVector;
        TrySetScale(1);

        float pointHeight = worldVector.y;
        float offset = TerrainManager.Instance.isGrassEnabled ? 0.25f : 0.1f;

        float[] heightCorners = GameUtility.reusableHeightCorners;

        GroundFillState fillState = fillData.fillState;
        debugFillState = fillState;

        for (int i = 0; i < 4; i++)
        {
            heightCorners[i] = (fillData.GetGlobalCornerHeight(i) - pointHeight) + offset;
        }

        if (useInstancing)
        {
            // Fill previews use the default highlight colour on the instanced path. This method
            // never checks or updates loadedHighlightType and leaves the rotation as it was.
            SetInstancedProperties(heightCorners, HighlightType.Default);
            return;
        }

        CreateCustomMesh();
        MeshManager.AssignQuadHeights(meshData, heightCorners);
        hasCustomizedMesh = true;
    }

    void SetInstancedProperties(float[] heights, HighlightType highlightType, float affinityAmount = 0)
    {
        // The heights map to x, y, z and w in corner index order, the order the callers filled
        // them.
        Vector4 vectorHeights = new Vector4
        {
            x = heights[0],
            y = heights[1],
            z = heights[2],
            w = heights[3]
        };

        Color color;
        if (highlightType == HighlightType.Affinity)
        {
            // Color.Lerp clamps its factor, so affinity amounts outside 0 to 1 give exactly the
            // empty or the full colour.
            color = Color.Lerp(ColorManager.AffinityEmpty, ColorManager.AffinityFull, affinityAmount);
        }
        else
        {
            color = MaterialManager.PreviewTileColor(highlightType);
        }

        MeshManager.SetPreviewTileProperties(tileRenderer, vectorHeights, color);
        // On a switch from the mesh path, the tile's mesh is flattened so its stored heights stop
        // shaping the quad next to the instanced ones. The material for this highlight type is
        // then set again.
        if (hasCustomizedMesh)
        {
            MeshManager.AssignQuadHeights(meshData, GameUtility.flatHeightCorners);
            tileRenderer.sharedMaterial = MaterialManager.MaterialForHighlightType(highlightType);
            hasCustomizedMesh = false;
        }
    }
}
