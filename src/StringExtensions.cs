/// <summary>
/// Returns the display text that TextDisplay.Text gives for the string.
/// </summary>
public static class StringExtensions
{
	public static string Localized( this string value )
	{
		return TextDisplay.Text( value );
	}
}
