/// <summary>
/// Economy sort keys: name, fulfillment, sell value, XP, happiness, or None.
/// </summary>
public enum EconomySortMethod
{
	None,
	Name,
	Fulfillment,
	SellValue,
	Xp,
	Happiness
}
