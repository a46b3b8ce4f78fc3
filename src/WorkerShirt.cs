/// <summary>
/// Worker shirt colors; None is zero, then eight colors numbered one through eight.
/// </summary>
public enum WorkerShirt
{
	None,
	Red,
	Orange,
	Yellow,
	Green,
	Blue,
	Purple,
	Pink,
	Gray
}
