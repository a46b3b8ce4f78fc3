// Stand-in for Unity's UnityEngine.Rect (not the engine): a 2D rectangle from its corner x, y and its size.
using System;
using System.Text.Json.Serialization;

namespace UnityEngine;

public struct Rect : IEquatable<Rect>
{
    public float x, y, width, height;

    public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) { }

    [JsonIgnore] public Vector2 position => new(x, y);
    [JsonIgnore] public Vector2 size => new(width, height);
    [JsonIgnore] public Vector2 center => new(x + width / 2f, y + height / 2f);
    /// <summary>
    /// Unity keeps xMin as x and xMax as x + width even for a negative width, so its Contains then
    /// finds nothing; here the two are ordered.
    /// </summary>
    [JsonIgnore] public float xMin => MathF.Min(x, x + width);
    [JsonIgnore] public float xMax => MathF.Max(x, x + width);
    [JsonIgnore] public float yMin => MathF.Min(y, y + height);
    [JsonIgnore] public float yMax => MathF.Max(y, y + height);

    /// Min edges count as inside, max edges do not.
    public bool Contains(Vector2 p) => p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax;
    public bool Contains(Vector3 p) => Contains((Vector2)p);

    public static bool operator ==(Rect a, Rect b) => a.Equals(b);
    public static bool operator !=(Rect a, Rect b) => !a.Equals(b);
    public bool Equals(Rect o) => x.Equals(o.x) && y.Equals(o.y) && width.Equals(o.width) && height.Equals(o.height);
    public override bool Equals(object o) => o is Rect r && Equals(r);
    public override int GetHashCode() => HashCode.Combine(x, y, width, height);
}
