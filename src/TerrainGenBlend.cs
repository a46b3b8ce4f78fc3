/// <summary>
/// Names the blend operations Add, Multiply, Min and Max, with None at zero.
/// </summary>
public enum TerrainGenBlend
{
	None,
	Add,
	Multiply,
	Min,
	Max
}
