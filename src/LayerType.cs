public enum LayerType
{
	/// <summary>
	/// Terrain detail layers, passed as int to TerrainManager.ClearDetailFromLayer. Layer 1 is the
	/// one cleared under structures and building foundations on the lowest block.
	/// </summary>
	FoundationsAndBaseMarkings = 1
}
