/// <summary>
/// Ground fill shapes: full, ramp, uneven, steep, cliff parts, supported empty, arch.
/// </summary>
public enum GroundFillState
{
	None,
	Full,
	PartialRamp,
	PartialUneven,
	SteepRamp,
	SteepUneven,
	CliffBase,
	CliffSide,
	EmptyButSupported,
	Arch
}
