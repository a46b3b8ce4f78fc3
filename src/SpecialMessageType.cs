/// <summary>
/// Three message types, with None at 0 as the default value.
/// </summary>
public enum SpecialMessageType {
	None,
	ElixirSource,
	OmnistoneSource,
}
