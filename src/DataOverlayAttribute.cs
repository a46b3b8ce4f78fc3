/// <summary>
/// Data overlay topics such as production, storage, crops, ore, water and workers.
/// </summary>
public enum DataOverlayAttribute
{
	None,
	Production,
	HouseHappiness,
	Storage,
	Crops,
	Trees,
	Ore,
	Fish,
	Water,
	Workers,
	Tags
}
