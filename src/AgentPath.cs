/*
 * Represents a path or pipe piece on a block and works out, per direction, which neighbors share
 * its path type and which of those also face back toward it. AwakeEntity sizes the per-direction
 * arrays, and CalcNeighborPathConnections fills them along with the building-contact flag. Those
 * arrays then feed outlet queries such as IsLocalPathOutletForMoveDir. The rest of the class picks
 * a road mesh from corner heights and grass borders, stores slopes for slope-using types, chooses
 * default or single move directions, and hides or shows attached path renders.
 */
using UnityEngine;

public class AgentPath : Structure {
	public bool[] matchingNeighbors;
	public int numMatchingNeighbors;

	public bool[] connectedNeighbors;
	public int numConnectedNeighbors;
	public bool isConnectedToBuilding;

	public AgentPath[] matchingNeighborStructures;

	[System.NonSerialized]
	public NavPathType pathFilter;

	private float[] pathSlopes;

	/// <summary>
	/// Allocates the three per-direction arrays before the base call, all with the length given by
	/// NumConnectionDirections.
	/// </summary>
	public override void AwakeEntity() {
		int numNeighbors = NumConnectionDirections();
		matchingNeighbors = new bool[numNeighbors];
		connectedNeighbors = new bool[numNeighbors];
		matchingNeighborStructures = new AgentPath[numNeighbors];

		base.AwakeEntity();
	}

	/// <summary>
	/// SteamPipe and ManaPipe use GameManager.maxPipeDirs directions, and every other piece uses
	/// four.
	/// </summary>
	protected virtual int NumConnectionDirections() {
		if (this is SteamPipe || this is ManaPipe) {
			return GameManager.maxPipeDirs;
		} else {
			return 4;
		}
	}

	public virtual bool AcceptsInputFrom(MoveDir moveDir) {
		return true;
	}

	/// <summary>
	/// A direction is "matching" when the neighbor's path type is compatible. It is "connected"
	/// only when this piece and that neighbor's same-category AgentPath both face each other.
	/// Counters and the building flag are reset first so repeated calls do not accumulate.
	/// </summary>
	public override void CalcNeighborPathConnections() {
		base.CalcNeighborPathConnections();
		isConnectedToBuilding = false;
		numMatchingNeighbors = 0;
		numConnectedNeighbors = 0;

		for (int i = 0; i < matchingNeighbors.Length; i++) {
			MoveDir moveDir = (MoveDir)i;

			Block neighborBlock = null;
            // The nav node is consulted only for four or fewer directions, preferring the static
            // matching neighbor and falling back to the dynamic one; otherwise the block's
            // geometric neighbor is used.
            if (cachedNavNode != null && NumConnectionDirections() <= 4) {
                NavData navNeighbor = cachedNavNode.MatchingPathNeighbor(i);
                if (navNeighbor != null) {
                    neighborBlock = navNeighbor.parentBlock;
                } else {
                    NavData navNeighborDynamic = cachedNavNode.navNeighborsDynamic[i];
                    if (navNeighborDynamic != null) {
                        neighborBlock = navNeighborDynamic.parentBlock;
                    }
                }
            } else {
				neighborBlock = block.NeighborBlock(moveDir);
			}

			if (neighborBlock != null && IsCompatiblePathType(neighborBlock)) {
				matchingNeighbors[i] = true;
				numMatchingNeighbors++;

				matchingNeighborStructures[i] = neighborBlock.pathStructure;

				if (HasPathFacing(moveDir)) {
					Structure compatibleNeighbor;
					if (neighborBlock.TryGetStructureFromSameCategory(type, out compatibleNeighbor)) {
						AgentPath compatiblePath = compatibleNeighbor as AgentPath;
						if (compatiblePath != null && compatiblePath.HasPathFacing(MoveDirExtensions.Inverse(moveDir))) {
							numConnectedNeighbors++;
							connectedNeighbors[i] = true;
							// Skips the false assignment below so the connected flag stays set.
							continue;
						}
					}

					connectedNeighbors[i] = false;
				} else {
					connectedNeighbors[i] = false;
				}
			} else {
				matchingNeighbors[i] = false;
				connectedNeighbors[i] = false;
				matchingNeighborStructures[i] = null;

				// A facing side that meets a building instead of a compatible path marks this
				// piece as touching a building; a piece on the building's door leads into it.
				if (neighborBlock != null && neighborBlock.obstructingBuilding != null && HasPathFacing(moveDir)) { 
					isConnectedToBuilding = true;
					connectedNeighbors[i] = NavManager.Instance.GetAccessPoint(block.Position)?.parentBuilding == neighborBlock.obstructingBuilding;
				}
			}
		}
	}

	/// <summary>
	/// Paths match when both map to the same PathTypeForStructure, pipes need an identical type,
	/// and any other category never matches.
	/// </summary>
	private bool IsCompatiblePathType(Block other) {
		switch (Structure.GetCategory(this.type)) {
			case StructureCategory.Path:
				if (other.pathStructure != null) {
					return Structure.PathTypeForStructure(type) == Structure.PathTypeForStructure(other.pathStructure.type);
				}
				break;

			case StructureCategory.Pipe:
				return other.pathStructure != null && other.pathStructure.type == type;
		}

		return false;
	}

	public virtual bool HasPathFacing(MoveDir moveDir) {
		return true;
	}

	public virtual bool HasPathOutletFacing(MoveDir dir) {
		return HasPathFacing(dir);
	}

	public virtual bool HasPathInletFacing(MoveDir moveDir) {
		return true;
	}

	public override void UpdatePathRenders() {
		EntityComponentMeshRenderer c = entityComponent as EntityComponentMeshRenderer;
		if (c != null && null != c.meshFilter) {
			CalcRoadMesh();
		}
	}

	public void CalcLocalMetadata() {
		// Slope needed only supported for certain paths since changing its value can cause collider rebuilds
		if (type.UsesSlope()) {
			CalcPathSlopes();
		}
	}

	/// <summary>
	/// Picks an offset from the ground fill state (0, 0.25 for a partial ramp, 0.5 for a steep
	/// ramp) and stores each edge's height minus that offset. For example, a steep-ramp edge at
	/// height 0.5 gives a difference of 0. The array is allocated only once a non-zero difference
	/// appears.
	/// </summary>
	private void CalcPathSlopes() {
		GroundFillState state;
		if (block.structure != null) {
			state = block.structure.def.fillState;
		} else if (block != null) {
			state = block.GetOrCreateCombinedFillData().fillState;
		} else {
			state = GroundFillState.None;
		}
		float rampToLandHeightDiff;
		switch (state) {
			default:
				rampToLandHeightDiff = 0f;
				break;
			case GroundFillState.PartialRamp:
				rampToLandHeightDiff = 0.25f;
				break;
			case GroundFillState.SteepRamp:
				rampToLandHeightDiff = 0.5f;
				break;
		}
		GroundFillData fillData = block.GetOrCreateCombinedFillData();
		for (int i = 0; i < 4; i++) {
			float diff = Structure.LocalNavEdgeHeightForWorldDir(i, type, fillData.rampDir, fillData.fillState) - rampToLandHeightDiff;
			if (GameUtility.IsNotZero(diff)) {
				if (pathSlopes == null) {
					pathSlopes = new float[4];
				}
				pathSlopes[i] = diff;
			} else if (pathSlopes != null) {
				pathSlopes[i] = 0;
			}
		}
	}

	private void CalcRoadMesh() {
		if (cachedNavNode == null) {
			Debug.LogError("Tried to calc road mesh with null node: " + block.Position.ToString());
			return;
		}
		// Heights go into a shared reusable buffer. Each corner is measured from the block's base
		// at y * 0.5 and clamped at 0.
		float[] heights = GameUtility.reusableHeightCorners;
		GroundFillData fillData = BlockManager.Instance.FoundationDataForPos(block.Position);
		float originHeightOffset = block.Position.y * 0.5f;
		for (int i = 0; i < 4; i++) {
			float corner = fillData.GetGlobalCornerHeight(i) - originHeightOffset;
			if (corner < 0f) corner = 0f;
			heights[i] = corner;
		}

		// Bits 0–3 mark grass edges. Bit i+4 marks a grass corner i only when neither of its edges
		// i and (i+1)%4 is already grass.
		int edgeGrassFlags = 0;
		for (int i = 0; i < 4; i++) {
			if (cachedNavNode.IsGrassNeighbor(i)) {
				edgeGrassFlags |= 1 << i;
			}
		}
		for (int i = 0; i < 4; i++) {
			int j = (i + 1) % 4;
			if ((edgeGrassFlags & (1 << i)) == 0 && (edgeGrassFlags & (1 << j)) == 0 && cachedNavNode.IsGrassCorner(i)) {
				int k = i + 4;
				edgeGrassFlags |= 1 << k;
			}
		}

		// Packs each corner's height, in half-unit steps, into its own byte. Corner heights 0,
		// 0.5, 0.5, 0 give steps 0, 1, 1, 0, so the index is 256 + 65536 = 65792.
		int meshIndex = 0;
		for (int i = 0; i < 4; i++) {
			int sh = Mathf.RoundToInt(heights[i] / 0.5f);
			meshIndex |= sh << (i * 8);
		}

		EntityComponentMeshRenderer mc = entityComponent as EntityComponentMeshRenderer;
		if (mc != null) {
			if (null == mc.meshFilter) {
				Debug.LogError("null filter on " + mc.gameObject?.ToString());
			} else {
				mc.meshFilter.sharedMesh = MeshManager.Instance.MeshWithHeights(meshIndex);
			}

			MeshManager.SetBorders(mc.meshRenderer, edgeGrassFlags);
		}
	}

	/// <summary>
	/// A specified one-way direction wins. Otherwise returns the lowest-index direction where this
	/// node can leave and the matching neighbor can be entered, or None.
	/// </summary>
	public override MoveDir DefaultMoveDir(NavData originNode) {
		if (cachedNavNode.specifiedOneWayDirection != MoveDir.None) {
			return cachedNavNode.specifiedOneWayDirection;
		}

		for (int i = 0; i < cachedNavNode.navNeighborsDynamic.Length; i++) {
			MoveDir dir = (MoveDir)i;

			NavData neighbor = cachedNavNode.MatchingPathNeighbor(i);
			if (cachedNavNode.IsNavigableDirectionOut(dir) && neighbor != null && neighbor.IsNavigableDirectionIn(dir)) {
				// found an outward facing nav connection
				return dir;
			}
		}

		return MoveDir.None;
	}

	/// <summary>
	/// Entries in pathRenders may be GameObjects, which are toggled active, or ResourceRenderSource
	/// objects, which are flagged hidden.
	/// </summary>
	public override void SetVisible(bool visibilityState) {
		base.SetVisible(visibilityState);

		if (pathRenders != null) {
			foreach (var obj in pathRenders) {
				var go = obj as GameObject;
				if (go != null) {
					go.SetActive(visibilityState);
				} else {
					var src = obj as ResourceRenderSource;
					if (src != null) {
						src.isHidden = !visibilityState;
					}
				}
			}
		}
	}

	/// <summary>
	/// moveDir is not used; the answer is the connected flag for outletDir, with out-of-range
	/// directions returning false.
	/// </summary>
	public virtual bool IsLocalPathOutletForMoveDir(MoveDir moveDir, MoveDir outletDir) {
		if ((int)outletDir >= connectedNeighbors.Length) {
			return false;
		}
		return connectedNeighbors[(int)outletDir];
	}

	/// <summary>
	/// Returns a direction only when exactly one has both a matching neighbor and an outlet; zero
	/// or several give None. An overlay that can override outlets, or a PipeTransmitterStructure,
	/// also forces None.
	/// </summary>
	public MoveDir GetSoloMoveDirection(NavData testNode) {
		if (testNode == null) {
			return MoveDir.None;
		}
		if (block.overlayStructure != null) {
			if (Structure.CanOverrideOutlet(block.overlayStructure.type)) {
				return MoveDir.None;
			}
			if (block.overlayStructure is PipeTransmitterStructure) {
				return MoveDir.None;
			}
		}
		MoveDir soloDir = MoveDir.None;
		for (int i = 0; i < testNode.navNeighborsDynamic.Length; i++) {
			NavData navData = testNode.MatchingPathNeighbor(i);
			if (navData != null && HasPathOutletFacing((MoveDir)i)) {
				if (soloDir != MoveDir.None) {
					return MoveDir.None;
				}

				soloDir = (MoveDir)i;
			}
		}
		return soloDir;
	}

	public override void RemoveFromGame(bool updateMetadata) {
		// Removing a house-market connector with metadata updates marks the road network as
		// possibly stale.
		if (updateMetadata && Structure.IsHouseMarketConnector(type)) {
			BlockManager.Instance.isHouseMarketRoadNetworkPotentiallyStale = true;
		}
		if (!GameManager.isClearing) {
			ClearPathRenders();
		}

		base.RemoveFromGame(updateMetadata);
	}

	public virtual string PrintDebug(MoveDir moveDir, MoveDir outletDir) {
		return "No info";
	}

	public float GetPathSlope(int dir) {
		// Gives 0 for every direction when no slope was ever stored.
		if (pathSlopes == null) return 0f;
		return pathSlopes[dir];
	}
}
