/*
 * Decides whether workers, buildings and structures may be placed at grid positions, returning an
 * InvalidReason where None means allowed. Two static collections shape the checks. ignoredEntities
 * holds existing entities to treat as absent, such as those copied to a clipboard.
 * additionalPlacementData holds proposed default structures that count as support before they
 * exist. Callers fill these with the Init, Add, Set and Load methods before running the Calc
 * methods. Corner heights flow through LoadCurrentAndAdditionalPlacementCorners into
 * ProposedFoundationDataForPos, whose fill state drives the foundation, path, belt and building
 * support tests.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class BlockValidator {
	/// <summary>
	/// Looks up BlockManager.Instance on every access rather than keeping a copy.
	/// </summary>
	private static BlockManager bm => BlockManager.Instance;
	/// <summary>
	/// Entities here are skipped by occupancy and corner-height checks. The set keeps its contents
	/// across calls until InitIgnored or SetIgnoreClipboard clears it.
	/// </summary>
	private static readonly HashSet<WorldEntity> ignoredEntities = new HashSet<WorldEntity>();
	/// <summary>
	/// Holds one proposed structure per position under the custom comparer; a later entry at the
	/// same position replaces the earlier one. Only default structures are ever stored.
	/// </summary>
	private static readonly Dictionary<GridPos, AdditionalStructure> additionalPlacementData = new Dictionary<GridPos, AdditionalStructure>(new GridPosEqualityComparer()); // for simulating placements, useful for validity

	/// <summary>
	/// Empties the proposed structures so later checks see only what is actually built.
	/// </summary>
	public static void InitAdditional() {
		additionalPlacementData.Clear();
	}

	public static void InitIgnored() {
		ignoredEntities.Clear();
	}
	public static bool IsIgnored(WorldEntity e) {
		return ignoredEntities.Contains(e);
	}
	/// <summary>
	/// Ignores the conveyor, then follows childMover links recursively, so a chain of three linked
	/// movers adds three entities.
	/// </summary>
	public static void AddIgnoredTrain(ItemConveyor c) {
		AddIgnoredEntity(c);
		if (c.childMover != null) {
			AddIgnoredTrain(c.childMover);
		}
	}
	private static void AddIgnoredEntity(WorldEntity e) {
		ignoredEntities.Add(e);
	}

	/// <summary>
	/// Clears the set first, so entities ignored by earlier calls stop being ignored.
	/// </summary>
	public static void SetIgnoreClipboard(EntityClipboard clipboard) {
		InitIgnored();
		foreach (EntityClipboardItem dataCarrier in clipboard.groupData) {
			// We populate ignored data only, but do not add the ghost data
			// this is because we want the true data to be ignored, but we
			// also want the default containment data from neighbors which
			// would no longer be there if we added the ghost data
			if (dataCarrier.copiedEntity != null) {
				ignoredEntities.Add(dataCarrier.copiedEntity);
			}
		}
	}
 
	/// <summary>
	/// Only the terrain purchase state is tested here; the worker and building checks call this or
	/// repeat it before their own tests.
	/// </summary>
	public static InvalidReason CalcValidityGlobal(GridPos testPos) {
		if (!TerrainManager.HasPurchased(testPos.x, testPos.z)) {
			return InvalidReason.TerrainNotPurchasedYet;
		}
		
		return InvalidReason.None;
	}

	/// <summary>
	/// Replaces all proposed data with the clipboard's default structures, keyed by each item's
	/// actualPlacementPos. Items whose copied data is not StructureData fail the cast and are
	/// skipped.
	/// </summary>
	public static void LoadSupportValidationFromClipboard(EntityClipboard clipboard, GridPos anchor) {
		additionalPlacementData.Clear();
		foreach (EntityClipboardItem pasteData in clipboard.groupData) {
			StructureData defaultData = pasteData.copiedData as StructureData;
			if (defaultData != null && Structure.IsDefaultStructure(defaultData.structureType)) {
				var newStructure = new AdditionalStructure(defaultData.structureType, pasteData.actualPlacementPos, defaultData.facingDir);
				additionalPlacementData[pasteData.actualPlacementPos] = newStructure;
			}
		}
	}
	
	/// <summary>
	/// Unlike the clipboard loader, this does not clear first, so entries add to what is already
	/// loaded and overwrite any at the same position.
	/// </summary>
	public static void LoadPlacementData(List<AdditionalStructure> additionalStructures) {
		foreach (var additional in additionalStructures) {
			if (Structure.IsDefaultStructure(additional.structureType)) {
				additionalPlacementData[additional.position] = additional; // skip redundant map
			}
		}
	}

	// this one includes terrain options
	public static InvalidReason CalcFoundationStateForStructure(StructureType type, GroundFillState fill) {
		// Checks run in order and the first match wins; for example, fill None returns
		// NeedsSupportBlock for every type. CliffBase fails only for types with neither a lateral
		// anchor nor structural status, while CliffSide needs a lateral anchor.
		if (fill == GroundFillState.None) {
			return InvalidReason.NeedsSupportBlock;
		}
		if (fill == GroundFillState.CliffBase
		    && !Structure.HasLateralAnchor(type)
		    && !Structure.IsStructuralBlock(type)) {
			return InvalidReason.SteepTerrain;
		}
		if (fill == GroundFillState.CliffSide && !Structure.HasLateralAnchor(type)) {
			return InvalidReason.SteepTerrain;
		}
		if (!Structure.HasBaseAnchor(type) && fill == GroundFillState.Full) {
			return InvalidReason.NeedsSupportBlock;
		}
		// A FarmTile accepts only EmptyButSupported fill, so even fill that passed the earlier
		// tests is rejected as UnevenTerrain.
		if (type == StructureType.FarmTile && fill != GroundFillState.EmptyButSupported) {
			return InvalidReason.UnevenTerrain;
		}
		// Roads, rails, conveyor belts, chutes and path gates reject both uneven fill states, and
		// roads additionally reject SteepRamp below.
		if ((type == StructureType.Road || Structure.IsRail(type)
		    || Structure.IsConveyorBelt(type) || type == StructureType.Chute || (type == StructureType.PathGate)) &&
		    (fill == GroundFillState.PartialUneven || fill == GroundFillState.SteepUneven)) {
			return InvalidReason.UnevenTerrain;
		}
		if (type == StructureType.Road && fill == GroundFillState.SteepRamp) {
			return InvalidReason.SteepTerrain;
		}
		return InvalidReason.None;
	}
	
	/// <summary>
	/// Checks in order: missing node, occupied by a non-ignored agent, not walkable for the agent
	/// type. Agent types that use a secondary node get the same missing and occupied tests on it,
	/// but no walkability test.
	/// </summary>
	public static InvalidReason CalcValidityWorker(AttachData data) {
		NavData node = data.occupiedNode;
		if (node == null) {
			return InvalidReason.CanNotNavigate;
		}

		if (node.isOccupied && !ignoredEntities.Contains(node.occupyingAgent)) {
			return InvalidReason.Occupied;
		}
		
		if (!node.IsPotentiallyWalkable(data.agentType)) {
			return InvalidReason.InvalidPath;
		}
		if (ItemConveyor.UseSecondaryOccupied(data.agentType)) {
			NavData secondaryNode = data.secondaryOccupied;
			if (secondaryNode == null) {
				return InvalidReason.CanNotNavigate;
			}
			if (secondaryNode.isOccupied && !ignoredEntities.Contains(secondaryNode.occupyingAgent)) {
				return InvalidReason.Occupied;
			}
		}

		return InvalidReason.None;
	}

	/// <summary>
	/// Unlike the AttachData overload, a missing nav node here yields InvalidPath rather than
	/// CanNotNavigate.
	/// </summary>
	public static InvalidReason CalcValidityWorker(GridPos testPos, ItemType testType) {
		// Global tests as well
		InvalidReason globalReason = CalcValidityGlobal(testPos);
		if (globalReason != InvalidReason.None) {
			return globalReason;
		}
		
		NavData room = NavManager.Instance.GetData(testPos);
		if (room == null) {
			return InvalidReason.InvalidPath;
		}
		
		if (room.isOccupied && !ignoredEntities.Contains(room.occupyingAgent)) {
			return InvalidReason.Occupied;
		}

		if (!room.IsPotentiallyWalkable(testType)) {
			return InvalidReason.InvalidPath;
		}
		
		// local tests
		Block block = BlockManager.Instance.GetBlock(testPos);
		// Any item source blocks a worker, even one in the ignore set, unlike the agent occupancy
		// test above.
		if (block != null && block.itemSource != null) {
			return InvalidReason.Occupied;
		}
		
		return InvalidReason.None;
	}
	
	/// <summary>
	/// Order of checks: each foundation tile, center height against terrain, terrain-centered
	/// types, support, occupancy of every occupied cell, purchase, then steepness. The first
	/// failure is returned.
	/// </summary>
	public static InvalidReason CalcValidityBuilding(BuildingType movedBuildingType, GridPos position, int placeDir) {
		foreach (GridPos foundationPos in Building.FoundationPositions(movedBuildingType, position, placeDir)) {
			InvalidReason reason = BuildingTileValidityResult(foundationPos, movedBuildingType);
			if (reason != InvalidReason.None) {
				return reason;
			}
		}

		int minTerrainCenterY = TerrainManager.MinBlockYForGlobalCoord(position.x, position.z);
		if (position.y < minTerrainCenterY) {
			return InvalidReason.UndergroundTerrain;
		}
		
		// Types that require a terrain center must sit exactly at the minimum terrain height;
		// together with the test above, any other y fails.
		if (Building.RequiresTerrainCenter(movedBuildingType) && position.y > minTerrainCenterY) {
			return InvalidReason.RequiresTerrain;
		}
		
		InvalidReason supportReason = SupportStateForBuilding(movedBuildingType, position, placeDir);
		if (supportReason != InvalidReason.None) {
			return supportReason;
		}
		
		// GetOccupyingPositions fills this set, and each cell in it must pass IsUnoccupied.
		var posSet = GameUtility.GetFreshGridPosSet();
		Building.GetOccupyingPositions(movedBuildingType, position, placeDir, posSet);
		foreach (GridPos occupyingPos in posSet) {
			if (!IsUnoccupied(occupyingPos)) {
				return InvalidReason.BuildingBlocked;
			}
		}
		
		if (!TerrainManager.HasPurchased(position.x, position.z)) {
			return InvalidReason.TerrainNotPurchasedYet;
		}
		
		// Steepness tests
		float maxAllowedY = position.y;
		// Steepness example: at position.y 3, a 1x1 building that may overlap terrain gets a limit
		// of 4, so terrain rising to 4 passes and 5 fails. A building that may not overlap terrain
		// fails already at 4.
		if (Building.CanOverlapWithTerrain(movedBuildingType)) {
			// 1x1 blocks have a slightly different behavior to 2x2
			if (Crafting.GetCachedBuildingDef(movedBuildingType).FootprintBlockRadius() == 1) {
				maxAllowedY++; // this allows for stairs to be used as foundations
			} else {
				// Larger terrain-overlapping footprints return here and skip the steepness test
				// entirely.
				return InvalidReason.None; // no steepness test for 2x2 Terrain Overlaps
			}
		}
		
		if (TerrainManager.MaxBlockYForGlobalCoord(position.x, position.z) > maxAllowedY) {
			return InvalidReason.SteepTerrain;
		}

		return InvalidReason.None;
	}
	
	/// <summary>
	/// Checks a single foundation tile: purchased, free of non-ignored entities, then whatever
	/// BlockManager's terrain test reports for this building type.
	/// </summary>
	public static InvalidReason BuildingTileValidityResult(GridPos testPos, BuildingType buildingType) {
		if (!TerrainManager.HasPurchased(testPos.x, testPos.z)) {
			return InvalidReason.TerrainNotPurchasedYet;
		}

		// Validate that tiles are unoccupied
		if (!IsUnoccupied(testPos)) {
			return InvalidReason.BuildingBlocked;
		}
		
		InvalidReason reason = BlockManager.BuildResultTerrainTest(buildingType, testPos);
		if (reason != InvalidReason.None) {
			return reason;
		}
		
		return InvalidReason.None;
	}

	// structures do not always occupy anything
	public static InvalidReason CalcGenericBlockValidity(in GridPos position) {
		// Only a block whose structure has a non-navigable center fails; a missing block or an
		// empty structure slot passes.
		if (BlockManager.Blocks.TryGetValue(position, out Block block)) {
			if (block.structure != null) {
				if (!Structure.IsCenterNavigable(block.structure.type)) {
					return InvalidReason.BuildingBlocked;
				}
			}
		}

		return InvalidReason.None;
	}
	
	/// <summary>
	/// Types that are not paths return None without reading terrain.
	/// </summary>
	public static InvalidReason CalcGenericPathValidityMultiPath(StructureType type, in GridPos position, int includedPathDirs) {
		if (Structure.IsPath(type)) {
			var fillData = ProposedFoundationDataForPos(position);
			return CalcPathValidityMultiPath(includedPathDirs, fillData);
		} else {
			return InvalidReason.None;
		}
	}

	public static InvalidReason CalcPathValidityMultiPath(int includedPathDirs, GroundFillData fillData) {
		// includedPathDirs is a flag set; each of directions 0 to 5 whose flag is set must be
		// valid on the fill, and the first invalid one returns SteepTerrain.
		for (int direction = 0; direction < 6; direction++) {
			if (GameUtility.IsFlagSet(includedPathDirs, direction) && !MultiPath.CalcPathDirValidity(direction, in fillData)) {
				return InvalidReason.SteepTerrain;
			}
		}

		return InvalidReason.None;
	}
	
	// flexible paths can have god-like powers due to thier overlay capabilities, provided our cursor is aware of the underlying changes
	public static InvalidReason CalcFlexiblePathValidity(StructureType type, in GridPos position) {
		// A mine shaft skips all terrain tests below.
		if (type == StructureType.MineShaft) {
			return InvalidReason.None;
		}
		// Uses proposed fill, so ignored structures are left out and planned default structures
		// are counted.
		var fillData = ProposedFoundationDataForPos(position);
		if (fillData.fillState == GroundFillState.CliffBase || fillData.fillState == GroundFillState.CliffSide) {
			return InvalidReason.SteepTerrain;
		}

		if (fillData.fillState == GroundFillState.None) {
			return InvalidReason.NeedsSupportBlock;
		}
		// Only roads carry the extra uneven and ramp restrictions; other flexible types accept
		// those fill states.
		if (type == StructureType.Road) {
			if (fillData.fillState == GroundFillState.PartialUneven || fillData.fillState == GroundFillState.SteepUneven) {
				return InvalidReason.UnevenTerrain;
			}
			if (fillData.fillState == GroundFillState.SteepRamp) {
				return InvalidReason.SteepTerrain;
			}
		}
		return InvalidReason.None;
	}
	
	public static InvalidReason CalcGenericPathValiditySingleDirection(StructureType type, in GridPos position, int facingDir) {
		var fillData = ProposedFoundationDataForPos(position);
		return CalcBeltValidity(facingDir, in fillData);
	}

	/// <summary>
	/// Facing parity picks the evaluation axis: even facings use 0 and odd use 1, so facings 0 and
	/// 2 share one result, as do 1 and 3.
	/// </summary>
	public static InvalidReason CalcBeltValidity(int facingDir, in GroundFillData fillData) {
		if (!MultiPath.GetPathEvaluation(facingDir % 2 == 0 ? 0 : 1, fillData).isValid) {
			return InvalidReason.SteepTerrain;
		}

		return InvalidReason.None;
	}

	/// <summary>
	/// Positions without nav data pass; otherwise the node's own BuildStructureResult decides.
	/// </summary>
	public static InvalidReason BuildOnOccupiedNodeResult(StructureType structureType, GridPos assessPos) {
		NavData curRoom = NavManager.Instance.GetData(assessPos);

		if (curRoom != null) {
			return curRoom.BuildStructureResult(structureType);
		}
		return InvalidReason.None;
	}
	
	/// <summary>
	/// Starts from raw terrain corners, then raises them with the structures at pos and at
	/// pos.Down, skipping ignored ones.
	/// </summary>
	private static void LoadPreviousFillWithIgnore(GridPos pos, float[] targetCorners) {
		TerrainManager.LoadCornersForPos(pos.x, pos.z, targetCorners);
		TryAppendStructureCornersIfNotIgnored(pos, targetCorners);
		TryAppendStructureCornersIfNotIgnored(pos.Down, targetCorners);
	}
	
	/// <summary>
	/// Corners are only ever raised, never lowered. Corner i takes the structure's nav edge height
	/// for world direction i + 4.
	/// </summary>
	private static void TryAppendStructureCornersIfNotIgnored(GridPos pos, float[] targetCorners) {
		Structure structure = null;
		Block blockAbove = bm.GetBlock(pos);
		if (blockAbove != null && blockAbove.structure != null && !ignoredEntities.Contains(blockAbove.structure)) {
			structure = blockAbove.structure;
		}
		if (structure != null) {
			// Grid y steps are half a world unit, so y 4 adds 2.0 to each edge height.
			float worldYAdj = pos.y * 0.5f;
			for (var i = 0; i < 4; i++) {
				float structCornerHeight = structure.NavEdgeHeightForWorldDir(i + 4) + worldYAdj;
				if (structCornerHeight > targetCorners[i]) {
					targetCorners[i] = structCornerHeight; // append to all ground	
				}
			}
		}
	}

	/// <summary>
	/// Flattens all four corners to the grid height, so gridY 6 sets every corner to 3.0.
	/// </summary>
	public static void LoadFullSupport(float[] targetCorners, int gridY) {
		float height = gridY * 0.5f;
		for (int i = 0; i < 4; i++) {
			targetCorners[i] = height;
		}
	}
	/// <summary>
	/// Shared scratch buffer that each corner load overwrites; ProposedFoundationDataForPos reads
	/// it straight after filling it, so any other load in between would change the result.
	/// </summary>
	public static readonly float[] reusableCorners = new float[4];


	/// <summary>
	/// Fills reusableCorners for pos in two stages: current ground, then proposed structures. When
	/// no structure at pos is ignored, current ground comes from a per-position cache of height
	/// codes; otherwise it is rebuilt without the ignored structures.
	/// </summary>
	public static void LoadCurrentAndAdditionalPlacementCorners(GridPos pos) {
		float[] currentCorners = reusableCorners;
		bool hasVerticallyIgnoredStructure = false;
		// use actual and test positions so that this is compatible with 
		// looking at other positions in the terrain too
				
		foreach (WorldEntity entity in ignoredEntities) {
			// Only ignored Structures whose block sits exactly at pos count.
			Structure structure = entity as Structure;
			if (structure != null && structure.block.Position.Equals(pos)) {
				hasVerticallyIgnoredStructure = true;
				break; // otherwise all hit by 2x2, which has 4 positions overlapping
			}
		}
		
		if (!hasVerticallyIgnoredStructure) {
			// On a cache miss, the corners come from the current foundation data and their
			// combined code is stored for later calls.
			if (BlockManager.combinedCornerHeightCache.TryGetValue(pos, out int hash)) {
				HeightCorners.LoadFromCodeIntoTarget(hash, currentCorners);
			} else {
				GroundFillData currentFill = BlockManager.Instance.FoundationDataForPos(pos);
				for (int i = 0; i < 4; i++) {
					currentCorners[i] = currentFill.GetGlobalCornerHeight(i);
				}

				hash = HeightCorners.CombinedHeightCode(currentCorners);
				BlockManager.combinedCornerHeightCache[pos] = hash;
			}
		} else {
			// This result is not cached, so the shared cache never holds heights computed with
			// entities ignored.
			LoadPreviousFillWithIgnore(pos, currentCorners);	
		}


		// now overwrite these if there is a proposed structure
		if (additionalPlacementData.Count > 0) {
			// A proposed structure at pos raises corners with its own nav edges at its facing, in
			// the same way existing structures do.
			if (additionalPlacementData.TryGetValue(pos, out AdditionalStructure addAtVoxel)) {
				float worldYAdj = pos.worldY;
				for (var i = 0; i < 4; i++) {
					GroundFillState state = Structure.FillStateForStructure(addAtVoxel.structureType);
					float structCornerHeight = Structure.LocalNavEdgeHeightForWorldDir(i + 4, addAtVoxel.structureType, addAtVoxel.facingDir, state) + worldYAdj;
					if (structCornerHeight > currentCorners[i]) {
						currentCorners[i] = structCornerHeight; // append to all ground	
					}
				}
			} else if (additionalPlacementData.TryGetValue(pos.Down, out AdditionalStructure addInVoxelAbove)) {
				// Otherwise, a proposed structure at pos.Down with Full fill and a pathable top
				// replaces all four corners with the flat height of pos.y, lowering any that were
				// higher.
				if (Structure.FillStateForStructure(addInVoxelAbove.structureType) == GroundFillState.Full && Structure.PathTypeForStructureTop(addInVoxelAbove.structureType) != NavPathType.None) {
					LoadFullSupport(currentCorners, pos.y);
				}
			}
		}
	}
	
	/// <summary>
	/// Fill state is computed from the shared corners relative to pos.y * 0.5, so a pos.y of 4 uses
	/// base height 2.0.
	/// </summary>
	public static GroundFillData ProposedFoundationDataForPos(GridPos pos) {
		LoadCurrentAndAdditionalPlacementCorners(pos);
		return FillCalculator.FillDataForCorners(reusableCorners, pos.y * 0.5f);
	}

	/// <summary>
	/// Gates on terrain first: a position below the minimum terrain height fails as SteepTerrain.
	/// Types that require a terrain base need a terrain nav node with compatible resource terrain.
	/// The placement type then picks the path test; MultiDirectionAutoPath with includedPaths of 0
	/// or less, and any other type, fall through to None.
	/// </summary>
	public static InvalidReason CalcValidityStructure(GridPos testPos, StructureType structureType, int placeDir, int includedPaths) {
		// terrain gates
		int minTerrainCenterY = TerrainManager.MinBlockYForGlobalCoord(testPos.x, testPos.z);
		if (testPos.y < minTerrainCenterY) {
			return InvalidReason.SteepTerrain;
		}
		if (Data.GetStructureDefDefault(structureType).requiresTerrainBase) {
			var navData = NavManager.Instance.GetData(testPos);
			if (navData == null || !navData.IsTerrain()) {
				return InvalidReason.RequiresTerrain;
			}
			// The resource terrain lookup takes the local coordinate from testPos.AsCoord, not the
			// raw global x and z.
			Coord c = testPos.AsCoord;
			var terrain = TerrainManager.DerivedResourceTerrainForLocalCoord(c.x, c.z);
			if (!Structure.IsCompatibleWithTerrain(structureType, terrain)) {
				return InvalidReason.InvalidTerrain;
			}
		}
		var pathType = Structure.PlacementType(structureType);
		InvalidReason result = InvalidReason.None;
		if (pathType == PathPlacementType.FlexibleTile) {
			result = CalcFlexiblePathValidity(structureType, in testPos);
		} else if (pathType == PathPlacementType.SingleDirectionAutoPath) {
			result = CalcGenericPathValiditySingleDirection(structureType, in testPos, placeDir);
		} else if (pathType == PathPlacementType.MultiDirectionBlock) {
			result = InvalidReason.None; // non-paths need nothing
		} else if (pathType == PathPlacementType.MultiDirectionAutoPath && includedPaths > 0) {
			result = CalcGenericPathValidityMultiPath(structureType, in testPos, includedPaths);
		}

		if (result != InvalidReason.None) {
			return result;
		}
		return InvalidReason.None;
	}

	public static InvalidReason SupportStateForBuilding(BuildingType buildingType, GridPos pos, int facingDir) {
		// Water-floating buildings at y 0 or below skip support checks entirely.
		if (Building.CanFloatOnWater(buildingType) && pos.y <= 0) { // this is based on placing at 0, so between, 0 and 255 one would not be able to place
			return InvalidReason.None;
		}
		
		// Every support position must have Full proposed fill; the first one that does not yields
		// UnevenTerrain.
		foreach (GridPos testPos in Building.SupportPositions(buildingType, pos, facingDir)) {
			GroundFillData fillData = ProposedFoundationDataForPos(testPos);
			if (fillData.fillState != GroundFillState.Full) {
				return InvalidReason.UnevenTerrain;
			}
		}
		return InvalidReason.None;
	}

	public static InvalidReason ProposedSupportStateForStructure(StructureType structure, GridPos pos) {
		// Structures marked to ignore the current foundation pass without any fill calculation.
		if (Structure.IgnoreCurrentFoundation(structure)) {
			return InvalidReason.None;
		}
		
		var fillData = ProposedFoundationDataForPos(pos);
		return CalcFoundationStateForStructure(structure, fillData.fillState);
	}
	
	/// <summary>
	/// Returns true as soon as any face direction supplies an anchor, and false when none does.
	/// </summary>
	public static bool AnchorStateForStructure(StructureType structure, GridPos pos, int facingDir) {
		foreach (var offsetDir in GridData.faceDirections) {
			if (HasValidOrProposedAnchorInDirection(structure, pos, facingDir, offsetDir)) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A direction counts only if this structure anchors in it internally and the neighbor anchors
	/// back externally. A built neighbor takes precedence over a proposed one, and built neighbors
	/// in the ignore set are still considered here.
	/// </summary>
	public static bool HasValidOrProposedAnchorInDirection(StructureType type, GridPos buildPos, int facingDir, int offsetDir) {
		// filter out if structure does not have this requirement
		if (!Structure.HasInternalAnchorInGlobalDir(type, offsetDir, facingDir)) {
			return false;
		}

		// start with present, if we find a structure, try for more
		StructureType anchorType = StructureType.None;
		int anchorDir = -1;
		GridPos anchorPos = buildPos.Offset(offsetDir);
		Block b = bm.GetBlock(anchorPos);
		if (b != null && b.structure != null) {
			anchorType = b.structure.type;
			anchorDir = b.structure.facingDir;
		} else if (additionalPlacementData.TryGetValue(anchorPos, out AdditionalStructure additional)) {
			anchorType = additional.structureType;
			anchorDir = additional.facingDir;
		}

		if (anchorType == StructureType.None) {
			return false;
		}

		// works with our immediate structure anchor that we want
		int offsetDirInverse = GridData.Inverse(offsetDir);
		// The neighbor must offer an external anchor facing back toward us, using its own facing
		// direction.
		if (!Structure.HasExternalAnchorInGlobalDir(anchorType, offsetDirInverse, anchorDir)) {
			return false;
		}

		// filter out based on limited height requirements that still exist in other ways
		if (offsetDir == 9) {
			// For offset direction 9 only, a structure that requires a foundation rejects a
			// neighbor whose top has no path type.
			if (Structure.RequiresFoundation(type) && Structure.PathTypeForStructureTop(anchorType) == NavPathType.None) {
				return false;
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// Out-of-bounds positions count as occupied. Recursive nav occupancy is tested without
	/// consulting the ignore set; only block entities are filtered through it.
	/// </summary>
	public static bool IsUnoccupied(GridPos testPos) {
		if (!bm.InBounds(testPos.x, testPos.z)) {
			return false;
		}
		NavData navData = NavManager.Instance.GetData(testPos);
		if (navData != null) {
			if (navData.IsOccupiedRecursive()) {
				return false;
			}
		}

		if (HasAnyGameEntityExceptIgnored(bm.GetBlock(testPos))) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// Checks every entity slot of the block in turn, skipping ignored ones; an item source blocks
	/// only when its item cannot be automatically replaced.
	/// </summary>
	private static bool HasAnyGameEntityExceptIgnored(Block b) {
		if (b == null) {
			return false;
		}
		if (b.structure != null && !ignoredEntities.Contains(b.structure)) {
			return true;
		}
		if (b.building != null && !ignoredEntities.Contains(b.building)) {
			return true;
		}
		if (b.obstructingBuilding != null && !ignoredEntities.Contains(b.obstructingBuilding)) {
			return true;
		}
		if (b.itemSource != null && !ignoredEntities.Contains(b.itemSource)
		    && !Item.CanBeAutomaticallyReplaced(b.itemSource.item)) {
			return true;
		}
		if (b.pathStructure != null && !ignoredEntities.Contains(b.pathStructure)) {
			return true;
		}
		return b.overlayStructure != null && !ignoredEntities.Contains(b.overlayStructure);
	}
	
	public static int GetNumIgnored() {
		return ignoredEntities.Count;
	}
	
	/// <summary>
	/// A structure that is planned but not built. LoadPlacementData uses its position as the
	/// dictionary key.
	/// </summary>
	public struct AdditionalStructure {
		public StructureType structureType;
		public GridPos position;
		public int facingDir;
		
		public AdditionalStructure(StructureType structureType, GridPos position, int facingDir) {
			this.structureType = structureType;
			this.position = position;
			this.facingDir = facingDir;
		}
	}
}
