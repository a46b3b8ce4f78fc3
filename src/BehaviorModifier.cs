/// <summary>
/// Optional hold conditions: until full, until empty, or None as zero.
/// </summary>
public enum BehaviorModifier
{
	None,
	HoldUntilFull,
	HoldUntilEmpty
}
