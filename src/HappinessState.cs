/// <summary>
/// Five happiness levels ordered very negative to very positive, after None.
/// </summary>
public enum HappinessState
{
	None,
	VeryNegative,
	Negative,
	Neutral,
	Positive,
	VeryPositive
}
