using System.Collections.Generic;

/// <summary>
/// Removes the structures on a square of blocks at the cursor's height, with a refund as if each
/// was deleted by hand. The filter variant removes only structures compatible with the one under
/// the cursor at the press.
/// </summary>
public class RemoveBlockTool
{
	private readonly List<WorldEntity> loadedEntities;

	private readonly HashSet<GridPos> loadedPositions;

	public readonly ItemList currentCost;

	/// <summary>
	/// The structure type picked at the press for RemoveBlockFilter; None removes anything.
	/// </summary>
	private StructureType filterType;

	private CursorTool loadedTool;

	private bool loadedAllowExceptions;

	private static CustomCursor c => CustomCursor.Instance;

	private static BlockManager bm => BlockManager.Instance;

	public RemoveBlockTool()
	{
		loadedEntities = new List<WorldEntity>();
		loadedPositions = new HashSet<GridPos>(new GridPosEqualityComparer());
		currentCost = new ItemList();
	}

	public void Reset()
	{
		loadedEntities.Clear();
		loadedPositions.Clear();
		currentCost.Clear();
		filterType = StructureType.None;
	}

	/// <summary>
	/// A press with the filter tool takes the structure under the cursor as the filter.
	/// </summary>
	public void OnActionDown()
	{
		CursorTarget t = c.highlightedTarget;
		Structure s = t.overlayStructure ?? t.structure ?? t.pathStructure;
		filterType = s != null ? s.type : StructureType.None;
	}

	/// <summary>
	/// allowExceptions (a single press, not a hold) also takes the building under the cursor.
	/// </summary>
	public void LoadState(GridPos actionPos, int radius, CursorTool tool, bool allowExceptions)
	{
		loadedTool = tool;
		loadedAllowExceptions = allowExceptions;
		loadedEntities.Clear();
		loadedPositions.Clear();
		for (int i = -radius; i <= radius; i++)
		{
			for (int j = -radius; j <= radius; j++)
			{
				GridPos p = new GridPos(actionPos.x + i, actionPos.y, actionPos.z + j);
				Block block = bm.GetBlock(p);
				if (block == null)
				{
					continue;
				}
				TryLoadStructure(block.overlayStructure, p);
				TryLoadStructure(block.structure, p);
				TryLoadStructure(block.pathStructure, p);
			}
		}
		if (allowExceptions && c.highlightedTarget.building != null && c.highlightedTarget.building.IsDeletable())
		{
			if (!loadedEntities.Contains(c.highlightedTarget.building))
			{
				loadedEntities.Add(c.highlightedTarget.building);
			}
		}
	}

	private void TryLoadStructure(Structure s, GridPos p)
	{
		if (s == null || s.isBeingRemoved || !s.IsDeletable() || loadedEntities.Contains(s))
		{
			return;
		}
		if (loadedTool == CursorTool.RemoveBlockFilter && !Structure.IsBlockRemoveFilterCompatible(filterType, s.type))
		{
			return;
		}
		loadedEntities.Add(s);
		loadedPositions.Add(p);
	}

	/// <summary>
	/// One unit of the tool's cost per entity removed; creative mode is free.
	/// </summary>
	public void CalcCurrentCost()
	{
		CalcToolCost(currentCost, loadedTool, loadedEntities.Count);
	}

	/// <summary>
	/// One unit of the tool's cost per item taken; creative mode leaves the cost empty.
	/// </summary>
	public static void CalcToolCost(ItemList cost, CursorTool tool, int count)
	{
		cost.Clear();
		if (GameManager.Instance.creativeMode)
		{
			return;
		}
		ItemList unitCost = Crafting.GetCachedCursorToolCost(tool);
		for (int i = 0; i < count; i++)
		{
			cost.AddList(unitCost);
		}
	}

	/// <summary>
	/// Takes the cost from the shared stock (nothing in creative mode); false, with a message,
	/// when the player cannot pay.
	/// </summary>
	public static bool TryPay(ItemList cost)
	{
		if (!GameManager.CanPlayerAfford(cost))
		{
			Menu.ShowTimedMessage(TextDisplay.LabelForInvalidReason(InvalidReason.CanNotAfford));
			return false;
		}
		if (!GameManager.Instance.creativeMode)
		{
			GameManager.Instance.SubtractFromShared(cost);
		}
		return true;
	}

	public InvalidReason TargetActionResult()
	{
		return loadedEntities.Count > 0 ? InvalidReason.None : InvalidReason.Ignore;
	}

	public InvalidReason TileActionResult(GridPos testPos)
	{
		return loadedPositions.Contains(testPos) ? InvalidReason.None : InvalidReason.Ignore;
	}

	public void Perform(GridPos actionPos, int radius)
	{
		LoadState(actionPos, radius, loadedTool, loadedAllowExceptions);
		if (loadedEntities.Count == 0)
		{
			return;
		}
		CalcCurrentCost();
		if (!TryPay(currentCost))
		{
			return;
		}
		foreach (WorldEntity e in loadedEntities)
		{
			// Removing one structure can take another with it (a stop on its rail).
			if (!e.isBeingRemoved)
			{
				e.DeleteFromCursor();
			}
		}
		SoundManager.PlayInterfaceSoundEffect(SoundEffectType.DestroyBlock);
		loadedEntities.Clear();
		loadedPositions.Clear();
	}
}
