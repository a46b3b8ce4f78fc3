public enum WorkshopVisibility
{
	/// <summary>
	/// Workshop visibility levels; Public is zero, so an unset value selects it.
	/// </summary>
	Public,
	Private,
	FriendsOnly
}
