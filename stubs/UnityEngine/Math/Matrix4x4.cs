// Stand-in for Unity's UnityEngine.Matrix4x4 (not the engine): 4x4 transform matrices with real math.
using System;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;

namespace UnityEngine;

public struct Matrix4x4 : IEquatable<Matrix4x4>
{
    // Column-major like Unity: element (row r, column c) is at index r + 4 * c.
    public float m00, m10, m20, m30, m01, m11, m21, m31, m02, m12, m22, m32, m03, m13, m23, m33;

    public float this[int index]
    {
        get => (uint)index < 16 ? Unsafe.Add(ref m00, index) : throw new IndexOutOfRangeException("Invalid matrix index!");
        set
        {
            if ((uint)index >= 16) throw new IndexOutOfRangeException("Invalid matrix index!");
            Unsafe.Add(ref m00, index) = value;
        }
    }

    public float this[int row, int column]
    {
        get => this[row + column * 4];
        set => this[row + column * 4] = value;
    }

    public static Matrix4x4 zero => default;
    public static Matrix4x4 identity => new() { m00 = 1f, m11 = 1f, m22 = 1f, m33 = 1f };

    /// Translation, then rotation, then scale applied to a point: T * R * S.
    public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
    {
        Vector3 a = q * Vector3.right * s.x, b = q * Vector3.up * s.y, c = q * Vector3.forward * s.z;
        return new Matrix4x4
        {
            m00 = a.x, m10 = a.y, m20 = a.z,
            m01 = b.x, m11 = b.y, m21 = b.z,
            m02 = c.x, m12 = c.y, m22 = c.z,
            m03 = pos.x, m13 = pos.y, m23 = pos.z, m33 = 1f,
        };
    }

    public void SetTRS(Vector3 pos, Quaternion q, Vector3 s) => this = TRS(pos, q, s);
    public static Matrix4x4 Translate(Vector3 v) => TRS(v, Quaternion.identity, Vector3.one);
    public static Matrix4x4 Rotate(Quaternion q) => TRS(Vector3.zero, q, Vector3.one);
    public static Matrix4x4 Scale(Vector3 v) => TRS(Vector3.zero, Quaternion.identity, v);

    public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
    {
        Matrix4x4 r = default;
        for (int i = 0; i < 4; i++)
            for (int j = 0; j < 4; j++)
                r[i, j] = a[i, 0] * b[0, j] + a[i, 1] * b[1, j] + a[i, 2] * b[2, j] + a[i, 3] * b[3, j];
        return r;
    }

    public static Vector4 operator *(Matrix4x4 m, Vector4 v) => new(
        m.m00 * v.x + m.m01 * v.y + m.m02 * v.z + m.m03 * v.w,
        m.m10 * v.x + m.m11 * v.y + m.m12 * v.z + m.m13 * v.w,
        m.m20 * v.x + m.m21 * v.y + m.m22 * v.z + m.m23 * v.w,
        m.m30 * v.x + m.m31 * v.y + m.m32 * v.z + m.m33 * v.w);

    /// Full projective transform of a point (divides by w).
    public Vector3 MultiplyPoint(Vector3 p)
    {
        Vector4 r = this * new Vector4(p.x, p.y, p.z, 1f);
        // A zero w is treated as 1 here, while Unity divides by w with no such check.
        float w = r.w == 0f ? 1f : 1f / r.w;
        return new Vector3(r.x * w, r.y * w, r.z * w);
    }

    public Vector3 MultiplyPoint3x4(Vector3 p) => this * new Vector4(p.x, p.y, p.z, 1f);
    public Vector3 MultiplyVector(Vector3 v) => this * new Vector4(v.x, v.y, v.z, 0f);

    /// The inverse by Gauss-Jordan elimination; a singular matrix gives zero, as in Unity.
    [JsonIgnore]
    public Matrix4x4 inverse
    {
        get
        {
            double[,] a = new double[4, 8];
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++) a[i, j] = this[i, j];
                a[i, 4 + i] = 1.0;
            }
            for (int col = 0; col < 4; col++)
            {
                int pivot = col;
                for (int i = col + 1; i < 4; i++)
                    if (Math.Abs(a[i, col]) > Math.Abs(a[pivot, col])) pivot = i;
                if (Math.Abs(a[pivot, col]) < 1e-12) return zero;
                for (int j = 0; j < 8; j++) (a[col, j], a[pivot, j]) = (a[pivot, j], a[col, j]);
                double d = a[col, col];
                for (int j = 0; j < 8; j++) a[col, j] /= d;
                for (int i = 0; i < 4; i++)
                {
                    if (i == col || a[i, col] == 0.0) continue;
                    double f = a[i, col];
                    for (int j = 0; j < 8; j++) a[i, j] -= f * a[col, j];
                }
            }
            Matrix4x4 r = default;
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++) r[i, j] = (float)a[i, 4 + j];
            return r;
        }
    }

    /// <summary>
    /// Every element must match exactly here, while Unity compares the columns as Vector4s, which
    /// allows a small tolerance.
    /// </summary>
    public static bool operator ==(Matrix4x4 a, Matrix4x4 b) => a.Equals(b);
    public static bool operator !=(Matrix4x4 a, Matrix4x4 b) => !a.Equals(b);

    public bool Equals(Matrix4x4 o)
    {
        for (int i = 0; i < 16; i++)
            if (!this[i].Equals(o[i])) return false;
        return true;
    }
    public override bool Equals(object o) => o is Matrix4x4 m && Equals(m);
    public override int GetHashCode() =>
        HashCode.Combine(HashCode.Combine(m00, m10, m20, m30), HashCode.Combine(m01, m11, m21, m31),
            HashCode.Combine(m02, m12, m22, m32), HashCode.Combine(m03, m13, m23, m33));
}
