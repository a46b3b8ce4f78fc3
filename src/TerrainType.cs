/// <summary>
/// Terrain types; None comes last, so the zero value is Grass.
/// </summary>
public enum TerrainType
{
	Grass,
	Sand,
	DarkGrass,
	Rock,
	BeachSand,
	Water,
	None
}
