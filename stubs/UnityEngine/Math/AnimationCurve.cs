// Stand-in for Unity's UnityEngine.AnimationCurve and Keyframe (not the engine): Hermite curves over keys.
using System;
using System.Text.Json.Serialization;

namespace UnityEngine;

public struct Keyframe
{
    public float time, value, inTangent, outTangent;

    public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
    public Keyframe(float time, float value, float inTangent, float outTangent)
    {
        this.time = time;
        this.value = value;
        this.inTangent = inTangent;
        this.outTangent = outTangent;
    }
}

[Serializable]
public class AnimationCurve
{
    /// Keys in time order.
    public Keyframe[] keys;

    public AnimationCurve() : this(new Keyframe[0]) { }

    public AnimationCurve(params Keyframe[] keys)
    {
        this.keys = (Keyframe[])keys.Clone();
        Array.Sort(this.keys, (p, q) => p.time.CompareTo(q.time));
    }

    [JsonIgnore] public int length => keys?.Length ?? 0;

    /// No keys gives 0; before the first or after the last key the end value holds. Between keys
    /// the value follows the cubic Hermite spline set by their values and tangents; an infinite
    /// tangent makes a step that holds the earlier key's value.
    public float Evaluate(float time)
    {
        if (length == 0) return 0f;
        if (time <= keys[0].time) return keys[0].value;
        Keyframe last = keys[keys.Length - 1];
        if (time >= last.time) return last.value;
        int i = 1;
        while (keys[i].time < time) i++;
        Keyframe k0 = keys[i - 1], k1 = keys[i];
        float dt = k1.time - k0.time;
        if (dt <= 0f) return k1.value;
        if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
        float s = (time - k0.time) / dt, s2 = s * s, s3 = s2 * s;
        return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * k0.outTangent * dt
            + (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * k1.inTangent * dt;
    }
}
