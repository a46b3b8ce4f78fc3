/// <summary>
/// Achievement goals: None first, resource and product goals ending in 1, research, base level 10,
/// and eight campaign steps.
/// </summary>
public enum AchievementType
{
	None,
	Omnistone1,
	FireCrystals1,
	WaterCrystals1,
	EarthCrystals1,
	AirCrystals1,
	ManaCrystals1,
	BerryCakes1,
	FishStews1,
	MeatStews1,
	VeggieStews1,
	WarmCoats1,
	MagicCloaks1,
	Elixirs1,
	Crowns1,
	Necklaces1,
	FireRings1,
	WaterRings1,
	IronPlates1,
	YellowCoins1,
	RedCoins1,
	BlueCoins1,
	PurpleCoins1,
	Research1,
	BaseLevel10,
	Campaign1,
	Campaign2,
	Campaign3,
	Campaign4,
	Campaign5,
	Campaign6,
	Campaign7,
	Campaign8
}
