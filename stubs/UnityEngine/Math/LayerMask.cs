// Stand-in for Unity's UnityEngine.LayerMask and Space (not the engine): a layer bit mask; world or local space.
namespace UnityEngine;

public struct LayerMask
{
    public int value;

    public static implicit operator int(LayerMask mask) => mask.value;
    public static implicit operator LayerMask(int bits) => new() { value = bits };
}

public enum Space
{
    World,
    Self,
}
