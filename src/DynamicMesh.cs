/*
 * Rebuilds one mesh from a map of grid cells to highlight types, turning each cell into a quad
 * whose corner heights come from BlockValidator's placement corners and whose colour comes from
 * the highlight type. The vertex, colour, UV and index lists persist between calls and are cleared
 * each time so their capacity is reused. Awake must run before SetMeshFromValues.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Used for the tile loading animation.
/// </summary>
public class DynamicMesh : MonoBehaviour
{
    public MeshFilter surfaceMeshFilter;
    Mesh mesh;

    List<Vector3> vertices;
    List<Vector2> uvs;
    List<Color32> colors;
    List<int> triangles;
    /// <summary>
    /// UVs listed in the same corner order as the vertices built below, appended once per cell.
    /// </summary>
    readonly List<Vector2> reusableUVs4 = new()
    {
        new Vector2(1f, 1f),
        new Vector2(1f, 0f),
        new Vector2(0f, 0f),
        new Vector2(0f, 1f),
    };

    // Use this for initialization
    void Awake()
    {
        // Reading .mesh on the filter gives this object its own mesh instance to rewrite.
        mesh = surfaceMeshFilter.mesh;
        vertices = new List<Vector3>(1000);
        uvs = new List<Vector2>(1000);
        colors = new List<Color32>(1000);
        triangles = new List<int>(1000);
    }

    public void SetMeshFromValues(Dictionary<GridPos, HighlightType> dictionary, bool clampToSeaLevel = false)
    {
        // 32-bit indices lift the 65,535 limit of 16-bit ones; at four vertices per cell, more
        // than 16,384 cells would otherwise overflow it.
        mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
        vertices.Clear();
        colors.Clear();
        uvs.Clear();
        triangles.Clear();
        // An empty map hides the object and leaves the previous mesh data in place.
        if (dictionary.Count == 0)
        {
            gameObject.SetActive(false);
            return;
        }
        else
        {
            gameObject.SetActive(true);
        }
        int index = 0;
        foreach (var kvp in dictionary)
        {
            GridPos coord = kvp.Key;
            HighlightType highlightType = kvp.Value;
            // Fills the shared BlockValidator.reusableCorners buffer for this cell; it is read
            // right away, before the next cell overwrites it.
            BlockValidator.LoadCurrentAndAdditionalPlacementCorners(coord);
            // Clamping writes into the shared buffer and lifts each negative corner height to 0,
            // so -1.5 becomes 0.
            if (clampToSeaLevel)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (BlockValidator.reusableCorners[i] < 0)
                    {
                        BlockValidator.reusableCorners[i] = 0;
                    }
                }
            }
            float[] corners = BlockValidator.reusableCorners;
            Color32 color = ColorManager.ColorForDynamicPreviewTileHighlight(highlightType);
            for (int i = 0; i < 4; i++)
            {
                Vector3 v;
                // Corner order around the cell centre is +x+z, +x-z, -x-z, -x+z, matching
                // reusableUVs4.
                switch (i)
                {
                    case 0:
                        v = new Vector3(coord.x + 0.5f, corners[i], coord.z + 0.5f);
                        break;
                    case 1:
                        v = new Vector3(coord.x + 0.5f, corners[i], coord.z - 0.5f);
                        break;
                    case 2:
                        v = new Vector3(coord.x - 0.5f, corners[i], coord.z - 0.5f);
                        break;
                    case 3:
                        v = new Vector3(coord.x - 0.5f, corners[i], coord.z + 0.5f);
                        break;
                    default:
                        v = new Vector3();
                        break;
                }
                vertices.Add(v);
                colors.Add(color);
            }

            // Two triangles per quad, 0-1-2 and 2-3-0; for example, the third cell (index 2) uses
            // vertices 8 to 11.
            int t = index * 4;
            triangles.Add(t);
            triangles.Add(t + 1);
            triangles.Add(t + 2);
            triangles.Add(t + 2);
            triangles.Add(t + 3);
            triangles.Add(t);
            uvs.AddRange(reusableUVs4);
            index++;
        }

        // Clearing first keeps the old triangles from indexing past a shorter new vertex list
        // while the data is replaced.
        mesh.Clear();
        mesh.SetVertices(vertices);
        mesh.SetTriangles(triangles, 0);
        mesh.SetColors(colors);
        mesh.SetUVs(0, uvs);
        mesh.RecalculateBounds();
    }
}
