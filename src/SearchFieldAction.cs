/// <summary>
/// Four search field actions, with None as 0 and the default value.
/// </summary>
public enum SearchFieldAction {
	None,
	Changed,
	Submitted,
	Escaped,
}
