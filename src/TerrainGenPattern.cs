/// <summary>
/// Terrain generation patterns; Grass is one here, while it is zero in TerrainTextureID.
/// </summary>
public enum TerrainGenPattern
{
	None,
	Grass,
	Sand,
	DarkGrass,
	Rock,
	Beach,
	Mountains,
	TropicalShore
}
