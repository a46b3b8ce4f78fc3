/// <summary>
/// Farming actions: applying water, fertilizer or pickaxe, placing plants, wood, minerals and fish,
/// and prospecting; the nine Prospect values mirror the nine mineral Place values in the same
/// order.
/// </summary>
public enum FarmingAction
{
	None,
	ApplyWater,
	ApplyFertilizer,
	ApplyPickaxe,
	PlaceGrain,
	PlaceHerb,
	PlaceSugar,
	PlaceApple,
	PlaceBerries,
	PlaceCarrot,
	PlacePotato,
	PlacePear,
	PlaceTomato,
	PlaceCotton,
	PlaceCactusFruit,
	PlaceDragonFruit,
	PlaceWood,
	ProspectStone,
	ProspectCoal,
	ProspectIronOre,
	ProspectGoldOre,
	ProspectMana,
	ProspectGemRed,
	ProspectGemYellow,
	ProspectGemAqua,
	ProspectGemPurple,
	PlaceStone,
	PlaceCoal,
	PlaceIronOre,
	PlaceGoldOre,
	PlaceMana,
	PlaceGemRed,
	PlaceGemYellow,
	PlaceGemAqua,
	PlaceGemPurple,
	PlaceFish
}
