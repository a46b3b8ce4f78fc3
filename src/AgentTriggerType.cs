/// <summary>
/// Agent trigger moments: entering or leaving, with None as the zero default.
/// </summary>
public enum AgentTriggerType
{
	None,
	OnAgentEntered,
	OnAgentLeft
}
