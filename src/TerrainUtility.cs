using System.Collections.Generic;

public static class TerrainUtility
{
    /// <summary>
    /// Sets the stored grass amount on the square of columns within radius of (x, z), then redraws
    /// the grass of every chunk that changed. Columns outside any chunk are skipped.
    /// </summary>
    public static void SetGrassAmountFromCursor(int x, int z, int radius, int amount)
    {
        HashSet<TerrainContainer> changed = new HashSet<TerrainContainer>();
        for (int dx = -radius; dx <= radius; dx++)
        {
            for (int dz = -radius; dz <= radius; dz++)
            {
                Coord global = new Coord(x + dx, z + dz);
                if (!TerrainManager.TryGetContainerForGlobalCoord(global, out TerrainContainer container))
                {
                    continue;
                }
                Coord local = container.GetLocalCoord(global);
                container.grassAmountArray[local.x, local.z] = amount;
                changed.Add(container);
            }
        }
        foreach (TerrainContainer container in changed)
        {
            container.DrawGrassFromStoredArray();
        }
    }
}
