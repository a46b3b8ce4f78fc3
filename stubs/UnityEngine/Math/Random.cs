// Stand-in for Unity's UnityEngine.Random (not the engine): one seeded xorshift128 generator, so runs repeat.
using System;

namespace UnityEngine;

public static class Random
{
    [Serializable]
    public struct State
    {
        public uint s0, s1, s2, s3;
    }

    static State st;

    static Random() => InitState(0);

    public static void InitState(int seed)
    {
        uint s = (uint)seed;
        st.s0 = s;
        st.s1 = s = 1812433253u * (s ^ (s >> 30)) + 1u;
        st.s2 = s = 1812433253u * (s ^ (s >> 30)) + 2u;
        st.s3 = 1812433253u * (s ^ (s >> 30)) + 3u;
    }

    public static State state
    {
        get => st;
        set => st = value;
    }

    static uint Next()
    {
        uint t = st.s0 ^ (st.s0 << 11);
        st.s0 = st.s1;
        st.s1 = st.s2;
        st.s2 = st.s3;
        st.s3 = st.s3 ^ (st.s3 >> 19) ^ t ^ (t >> 8);
        return st.s3;
    }

    /// 0..1, both ends included.
    public static float value => (Next() & 0x7FFFFFu) / 8388607f;

    /// min..max, both ends included.
    public static float Range(float min, float max) => min + (max - min) * value;

    /// min included, max excluded (when max is below min the run goes down towards max, still excluded).
    public static int Range(int min, int max)
    {
        if (min == max) return min;
        long span = Math.Abs((long)max - min);
        long step = (long)(Next() % (ulong)span);
        return (int)(max > min ? min + step : min - step);
    }
}
