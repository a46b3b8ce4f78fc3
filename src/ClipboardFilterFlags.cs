/// <summary>
/// Values are distinct powers of two, so they combine with OR; None is zero.
/// </summary>
public enum ClipboardFilterFlags
{
	None = 0,
	Buildings = 1,
	BuildingInventories = 2,
	Workers = 4
}
