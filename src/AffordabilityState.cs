/// <summary>
/// Three affordability levels, ordered from NotAffordable (zero, the default) to Affordable.
/// </summary>
public enum AffordabilityState
{
	NotAffordable,
	Partial,
	Affordable
}
