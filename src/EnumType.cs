/// <summary>
/// Six named categories: items, buildings, structures, farming tools, cursor tools, natural
/// resources.
/// </summary>
public enum EnumType
{
	None,
	Item,
	Building,
	Structure,
	FarmingTool,
	CursorTool,
	NaturalResource
}
