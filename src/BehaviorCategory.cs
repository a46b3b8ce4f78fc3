/// <summary>
/// Behavior groups: default, command, interrupt or sub-behavior; None is zero.
/// </summary>
public enum BehaviorCategory
{
	None,
	Default,
	Command,
	Interrupt,
	SubBehavior
}
