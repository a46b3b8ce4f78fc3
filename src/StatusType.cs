/// <summary>
/// Four status kinds follow None, which is 0 and the default.
/// </summary>
public enum StatusType {
	None,
	Stamina,
	Hunger,
	Thirst,
	Health,
}
