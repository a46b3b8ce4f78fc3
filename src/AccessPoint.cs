/*
 * Describes where items enter or leave a building. AccessPointTemplate holds the fixed local
 * offset, facing and access type. AccessPoint wraps a template, and CalcWorldPos maps it through
 * the parent's origin and facing into worldPosition and worldFacingDir. RecalcNavLink reads those
 * world values, so it must run after CalcWorldPos. AccessPointIndicator then shows the outcome in
 * green or red.
 */
using UnityEngine;

public struct ItemTargetPair {
  public ItemType itemType;
  public SlotType accessType;

  public ItemTargetPair(ItemType itemType, SlotType accessType) {
    this.itemType = itemType;
    this.accessType = accessType;
  }
}

public struct AccessPointTemplate
{
    public readonly Coord offset;
    public readonly int localFacingDir;
    public readonly AccessType accessType;

    public AccessPointTemplate(AccessType accessType, int localFacingDir, int offsetX, int offsetZ) {
        this.accessType = accessType;
        this.localFacingDir = localFacingDir;
        this.offset = new Coord(offsetX, offsetZ);
    }
}

public class AccessPoint
{
    public int localFacingDir { get { return template.localFacingDir; } }
    public AccessType accessType { get { return template.accessType; } }

    private readonly AccessPointTemplate template;

    public Building parentBuilding;
    private GridPos offset;
    public GridPos worldPosition;
    public int worldFacingDir;
    public int index;
    public Vector3 worldVector;
    public bool isNavigable = false;
    public NavData accessNode;
    public AccessPointIndicator indicator;
    public PreviewTile previewTile;

    public AccessPoint(AccessType accessType, int facingDir, int offsetX, int offsetZ) {
        template = new AccessPointTemplate(accessType, facingDir, offsetX, offsetZ);
        offset = new GridPos(offsetX, 0, offsetZ);
    }

    public AccessPoint(AccessPointTemplate template) {
        this.template = template;
        offset = new GridPos(template.offset.x, 0, template.offset.z);
    }

    /// <summary>
    /// The copy is built from the template values only, so parentBuilding, world placement, nav
    /// link and visuals start unset and need CalcWorldPos and RecalcNavLink again.
    /// </summary>
    public AccessPoint GetCopy() {
        return new AccessPoint(accessType, localFacingDir, offset.x, offset.z);
    }

    /// <summary>
    /// The local offset is rotated by the parent's facing before it is added to origin, and the
    /// local facing is rotated the same way. A point in front of the building therefore stays in
    /// front whichever way the building faces.
    /// </summary>
    public void CalcWorldPos(GridPos origin, int parentFacingDir) {
        worldPosition = origin.Offset(offset.Rotated(parentFacingDir));
        worldVector = worldPosition.WorldVector;
        worldFacingDir = GridData.Rotate(localFacingDir, parentFacingDir);
    }

    public void RecalcNavLink() {
        // Looks at the cell one step out along worldFacingDir. If that cell has nav data, the link
        // kept is its dynamic neighbour in the opposite direction, the edge pointing back at this
        // point. With no cell or no such edge, the point is not navigable.
        if (NavManager.Instance.GetData(worldPosition.Offset(worldFacingDir)) is NavData dat) {
            accessNode = dat.navNeighborsDynamic[GridData.Inverse(worldFacingDir)];
        }
        else {
            accessNode = null;
        }
        isNavigable = accessNode != null;
        if(null != indicator) {
            indicator.RecalcNavLink();
        }
    }

    public override string ToString() {
        return "Access:" + parentBuilding?.ToString() +  " at:" + worldPosition.ToString() + " type:" + accessType.ToString() + " node:" + accessNode?.ToString() + " nav:" + isNavigable.ToString();
    }

    public PreviewTile AccessPreview() {
        PreviewTile p = TileHighlightManager.GetPreviewTileUnpooled();
        p.LoadAccessPoint(this);
        return p;
    }

    public Quaternion IconRotation() {
        // The icon faces opposite to worldFacingDir.
        return GridData.RotationForDir(GridData.Inverse(worldFacingDir));
    }
}

public class AccessPointIndicator : MonoBehaviour
{
    private AccessPoint parentAccessPoint;
    public MeshRenderer attachedRenderer;

    public GridPos debugPos;
    public NavData debugNode;

    public void Link(AccessPoint point) {
        parentAccessPoint = point;
        debugPos = point.worldPosition;
        debugNode = point.accessNode;
    }

    /// <summary>
    /// Needs Link to have run first. When the point is navigable the indicator moves onto the
    /// access node; otherwise it only turns red and stays where it is.
    /// </summary>
    public void RecalcNavLink() {
        if (parentAccessPoint.isNavigable) {
            attachedRenderer.material.color = Color.green;
            this.transform.position = parentAccessPoint.accessNode.worldVector;
            debugNode = parentAccessPoint.accessNode;
        }
        else {
            attachedRenderer.material.color = Color.red;
            debugNode = null;
        }
    }

}
