/// <summary>
/// Crafting progress conditions: Normal is zero; the others name enhancements, starved inputs or
/// mana power, blocked or full outputs and penalties.
/// </summary>
public enum CraftProgressState
{
	Normal,
	ResourceEnhanced,
	Slow,
	InputStarved,
	SharedInputStarved,
	SharedInputPaused,
	ExternalInputStarved,
	OutputBlocked,
	LinkableOutputFull,
	Inactive,
	ManaPowerStarved,
	FireManaPowerStarved,
	WaterManaPowerStarved,
	EarthManaPowerStarved,
	AirManaPowerStarved,
	ResourcePenalty
}
