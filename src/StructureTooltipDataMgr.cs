/*
 * Two small types for structure overlay layers. OverlayLayerConfig fixes a layer's grid height and
 * action mode. OverlayLayerState fades that layer's plane in or out and marks its materials as
 * stale while the fade runs.
 */
using TMPro;

public class OverlayLayerConfig
{
    public readonly StructureOverlayLayer layer;
    public readonly int gridY;
    public readonly PlayerActionMode actionMode;

    public OverlayLayerConfig(StructureOverlayLayer layer, int gridY, PlayerActionMode actionMode)
    {
        this.layer = layer;
        this.gridY = gridY;
        this.actionMode = actionMode;
    }

    public GridPos GridPosFromVector(UnityEngine.Vector3 v)
    {
        // A world point is placed on the layer's grid by rounding x and z. For example, (2.6, 9,
        // -1.4) becomes (3, gridY, -1), and v.y is ignored.
        int gridX = UnityEngine.Mathf.RoundToInt(v.x);
        int gridZ = UnityEngine.Mathf.RoundToInt(v.z);
        return new GridPos(gridX, gridY, gridZ);
    }
}

public class OverlayLayerState
{
    public readonly StructureOverlayLayer layer;
    public bool currentVisibilityState;
    public float planeAnimation;
    public bool isMaterialStale;
    public bool isInstancedMaterialStale;

    public OverlayLayerState(StructureOverlayLayer layer)
    {
        this.layer = layer;
        isMaterialStale = true;
        isInstancedMaterialStale = true;
    }

    /// <summary>
    /// Moves planeAnimation toward 1 for the current layer and toward 0 for the others, at a rate
    /// of 3 per unit of menu time, so a full fade takes about a third of that. Materials are marked
    /// stale at each step. It returns true only when visibility, meaning a value above 0, switches
    /// on or off.
    /// </summary>
    public bool UpdateAnimation(StructureOverlayLayer currentLayer)
    {
        bool isTarget = (currentLayer == layer);

        // Once the value has reached its target, nothing changes and the materials are not marked
        // stale.
        if(isTarget && planeAnimation >= 1f) return false;
        if(!isTarget && planeAnimation <= 0f) return false;

        bool oldVisibility = planeAnimation > 0f;
        float change = isTarget ? 3f : -3f;
        planeAnimation = UnityEngine.Mathf.Clamp01(planeAnimation + TimeManager.deltaMenuTime * change);
        isMaterialStale = true;
        isInstancedMaterialStale = true;
        currentVisibilityState = planeAnimation > 0f;
        return currentVisibilityState != oldVisibility;
    }
}
