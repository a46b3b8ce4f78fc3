/// <summary>
/// Group selection modes: Block, or None as the zero default.
/// </summary>
public enum GroupSelectionMode
{
	None,
	Block
}
