using UnityEngine;

[CreateAssetMenu(fileName = "Song")]
public class Song : ScriptableObject
{
    public AudioClip clip;

    /// <summary>
    /// Added on top of the track's normal volume.
    /// </summary>
    public float volumeAdjustment;

    // bypass checking custom music
    public bool bypass;

    // if true, only play this song if on an advanced town(template data)
    public bool onlyPlayOnAdvancedTowns;
}
