/// <summary>
/// Only Grass follows None, so the values are just 0 and 1.
/// </summary>
public enum TerrainDetailType {
	None,
	Grass,
}
