// Stand-in for Unity's UnityEngine.Mesh (not the engine): holds the vertex and index data set on it, with real normals and bounds.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Mesh : Object
    {
        private Vector3[] _vertices = Array.Empty<Vector3>();
        private Vector3[] _normals = Array.Empty<Vector3>();
        private Color[] _colors = Array.Empty<Color>();
        private readonly Vector2[][] uvChannels = new Vector2[8][];
        private List<int[]> subMeshes = new List<int[]> { Array.Empty<int>() };

        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;
        public Bounds bounds { get; set; }

        public Mesh() { }

        /// <summary>A copy of <paramref name="source"/>'s data, as Unity makes when a MeshFilter's mesh is first read.</summary>
        internal Mesh(Mesh source)
        {
            name = source.name;
            _vertices = (Vector3[])source._vertices.Clone();
            _normals = (Vector3[])source._normals.Clone();
            _colors = (Color[])source._colors.Clone();
            for (int i = 0; i < uvChannels.Length; i++) uvChannels[i] = (Vector2[])source.uvChannels[i]?.Clone();
            subMeshes = source.subMeshes.ConvertAll(t => (int[])t.Clone());
            indexFormat = source.indexFormat;
            bounds = source.bounds;
        }

        public Vector3[] vertices { get => (Vector3[])_vertices.Clone(); set => _vertices = Copy(value); }
        public int vertexCount => _vertices.Length;
        public Vector3[] normals { get => (Vector3[])_normals.Clone(); set => _normals = Copy(value); }
        public Color[] colors { get => (Color[])_colors.Clone(); set => _colors = Copy(value); }
        public Color32[] colors32
        {
            get => Array.ConvertAll(_colors, c => (Color32)c);
            set => _colors = value == null ? Array.Empty<Color>() : Array.ConvertAll(value, c => (Color)c);
        }
        public Vector2[] uv { get => GetUVs(0); set => uvChannels[0] = Copy(value); }
        public Vector2[] uv2 { get => GetUVs(1); set => uvChannels[1] = Copy(value); }

        public int subMeshCount
        {
            get => subMeshes.Count;
            set
            {
                while (subMeshes.Count < value) subMeshes.Add(Array.Empty<int>());
                if (subMeshes.Count > value) subMeshes.RemoveRange(value, subMeshes.Count - value);
            }
        }

        /// <summary>All submeshes' indices, one after another.</summary>
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (int[] t in subMeshes) all.AddRange(t);
                return all.ToArray();
            }
            set
            {
                if (!IndicesInRange(value)) return;
                // Bounds are left as they were, while Unity recalculates them when triangles are
                // assigned.
                subMeshes = new List<int[]> { Copy(value) };
            }
        }

        public void Clear(bool keepVertexLayout = true)
        {
            _vertices = Array.Empty<Vector3>();
            _normals = Array.Empty<Vector3>();
            _colors = Array.Empty<Color>();
            Array.Clear(uvChannels, 0, uvChannels.Length);
            for (int i = 0; i < subMeshes.Count; i++) subMeshes[i] = Array.Empty<int>();
            bounds = default;
        }

        public void SetVertices(List<Vector3> inVertices) => _vertices = inVertices.ToArray();
        public void SetVertices(Vector3[] inVertices) => vertices = inVertices;
        public void SetNormals(List<Vector3> inNormals) => _normals = inNormals.ToArray();
        public void SetNormals(Vector3[] inNormals) => normals = inNormals;
        public void SetColors(List<Color> inColors) => _colors = inColors.ToArray();
        public void SetColors(List<Color32> inColors) => _colors = inColors.ConvertAll(c => (Color)c).ToArray();
        public void SetColors(Color[] inColors) => colors = inColors;
        public void SetUVs(int channel, List<Vector2> uvs) => uvChannels[channel] = uvs.ToArray();
        public void SetUVs(int channel, Vector2[] uvs) => uvChannels[channel] = Copy(uvs);
        public void GetVertices(List<Vector3> vertices) { vertices.Clear(); vertices.AddRange(_vertices); }

        public Vector2[] GetUVs(int channel) => (Vector2[])uvChannels[channel]?.Clone() ?? Array.Empty<Vector2>();

        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds = true) =>
            SetTriangles(triangles.ToArray(), submesh, calculateBounds);

        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds = true)
        {
            if (submesh < 0 || submesh >= subMeshes.Count)
                throw new IndexOutOfRangeException("Specified submesh (" + submesh + ") is out of range. Must be greater or equal to 0 and less than subMeshCount (" + subMeshes.Count + ").");
            if (!IndicesInRange(triangles)) return;
            subMeshes[submesh] = Copy(triangles);
            if (calculateBounds) RecalculateBounds();
        }

        public int[] GetTriangles(int submesh) => (int[])subMeshes[submesh].Clone();
        public uint GetIndexCount(int submesh) => (uint)subMeshes[submesh].Length;
        public uint GetBaseVertex(int submesh) => 0;

        public uint GetIndexStart(int submesh)
        {
            uint start = 0;
            for (int i = 0; i < submesh; i++) start += (uint)subMeshes[i].Length;
            return start;
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0)
            {
                bounds = default;
                return;
            }
            Vector3 min = _vertices[0], max = _vertices[0];
            foreach (Vector3 v in _vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            var b = new Bounds();
            b.SetMinMax(min, max);
            bounds = b;
        }

        /// <summary>Each vertex gets the normalised sum of the face normals of the triangles that use it.</summary>
        public void RecalculateNormals()
        {
            var sums = new Vector3[_vertices.Length];
            foreach (int[] t in subMeshes)
            {
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    if (t[i] >= sums.Length || t[i + 1] >= sums.Length || t[i + 2] >= sums.Length) continue;
                    Vector3 a = _vertices[t[i]], b = _vertices[t[i + 1]], c = _vertices[t[i + 2]];
                    Vector3 face = Vector3.Cross(b - a, c - a).normalized;
                    sums[t[i]] += face;
                    sums[t[i + 1]] += face;
                    sums[t[i + 2]] += face;
                }
            }
            for (int i = 0; i < sums.Length; i++) sums[i] = sums[i].normalized;
            _normals = sums;
        }

        /// <summary>As in Unity, indices past the vertices are refused with an error and the old ones kept.</summary>
        private bool IndicesInRange(int[] indices)
        {
            // Only the range of each index is checked, so an index count that is not a multiple of
            // 3 is taken here, while Unity refuses it with an error.
            foreach (int i in indices ?? Array.Empty<int>())
            {
                if (i < 0 || i >= _vertices.Length)
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices. IndexCount: "
                        + indices.Length + ", VertexCount: " + _vertices.Length);
                    return false;
                }
            }
            return true;
        }

        private static T[] Copy<T>(T[] source) => source == null ? Array.Empty<T>() : (T[])source.Clone();
    }
}
