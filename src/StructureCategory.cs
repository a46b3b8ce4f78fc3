/// <summary>
/// Three structure categories follow None, which is 0 and the default.
/// </summary>
public enum StructureCategory {
	None,
	Path,
	Overlay,
	Pipe,
}
