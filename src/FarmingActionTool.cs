/*
 * Validates, prices and applies a farming action over a square of grid columns. LoadState stores
 * the action and the candidate positions in fields that CalcCurrentCost,
 * FlagPositionsAsActivePreview and PerformAction then read, so it must run first. FarmingResult is
 * the rule check: it picks its checks by the action's category and returns the first failing
 * reason. PerformAction loads, prices and charges, then applies the action at each position that
 * still passes, and processes the block metadata queue once at the end.
 */
using System.Collections.Generic;

public class FarmingActionTool
{
	/// <summary>
	/// Candidate positions from the last LoadState; being a set, each position is held only once.
	/// </summary>
	private readonly HashSet<GridPos> loadedPositions;

	public readonly ItemList currentCost;

	private FarmingAction currentAction;

	private static BlockManager bm => BlockManager.Instance;

	public FarmingActionTool()
	{
		currentCost = new ItemList();
		loadedPositions = new HashSet<GridPos>();
	}

	/// <summary>
	/// Radius 0 keeps actionPos unchanged and skips the purchase check. Otherwise radius r scans
	/// (2r+1)^2 columns; for example, radius 1 at x 5, z 7 covers x 4 to 6 and z 6 to 8.
	/// </summary>
	public void LoadState(FarmingAction action, GridPos actionPos, int actionRadius)
	{
		currentAction = action;
		loadedPositions.Clear();
		if (actionRadius == 0)
		{
			loadedPositions.Add(actionPos);
			return;
		}
		for (int i = -actionRadius; i <= actionRadius; i++)
		{
			for (int j = -actionRadius; j <= actionRadius; j++)
			{
				Coord testCoord = new Coord(actionPos.x + i, actionPos.z + j);
				if (!TerrainManager.HasPurchased(testCoord.x, testCoord.z))
				{
					continue;
				}
				int gridY;
				// An action y of 1000 or more is kept for every column; below that, each column
				// uses its terrain's minimum block y, clamped to 0.
				if (actionPos.y >= 1000)
				{
					gridY = actionPos.y;
				}
				else
				{
					gridY = TerrainManager.MinBlockYForGlobalCoord(testCoord.x, testCoord.z);
					if (gridY < 0)
					{
						gridY = 0;
					}
				}
				loadedPositions.Add(new GridPos(testCoord.x, gridY, testCoord.z));
			}
		}
	}

	public void CalcCurrentCost()
	{
		currentCost.Clear();
		// In creative mode the cost stays empty.
		if (GameManager.Instance.creativeMode)
		{
			return;
		}
		ItemList cachedFarmingCost = Crafting.GetCachedFarmingCost(currentAction);
		// The cached per-action cost is added once per valid position, so nine valid positions
		// cost nine times the cached list.
		foreach (GridPos loadedPosition in loadedPositions)
		{
			if (IsValidActionTarget(loadedPosition))
			{
				currentCost.AddList(cachedFarmingCost);
			}
		}
	}

	public bool IsValidActionTarget(GridPos p)
	{
		return FarmingResult(currentAction, p) == InvalidReason.None;
	}

	public static InvalidReason FarmingResult(FarmingAction farmingAction, GridPos testPos)
	{
		if (!TerrainManager.HasPurchased(testPos.x, testPos.z))
		{
			return InvalidReason.TerrainNotPurchasedYet;
		}
		Block block = BlockManager.Instance.GetBlock(testPos);
		switch (GetFarmingCategory(farmingAction))
		{
		case FarmingCategory.Maintenance:
			// Water and fertilizer need a farm tile that does not already have that state. The
			// pickaxe needs an underground item source with a pickaxe slot whose state is not yet
			// set.
			if (farmingAction == FarmingAction.ApplyWater || farmingAction == FarmingAction.ApplyFertilizer)
			{
				if (block == null || block.structure == null || block.structure.type != StructureType.FarmTile)
				{
					return InvalidReason.RequiresFarmTile;
				}
				FarmTile farmTile = (FarmTile)block.structure;
				if (farmingAction == FarmingAction.ApplyWater && farmTile.waterState)
				{
					return InvalidReason.AlreadyFull;
				}
				if (farmingAction == FarmingAction.ApplyFertilizer && farmTile.fertilizerState)
				{
					return InvalidReason.AlreadyFull;
				}
			}
			else if (farmingAction == FarmingAction.ApplyPickaxe)
			{
				if (block == null || !(block.itemSource is ItemSourceUnderground itemSourceUnderground) || itemSourceUnderground.pickaxeSlot == null)
				{
					return InvalidReason.InvalidTriggerTarget;
				}
				if (itemSourceUnderground.pickaxeState)
				{
					return InvalidReason.AlreadyFull;
				}
			}
			break;
		case FarmingCategory.Fishing:
		{
			// Fishing needs navigation data at the spot that accepts fish and no existing item
			// source there.
			NavData data = NavManager.Instance.GetData(testPos);
			if (data == null)
			{
				return InvalidReason.InvalidPath;
			}
			if (!data.IsCompatibleWithFish())
			{
				return InvalidReason.RequiresSeaLevel;
			}
			if (block?.itemSource != null)
			{
				return InvalidReason.Occupied;
			}
			break;
		}
		default:
		{
			// Every other category, None included, is checked as planting: the planted item maps
			// to a related structure, and that structure decides the terrain and occupancy rules.
			if (BlockManager.IsUnderwater(testPos))
			{
				return InvalidReason.TargetBlockedByWater;
			}
			ItemType itemType = Item.PlantedItemFromFarmingAction(farmingAction);
			StructureType structureType = Item.RelatedPlantStructure(itemType);
			// At y 1300, an item matching the mine output filter needs no related structure and
			// falls through to the plain terrain check.
			if (testPos.y == 1300 && Item.MatchesFilterCache(itemType, ItemType.FilterMineOutput))
			{
				structureType = StructureType.None;
			}
			switch (structureType)
			{
			// Farm tiles and tree planters must sit at the column's terrain surface y, must not
			// share the block with another structure type, and must suit the terrain.
			case StructureType.FarmTile:
			{
				int terrainY = TerrainManager.MinBlockYForGlobalCoord(testPos.x, testPos.z);
				if (testPos.y != terrainY)
				{
					return InvalidReason.RequiresTerrain;
				}
				if (block != null && block.structure != null && block.structure.type != structureType)
				{
					return InvalidReason.Occupied;
				}
				if (!Item.IsTerrainCompatibile(TerrainManager.DerivedResourceTerrainForLocalCoord(testPos.x, testPos.z), itemType))
				{
					return InvalidReason.InvalidTerrain;
				}
				break;
			}
			case StructureType.TreePlanter:
			{
				int terrainY = TerrainManager.MinBlockYForGlobalCoord(testPos.x, testPos.z);
				if (testPos.y != terrainY)
				{
					return InvalidReason.RequiresTerrain;
				}
				if (block != null && block.structure != null && block.structure.type != structureType)
				{
					return InvalidReason.Occupied;
				}
				if (!Item.IsTerrainCompatibile(TerrainManager.DerivedResourceTerrainForLocalCoord(testPos.x, testPos.z), itemType))
				{
					return InvalidReason.InvalidTerrain;
				}
				break;
			}
			// Omni planter items need that structure to be present already.
			case StructureType.OmniPlanter:
				if (block == null || block.structure == null || block.structure.type != structureType)
				{
					return InvalidReason.RequiresOmniPlanter;
				}
				break;
			default:
				if (!Item.IsTerrainCompatibile(TerrainManager.DerivedResourceTerrainForLocalCoord(testPos.x, testPos.z), itemType))
				{
					return InvalidReason.InvalidTerrain;
				}
				break;
			}
			// At y 1300 only an existing item source blocks the spot; elsewhere, any entity on the
			// block other than the related structure blocks it.
			if (testPos.y == 1300)
			{
				if (block?.itemSource != null)
				{
					return InvalidReason.Occupied;
				}
			}
			else if (block != null && block.HasAnyGameEntityExcept(structureType))
			{
				return InvalidReason.Occupied;
			}
			break;
		}
		}
		// Every category that passes its own checks ends with this navigation occupancy check.
		NavData navData = NavManager.Instance.GetData(testPos);
		if (navData != null && navData.IsOccupiedRecursive())
		{
			return InvalidReason.Occupied;
		}
		return InvalidReason.None;
	}

	/// <summary>
	/// Covers the same three actions that GetFarmingCategory maps to Maintenance.
	/// </summary>
	public static bool IsMaintenanceAction(FarmingAction testActionType)
	{
		if (testActionType == FarmingAction.ApplyWater || testActionType == FarmingAction.ApplyFertilizer || testActionType == FarmingAction.ApplyPickaxe)
		{
			return true;
		}
		return false;
	}

	public static FarmingCategory GetFarmingCategory(FarmingAction testActionType)
	{
		switch (testActionType)
		{
		case FarmingAction.ApplyWater:
		case FarmingAction.ApplyFertilizer:
		case FarmingAction.ApplyPickaxe:
			return FarmingCategory.Maintenance;
		case FarmingAction.PlaceGrain:
		case FarmingAction.PlaceHerb:
		case FarmingAction.PlaceSugar:
		case FarmingAction.PlaceBerries:
		case FarmingAction.PlaceCarrot:
		case FarmingAction.PlacePotato:
		case FarmingAction.PlaceTomato:
		case FarmingAction.PlaceCotton:
		case FarmingAction.PlaceCactusFruit:
		case FarmingAction.PlaceDragonFruit:
			return FarmingCategory.Crops;
		case FarmingAction.PlaceFish:
			return FarmingCategory.Fishing;
		case FarmingAction.PlaceApple:
		case FarmingAction.PlacePear:
		case FarmingAction.PlaceWood:
			return FarmingCategory.Trees;
		case FarmingAction.ProspectStone:
		case FarmingAction.ProspectCoal:
		case FarmingAction.ProspectIronOre:
		case FarmingAction.ProspectGoldOre:
		case FarmingAction.ProspectMana:
		case FarmingAction.ProspectGemRed:
		case FarmingAction.ProspectGemYellow:
		case FarmingAction.ProspectGemAqua:
		case FarmingAction.ProspectGemPurple:
			return FarmingCategory.Prospecting;
		case FarmingAction.PlaceStone:
		case FarmingAction.PlaceCoal:
		case FarmingAction.PlaceIronOre:
		case FarmingAction.PlaceGoldOre:
		case FarmingAction.PlaceMana:
		case FarmingAction.PlaceGemRed:
		case FarmingAction.PlaceGemYellow:
		case FarmingAction.PlaceGemAqua:
		case FarmingAction.PlaceGemPurple:
			return FarmingCategory.OrePlanting;
		default:
			return FarmingCategory.None;
		}
	}

	public void PerformAction(FarmingAction action, GridPos actionPos, int actionRadius)
	{
		LoadState(action, actionPos, actionRadius);
		CalcCurrentCost();
		// The afford check also runs in creative mode, where the cost list is empty and nothing is
		// subtracted.
		if (!GameManager.CanPlayerAfford(currentCost))
		{
			Menu.ShowTimedMessage(InvalidReason.CanNotAfford);
			return;
		}
		if (!GameManager.Instance.creativeMode)
		{
			GameManager.Instance.SubtractFromShared(currentCost);
		}
		// After payment, each position is rechecked with the same rule CalcCurrentCost used for
		// pricing.
		foreach (GridPos loadedPosition in loadedPositions)
		{
			if (!IsValidActionTarget(loadedPosition))
			{
				continue;
			}
			// Maintenance acts on the existing block. Other actions create an ungrown item source
			// and queue metadata for the spot and for linkable buildings.
			if (GetFarmingCategory(currentAction) == FarmingCategory.Maintenance)
			{
				Block block = bm.GetBlock(loadedPosition);
				if (block != null)
				{
					BlockManager.TryApplyFarmingAction(block, currentAction);
				}
				continue;
			}
			ItemType itemType = Item.PlantedItemFromFarmingAction(currentAction);
			bm.CreateUngrownItemSource(itemType, loadedPosition);
			bm.TryQueueMetadata(loadedPosition);
			BuildingManager.Instance.AddLinkableBuildingsToMetadataQueue(itemType, loadedPosition);
		}
		// Queued metadata is processed once, after all positions, rather than once per position.
		bm.ProcessMetadataQueue();
	}

	/// <summary>
	/// Registers each loaded position as an active preview, so LoadState must have run first.
	/// </summary>
	public void FlagPositionsAsActivePreview()
	{
		foreach (GridPos loadedPosition in loadedPositions)
		{
			NavManager.AddActivePreview(loadedPosition);
		}
	}
}
