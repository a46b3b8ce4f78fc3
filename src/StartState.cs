/// <summary>
/// Blank lines only group the members, so the numbering runs from None at 0 to Custom at 5.
/// </summary>
public enum StartState { 
	None,

	Default,

	Farming,
	Machines,
	Magic,

	Custom,
}
