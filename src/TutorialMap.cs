/// <summary>
/// Tutorial maps; None is zero and the maps count one through nine.
/// </summary>
public enum TutorialMap
{
	None,
	Chutes,
	Rails,
	Mana,
	Logistics,
	Pipes,
	Markets,
	Trains,
	Enchanter,
	ComputationalBlocks
}
