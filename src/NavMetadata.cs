using UnityEngine;

/// <summary>
/// The computed state of a nav node: modifiers, heights of its centre and four edges, its world
/// position, its neighbours and its search scratch data.
/// </summary>
public class NavMetadata
{
    public int navModifier;
    public Vector3 worldVector;
    public float pathNavCenter;
    public byte waterNavigability;
    public MoveDir specifiedOneWayDirection = MoveDir.None;
    public MoveDir onlyViableNextMoveDir = MoveDir.None;
    public NavData[] navNeighbors;
    public NavSearchData searchData;

    // Heights of the N, E, S and W edges in world units.
    private readonly float[] globalNavEdges = new float[4];

    public virtual void CreateNeighborMetadata(int numNeighbors)
    {
        navNeighbors = new NavData[numNeighbors];
    }

    /// <summary>
    /// Directions past the four edges (up, down, none) read the centre height.
    /// </summary>
    public float GetGlobalNavEdge(int dir)
    {
        if (dir < 0 || dir >= globalNavEdges.Length)
            return pathNavCenter;

        return globalNavEdges[dir];
    }

    public void SetGlobalNavEdge(int dir, float height)
    {
        if (dir < 0 || dir >= globalNavEdges.Length)
            return;

        globalNavEdges[dir] = height;
    }

    public void SetGlobalNavEdges(float height)
    {
        for (int i = 0; i < globalNavEdges.Length; i++)
        {
            globalNavEdges[i] = height;
        }
    }

    /// <summary>
    /// Returns the record to its freshly created state, for nodes that go back to the pool.
    /// </summary>
    public virtual void Reset()
    {
        navModifier = 0;
        worldVector = Vector3.zero;
        pathNavCenter = 0;
        waterNavigability = 0;
        specifiedOneWayDirection = MoveDir.None;
        onlyViableNextMoveDir = MoveDir.None;
        navNeighbors = null;
        searchData?.Clear();
        SetGlobalNavEdges(0);
    }
}
