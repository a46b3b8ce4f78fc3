/// <summary>
/// Instance rotation modes: specified, specified with wind, transparent, or None.
/// </summary>
public enum InstanceRotationMethod
{
	None,
	Specified,
	SpecifiedWind,
	Transparent
}
