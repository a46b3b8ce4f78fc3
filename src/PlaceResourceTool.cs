using System.Collections.Generic;

/// <summary>
/// Places fully grown natural resources on a square around the cursor: collects the cells,
/// charges for the valid ones, then spawns the resource on each valid cell.
/// </summary>
public class PlaceResourceTool
{
	public readonly HashSet<GridPos> tempGridPosSet;

	public readonly ItemList currentCost;

	private ItemType loadedItemType;

	private static BlockManager bm => BlockManager.Instance;

	public PlaceResourceTool()
	{
		tempGridPosSet = new HashSet<GridPos>(new GridPosEqualityComparer());
		currentCost = new ItemList();
	}

	/// <summary>
	/// Radius 0 uses actionPos exactly; otherwise every purchased column of the square at its
	/// ground height.
	/// </summary>
	public void LoadState(ItemType itemType, GridPos actionPos, int radius)
	{
		loadedItemType = itemType;
		tempGridPosSet.Clear();
		if (radius == 0)
		{
			tempGridPosSet.Add(actionPos);
			return;
		}
		foreach (Coord coord in TerrainManager.PurchasedCoordsInSquare(actionPos, radius))
		{
			int x = coord.x;
			int z = coord.z;
			int y = actionPos.y >= 1000 ? actionPos.y : TerrainManager.MinBlockYForGlobalCoord(x, z);
			tempGridPosSet.Add(new GridPos(x, y, z));
		}
	}

	/// <summary>
	/// Each valid cell costs what planting the resource by hand costs; creative mode is free.
	/// </summary>
	public void CalcCurrentCost()
	{
		currentCost.Clear();
		if (GameManager.Instance.creativeMode)
		{
			return;
		}
		FarmingAction action = Item.FarmingActionForItemType(loadedItemType);
		if (action == FarmingAction.None)
		{
			return;
		}
		ItemList unitCost = Crafting.GetCachedFarmingCost(action);
		foreach (GridPos p in tempGridPosSet)
		{
			if (IsValidActionTarget(p))
			{
				currentCost.AddList(unitCost);
			}
		}
	}

	public bool IsValidActionTarget(GridPos p)
	{
		return PlaceResourceResult(loadedItemType, p) == InvalidReason.None;
	}

	/// <summary>
	/// Resources that can be planted follow the planting rules; others need purchased, dry ground
	/// of a fitting terrain with nothing on it.
	/// </summary>
	public static InvalidReason PlaceResourceResult(ItemType itemType, GridPos testPos)
	{
		FarmingAction action = Item.FarmingActionForItemType(itemType);
		if (action != FarmingAction.None && !FarmingActionTool.IsMaintenanceAction(action))
		{
			return FarmingActionTool.FarmingResult(action, testPos);
		}
		if (!TerrainManager.HasPurchased(testPos.x, testPos.z))
		{
			return InvalidReason.TerrainNotPurchasedYet;
		}
		if (BlockManager.IsUnderwater(testPos))
		{
			return InvalidReason.TargetBlockedByWater;
		}
		if (!Item.IsTerrainCompatibile(TerrainManager.DerivedResourceTerrainForLocalCoord(testPos.x, testPos.z), itemType))
		{
			return InvalidReason.InvalidTerrain;
		}
		Block block = bm.GetBlock(testPos);
		if (block != null && (block.itemSource != null || block.HasAnyGameEntityExcept(StructureType.None)))
		{
			return InvalidReason.Occupied;
		}
		NavData data = NavManager.Instance.GetData(testPos);
		if (data != null && data.IsOccupiedRecursive())
		{
			return InvalidReason.Occupied;
		}
		return InvalidReason.None;
	}

	/// <summary>
	/// The caller charges the cost; this spawns the resource on each cell still valid.
	/// </summary>
	public void PerformAction(ItemType itemType, GridPos actionPos, int radius)
	{
		LoadState(itemType, actionPos, radius);
		List<GridPos> validPositions = new List<GridPos>();
		foreach (GridPos p in tempGridPosSet)
		{
			if (IsValidActionTarget(p))
			{
				validPositions.Add(p);
			}
		}
		foreach (GridPos p in validPositions)
		{
			bm.CreateFullyGrownItemSource(itemType, p);
			bm.TryQueueMetadata(p);
			BuildingManager.Instance.AddLinkableBuildingsToMetadataQueue(itemType, p);
		}
		bm.ProcessMetadataQueue();
	}

	public void FlagPositionsAsActivePreview()
	{
		foreach (GridPos p in tempGridPosSet)
		{
			NavManager.AddActivePreview(p);
		}
	}
}
