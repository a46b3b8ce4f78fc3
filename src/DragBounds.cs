using UnityEngine;

/// <summary>
/// The screen rectangle between a drag's start and current point: its lower-left corner and its
/// width and height, which are never negative.
/// </summary>
public struct DragBounds
{
    public readonly float minX;
    public readonly float minY;
    public readonly float deltaX;
    public readonly float deltaY;

    public DragBounds(Vector2 start, Vector2 end)
    {
        minX = Mathf.Min(start.x, end.x);
        minY = Mathf.Min(start.y, end.y);
        deltaX = Mathf.Abs(end.x - start.x);
        deltaY = Mathf.Abs(end.y - start.y);
    }
}
