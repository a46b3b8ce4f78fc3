using System.Collections.Generic;

/// <summary>
/// Removes natural resources (trees, rocks, crops, fish) on a square around the cursor. Each
/// resource removed costs one unit of the tool's cost.
/// </summary>
public class RemoveResourceTool
{
	private readonly List<ItemSource> loadedSources;

	private readonly HashSet<GridPos> highlightedPositions;

	public readonly ItemList currentCost;

	private static BlockManager bm => BlockManager.Instance;

	public RemoveResourceTool()
	{
		loadedSources = new List<ItemSource>();
		highlightedPositions = new HashSet<GridPos>(new GridPosEqualityComparer());
		currentCost = new ItemList();
	}

	public void Reset()
	{
		loadedSources.Clear();
		highlightedPositions.Clear();
		currentCost.Clear();
	}

	/// <summary>
	/// Collects the resources above ground in each purchased column of the square; underground
	/// deposits and overlay blocks are left out.
	/// </summary>
	public void LoadState(GridPos actionPos, int radius)
	{
		loadedSources.Clear();
		highlightedPositions.Clear();
		foreach (Coord coord in TerrainManager.PurchasedCoordsInSquare(actionPos, radius))
		{
			BlockColumn column = bm.GetBlockColumn(coord.x, coord.z);
			if (column == null)
			{
				continue;
			}
			foreach (var (y, block) in column.blocks)
			{
				if (y < 1000 && block.itemSource != null && !(block.itemSource is ItemSourceUnderground))
				{
					loadedSources.Add(block.itemSource);
					highlightedPositions.Add(block.Position);
				}
			}
		}
	}

	/// <summary>
	/// Creative mode leaves the cost empty.
	/// </summary>
	public void CalcCurrentCost()
	{
		RemoveBlockTool.CalcToolCost(currentCost, CursorTool.RemoveResource, loadedSources.Count);
	}

	public bool IsHighlightedPosition(GridPos p)
	{
		return highlightedPositions.Contains(p);
	}

	public InvalidReason TargetActionResult(CursorTarget target)
	{
		if (!target.isAssigned)
		{
			return InvalidReason.Ignore;
		}
		if (loadedSources.Count == 0)
		{
			return InvalidReason.CanNotTargetResource;
		}
		return InvalidReason.None;
	}

	public InvalidReason TileActionResult(GridPos testPos)
	{
		return highlightedPositions.Contains(testPos) ? InvalidReason.None : InvalidReason.Ignore;
	}

	/// <summary>
	/// Charges for the resources found, then removes them. Nothing is removed when the player
	/// cannot pay.
	/// </summary>
	public void Perform(GridPos actionPos, int radius)
	{
		LoadState(actionPos, radius);
		if (loadedSources.Count == 0)
		{
			return;
		}
		CalcCurrentCost();
		if (!RemoveBlockTool.TryPay(currentCost))
		{
			return;
		}
		foreach (ItemSource source in loadedSources)
		{
			GridPos p = source.block.Position;
			source.RemoveFromGame(true);
			bm.TryQueueMetadata(p);
		}
		SoundManager.PlayInterfaceSoundEffect(SoundEffectType.DestroyBlock);
		Reset();
	}
}
