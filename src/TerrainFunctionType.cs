/// <summary>
/// Names terrain function kinds; None is zero, so an unset value selects it.
/// </summary>
public enum TerrainFunctionType
{
	None,
	Stack,
	Comparator,
	Constant,
	EaseSquare,
	Noise,
	Scale
}
