/// <summary>
/// Texture IDs whose four members and values, zero to three, match TerrainType's first four.
/// </summary>
public enum TerrainTextureID
{
	Grass,
	Sand,
	DarkGrass,
	Rock
}
