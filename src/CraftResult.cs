/// <summary>
/// Craft attempt results: Valid is zero, the default; six other values name specific conditions.
/// </summary>
public enum CraftResult
{
	Valid,
	AlreadyProduing,
	NotEnoughHouses,
	NotEnoughGold,
	MissingPlayerItems,
	MissingBuildingItems,
	NotEnoughHappiness
}
