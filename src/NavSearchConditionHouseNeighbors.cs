/// <summary>
/// Finds the houses a road network reaches: the search runs along house-market connectors, and a
/// node within includeRadius of the walked roads that belongs to a house is a result.
/// </summary>
public class NavSearchConditionHouseNeighbors : NavSearchCondition
{
    /// <summary>
    /// A neighbouring connector counts only when its position passes IsInRadius of this many around
    /// the house node.
    /// </summary>
    public int includeRadius;

    public override bool MeetsRequirement(NavData n)
    {
        if (n == null)
            return false;

        var building = n.GetObstructingBuilding();
        if (building == null || !Building.IsHouse(building.type))
            return false;

        // A house cell is a result only when a direct neighbour is a connector in range or an
        // override position.
        return IsWithinIncludeRadiusOfConnector(n);
    }

    public override WalkabilityResultType WalkabilityResult(NavData n)
    {
        if (overrideIsWalkablePositions.Contains(n.position))
            return WalkabilityResultType.Walkable;

        var rangeResult = RangeResult(n);
        if (rangeResult != WalkabilityResultType.Walkable)
            return rangeResult;

        // Only house-market connector nodes spread the search, so houses are never walked through.
        // They are found only as neighbours of walked roads.
        var path = n.pathStructure;
        if (path == null || !Structure.IsHouseMarketConnector(path.type))
            return WalkabilityResultType.UnwalkablePathType;

        return WalkabilityResultType.Walkable;
    }

    private bool IsWithinIncludeRadiusOfConnector(NavData n)
    {
        var neighbors = n.navNeighborsDynamic;
        // At most the first four neighbours are checked, fewer when the array is shorter.
        for (int i = 0; i < 4 && i < neighbors.Length; i++)
        {
            var neighbor = neighbors[i];
            if (neighbor == null)
                continue;

            // An override neighbour counts without the radius test, so houses touching the
            // starting foundation are found too.
            if (overrideIsWalkablePositions.Contains(neighbor.position))
                return true;

            var path = neighbor.pathStructure;
            if (path != null && Structure.IsHouseMarketConnector(path.type) && neighbor.position.IsInRadius(n.position, includeRadius))
                return true;
        }

        return false;
    }
}
