/// <summary>
/// Availability states: available, locked, hidden, completed, disabled, or None as zero.
/// </summary>
public enum BuildObjectAvailability
{
	None,
	Available,
	LockedByRequirements,
	Hidden,
	Completed,
	Disabled
}
