// Stand-in for TextMesh Pro's TMPro text components (not the library): they hold their text as set; nothing is drawn.
using System;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro;

public enum TextAlignmentOptions
{
    TopLeft = 257, Top = 258, TopRight = 260,
    Left = 513, Center = 514, Right = 516,
    BottomLeft = 1025, Bottom = 1026, BottomRight = 1028,
    MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100
}

public abstract class TMP_Text : MaskableGraphic
{
    [SerializeField] string m_text = "";
    [SerializeField] float m_fontSize = 36f;
    [SerializeField] TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
    [SerializeField] bool m_enableWordWrapping = true;
    [SerializeField] Material m_fontMaterial;

    public virtual string text { get => m_text; set => m_text = value ?? ""; }
    public float fontSize { get => m_fontSize; set => m_fontSize = value; }
    public TextAlignmentOptions alignment { get => m_textAlignment; set => m_textAlignment = value; }
    public bool enableWordWrapping { get => m_enableWordWrapping; set => m_enableWordWrapping = value; }
    /// <summary>
    /// The getter gives the stored material, which can be null, and the setter only stores it;
    /// TextMesh Pro's getter instead makes an instance of the shared font material and returns that
    /// instance.
    /// </summary>
    public virtual Material fontMaterial { get => m_fontMaterial; set => m_fontMaterial = value; }

    public float alpha
    {
        get => color.a;
        set { var c = color; c.a = value; color = c; }
    }

    public void SetText(string sourceText, bool createCopy = true) => text = sourceText;
    public void SetText(StringBuilder sourceText) => text = sourceText?.ToString();
    public void SetText(string format, float arg0) => text = Format(format, arg0, 0f, 0f);
    public void SetText(string format, float arg0, float arg1) => text = Format(format, arg0, arg1, 0f);
    public void SetText(string format, float arg0, float arg1, float arg2) => text = Format(format, arg0, arg1, arg2);

    /// <summary>
    /// TMP's number format: "{0}" puts argument 0 with no decimals, "{1:2}" argument 1 with two; other
    /// characters are copied.
    /// </summary>
    static string Format(string format, float arg0, float arg1, float arg2)
    {
        if (format == null) return "";
        var sb = new StringBuilder();
        for (int i = 0; i < format.Length; i++)
        {
            int close = format[i] == '{' ? format.IndexOf('}', i) : -1;
            if (close > i + 1 && format[i + 1] >= '0' && format[i + 1] <= '2')
            {
                float value = format[i + 1] == '0' ? arg0 : format[i + 1] == '1' ? arg1 : arg2;
                int colon = format.IndexOf(':', i, close - i);
                int decimals = colon > 0 && int.TryParse(format.AsSpan(colon + 1, close - colon - 1), out var d) ? d : 0;
                sb.Append(value.ToString("F" + decimals, CultureInfo.InvariantCulture));
                i = close;
            }
            else sb.Append(format[i]);
        }
        return sb.ToString();
    }
}

public class TextMeshProUGUI : TMP_Text { }

public class TextMeshPro : TMP_Text { }
