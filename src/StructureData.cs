/*
 * Holds a placed structure's type, facing, target id and path summary on top of its PropertyList
 * values, and rotates that state when the structure is turned. RotateData turns facingDir, remaps
 * the "includedPaths" bit mask according to the structure's path placement type, then rotates the
 * stored path summary.
 */
using System;

[System.Serializable]
public class StructureData : PropertyList {
	public StructureType structureType;
	public int facingDir;
	public int targetID;
	public PathSummaryData pathSummaryData;


	/// <summary>
	/// reverse sets the direction of a one-step turn, passing -1 instead of +1 to GridData.Rotate.
	/// </summary>
	public override void RotateData(bool reverse) {
		if (!Structure.IsDirectionAgnostic(structureType)) {
			facingDir = GridData.Rotate(facingDir, reverse ? -1 : 1);
		}
		int autoPathSummaryBits;
		if (TryGetInt("includedPaths", out autoPathSummaryBits)) {
			int includedPaths = 0;
			PathPlacementType placementType = Structure.PlacementType(structureType);
			// Bits 0 to 3 stand for grid directions, and each set bit is moved to its direction
			// after one turn.
			if (placementType == PathPlacementType.MultiDirectionBlock) {
				for (int i = 0; i < 4; i++) {
					if (GameUtility.IsFlagSet(autoPathSummaryBits, i)) {
						GameUtility.SetFlag(ref includedPaths, GridData.Rotate(i, reverse ? -1 : 1));
					}
				}
			} else if (placementType == PathPlacementType.MultiDirectionAutoPath) {
				// Six path bits are remapped through MultiPath.RotatedPathDir.
				for (int i = 0; i < 6; i++) {
					if (GameUtility.IsFlagSet(autoPathSummaryBits, i)) {
						GameUtility.SetFlag(ref includedPaths, MultiPath.RotatedPathDir(i, reverse), true);
					}
				}
			} else if (placementType == PathPlacementType.Pipe) {
				foreach (var moveDir in GridData.moveDirections) {
					int summaryValue = PipePath.GetSummaryValue(autoPathSummaryBits, moveDir);
					// Vertical pipe values keep their slot; only horizontal ones move to the
					// rotated direction.
					if (moveDir == MoveDir.Up || moveDir == MoveDir.Down) {
						PipePath.SetSummaryValue(ref includedPaths, moveDir, summaryValue);
					} else {
						MoveDir rotatedDir = GridData.RotatedMoveDir(moveDir, reverse);
						PipePath.SetSummaryValue(ref includedPaths, rotatedDir, summaryValue);
					}
				}
			} else {
				// Other placement types keep the mask unchanged.
				includedPaths = autoPathSummaryBits;
			}
			this.UpdateInt("includedPaths", includedPaths);
		}

		PathSummaryData summaryData;
		if (TryGetPathSummary("pd", out summaryData)) {
			// Direction-agnostic structures rotate the directions of each path; other structures
			// rotate only the top level of the summary.
			if (Structure.IsDirectionAgnostic(structureType)) {
				summaryData.RotatePathDirs(reverse);
			} else {
				summaryData.RotateTopLevel(reverse);
			}
			this.SetPathSummary("pd", summaryData);
		}
	}

	/// <summary>
	/// Reads four 4-bit segments, one for each rad. A Corner found in segment rad sets bit 2 + rad,
	/// and any other path type sets bit rad % 2, so opposite segments share a bit. In segment 3 a
	/// non-Corner path sets bit 1 (value 2), while a Corner sets bit 5 (value 32).
	/// </summary>
	public static int IncludedPathsFromRenderDetails(int autoPathSummaryBits) {
		int rotatedPaths = 0;
		for (int rad = 0; rad < 4; rad++) {
			int segmentBitValue = GameUtility.ExtractedBits(autoPathSummaryBits, 4, 4 * rad);
			if (segmentBitValue > 0) {
				foreach (AutoPathType pathType in Enum.GetValues(typeof(AutoPathType))) {
					if (pathType != AutoPathType.None && MultiPath.HasPathFromBitValue(segmentBitValue, pathType)) {
						if (pathType == AutoPathType.Corner) {
							rotatedPaths |= 1 << (2 + rad);
						} else {
							rotatedPaths |= 1 << (rad % 2);
						}
					}
				}
			}
		}
		return rotatedPaths;
	}

	/// <summary>
	/// Stores a copy built from new PathComponent objects, so later edits to the argument's
	/// components do not reach this structure.
	/// </summary>
	public void SetPathSummary(string key, PathSummaryData summary) {
		PathSummaryData newSummary = new PathSummaryData();
		foreach (PathComponent pathComponent in summary.paths) {
			newSummary.paths.Add(new PathComponent(pathComponent.autoPathType, pathComponent.pathDir, pathComponent.facingDir, pathComponent.prefabOrientationDir));
		}
		this.pathSummaryData = newSummary;
	}

	public bool TryGetPathSummary(string key, out PathSummaryData result) {
		result = pathSummaryData;
		return result != null;
	}
}
