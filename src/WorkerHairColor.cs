/// <summary>
/// Worker hair colors; None is zero, so the actual colors start at one.
/// </summary>
public enum WorkerHairColor
{
	None,
	Blonde,
	LightBrown,
	MedBrown,
	Red,
	DarkBrown,
	Black
}
