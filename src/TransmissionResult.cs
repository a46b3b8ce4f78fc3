/// <summary>
/// Transmission outcomes; Success is zero and the other five members name other outcomes.
/// </summary>
public enum TransmissionResult
{
	Success,
	NoPairedConnector,
	ConnectorTypeMismatch,
	ItemFilterRestricted,
	CanNotTransmit,
	CanNotReceive
}
