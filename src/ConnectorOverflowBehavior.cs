/// <summary>
/// Connector overflow handling: hold, bypass, or None as the zero default.
/// </summary>
public enum ConnectorOverflowBehavior
{
	None,
	Hold,
	Bypass
}
