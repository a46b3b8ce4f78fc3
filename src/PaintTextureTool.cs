/// <summary>
/// Paints the chosen terrain texture on every purchased ground cell of a square around the
/// cursor.
/// </summary>
public class PaintTextureTool
{
	public TerrainType textureType;

	public PaintTextureTool()
	{
		textureType = TerrainType.Grass;
	}

	/// <summary>
	/// Radius 0 paints one cell; radius r paints (2r+1) by (2r+1) cells.
	/// </summary>
	public void Perform(GridPos actionPos, int radius)
	{
		foreach (Coord coord in TerrainManager.PurchasedCoordsInSquare(actionPos, radius))
		{
			int x = coord.x;
			int z = coord.z;
			GridPos p = new GridPos(x, TerrainManager.MinBlockYForGlobalCoord(x, z), z);
			TerrainManager.SetTerrainTexture(textureType, p);
		}
	}
}
