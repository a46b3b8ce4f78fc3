/// <summary>
/// Seven overlay layers follow None, numbered implicitly from 1 to 7.
/// </summary>
public enum StructureOverlayLayer {
	None,
	Mana,
	Steam,
	Terrain,
	Omni,
	Grid,
	Mining,
	Water,
}
