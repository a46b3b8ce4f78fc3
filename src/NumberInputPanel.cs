using System.Globalization;
using TMPro;

/// <summary>
/// A modal number field; the caller parses the confirmed text, so bad input is its to handle.
/// </summary>
public class NumberInputPanel : TextInputPanel
{
    public void ShowProperty(float value, OnTextConfirmed confirmed, string headerLocalizationKey)
    {
        inputField.contentType = TMP_InputField.ContentType.DecimalNumber;
        ShowProperty(value.ToString(CultureInfo.CurrentCulture), confirmed, headerLocalizationKey);
    }

    public void ShowProperty(int value, OnTextConfirmed confirmed, string headerLocalizationKey)
    {
        inputField.contentType = TMP_InputField.ContentType.IntegerNumber;
        ShowProperty(value.ToString(CultureInfo.CurrentCulture), confirmed, headerLocalizationKey);
    }
}
