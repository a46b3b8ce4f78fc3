using System;

/// <summary>
/// A chunk coordinate in the form save files keep it.
/// </summary>
[Serializable]
public class CoordData
{
    public int x;
    public int z;

    public CoordData() { }

    public CoordData(Coord c)
    {
        x = c.x;
        z = c.z;
    }
}
