/// <summary>
/// Worker skin tones; each ToneN has the value N, with None at zero.
/// </summary>
public enum WorkerSkin
{
	None,
	Tone1,
	Tone2,
	Tone3,
	Tone4
}
