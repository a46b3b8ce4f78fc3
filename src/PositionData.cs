/*
 * Converts a Vector3 to and from comma-separated text. Writing uses invariant culture so the
 * decimal point can never be a comma and clash with the separator; reading returns Vector3.zero
 * unless exactly three parts are present.
 */
using System;
using System.Globalization;
using UnityEngine;

public static class PositionData
{
    private static readonly char[] FormatString = new char[] {','};

    public static string Write(Vector3 v)
    {
        return
            $"{v.x.ToString(CultureInfo.InvariantCulture)},{v.y.ToString(CultureInfo.InvariantCulture)},{v.z.ToString(CultureInfo.InvariantCulture)}";
    }

    /// <summary>
    /// Example: 1.5,0,-2 gives (1.5, 0, -2), while 1,2 or 1,2,3,4 gives Vector3.zero.
    /// </summary>
    public static Vector3 ReadVector(string serializedString)
    {
        string[] strings = serializedString.Split(FormatString);
        if (strings.Length == 3)
        {
            return new Vector3(GameUtility.ParsedFloat(strings[0]), GameUtility.ParsedFloat(strings[1]),
                GameUtility.ParsedFloat(strings[2]));
        }

        return Vector3.zero;
    }
}
