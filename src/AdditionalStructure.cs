/*
 * Placement record for an extra structure beside a building, holding its cell and facing and, when
 * linked, how it meets the linked cell. The linked constructor derives connectorType,
 * DeriveAccessType sets accessType later, and GetCacheKey uses both for pipe connectors.
 */
using UnityEngine;

public class AdditionalStructure {
  public StructureType structureType;
  public GridPos position;
  public readonly int facingDir;
  public int previewFacingDir;
  public bool isValid;

  public GridPos linkedPosition;
  public readonly int dirTowardsLink;
  public ConnectorType connectorType;

  public AccessType accessType;

  public AdditionalStructure(StructureType type, GridPos position, int facingDir) {
    structureType = type;
    this.position = position;
    this.facingDir = facingDir;
    this.previewFacingDir = facingDir;
    isValid = true;
    dirTowardsLink = -1;
    connectorType = ConnectorType.None;

    accessType = AccessType.InOut;
  }

  /// <summary>
  /// Forward when the link lies straight ahead, Backward when directly behind, None when to the
  /// side. For example, facing 0 with dirTowardsLink equal to Inverse(0) gives Backward. accessType
  /// keeps its default here.
  /// </summary>
  public AdditionalStructure(StructureType type, GridPos position, int facingDir, GridPos linkedPosition, int dirTowardsLink) {
    structureType = type;
    this.position = position;
    this.facingDir = facingDir;
    this.previewFacingDir = facingDir;
    this.linkedPosition = linkedPosition;
    this.dirTowardsLink = dirTowardsLink;
    isValid = true;
    if (dirTowardsLink == facingDir) {
      connectorType = ConnectorType.Forward;
    }
    else if(dirTowardsLink == GridData.Inverse(facingDir)) {
      connectorType = ConnectorType.Backward;
    }
    else {
      connectorType = ConnectorType.None;
    }
  }

  public override string ToString() {
    return string.Format("[AdditionalStructure] {0} {1} {2} {3} {4} {5} {6}", structureType, position, dirTowardsLink, connectorType, accessType, facingDir, previewFacingDir);
  }

  /// <summary>
  /// Uses previewFacingDir, which starts equal to facingDir but, unlike it, can change.
  /// </summary>
  public void ConfigurePreview(GameObject previewObject) {
    previewObject.transform.position = position.WorldVector;
    previewObject.transform.rotation = GridData.RotationForDir(previewFacingDir);
  }

  public void DeriveAccessType(bool isFirst, Building b) { // access type to the first connector is special, connections to it should always be InOut or Out because it's the start node
    accessType = isFirst ? AccessType.InOut : AccessType.In;
  }

  /// <summary>
  /// Pipe connector keys include accessType, so connectors with different access types cache
  /// separately.
  /// </summary>
  public StructureCacheKey GetCacheKey() {
    if (structureType.IsPipeConnector()) {
      return new StructureCacheKey(structureType, accessType);
    }
    return new StructureCacheKey(structureType);
  }
}
