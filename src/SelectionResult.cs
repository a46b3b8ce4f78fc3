/// <summary>
/// Three results, with None at 0 as the unset default, ahead of Valid and Invalid.
/// </summary>
public enum SelectionResult {
	None,
	Valid,
	Invalid,
}
