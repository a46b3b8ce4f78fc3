/// <summary>
/// One shared box of coords: Reset it, Assess each coord, then read the bounds. Callers must not
/// interleave their use of it.
/// </summary>
public static class CoordBounds
{
    public static int minX;
    public static int maxX;
    public static int minZ;
    public static int maxZ;

    /// <summary>
    /// Empties the box, so the first Assess sets every bound.
    /// </summary>
    public static void Reset()
    {
        minX = int.MaxValue;
        minZ = int.MaxValue;
        maxX = int.MinValue;
        maxZ = int.MinValue;
    }

    public static void Assess(Coord c)
    {
        if (c.x < minX) minX = c.x;
        if (c.x > maxX) maxX = c.x;
        if (c.z < minZ) minZ = c.z;
        if (c.z > maxZ) maxZ = c.z;
    }

    /// <summary>
    /// The middle of the box, rounded toward zero: x from 0 to 5 gives 2.
    /// </summary>
    public static Coord GridCenter()
    {
        return new Coord((minX + maxX) / 2, (minZ + maxZ) / 2);
    }
}
