/// <summary>
/// Ambient audio settings: forest, mountains, oceans, desert, city, or None as zero.
/// </summary>
public enum EnvironmentalAudioType
{
	None,
	Forest,
	Mountains,
	Oceans,
	Desert,
	City
}
