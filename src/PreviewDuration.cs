/// <summary>
/// Three duration options, with None as 0 and the default value.
/// </summary>
public enum PreviewDuration {
	None,
	Dynamic,
	Static,
}
