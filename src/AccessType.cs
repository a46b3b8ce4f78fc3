/// <summary>
/// Lists seven access kinds; the zero default is InOut, not None.
/// </summary>
public enum AccessType
{
	InOut,
	In,
	Out,
	PowerIn,
	None,
	Fuel,
	Custom
}
