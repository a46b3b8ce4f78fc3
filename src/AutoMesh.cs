/*
 * Builds and draws small tile meshes for a grid. MeshData keeps reusable vertex, normal, UV and
 * index arrays for one Mesh and pushes them to it. MeshManager's static height helpers fill those
 * arrays for a top quad with optional side walls, and its instance methods build cached height
 * quads and path meshes whose arms follow a direction bitmask. MeshInstancer keeps a list of
 * InstanceHandle objects and a matching CPU array of positions copied into a ComputeBuffer. It
 * draws them either one mesh per handle or in one indirect instanced call, with dirty flags
 * putting off buffer rebinding and argument updates until Draw.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;

/// <summary>
/// Array sizes depend on the number of side quads, so callers must call ConfirmArrays before
/// writing into v, n, uv or t.
/// </summary>
public class MeshData
{
    public Mesh meshInstance;
    public Vector3[] v;
    public Vector3[] n;
    public Vector2[] uv;
    public int[] t;

    public MeshData(Mesh meshInstance)
    {
        this.meshInstance = meshInstance;
        // -1 never matches a real side count, so the first ConfirmArrays call always allocates.
        numInitializedSides = -1;
    }

    private int numInitializedSides;
    public void ConfirmArrays(int numSides)
    {
        // Arrays are reused while the side count is unchanged, so callers must overwrite every
        // slot they rely on.
        if (numInitializedSides != numSides)
        {
            // Clearing first keeps the old triangle indices from pointing past the end of a
            // smaller vertex array when the new one is assigned.
            meshInstance.Clear();
            // Six vertices for the top quad (two triangles with their own corners) plus four per
            // side; numSides 4 gives 22 vertices and 6 * 5 = 30 indices.
            v = new Vector3[6 + 4 * numSides];
            n = new Vector3[6 + 4 * numSides];
            uv = new Vector2[6 + 4 * numSides];
            t = new int[6 * (numSides + 1)];
            numInitializedSides = numSides;
        }
    }

    public void PushToMesh()
    {
        // Vertices are set before triangles so the indices are checked against the new vertex
        // count; RecalculateNormals then computes normals from the triangles after n is assigned,
        // and bounds are refreshed for culling.
        meshInstance.vertices = v;
        meshInstance.normals = n;
        meshInstance.uv = uv;
        meshInstance.triangles = t;
        meshInstance.RecalculateNormals();
        meshInstance.RecalculateBounds();
    }
}

/// <summary>
/// Keeps instances in a dense range 0..numInstances-1, where instanceHandles[i] and workingArray[i]
/// describe the same instance and positionBuffer holds a GPU copy of workingArray; removal swaps
/// the last instance into the gap to keep the range dense.
/// </summary>
public class MeshInstancer
{
    public readonly Mesh instanceMesh;
    /// <summary>
    /// Indirect draw arguments: index count, instance count, index start, base vertex and start
    /// instance, which stays 0.
    /// </summary>
    private readonly uint[] args = new uint[5];
    private readonly int subMeshIndex;
    private ComputeBuffer positionBuffer;
    private ComputeBuffer argsBuffer;
    private readonly List<InstanceHandle> instanceHandles;
    /// <summary>
    /// Either a Vector3[] of positions or a Vector4[] of position plus rotation, chosen once by
    /// allowRotation; its element type must match the stride of positionBuffer.
    /// </summary>
    private Array workingArray;
    public int numInstances;
    private Vector3 boundsCenter, boundsSize;

    private const int DefaultArraySize = 1000;
    private const int ArraySizeInterval = 1000;

    private const int ComputeBufferStride3 = 3 * sizeof(float);
    private const int ComputeBufferStride4 = 4 * sizeof(float);
    private float defaultWindAmount;

    /// <summary>
    /// Set when positionBuffer changed or was replaced, so Draw binds it into the property block
    /// again.
    /// </summary>
    private bool isMaterialBufferStale;
    /// <summary>
    /// Set when numInstances changed, so Draw rewrites args[1] in argsBuffer.
    /// </summary>
    private bool isInstanceCountStale;

    private readonly bool useRotationBuffer;

    private MaterialPropertyBlock positionPropertyBlock;
    private readonly int positionBufferPropertyIndex;

    private readonly Material instanceMaterial;

    private Bounds bounds;
    private RenderParams renderParams;
    private bool areRenderParamsStale;

    public MeshInstancer(Mesh meshToDraw, Material material, bool allowRotation)
    {
        instanceMesh = meshToDraw;
        areRenderParamsStale = true;
        
        instanceMaterial = material;
        defaultWindAmount = material != null ? material.GetFloat("_Wind") : 0f;
        // One element holding the five uints of args, the layout DrawMeshInstancedIndirect reads.
        argsBuffer = new ComputeBuffer(1, args.Length * sizeof(uint), ComputeBufferType.IndirectArguments);
        numInstances = 0;
        instanceHandles = new List<InstanceHandle>(DefaultArraySize);

        positionPropertyBlock = new MaterialPropertyBlock();
        positionBufferPropertyIndex = Shader.PropertyToID("positionBuffer");

        if (instanceMesh != null)
        {
            // subMeshIndex still holds its default 0 here, so any mesh with at least one submesh
            // uses submesh 0.
            subMeshIndex = Mathf.Clamp(subMeshIndex, 0, instanceMesh.subMeshCount - 1);
            args[0] = (uint)instanceMesh.GetIndexCount(subMeshIndex);
            args[1] = (uint)numInstances;
            args[2] = (uint)instanceMesh.GetIndexStart(subMeshIndex);
            args[3] = (uint)instanceMesh.GetBaseVertex(subMeshIndex);
        }
        else
        {
            subMeshIndex = 0;
            args[0] = args[1] = args[2] = args[3] = 0;
        }

        if (allowRotation)
        {
            useRotationBuffer = true;
            workingArray = new Vector4[DefaultArraySize];
            positionBuffer = new ComputeBuffer(DefaultArraySize, ComputeBufferStride4);
        }
        else
        {
            workingArray = new Vector3[DefaultArraySize];
            positionBuffer = new ComputeBuffer(DefaultArraySize, ComputeBufferStride3);
        }
        // Fixed culling bounds, 10000 units on each side around the origin, used for the whole
        // instanced batch.
        bounds = new Bounds(Vector3.zero, new Vector3(10000f, 10000f, 10000f));
    }

    public void SetWindMultiplier(float multiplier)
    {
        // This scales defaultWindAmount, the material's wind value read when the instancer was created.
        instanceMaterial.SetFloat("_Wind", defaultWindAmount * multiplier);
        // Makes the per-mesh path in Draw rebuild its RenderParams from the material.
        areRenderParamsStale = true;
    }

    /// <summary>
    /// Appends an instance at index numInstances-1, writes its data to the CPU array and GPU
    /// buffer, and returns that index; RemoveInstance later relies on the handle's instanceIndex
    /// matching it.
    /// </summary>
    public int AddInstanceData(InstanceHandle handle)
    {
        numInstances++;
        int index = numInstances - 1;
        bool computeBufferResized = false;
        // Grows when the count reaches capacity, one slot early: with capacity 1000, the 1000th
        // add makes a new size of 1000 + 1000 = 2000.
        if (numInstances >= workingArray.Length)
        {
            int newSize = numInstances + ArraySizeInterval;
            if (positionBuffer != null)
            {
                // A ComputeBuffer cannot be resized, so a larger one replaces it.
                positionBuffer.Dispose();
                positionBuffer = null;
            }
            computeBufferResized = true;
            if (useRotationBuffer)
            {
                Vector4[] newArray = new Vector4[newSize];
                workingArray.CopyTo(newArray, 0);
                workingArray = newArray;
                positionBuffer = new ComputeBuffer(newSize, ComputeBufferStride4);
            }
            else
            {
                Vector3[] newArray = new Vector3[newSize];
                workingArray.CopyTo(newArray, 0);
                workingArray = newArray;
                positionBuffer = new ComputeBuffer(newSize, ComputeBufferStride3);
            }
        }

        if (useRotationBuffer)
        {
            ((Vector4[])workingArray)[index] = handle.positionAndRotationData;
        }
        else
        {
            ((Vector3[])workingArray)[index] = handle.positionData;
        }

        if (computeBufferResized)
        {
            // The new buffer starts empty, so every live instance is uploaded; otherwise only the
            // new slot is.
            positionBuffer.SetData(workingArray, 0, 0, numInstances);
        }
        else
        {
            positionBuffer.SetData(workingArray, index, index, 1);
        }
        
        instanceHandles.Add(handle);
        handle.renderInstanceGroup = this;
        // Draw then binds the possibly new buffer and updates the instance count in args.
        isMaterialBufferStale = true;
        isInstanceCountStale = true;
        return index;
    }

    /// <summary>
    /// Overwrites slot handleIndex with the handle's current data and uploads only that element;
    /// handleIndex must be a live index below numInstances.
    /// </summary>
    public void UpdateInstance(InstanceHandle updatedHandle, int handleIndex)
    {
        int index = handleIndex;
        if (useRotationBuffer)
        {
            ((Vector4[])workingArray)[index] = updatedHandle.positionAndRotationData;
        }
        else
        {
            ((Vector3[])workingArray)[index] = updatedHandle.positionData;
        }
        positionBuffer.SetData(workingArray, index, index, 1);
        isMaterialBufferStale = true;
    }

    /// <summary>
    /// The last instance fills the removed slot so indices stay dense. With 5 instances, removing
    /// index 1: the handle at 4 gets instanceIndex 1 and moves to list slot 1, list slot 4 is
    /// dropped, and its data is copied to array slot 1 and uploaded. Removing the last index only
    /// drops the list entry.
    /// </summary>
    public void RemoveInstance(InstanceHandle removedHandle)
    {
        // Also keeps lastIndex from becoming -1.
        if (numInstances == 0)
        {
            return;
        }
        
        int lastIndex = numInstances - 1;
        int removedIndex = removedHandle.instanceIndex;
        if (removedIndex != lastIndex)
        {
            InstanceHandle lastHandle = instanceHandles[lastIndex];
            lastHandle.instanceIndex = removedIndex;
            instanceHandles[removedIndex] = lastHandle;
            // move the last instance into the removed slot, leaving the last index space empty
            instanceHandles.RemoveAt(lastIndex);
            if (useRotationBuffer)
            {
                ((Vector4[])workingArray)[removedIndex] = lastHandle.positionAndRotationData;
            }
            else
            {
                ((Vector3[])workingArray)[removedIndex] = lastHandle.positionData;
            }
            positionBuffer.SetData(workingArray, removedIndex, removedIndex, 1);
            isMaterialBufferStale = true;
        }
        else
        {
            instanceHandles.RemoveAt(lastIndex);
        }

        numInstances--;
        // The old tail element stays in the arrays but falls outside the drawn range once args[1]
        // is updated.
        isInstanceCountStale = true;
    }

    /// <summary>
    /// Binds the current positionBuffer to the shader property positionBuffer in the block passed
    /// to the instanced draw; needed after every buffer replacement.
    /// </summary>
    private void UpdateBuffers()
    {
        positionPropertyBlock.SetBuffer(positionBufferPropertyIndex, positionBuffer);

        isMaterialBufferStale = false;
    }

    /// <summary>
    /// Forgets all instances without shrinking arrays or buffers; with numInstances 0 Draw draws
    /// nothing, so args need no update here.
    /// </summary>
    public void Reset()
    {
        numInstances = 0;
        UpdateBuffers();
        instanceHandles.Clear();
    }

    public void Dispose()
    {
        // Releases only the GPU buffers; the mesh and material are not released here.
        positionBuffer?.Release();
        positionBuffer = null;
        argsBuffer?.Release();
        argsBuffer = null;
    }

    public override string ToString()
    {
        // Largest instanceIndex among handles, -1 if none; set beside numInstances and the list
        // count, it shows whether indices stayed dense.
        int maxIndex = -1;
        foreach(InstanceHandle h in instanceHandles)
        {
            if (h.instanceIndex > maxIndex)
            {
                maxIndex = h.instanceIndex;
            }
        }
        return instanceMaterial.mainTexture.name + ": numInstances " + numInstances.ToString() + " last " + maxIndex.ToString() + " count " + instanceHandles.Count;
    }

    /// <summary>
    /// Draws nothing with no instances. Without instancing, each handle is drawn with its own
    /// matrix; otherwise stale flags are resolved and one indirect call draws numInstances copies.
    /// </summary>
    public void Draw()
    {
        if (numInstances > 0)
        {
            if (RenderManager.Instance.useMeshInstancing == false)
            {
                if (areRenderParamsStale == true)
                {
                    renderParams = new RenderParams(instanceMaterial);
                    renderParams.shadowCastingMode = RenderManager.Instance.shadowMode;
                    areRenderParamsStale = false;
                }

                for (int i = 0; i < numInstances; i++)
                {
                    InstanceHandle handle = instanceHandles[i];
                    Matrix4x4 objectToWorldMatrix;
                    if (useRotationBuffer)
                    {
                        // rotationData is in radians and turns the mesh about the Y axis only;
                        // this path always draws submesh 0.
                        Quaternion yRotation = Quaternion.Euler(0f, (handle.rotationData * Mathf.Rad2Deg), 0f);
                        objectToWorldMatrix = Matrix4x4.TRS(handle.positionData, yRotation, Vector3.one);
                    }
                    else
                    {
                        objectToWorldMatrix = Matrix4x4.Translate(handle.positionData);
                    }
                    Graphics.RenderMesh(renderParams, instanceMesh, 0, objectToWorldMatrix);
                }
                return;
            }

            if (isMaterialBufferStale)
            {
                UpdateBuffers();
            }

            if (isInstanceCountStale)
            {
                // args[1] is the instance count; the other entries were fixed in the constructor.
                args[1] = (uint)numInstances;
                if (argsBuffer == null)
                {
                    Debug.Log("null args buffer");
                }
                argsBuffer?.SetData(args);
                isInstanceCountStale = false;
            }

            // per instance translation is read by the shader from the position buffer in the property block
            Graphics.DrawMeshInstancedIndirect(instanceMesh, subMeshIndex, instanceMaterial, bounds, argsBuffer, 0, positionPropertyBlock, RenderManager.Instance.shadowMode, true);
            
        }
    }
}

/// <summary>
/// Singleton set in Awake; the static SetPreviewTileProperties and SetBorders read the instance, so
/// Awake must have run first. UR, LR, LL and UL index corner heights in the same order as the
/// corner arrays of AssignQuadHeights and AssignMeshHeights: +x+z, +x-z, -x-z, -x+z.
/// </summary>
public class MeshManager : MonoBehaviour
{
    public static int UR = 0;
    public static int LR = 1;
    public static int LL = 2;
    public static int UL = 3;

    static MeshManager instance;
    public static MeshManager Instance
    {
        get
        {
            return instance;
        }
    }

    private MaterialPropertyBlock previewTilePropertyBlock;
    private MaterialPropertyBlock borderTilePropertyBlock;

    /// <summary>
    /// Scratch lists reused by MeshWithHeights and MeshWithDirections and cleared at the start of
    /// each build.
    /// </summary>
    List<Vector3> verts;
    List<Vector3> normals;
    List<Vector2> uvs;
    bool[] dirs;

    /// <summary>
    /// Fixed data for a quad built from six unshared vertices: identity indices and UVs (1,1),
    /// (1,0), (0,0), then (0,0), (0,1), (1,1).
    /// </summary>
    private int[] quadTris;
    private Vector3[] reusableVerts;
    private Vector2[] reusableUVs;

    void Awake()
    {
        previewTilePropertyBlock = new MaterialPropertyBlock();
        borderTilePropertyBlock = new MaterialPropertyBlock();
        instance = this;
        verts = new List<Vector3>(20);
        normals = new List<Vector3>(20);
        uvs = new List<Vector2>();
        dirs = new bool[4];
        customMeshes = new Dictionary<int, Mesh>();
        reusableVerts = new Vector3[6];
        quadTris = new int[6];
        quadTris[0] = 0;
        quadTris[1] = 1;
        quadTris[2] = 2;
        quadTris[3] = 3;
        quadTris[4] = 4;
        quadTris[5] = 5;
        reusableUVs = new Vector2[6];
        reusableUVs[0] = new Vector2(1, 1);
        reusableUVs[1] = new Vector2(1, 0);
        reusableUVs[2] = new Vector2(0, 0);
        reusableUVs[3] = new Vector2(0, 0);
        reusableUVs[4] = new Vector2(0, 1);
        reusableUVs[5] = new Vector2(1, 1);
    }

    private float CalcHeight(float x, float z, float[] corners)
    {
        float uMix;
        if (x <= z)
        {
            // Upper-left triangle LL, UL, UR; the lower-right corner is taken as LL + UR - UL.
            uMix = corners[LL] + (corners[UR] - corners[UL]);
            
            float lSide = Mathf.Lerp(corners[LL], corners[UL], z + .5f);
            float rSide = Mathf.Lerp(uMix, corners[UR], z + .5f);
            // Mathf.Lerp clamps t to 0..1, so points outside the square take edge heights; 0.02
            // lifts the result slightly above the interpolated surface.
            return (Mathf.Lerp(lSide, rSide, x + .5f)) + .02f;
            
        }
        // Lower-right triangle LL, LR, UR; the upper-left corner is taken as UR + LL - LR.
        uMix = corners[UR] + (corners[LL] - corners[LR]);

        float left = Mathf.Lerp(corners[LL], uMix, z + .5f);
        float right = Mathf.Lerp(corners[LR], corners[UR], z + .5f);
        return (Mathf.Lerp(left, right, x + .5f)) + .02f;
    }

    private Vector3 GetVector(float x, float z, float[] corners)
    {
        return new Vector3(x, CalcHeight(x, z, corners), z);
    }

    private Dictionary<int, Mesh> customMeshes;
    /// <summary>
    /// Returns one cached quad per combinedCorners value, so every caller with the same key gets
    /// the same Mesh object; entries are never removed here.
    /// </summary>
    public Mesh MeshWithHeights(int combinedCorners)
    {
        if (customMeshes.TryGetValue(combinedCorners, out Mesh mesh))
        {
            return mesh;
        }

        mesh = new Mesh();
        customMeshes[combinedCorners] = mesh;
        mesh.Clear();
        verts.Clear();
        normals.Clear();
        uvs.Clear();

        for (int i = 0; i < 4; i++)
        {
            Vector3 cornerDir = GridPos.VectorForBlockDir(i + 4);
            // Each corner's height index is 8 bits at offset i*8, each step being 0.5 units of
            // height; the corner's x and z come from VectorForBlockDir(i + 4), halved.
            int heightIndex = GameUtility.ExtractedBits(combinedCorners, 8, i * 8);
            Vector3 v = new Vector3(cornerDir.x * .5f, heightIndex * .5f, cornerDir.z * .5f);
            verts.Add(v);
        }

        // Two triangles without shared vertices, corners 0,1,2 and 2,3,0, matching quadTris and
        // reusableUVs.
        reusableVerts[0] = verts[0];
        reusableVerts[1] = verts[1];
        reusableVerts[2] = verts[2];
        reusableVerts[3] = verts[2];
        reusableVerts[4] = verts[3];
        reusableVerts[5] = verts[0];
        mesh.SetVertices(reusableVerts);
        mesh.SetUVs(0, reusableUVs);
        mesh.triangles = quadTris;
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        return mesh;
    }

    // Mesh with directions
    public Mesh MeshWithDirections(int dirCombined, float[] corners)
    {
        // Builds a new, uncached mesh: a centre square of half-width 0.35 plus one arm out to the
        // tile edge at 0.5 for each of bits 0..3 set in dirCombined (bit 0 +z, 1 +x, 2 -z, 3 -x),
        // with heights from CalcHeight over corners; higher bits are ignored.
        Mesh mesh = new Mesh();

        float sideX = .35f;
        float sideZ = .35f;
        float sideXLong = .5f;
        float sideZLong = .5f;

        mesh.Clear();

        verts.Clear();
        normals.Clear();
        uvs.Clear();

        for (int i = 0; i < 4; i++)
        {
            if ((1 << i & dirCombined) > 0)
            {
                dirs[i] = true;
            }
            else
            {
                dirs[i] = false;
            }
        }
        // One six-index block for the centre plus one per arm: dirCombined 5 (bits 0 and 2) gives
        // vertCount 3, 18 indices and 10 vertices.
        int vertCount = 1;
        for (int i = 0; i < 4; i++)
        {
            if (dirs[i])
            {
                vertCount += 1;
            }
        }


        Vector3 ur = GetVector(sideX, sideZ, corners);
        Vector3 lr = GetVector(sideX, -sideZ, corners);
        Vector3 ll = GetVector(-sideX, -sideZ, corners);
        Vector3 ul = GetVector(-sideX, sideZ, corners);

        verts.Add(ur);
        verts.Add(lr);
        verts.Add(ll);
        verts.Add(ll);
        verts.Add(ul);
        verts.Add(ur);

        // Face normals of the centre's two triangles; arms on the +z and +x sides reuse
        // inNormal01, the others outNormal01.
        Vector3 outNormal01 = NormalForTri(ul, lr, ll);
        Vector3 inNormal01 = NormalForTri(ur, lr, ul);

        normals.Add(inNormal01);
        normals.Add(inNormal01);
        normals.Add(inNormal01);

        normals.Add(outNormal01);
        normals.Add(outNormal01);
        normals.Add(outNormal01);


        // Arm vertices are appended in bit order, two per set bit, the same order the triangle
        // loop below assumes.
        for (int i = 0; i < 4; i++)
        {
            
            if(dirs[i])
            {
                if (i == 0)
                {
                    verts.Add(GetVector(-sideX, sideZLong, corners));
                    verts.Add(GetVector(sideX, sideZLong, corners));

                    normals.Add(inNormal01);
                    normals.Add(inNormal01);
                }
                if (i == 1)
                {
                    verts.Add(GetVector(sideXLong, sideZ, corners));
                    verts.Add(GetVector(sideXLong, -sideZ, corners));

                    normals.Add(inNormal01);
                    normals.Add(inNormal01);
                }
                if(i == 2)
                {
                    verts.Add(GetVector(sideX, -sideZLong, corners));
                    verts.Add(GetVector(-sideX, -sideZLong, corners));

                    normals.Add(outNormal01);
                    normals.Add(outNormal01);
                }
                if(i == 3)
                {
                    verts.Add(GetVector(-sideXLong, -sideZ, corners));
                    verts.Add(GetVector(-sideXLong, sideZ, corners));

                    normals.Add(outNormal01);
                    normals.Add(outNormal01);
                }
            }
        }
        mesh.SetVertices(verts);
        mesh.SetNormals(normals);
        foreach(Vector3 v in verts)
        {
            // UVs are the vertex x and z, so they run from -0.5 to 0.5 rather than 0 to 1.
            uvs.Add(new Vector2(v.x, v.z));
        }
        mesh.SetUVs(0, uvs);
        int[] tris = new int[vertCount * 6];
        tris[0] = 0;
        tris[1] = 1;
        tris[2] = 2;
        tris[3] = 3;
        tris[4] = 4;
        tris[5] = 5;
        int curVert = 6;
        int curTri = 6;
        for (int i = 0; i < 4; i++)
        {
            if(dirs[i])
            {
                // Each arm joins two centre vertices on its inner edge to its two outer vertices;
                // for bit 0 that is centre vertices 4 (ul) and 5 (ur), giving triangles (4,
                // curVert, 5) and (5, curVert, curVert+1).
                int firstVert = 0;
                int secondVert = 0;
                if(i == 0)
                {
                    firstVert = 4;
                    secondVert = 5;
                }
                else if(i == 1)
                {
                    firstVert = 0;
                    secondVert = 1;
                }
                else if(i == 2)
                {
                    firstVert = 1;
                    secondVert = 2;
                }
                else if(i == 3)
                {
                    firstVert = 3;
                    secondVert = 4;
                }
                tris[curTri] = firstVert;
                tris[curTri + 1] = curVert;
                tris[curTri + 2] = secondVert;

                tris[curTri + 3] = secondVert;
                tris[curTri + 4] = curVert;
                tris[curTri + 5] = curVert + 1;
                curVert += 2;
                curTri += 6;
            }
        }
        mesh.triangles = tris;

        return mesh;
    }

    /// <summary>
    /// Cross product of the two edges from p1, not normalized; its length is twice the triangle's
    /// area and its direction follows the winding p1, p2, p3.
    /// </summary>
    private static Vector3 NormalForTri(Vector3 p1, Vector3 p2, Vector3 p3)
    {
        Vector3 a1 = p2 - p1;
        Vector3 a2 = p3 - p1;
        return new Vector3((a1.y * a2.z - a1.z * a2.y),
                    (a1.z * a2.x - a1.x * a2.z),
                    (a1.x * a2.y - a1.y * a2.x));
    }

    /// <summary>
    /// Fills meshData with one top quad whose corners take heights in UR, LR, LL, UL order, then
    /// pushes it to the mesh; heights needs at least four entries.
    /// </summary>
    public static void AssignQuadHeights(MeshData meshData, float[] heights)
    {
        Vector3[] corners = new Vector3[4];

        corners[0] = new Vector3(.5f, heights[0], .5f);
        corners[1] = new Vector3(.5f, heights[1], -.5f);
        corners[2] = new Vector3(-.5f, heights[2], -.5f);
        corners[3] = new Vector3(-.5f, heights[3], .5f);

        meshData.ConfirmArrays(0);

        Vector3[] v = meshData.v;
        Vector3[] n = meshData.n;
        Vector2[] uv = meshData.uv;
        int[] t = meshData.t;

        v[0] = corners[0];
        v[1] = corners[1];
        v[2] = corners[2];
        v[3] = corners[2];
        v[4] = corners[3];
        v[5] = corners[0];

        t[0] = 0;
        t[1] = 1;
        t[2] = 2;
        
        t[3] = 3;
        t[4] = 4;
        t[5] = 5;

        
        // Vertex 0 takes the first triangle's normal, vertex 5 the second's, and the rest their
        // halfway blend.
        Vector3 normal01 = NormalForTri( v[t[0]],v[t[1]],v[t[2]]);
        Vector3 normal02 = NormalForTri(v[t[3]], v[t[4]], v[t[5]]);
        Vector3 normalMid = Vector3.Lerp(normal01, normal02, .5f);
        n[0] = normal01;
        n[1] = normalMid;
        n[2] = normalMid;
        n[3] = normalMid;
        n[4] = normalMid;
        n[5] = normal02;

        Vector2 uv00 = new Vector2(1, 1);
        Vector2 uv01 = new Vector2(1, 0);
        Vector2 uv02 = new Vector2(0, 0);
        Vector2 uv03 = new Vector2(0, 1);

        uv[0] = uv00;
        uv[1] = uv01;
        uv[2] = uv02;
        uv[3] = uv02;
        uv[4] = uv03;
        uv[5] = uv00;

        meshData.PushToMesh();
    }

    /// <summary>
    /// Like AssignQuadHeights, and with drawSides adds four walls dropping from each top edge
    /// (heights) to baseHeights; both arrays need four entries in UR, LR, LL, UL order. All slots
    /// for the chosen side count are rewritten, so reused arrays keep no old data.
    /// </summary>
    public static void AssignMeshHeights(MeshData meshData, float[] heights, float[] baseHeights, bool drawSides)
    {
        Vector3[] outCorners = new Vector3[4];
        Vector3[] inCorners = new Vector3[4];
        
        outCorners[0] = new Vector3(.5f, heights[0], .5f);
        outCorners[1] = new Vector3(.5f, heights[1], -.5f);
        outCorners[2] = new Vector3(-.5f, heights[2], -.5f);
        outCorners[3] = new Vector3(-.5f, heights[3], .5f);

        inCorners[0] = new Vector3(.5f, baseHeights[0], .5f);
        inCorners[1] = new Vector3(.5f, baseHeights[1], -.5f);
        inCorners[2] = new Vector3(-.5f, baseHeights[2], -.5f);
        inCorners[3] = new Vector3(-.5f, baseHeights[3], .5f);

        int numSides = drawSides ? 4 : 0;
        
        meshData.ConfirmArrays(numSides);

        Vector3[] v = meshData.v;
        Vector3[] n = meshData.n;
        Vector2[] uv = meshData.uv;
        int[] t = meshData.t;

        v[0] = outCorners[0];
        v[1] = outCorners[1];
        v[2] = outCorners[2];
        v[3] = outCorners[2];
        v[4] = outCorners[3];
        v[5] = outCorners[0];

        int curVertIndex = 6;

        if (drawSides)
        {
            // Each wall has four vertices: top of one corner, its base, the next corner's base,
            // then the next corner's top, going UR, LR, LL, UL and back to UR.
            v[curVertIndex + 0] = outCorners[0];
            v[curVertIndex + 1] = inCorners[0];
            v[curVertIndex + 2] = inCorners[1];
            v[curVertIndex + 3] = outCorners[1];
            v[curVertIndex + 4] = outCorners[1];
            v[curVertIndex + 5] = inCorners[1];
            v[curVertIndex + 6] = inCorners[2];
            v[curVertIndex + 7] = outCorners[2];
            v[curVertIndex + 8] = outCorners[2];
            v[curVertIndex + 9] = inCorners[2];
            v[curVertIndex + 10] = inCorners[3];
            v[curVertIndex + 11] = outCorners[3];
            v[curVertIndex + 12] = outCorners[3];
            v[curVertIndex + 13] = inCorners[3];
            v[curVertIndex + 14] = inCorners[0];
            v[curVertIndex + 15] = outCorners[0];
        }

        t[0] = 0;
        t[1] = 1;
        t[2] = 2;
        
        t[3] = 3;
        t[4] = 4;
        t[5] = 5;

        for(int i = 0; i < numSides; i++)
        {
            // Wall i uses vertices from 6+4i and indices from 6+6i; for wall 0 that is vertices
            // 6..9 and triangles (6, 7, 9) and (9, 7, 8).
            int vertIndex = 6 + i * 4;
            int triangleIndex = 6 + i * 6;
            t[triangleIndex] = vertIndex;
            t[triangleIndex + 1] = vertIndex + 1;
            t[triangleIndex + 2] = vertIndex + 3;
            t[triangleIndex + 3] = vertIndex + 3;
            t[triangleIndex + 4] = vertIndex + 1;
            t[triangleIndex + 5] = vertIndex + 2;
        }
        
        Vector3 normal01 = NormalForTri( v[t[0]],v[t[1]],v[t[2]]);
        Vector3 normal02 = NormalForTri(v[t[3]], v[t[4]], v[t[5]]);
        Vector3 normalMid = Vector3.Lerp(normal01, normal02, .5f);
        n[0] = normal01;
        n[1] = normalMid;
        n[2] = normalMid;
        n[3] = normalMid;
        n[4] = normalMid;
        n[5] = normal02;
        
        if(drawSides)
        {
            // The four vertices of a wall share one flat axis normal, assigned per wall in the
            // order below.
            Vector3 oldMinZ = new Vector3(0f, 0f, -1f);
            Vector3 oldMinX = new Vector3(-1f, 0f, 0f);
            Vector3 oldMaxZ = new Vector3(0f, 0f, 1f);
            Vector3 oldMaxX = new Vector3(1f, 0f, 0f);
            n[curVertIndex + 0] = oldMinZ;
            n[curVertIndex + 1] = oldMinZ;
            n[curVertIndex + 2] = oldMinZ;
            n[curVertIndex + 3] = oldMinZ;
            n[curVertIndex + 4] = oldMinX;
            n[curVertIndex + 5] = oldMinX;
            n[curVertIndex + 6] = oldMinX;
            n[curVertIndex + 7] = oldMinX;
            n[curVertIndex + 8] = oldMaxZ;
            n[curVertIndex + 9] = oldMaxZ;
            n[curVertIndex + 10] = oldMaxZ;
            n[curVertIndex + 11] = oldMaxZ;
            n[curVertIndex + 12] = oldMaxX;
            n[curVertIndex + 13] = oldMaxX;
            n[curVertIndex + 14] = oldMaxX;
            n[curVertIndex + 15] = oldMaxX;
        }

        Vector2 uv00 = new Vector2(1, 1);
        Vector2 uv01 = new Vector2(1, 0);
        Vector2 uv02 = new Vector2(0, 0);
        Vector2 uv03 = new Vector2(0, 1);

        uv[0] = uv00;
        uv[1] = uv01;
        uv[2] = uv02;
        uv[3] = uv02;
        uv[4] = uv03;
        uv[5] = uv00;

        if (drawSides)
        {
            // Each wall maps its top, base, next base and next top to (1,1), (1,0), (0,0), (0,1).
            uv[curVertIndex + 0] = uv00;
            uv[curVertIndex + 1] = uv01;
            uv[curVertIndex + 2] = uv02;
            uv[curVertIndex + 3] = uv03;
            uv[curVertIndex + 4] = uv00;
            uv[curVertIndex + 5] = uv01;
            uv[curVertIndex + 6] = uv02;
            uv[curVertIndex + 7] = uv03;
            uv[curVertIndex + 8] = uv00;
            uv[curVertIndex + 9] = uv01;
            uv[curVertIndex + 10] = uv02;
            uv[curVertIndex + 11] = uv03;
            uv[curVertIndex + 12] = uv00;
            uv[curVertIndex + 13] = uv01;
            uv[curVertIndex + 14] = uv02;
            uv[curVertIndex + 15] = uv03;
        }

        meshData.PushToMesh();
    }

    /// <summary>
    /// One property block on the singleton is reused for every preview tile: both values are set on
    /// it, then it is applied to the renderer.
    /// </summary>
    public static void SetPreviewTileProperties(MeshRenderer r, Vector4 vec, Color c)
    {
        instance.previewTilePropertyBlock.SetVector("_HeightCode", vec);
        instance.previewTilePropertyBlock.SetColor("_Color", c);
        r.SetPropertyBlock(instance.previewTilePropertyBlock);
    }

    public static void SetBorders(MeshRenderer r, int borderFlags)
    {
        // The flag bits reach the shader as one float value.
        instance.borderTilePropertyBlock.SetFloat("_BorderFlags", (float) borderFlags);
        r.SetPropertyBlock(instance.borderTilePropertyBlock);
    }
}
