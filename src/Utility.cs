using UnityEngine;

public static class Utility
{
    /// <summary>
    /// A color from 0 to 255 channel values: 255 gives 1.
    /// </summary>
    public static Color Color256(int r, int g, int b, int a)
    {
        return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
    }
}
