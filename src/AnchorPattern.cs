/// <summary>
/// Named anchor patterns built from base, top, front, back, lateral and ramp.
/// </summary>
public enum AnchorPattern
{
	None,
	All,
	BaseOnly,
	BaseAndTop,
	BaseAndFront,
	BaseAndBack,
	FrontAndBack,
	LeftAndRight,
	Lateral,
	Ramp
}
