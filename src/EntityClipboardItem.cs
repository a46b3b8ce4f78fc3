/*
 * Captures one copied entity as a data snapshot plus its grid offset from the copy anchor, then
 * works out where and how that copy would be placed. The constructor takes the snapshot and the
 * offset, and RotateData turns them. CalcActualPositionAndRotation turns the offset into a grid
 * position, which CalcValidityForDerivedData checks and CalcPreviewMaterial turns into a material.
 * FinalizeActualPlacement converts the position into a world position and rotation. Agent data is
 * placed through its attach data rather than the plain offset.
 */
using System.Collections.Generic;
using UnityEngine;

public class EntityClipboardItem
{
	public readonly WorldEntity copiedEntity;

	/// <summary>
	/// Snapshot from GetEntityData; it is null for entities that are not structures, buildings or
	/// conveyors, and then only the global validity check applies and no preview material is set.
	/// </summary>
	public readonly PropertyList copiedData;

	public readonly AttachData attachData;

	public InvalidReason invalidReason;

	public StructureLayerResult calculatedStructureLayerResult;

	public GridPos offsetFromActionPos;

	public GridPos actualPlacementPos;

	/// <summary>
	/// Y of an overlay block at copy time, otherwise 0; a positive value pins the pasted y to this
	/// layer instead of offsetting it.
	/// </summary>
	private readonly int fixedOverlayLayer;

	public Vector3 overridePlacementPosition;

	public Quaternion overridePlacementRotation;

	public PreviewMaterialType previewMaterialType;

	public EntityClipboardItem(WorldEntity entityToCopy, GridPos anchor, int flags)
	{
		copiedEntity = entityToCopy;
		copiedData = GetEntityData(entityToCopy, flags);
		attachData = new AttachData();
		// Buildings, structures and item sources take their offset from their block; for example,
		// a block at (10,2,4) with anchor (8,0,4) gives offset (2,2,0).
		Block block = null;
		Building building = entityToCopy as Building;
		if (building != null)
		{
			block = building.block;
		}
		else
		{
			Structure structure = entityToCopy as Structure;
			if (structure != null)
			{
				block = structure.block;
			}
			else
			{
				ItemSource itemSource = entityToCopy as ItemSource;
				if (itemSource != null)
				{
					block = itemSource.block;
				}
			}
		}
		if (block != null)
		{
			offsetFromActionPos = block.Position.Minus(anchor);
			if (block.isOverlay)
			{
				fixedOverlayLayer = block.Position.y;
			}
			else
			{
				fixedOverlayLayer = 0;
			}
		}
		else if (copiedEntity is ItemConveyor itemConveyor)
		{
			// Conveyors have no block here, so their offset comes from the occupied node when
			// there is one and stays at its default otherwise.
			if (itemConveyor.occupiedNode != null)
			{
				offsetFromActionPos = itemConveyor.occupiedNode.position.Minus(anchor);
			}
			attachData.LoadFromConveyor(itemConveyor);
		}
	}

	public void RotateData(bool reverse)
	{
		// The offset is rotated one step about the anchor, backward when reverse is set. Agent
		// data then copies its rotated move direction into the attach data so the two stay in
		// step.
		offsetFromActionPos = offsetFromActionPos.Rotated(reverse ? (-1) : 1);
		copiedData?.RotateData(reverse);
		if (attachData != null && copiedData is AgentData agentData)
		{
			attachData.moveDir = agentData.moveDir;
		}
	}

	public void CalcValidityForDerivedData()
	{
		calculatedStructureLayerResult = StructureLayerResult.DefaultValid;
		invalidReason = BlockValidator.CalcValidityGlobal(actualPlacementPos);
		// A failed global check marks the structure layer result as Ignore and skips the
		// type-specific checks.
		if (invalidReason != 0)
		{
			calculatedStructureLayerResult = StructureLayerResult.Ignore;
		}
		else if (copiedData != null)
		{
			if (copiedData is BuildingData buildingData)
			{
				invalidReason = BlockValidator.CalcValidityBuilding(buildingData.type, actualPlacementPos, buildingData.facingDir);
			}
			else if (copiedData is AgentData)
			{
				invalidReason = BlockValidator.CalcValidityWorker(attachData);
			}
			else if (copiedData is StructureData structureData)
			{
				Block mainBlock = BlockManager.Instance.GetBlock(actualPlacementPos);
				if (mainBlock != null)
				{
					calculatedStructureLayerResult = mainBlock.LayerResultForPotentialStructure(structureData.structureType);
				}
				// With paste appending allowed, only a Block layer result rejects the structure;
				// without it, any layer result other than the enum's zero value counts as
				// occupied.
				if (GameManager.allowPasteAppending)
				{
					if (calculatedStructureLayerResult == StructureLayerResult.Block)
					{
						invalidReason = InvalidReason.Occupied;
						return;
					}
				}
				else if (calculatedStructureLayerResult != 0)
				{
					invalidReason = InvalidReason.Occupied;
					return;
				}
				InvalidReason occupiedNodeResult = BlockValidator.BuildOnOccupiedNodeResult(structureData.structureType, actualPlacementPos);
				if (occupiedNodeResult != 0)
				{
					this.invalidReason = occupiedNodeResult;
					return;
				}
				// The copied includedPaths integer feeds the final structure check.
				int intProperty = structureData.GetInt("includedPaths");
				this.invalidReason = BlockValidator.CalcValidityStructure(actualPlacementPos, structureData.structureType, structureData.facingDir, intProperty);
			}
		}
	}

	public void CalcPreviewMaterial()
	{
		if (copiedData is AgentData)
		{
			previewMaterialType = ((!IsValidPlacement()) ? PreviewMaterialType.Invalid : PreviewMaterialType.Valid);
		}
		else if (copiedData is BuildingData buildingData)
		{
			bool waterConnected = false;
			// Water adjacency is only looked up for types that can connect to water; a valid
			// placement next to water shows Watered instead of Valid.
			if (Building.CanConnectToWater(buildingData.type))
			{
				waterConnected = BlockManager.Instance.IsWaterAdjacent(actualPlacementPos, buildingData.type, buildingData.facingDir);
			}
			if (IsValidPlacement())
			{
				previewMaterialType = ((!waterConnected) ? PreviewMaterialType.Valid : PreviewMaterialType.Watered);
			}
			else
			{
				previewMaterialType = PreviewMaterialType.Invalid;
			}
		}
		else if (copiedData is StructureData structureData)
		{
			bool waterConnected2 = false;
			if (Structure.CanConnectToWater(structureData.structureType))
			{
				waterConnected2 = BlockManager.Instance.IsWaterAdjacent(actualPlacementPos);
			}
			if (IsValidPlacement())
			{
				previewMaterialType = ((!waterConnected2) ? PreviewMaterialType.Valid : PreviewMaterialType.Watered);
			}
			else
			{
				previewMaterialType = PreviewMaterialType.Invalid;
			}
		}
	}

	public bool IsValidPlacement()
	{
		// Ignore counts as a valid placement, the same as the zero reason.
		if (invalidReason != 0)
		{
			return invalidReason == InvalidReason.Ignore;
		}
		return true;
	}

	private static PropertyList GetEntityData(WorldEntity e, int flags)
	{
		// Multi-path structures keep their extra paths under the pd key; water and fertilizer
		// state are removed from the copy.
		if (e is Structure structure)
		{
			StructureData structureData = new StructureData();
			structure.GetData(structureData);
			MultiPath multiPath = structure as MultiPath;
			if (multiPath != null)
			{
				structureData.SetPathSummary("pd", multiPath.additionalPathDef);
			}
			structureData.RemoveProperty("hasWater");
			structureData.RemoveProperty("hasFertilizer");
			return structureData;
		}
		if (e is Building building)
		{
			BuildingData data = building.GetData();
			// Unless shifted flag 2 is set, the copy drops its inventory contents, status,
			// counter, build progress, scheduled items, upgrades and per-resource progress keys.
			if (!GameUtility.IsShiftedFlagSet(flags, 2))
			{
				if (data.inventory != null)
				{
					List<ItemSlot> inventory = data.inventory;
					foreach (ItemSlot itemSlot in inventory)
					{
						itemSlot.SetAsEmpty();
					}
				}
				data.RemoveProperty("StatusManaPower");
				data.RemoveProperty("StatusFirePower");
				data.RemoveProperty("StatusWaterPower");
				data.RemoveProperty("StatusEarthPower");
				data.RemoveProperty("StatusAirPower");
				data.RemoveProperty("StatusSteam");
				data.RemoveProperty("StatusFire");
				data.RemoveProperty("StatusWater");
				data.RemoveProperty("StatusEarth");
				data.RemoveProperty("StatusAir");
				data.RemoveProperty("counter");
				data.RemoveProperty("buildProgress");
				data.RemoveProperty("built");
				data.RemoveProperty("scheduledItems");
				data.upgradeList?.Clear();
				if (null != building.itemConsumer)
				{
					foreach (KeyValuePair<ItemType, ProgressValueHappiness> resourceValue in building.itemConsumer.resourceValues)
					{
						// Per-resource keys are p_ followed by the item type's integer value, so a
						// value of 12 gives p_12.
						data.RemoveProperty("p_" + (int)resourceValue.Key);
					}
				}
			}
			return data;
		}
		if (e is ItemConveyor itemConveyor)
		{
			return itemConveyor.GetData();
		}
		return null;
	}

	public void CalcActualPositionAndRotation(GridPos origin)
	{
		// An agent attaches to a highlighted train attach point when its type allows it and such a
		// point is highlighted; otherwise it is placed from the world at the offset position.
		if (copiedData is AgentData agentData)
		{
			attachData.ClearTemp();
			attachData.moveDir = agentData.moveDir;
			CustomCursor instance = CustomCursor.Instance;
			GridPos gridPos = origin.Offset(offsetFromActionPos);
			if (ItemConveyor.CanBeAttachedAsChildMover(attachData.agentType) && instance.TryGetHighlightedTrainAttachPoint(out var itemConveyor))
			{
				AttachTool.DerivePlacementDataFromParent(itemConveyor, attachData);
			}
			else
			{
				AttachTool.DerivePlacementDataFromWorld(attachData, gridPos);
			}
			// A resolved node gives the actual position; without one, the raw offset position is
			// used.
			if (attachData.occupiedNode != null)
			{
				actualPlacementPos = attachData.occupiedNode.position;
				attachData.occupiedGridPos = attachData.occupiedNode.position;
			}
			else
			{
				actualPlacementPos = gridPos;
				attachData.occupiedGridPos = gridPos;
			}
		}
		else if (fixedOverlayLayer > 0)
		{
			// Overlay items move in x and z only; for example, layer 3 with origin (5,0,5) and
			// offset (1,0,-2) gives (6,3,3).
			actualPlacementPos = new GridPos(origin.x + offsetFromActionPos.x, fixedOverlayLayer, origin.z + offsetFromActionPos.z);
		}
		else
		{
			actualPlacementPos = origin.Offset(offsetFromActionPos);
		}
	}

	public void FinalizeActualPlacement()
	{
		// Agents take their preview transform from the attach data; buildings and structures use
		// the grid position's world vector and the rotation for their facing direction.
		if (copiedData is AgentData)
		{
			AttachTool.LoadPreviewPosition(attachData, out overridePlacementPosition, out overridePlacementRotation);
		}
		else if (copiedData is BuildingData buildingData)
		{
			overridePlacementPosition = actualPlacementPos.WorldVector;
			overridePlacementRotation = GridData.RotationForDir(buildingData.facingDir);
		}
		else if (copiedData is StructureData structureData)
		{
			overridePlacementPosition = actualPlacementPos.WorldVector;
			overridePlacementRotation = GridData.RotationForDir(structureData.facingDir);
		}
	}
}
