/// <summary>
/// Highlight styles such as input, output, overlay, glowing and invalid; None is zero.
/// </summary>
public enum HighlightType
{
	None,
	Light,
	Default,
	Input,
	Output,
	Overlay,
	Affinity,
	Solid,
	Hydrated,
	Glowing,
	PlacingPath,
	Invalid
}
