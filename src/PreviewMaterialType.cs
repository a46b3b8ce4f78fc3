/// <summary>
/// Seven material kinds, all numbered implicitly, so None is 0 and the default.
/// </summary>
public enum PreviewMaterialType {
	None,
	Valid,
	Invalid,
	Neutral,
	Watered,
	ValidOverlay,
	InvalidOverlay,
}
