using UnityEngine;
using System;

[Serializable]
[FileAbout("Stores currently relevant release and development notes.")]
public static class ChangeNotes
{
    /// <summary>
    /// Changing this number marks existing map data as invalid.
    /// </summary>
    public const int MapGenLogicVersion = 3;		// increment to automatically and safely invalidate map data.

    /// <summary>
    /// Kept by hand alongside VersionString; the two use different formats.
    /// </summary>
    public static float GameVersionFloat = 2.29f;     // Update for each release
    public static string VersionString = "2.2.10";   // Update for each release
}
