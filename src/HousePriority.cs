/// <summary>
/// House priority reasons: upgrade, unhappy, hungry, spare capacity, or None.
/// </summary>
public enum HousePriority
{
	None,
	Upgrade,
	Unhappy,
	Hungry,
	SpareCapacity
}
