/// <summary>
/// Town specialties, running from None at zero through Forestry at nine.
/// </summary>
public enum TownSpecialty
{
	None,
	Farming,
	Processing,
	Industry,
	Artistry,
	Magic,
	Knowledge,
	Commerce,
	Mining,
	Forestry
}
