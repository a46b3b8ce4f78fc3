/// <summary>
/// Tooltip kinds; Default, not None, is zero and so is the unset value.
/// </summary>
public enum TooltipType
{
	Default,
	None,
	SatisfactionCategory
}
