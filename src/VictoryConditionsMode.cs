/// <summary>
/// Victory conditions modes; None at zero comes before VictoryConditions and TechLevels.
/// </summary>
public enum VictoryConditionsMode
{
	None,
	VictoryConditions,
	TechLevels
}
