/// <summary>
/// Connector direction: forward, backward, both, or None as the zero default.
/// </summary>
public enum ConnectorType
{
	None,
	Forward,
	Backward,
	Both
}
