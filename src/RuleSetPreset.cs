/// <summary>
/// Explicit negative values keep LoadedFile (-2) and Custom (-1) below None, which stays 0. The
/// rest count on from there, so Default is 1 and BigCity is 8.
/// </summary>
public enum RuleSetPreset {
	LoadedFile = -2,
	Custom = -1,
	None,
	Default,
	Creative,
	Advanced,
	RailMania,
	BeltMania,
	PipeMania,
	DeliveryChallenge,
	BigCity,
}
