/// <summary>
/// Tips are grouped into sections by comments and numbered implicitly from None at 0. The section
/// comments and blank lines do not affect the numbering, so inserting a tip anywhere renumbers
/// every tip after it.
/// </summary>
public enum ProTip {
	None,
	Welcome,

	// Problems
	WorkerDrag,
	Chutes,
	Belts,
	ClearChutes,
	SharedInventory,
	Happiness,

	// Strategies
	Scaffolds,
	WorkerAllocation,
	Farming,
	Rails,
	RailStops,
	Logistics,
	SteamPower,
	MineShafts,
	ManaTransmission,
	ManaPower,
	TerrainTools,

	// Tricks
	MoveTool,
	RotateTool,
	CopyCursor,
	ItemFilter,
	HouseCapacity,
	AddItemToHotbar,
	SelectHotbarPresets,
	MultipleActiveRecipes,
	CostRefund,
	Omnistones,
	MarketRoadNetwork,
	MarketLinkClosest,
	ItemQualityTiers,
	MarketUpgrades,
	MarketCenters,
	
	// Campaign Stuff
	Campaign1_IntroMessage1,
	SpecialMessageElixirTrades,
	SpecialMessageReactor,
}
