/// <summary>
/// Farming groups: maintenance, crops, trees, prospecting, ore planting, fishing, or None.
/// </summary>
public enum FarmingCategory
{
	None,
	Maintenance,
	Crops,
	Trees,
	Prospecting,
	OrePlanting,
	Fishing
}
