using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A block path such as a fence or wall: includedPaths has one bit per cardinal side, and each
/// side gets an arm from the centre post.
/// </summary>
public class MultiPathCardinal : MultiPathRoot
{
    public override void UpdatePathRenders()
    {
        if (pathRenders == null)
            pathRenders = new List<object>(5);

        if (pathRenders.Count > 0)
            return;

        int cardinalDirs = IncludedCardinalDirs();

        // Parapets only show a post where their arms meet at an angle or several ways.
        if (type != StructureType.StoneParapet || IsSummaryJunction(cardinalDirs))
            AddInstancersForKey(new StructureCacheKey(type, StructureCacheKey.fenceCenter), 0);

        var armKey = new StructureCacheKey(type, StructureCacheKey.fenceSubPath);
        for (int i = 0; i < 4; i++)
        {
            if (GameUtility.IsFlagSet(cardinalDirs, i))
                AddInstancersForKey(armKey, i);
        }
    }

    private void AddInstancersForKey(StructureCacheKey key, int dir)
    {
        var meshInstancers = RenderManager.Instance.MeshInstancersForCacheKey(key);
        if (meshInstancers == null)
            return;

        foreach (var instancer in meshInstancers)
        {
            AddMeshInstancer(instancer, dir);
        }
    }

    /// <summary>
    /// True where the arms do not form one straight line: a turn or three or more arms. A single
    /// arm or none is no junction.
    /// </summary>
    public static bool IsSummaryJunction(int includedPaths)
    {
        int cardinalDirs = includedPaths & 15;
        int count = CountDirs(cardinalDirs);
        if (count >= 3)
            return true;

        return count == 2 && !IsStraight(cardinalDirs);
    }

    /// <summary>
    /// Places an arm render on the block, turned toward side dir.
    /// </summary>
    public static void ConfigurePathRender(GameObject render, GridPos position, int dir)
    {
        render.transform.SetPositionAndRotation(position.WorldVector, GridData.RotationForDir(dir));
    }
}
