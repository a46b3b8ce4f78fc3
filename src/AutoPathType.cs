/// <summary>
/// Path piece shapes: straight, corner, ramp, steep ramp, or None as zero.
/// </summary>
public enum AutoPathType
{
	None,
	Straight,
	Corner,
	Ramp,
	SteepRamp
}
