/// <summary>
/// Three cursor types follow None, which is 0 and the default.
/// </summary>
public enum StructureCursorType {
	None,
	Default,
	Block,
	Pipe,
}
