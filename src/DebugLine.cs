using UnityEngine;

/// <summary>
/// Wrapper for drawing a debug line with its assigned settings
/// </summary>
public class DebugLine
{
    public Vector3 start;
    public Vector3 end;
    public Color color;

    public DebugLine(Vector3 start, Vector3 end, Color color)
    {
        this.start = start;
        this.end = end;
        this.color = color;
    }

    /// <summary>
    /// Duration is in seconds; Unity shows a zero duration for one frame only.
    /// </summary>
    public void Draw(float duration)
    {
        Debug.DrawLine(start, end, color, duration);
    }
}
