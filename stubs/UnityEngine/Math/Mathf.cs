// Stand-in for Unity's UnityEngine.Mathf (not the engine): float math helpers and a deterministic Perlin noise.
using System;

namespace UnityEngine;

public static class Mathf
{
    public const float PI = MathF.PI;
    public const float Infinity = float.PositiveInfinity;
    public const float NegativeInfinity = float.NegativeInfinity;
    public const float Deg2Rad = PI / 180f;
    public const float Rad2Deg = 180f / PI;
    public static readonly float Epsilon = float.Epsilon;

    public static float Sin(float f) => MathF.Sin(f);
    public static float Cos(float f) => MathF.Cos(f);
    public static float Atan2(float y, float x) => MathF.Atan2(y, x);
    public static float Sqrt(float f) => MathF.Sqrt(f);
    public static float Pow(float f, float p) => MathF.Pow(f, p);
    public static float Abs(float f) => Math.Abs(f);
    public static int Abs(int i) => Math.Abs(i);

    public static float Min(float a, float b) => a < b ? a : b;
    public static int Min(int a, int b) => a < b ? a : b;
    public static float Min(params float[] values) => Pick(values, (a, b) => a < b);
    public static int Min(params int[] values) => Pick(values, (a, b) => a < b);
    public static float Max(float a, float b) => a > b ? a : b;
    public static int Max(int a, int b) => a > b ? a : b;
    public static float Max(params float[] values) => Pick(values, (a, b) => a > b);
    public static int Max(params int[] values) => Pick(values, (a, b) => a > b);

    static T Pick<T>(T[] values, Func<T, T, bool> better)
    {
        if (values.Length == 0) return default;
        T best = values[0];
        foreach (T v in values)
            if (better(v, best)) best = v;
        return best;
    }

    // Unity rounds halves to even (System.Math's default).
    public static float Round(float f) => MathF.Round(f);
    public static int RoundToInt(float f) => (int)MathF.Round(f);
    public static float Floor(float f) => MathF.Floor(f);
    public static int FloorToInt(float f) => (int)MathF.Floor(f);
    public static float Ceil(float f) => MathF.Ceiling(f);
    public static int CeilToInt(float f) => (int)MathF.Ceiling(f);

    public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
    public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
    public static float Clamp01(float value) => Clamp(value, 0f, 1f);

    public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
    /// <summary>Shortest signed difference between two angles in degrees, -180 to 180.</summary>
    public static float DeltaAngle(float current, float target)
    {
        float delta = (float)((target - current) - Math.Floor((target - current) / 360.0) * 360.0);
        if (delta > 180f) delta -= 360f;
        return delta;
    }
    public static float LerpAngle(float a, float b, float t) => a + DeltaAngle(a, b) * Clamp01(t);
    public static float InverseLerp(float a, float b, float value) => a != b ? Clamp01((value - a) / (b - a)) : 0f;
    public static float MoveTowards(float current, float target, float maxDelta) => Math.Abs(target - current) <= maxDelta ? target : current + Math.Sign(target - current) * maxDelta;

    public static float SmoothStep(float from, float to, float t)
    {
        t = Clamp01(t);
        t = -2f * t * t * t + 3f * t * t;
        return to * t + from * (1f - t);
    }

    public static bool Approximately(float a, float b) =>
        Math.Abs(b - a) < Math.Max(1e-6f * Math.Max(Math.Abs(a), Math.Abs(b)), Epsilon * 8f);

    /// t wrapped into [0, length).
    public static float Repeat(float t, float length) => Clamp(t - MathF.Floor(t / length) * length, 0f, length);

    /// Classic 2D gradient noise, about 0..1, the same for the same input on every run.
    public static float PerlinNoise(float x, float y)
    {
        float fx = MathF.Floor(x), fy = MathF.Floor(y);
        int X = (int)(long)fx & 255, Y = (int)(long)fy & 255;
        x -= fx;
        y -= fy;
        float u = Fade(x), v = Fade(y);
        int a = Perm[X] + Y, b = Perm[X + 1] + Y;
        float bottom = LerpRaw(Grad(Perm[a], x, y), Grad(Perm[b], x - 1f, y), u);
        float top = LerpRaw(Grad(Perm[a + 1], x, y - 1f), Grad(Perm[b + 1], x - 1f, y - 1f), u);
        // The result is clamped to 0..1 here, while Unity's PerlinNoise can come out slightly
        // below 0 or above 1.
        return Clamp01(0.5f + 0.5f * LerpRaw(bottom, top, v));
    }

    static float Fade(float t) => t * t * t * (t * (t * 6f - 15f) + 10f);
    static float LerpRaw(float a, float b, float t) => a + (b - a) * t;
    static float Grad(int h, float x, float y) => (h & 7) switch
    {
        0 => x + y, 1 => -x + y, 2 => x - y, 3 => -x - y, 4 => x, 5 => -x, 6 => y, _ => -y,
    };

    // A fixed shuffle of 0..255 (own xorshift, not Random's state), repeated so lookups need no wrap.
    static readonly int[] Perm = MakePerm();

    static int[] MakePerm()
    {
        int[] p = new int[512];
        for (int i = 0; i < 256; i++) p[i] = i;
        uint s = 2463534242u;
        for (int i = 255; i > 0; i--)
        {
            s ^= s << 13;
            s ^= s >> 17;
            s ^= s << 5;
            int j = (int)(s % (uint)(i + 1));
            (p[i], p[j]) = (p[j], p[i]);
        }
        for (int i = 0; i < 256; i++) p[256 + i] = p[i];
        return p;
    }
}
