/// <summary>
/// Action tab kinds, from recipes and production to logic connections, controls and rail cars; None
/// is zero, the default.
/// </summary>
public enum ActionTabType
{
	None,
	Recipes,
	Production,
	Status,
	WaterIntake,
	Upgrades,
	Misc,
	Research,
	OmniConstruction,
	OmniOfferings,
	MarketHappiness,
	MarketConsumption,
	HouseHappiness,
	Inventory,
	Tasks,
	Configuration,
	LogicConnectionsInbound,
	LogicConnectionsOutbound,
	LinkedResources,
	Delete,
	ControlsKeyboard,
	ControlsGamepad,
	Farming,
	Yield,
	AddRailCars
}
