/// <summary>
/// Counters are numbered implicitly from None at 0 to MaxBaseLevel at 24. Blank lines only group
/// them and do not affect the numbering.
/// </summary>
public enum StatType {
	None,
	OmnistonesCreated,

	FireCrystalsCreated,
	WaterCrystalsCreated,
	EarthCrystalsCreated,
	AirCrystalsCreated,
	ManaCrystalsCreated,

	BerryCakesCreated,
	FishStewsCreated,
	MeatStewsCreated,
	VeggieStewsCreated,

	WarmCoatsCreated,
	MagicCloaksCreated,

	ElixirsCreated,
	CrownsCreated,
	NecklacesCreated,
	FireRingsCreated,
	WaterRingsCreated,

	IronPlatesCreated,

	YellowCoinsEarned,
	RedCoinsEarned,
	BlueCoinsEarned,
	PurpleCoinsEarned,

	ResearchCompleted,

	MaxBaseLevel
}
