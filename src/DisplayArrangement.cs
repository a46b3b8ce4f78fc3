/// <summary>
/// Two display arrangements; Single is zero, so it is the default.
/// </summary>
public enum DisplayArrangement
{
	Single,
	HopperCar
}
