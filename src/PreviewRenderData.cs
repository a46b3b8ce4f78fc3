/*
 * Holds a mesh, a material and a transform matrix for drawing one preview item.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class PreviewRenderData
{
    public Mesh mesh;
    public Material material;
    public Matrix4x4 transformMatrix;
}
