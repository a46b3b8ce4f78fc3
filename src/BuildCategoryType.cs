/// <summary>
/// Build categories covering paths, blocks, buildings, power, farming, rail, recipes, research and
/// trades; None is zero.
/// </summary>
public enum BuildCategoryType
{
	None,
	Path,
	BlockStructural,
	BlockLogistic,
	BlockComputational,
	Decor,
	Building,
	Power,
	Resources,
	Mana,
	Tools,
	Worker,
	Farming,
	RailCars,
	RailControl,
	Recipe,
	Item,
	Research,
	Trades,
	BuildingUtility,
	BuildingTown,
	BuildingBasic,
	BuildingAdvanced
}
