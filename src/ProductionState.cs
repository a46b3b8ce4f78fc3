/// <summary>
/// Production states are numbered implicitly from None at 0 to NotEnoughTime at 11.
/// </summary>
public enum ProductionState {
	None,
	Producing,
	Complete,
	InputStarved,
	ExternalInputStarved,
	SharedInputStarved,
	SharedInputPaused,
	LinkableOutputFull,
	OutputFull,
	OuputTempBlocked,
	SatisfactionFull,
	NotEnoughTime,
}
