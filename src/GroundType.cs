/// <summary>
/// Ground surface kinds: dirt, grass, stone, sand, or None as zero.
/// </summary>
public enum GroundType
{
	None,
	Dirt,
	Grass,
	Stone,
	Sand
}
