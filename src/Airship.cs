/*
 * Moves an airship along path nodes and computes its drawn position for the current progress
 * between two nodes. The speed is scaled by the length of the current segment. The height is
 * blended between the pickup heights of any buildings on the start and end blocks, and the
 * rotation is never changed here.
 */
using UnityEngine;

public class Airship : ItemAgent {
	public float pathGridDistance;

	public Vector3 pathStartVector;

	public bool useAnimations;

	/// <summary>
	/// The base speed is divided by the distance between the two current nodes. For example, a base
	/// speed of 2 on a segment 4 units long gives 0.5. If the nodes are missing, identical or zero
	/// apart, the base speed is used unchanged.
	/// </summary>
	protected override void RecalcMoveSpeedForTerrain() {
		currentMoveSpeed = baseMoveSpeed;
		if (nextPathNode != null && lastPathNode != null && nextPathNode != lastPathNode) {
			float num = Vector3.Distance(nextPathNode.worldVector, lastPathNode.worldVector);
			if (num > 0f) {
				currentMoveSpeed = baseMoveSpeed / num;
			}
		}
		// The multiplier is applied only when it is positive, so zero or a negative value leaves
		// the speed as it is.
		if (speedMultiplier > 0f) {
			currentMoveSpeed *= speedMultiplier;
		}
	}

	protected override Vector3 PositionForCurrentProgress() {
		Vector3 start = lastPathNode.worldVector;
		// With no next node the end equals the start, so the position stays over the last node.
		Vector3 end = nextPathNode?.worldVector ?? start;
		float endHeightOffset = 0f;
		float startHeightOffset = 0f;
		// The offsets stay 0 unless a building obstructs the block, in which case its def's
		// airshipPickupHeight lifts that end of the segment.
		if (lastPathNode.parentBlock != null && lastPathNode.parentBlock.obstructingBuilding != null) {
			startHeightOffset = lastPathNode.parentBlock.obstructingBuilding.def.airshipPickupHeight;
		}
		if (nextPathNode?.parentBlock?.obstructingBuilding != null) {
			endHeightOffset = nextPathNode.parentBlock.obstructingBuilding.def.airshipPickupHeight;
		}
		float x = Mathf.Lerp(start.x, end.x, progressToNextNodePosition);
		// Only y gets the offsets, so the airship climbs or descends smoothly between pickup
		// heights as progress goes from 0 to 1.
		float y = Mathf.Lerp(start.y + startHeightOffset, end.y + endHeightOffset, progressToNextNodePosition);
		float z = Mathf.Lerp(start.z, end.z, progressToNextNodePosition);
		return new Vector3(x, y, z);
	}

	public override Quaternion RotationForCurrentProgress() {
		// Returns the current transform rotation, so path progress never turns the airship.
		return transform.rotation;
	}

	protected override void OnReachedTarget() {
		base.OnReachedTarget();
		// Records where the airship stopped, after the base arrival handling has run.
		pathStartVector = transform.position;
	}

	public void OnReachedTransferDestination() {
	}

	public void OnCompletedTransfer() {
	}

	public override bool IsWaitingForAnimation() {
		return false;
	}
}
