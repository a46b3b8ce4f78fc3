/// <summary>
/// Eight compass directions plus Up, Down and Center; N is zero, the default.
/// </summary>
public enum BlockDir
{
	N,
	S,
	E,
	W,
	NE,
	SE,
	SW,
	NW,
	Up,
	Down,
	Center
}
