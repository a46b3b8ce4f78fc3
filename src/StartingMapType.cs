/// <summary>
/// Random is the first member and so is 0, which makes it the default map type.
/// </summary>
public enum StartingMapType {
	Random,
	FromSpecifiedFile,
	FromScenario,
}
