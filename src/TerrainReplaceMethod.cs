/// <summary>
/// Terrain replace methods; None is zero, so an unset field selects it.
/// </summary>
public enum TerrainReplaceMethod
{
	None,
	FlattenToCornerAverage,
	ClampToBlockMax,
	Replace
}
