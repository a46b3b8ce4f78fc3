/// <summary>
/// Ten support models follow None, numbered implicitly from ScaffoldBlock at 1 to Wall at 10.
/// </summary>
public enum SupportStructureModel {
	None,
	ScaffoldBlock,
	ScaffoldRamp,
	ScaffoldArch,
	Block,
	Ramp,
	Stairs,
	Pillar,
	Platform,
	Fence,
	Wall,
}
