/*
 * Holds the set of coordinates that make up a zone and picks its origin. By default the origin is
 * the highest coordinate added; CalcGeometricOrigin can replace it with the centre of the
 * coordinates' bounds. ConfirmOrigin moves an unusable origin to a nearby valid spot and records
 * the shift in offset, or marks the zone invalid. AddNearby then rebuilds the coordinate set from
 * the zone manager, scaled by distance and noise.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapZone
{
    public readonly HashSet<Coord> includedCoords;
    public ItemType itemType;
    public bool isFinalized = false;
    public Coord origin;
    byte maxHeight = 0;
    public int distanceFromOrigin = 0;
    public bool isInvalid = false;
    public bool isCropZone = false;
    public Coord offset;

    public MapZone()
    {
        includedCoords = new HashSet<Coord>(new CoordEqualityComparer());
    }

    public void Add(Coord c, byte height)
    {
        includedCoords.Add(c);
        // The first coordinate always becomes the origin. Equal heights are broken by larger x,
        // then larger z, so for the top height the origin does not depend on the order coordinates
        // are added.
        if (height > maxHeight || includedCoords.Count == 1)
        {
            maxHeight = height;
            origin = c;
            CalcDistanceFromOrigin();
        }
        else if (height == maxHeight)
        {
            if (c.x > origin.x)
            {
                origin = c;
                CalcDistanceFromOrigin();
            }
            else if (c.x == origin.x && c.z > origin.z)
            {
                origin = c;
                CalcDistanceFromOrigin();
            }
        }
    }

    public void CalcGeometricOrigin()
    {
        // CoordBounds is shared static state, so it is reset before this zone's coordinates are
        // measured.
        CoordBounds.Reset();
        foreach (Coord c in includedCoords)
        {
            CoordBounds.Assess(c);
        }
        origin = CoordBounds.GridCenter();
    }

    public void ConfirmOrigin()
    {
        if (BlockManager.Instance.IsValidZoneOrigin(origin))
        {
            return;
        }
        // Takes the first valid position from ExpandingCoordList(1, 5). offset stores the reverse
        // shift back to the original point.
        foreach (Coord c in GameUtility.ExpandingCoordList(1, 5))
        {
            Coord c2 = new Coord(origin.x + c.x, origin.z + c.z);
            if (BlockManager.Instance.IsValidZoneOrigin(c2))
            {
                origin = c2;
                offset = new Coord(-c.x, -c.z);
                return;
            }
        }
        // The zone is marked invalid when no listed position is valid; origin and offset stay
        // unchanged.
        isInvalid = true;
    }

    public void AddNearby()
    {
        includedCoords.Clear();
        float expansionScale = 1f;
        // Example: a Magnitude of 64 gives t1 = 0.5 and a scale of 0.75. Values from 96 to 128
        // keep 1. A value of 160 gives 1.375. Crop zones skip this step but still get the noise
        // factor.
        if (!isCropZone)
        {
            int distanceFromCenter = origin.Magnitude();
            if (distanceFromCenter < 96)
            {
                float t1 = Mathf.InverseLerp(32, 96, distanceFromCenter);
                expansionScale = Mathf.Lerp(.5f, 1, t1);
            }
            else if (distanceFromCenter > 128)
            {
                float t2 = Mathf.InverseLerp(128, 192, distanceFromCenter);
                expansionScale = Mathf.Lerp(1, 1.75f, t2);
            }
        }
        float noiseSample = GameUtility.WhiteNoiseFloatNormalized(origin.x, origin.z);
        expansionScale *= Mathf.Lerp(.8f, 1.2f, noiseSample);
        TerrainManager.Instance.zoneManager.GetClosestNodes(origin, offset, itemType, includedCoords, expansionScale);
    }

    private void CalcDistanceFromOrigin()
    {
        // This is the Manhattan distance of the origin from (0, 0).
        distanceFromOrigin = Mathf.Abs(origin.x) + Mathf.Abs(origin.z);
    }
}
