/// <summary>
/// Highlight kinds are numbered implicitly from None at 0 to SelectionIndicator at 4.
/// </summary>
public enum SecondaryHighlightType {
	None,
	LinkPreview,
	ExistingLinkIndicator,
	PotentialTargetIndicator,
	SelectionIndicator,
}
