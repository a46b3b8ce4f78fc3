/// <summary>
/// Worker hair styles; each StyleN has the numeric value N, and None is zero.
/// </summary>
public enum WorkerHairStyle
{
	None,
	Style1,
	Style2,
	Style3,
	Style4,
	Style5,
	Style6,
	Style7,
	Style8,
	Style9,
	Style10
}
