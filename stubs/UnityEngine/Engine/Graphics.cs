// Stand-in for Unity's UnityEngine.Graphics, RenderParams and ComputeBuffer (not the engine): draw calls are rendering output, buffers hold their data.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public struct RenderParams
    {
        public Material material;
        public ShadowCastingMode shadowCastingMode;
        public bool receiveShadows;
        public int layer;
        public MaterialPropertyBlock matProps;

        public RenderParams(Material mat)
        {
            material = mat;
            shadowCastingMode = ShadowCastingMode.On;
            receiveShadows = true;
            layer = 0;
            matProps = null;
        }
    }

    public enum ComputeBufferType { Default = 0, Raw = 1, Append = 2, Counter = 4, Constant = 8, Structured = 16, IndirectArguments = 256 }

    /// <summary>A buffer of count elements of stride bytes; the data set on it is kept in memory.</summary>
    public sealed class ComputeBuffer : IDisposable
    {
        private Array data;
        private bool released;

        public int count { get; }
        public int stride { get; }
        public ComputeBufferType type { get; }

        public ComputeBuffer(int count, int stride, ComputeBufferType type = ComputeBufferType.Default)
        {
            if (count <= 0) throw new ArgumentException("Attempting to create a zero length compute buffer", nameof(count));
            this.count = count;
            this.stride = stride;
            this.type = type;
        }

        public bool IsValid() => !released;

        public void SetData(Array data) => SetData(data, 0, 0, data.Length);

        public void SetData(Array data, int managedBufferStartIndex, int computeBufferStartIndex, int count)
        {
            if (released) throw new ObjectDisposedException(nameof(ComputeBuffer));
            if (computeBufferStartIndex < 0 || count < 0 || computeBufferStartIndex + count > this.count)
                throw new ArgumentException("Bad indices/count arguments (managedBufferStartIndex:" + managedBufferStartIndex
                    + " computeBufferStartIndex:" + computeBufferStartIndex + " count:" + count + ")");
            Type element = data.GetType().GetElementType();
            // Setting an array of another element type replaces the whole stored array and drops
            // what was set before, while Unity's buffer is untyped GPU memory that keeps its
            // earlier elements.
            if (this.data == null || this.data.GetType().GetElementType() != element) this.data = Array.CreateInstance(element, this.count);
            Array.Copy(data, managedBufferStartIndex, this.data, computeBufferStartIndex, count);
        }

        public void GetData(Array data)
        {
            if (this.data != null) Array.Copy(this.data, data, Math.Min(data.Length, count));
        }

        public void Release()
        {
            released = true;
            data = null;
        }

        public void Dispose() => Release();
    }

    // Every call here draws to the screen, which a host without a graphics device does not have: nothing is drawn.
    public static class Graphics
    {
        public static void RenderMesh(RenderParams rparams, Mesh mesh, int submeshIndex, Matrix4x4 objectToWorld) { }

        public static void RenderMesh(ref RenderParams rparams, Mesh mesh, int submeshIndex, Matrix4x4 objectToWorld) { }

        public static void RenderMeshInstanced<T>(RenderParams rparams, Mesh mesh, int submeshIndex, List<T> instanceData,
            int instanceCount = -1, int startInstance = 0) where T : struct { }

        public static void DrawMeshInstancedIndirect(Mesh mesh, int submeshIndex, Material material, Bounds bounds,
            ComputeBuffer bufferWithArgs, int argsOffset = 0, MaterialPropertyBlock properties = null,
            ShadowCastingMode castShadows = ShadowCastingMode.On, bool receiveShadows = true) { }
    }
}
