/// <summary>
/// Configurable property names such as access type and trigger type; None is zero.
/// </summary>
public enum ConfigProperty
{
	None,
	AccessType,
	MathFunction,
	CompareValue,
	LogicType,
	AgentTriggerType
}
