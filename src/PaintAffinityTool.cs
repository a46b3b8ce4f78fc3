/// <summary>
/// Paints the ground's resource affinity (the resource a cell favours) on a square around the
/// cursor. ItemType.None paints the affinity away.
/// </summary>
public class PaintAffinityTool
{
	public ItemType affinityType;

	private static CustomCursor c => CustomCursor.Instance;

	public PaintAffinityTool()
	{
		affinityType = ItemType.None;
	}

	public void Perform(GridPos actionPos, int radius)
	{
		foreach (Coord coord in TerrainManager.PurchasedCoordsInSquare(actionPos, radius))
		{
			TerrainManager.SetAffinity(coord.x, coord.z, affinityType);
		}
		// The painted cells are drawn by the static highlights.
		TileHighlightManager.Instance.areStaticHighlightsStale = true;
	}

	/// <summary>
	/// Takes the affinity under the cursor, or the resource standing there when the cell has
	/// none.
	/// </summary>
	public void PipetteCurrent()
	{
		GridPos p = c.highlightedTarget.actionPosition;
		ItemType found = TerrainManager.AffinityForGlobalCoord(p.x, p.z);
		if (found == ItemType.None && c.highlightedTarget.itemSource != null)
		{
			found = c.highlightedTarget.itemSource.item;
		}
		affinityType = found;
	}
}
