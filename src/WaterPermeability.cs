/// <summary>
/// Two water permeability states; FullyPermeable is zero, so an unset value selects it.
/// </summary>
public enum WaterPermeability
{
	FullyPermeable,
	Solid
}
