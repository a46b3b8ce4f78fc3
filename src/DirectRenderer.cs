using System;
using System.Collections.Generic;
using UnityEngine;

//"Direct" rendering meaning we aren't using Unity's MeshRenderer component.
//Each component is responsible for tracking their own matrix4x4 and feeding it to RenderManager.
public class DirectRenderer
{
    public Mesh mesh;
    public RenderParams renderParams;
    /// <summary>
    /// Only the first instanceCount entries are live. Slots past that are kept and overwritten by
    /// AddRenderSource, so list Count can exceed instanceCount.
    /// </summary>
    public readonly List<Matrix4x4> instData = new(1000);
    public readonly List<IDirectRenderSource> renderSources = new(1000);
    public bool ignoreRotation;
    public bool isHidden;

    public int materialHashCode; //used for sorting and to group renderers together if they use the same material
    public int instanceCount { get; private set; } //0 if it's stale and ready to re-use
    public Color baselineColor = Color.white;

    public DirectRenderer()
    {
    }

    public DirectRenderer(ScriptableRenderDef renderDef)
    {
        this.mesh = renderDef.mesh;
        this.renderParams = new RenderParams(renderDef.material);
    }

    public void Reset()
    {
        this.instanceCount = 0;
        instData.Clear();
        renderSources.Clear();
    }

    /// <summary>
    /// The new slot starts as a zero matrix until its source writes one. The source is told its
    /// index and must keep it to call RemoveAtIndex later.
    /// </summary>
    public void AddRenderSource(IDirectRenderSource renderSource)
    {
        instanceCount++;
        int indexInList = instanceCount - 1;
        if (indexInList >= instData.Count)
        {
            instData.Add(Matrix4x4.zero);
            renderSources.Add(renderSource);
        }
        else
        {
            instData[indexInList] = Matrix4x4.zero;
            renderSources[indexInList] = renderSource;
        }

        renderSource.AssignToIndex(instanceCount - 1);
    }

    /// <summary>
    /// Swap-remove: the last live entry moves into the freed slot and its source is re-indexed, so
    /// removal stays O(1). Indices of other sources stay valid.
    /// </summary>
    public void RemoveAtIndex(int index)
    {
        if (instanceCount <= 0)
            return;

        //swap the last entry to the spot in the renderer we removed. Our renderers index to accommodate
        int lastIndex = instanceCount - 1;
        if (index != lastIndex)
        {
            IDirectRenderSource lastSource = renderSources[lastIndex];
            Matrix4x4 lastInstance = instData[lastIndex];

            instData[index] = lastInstance;
            renderSources[index] = lastSource;

            lastSource.AssignToIndex(index);
        }
        else
        {
            instData.RemoveAt(lastIndex);
            renderSources.RemoveAt(lastIndex);
        }

        instanceCount--;
    }

    //Send instanced info to the GPU
    public void
        Flush()
    {
        renderParams.shadowCastingMode = RenderManager.Instance.shadowMode;
        if (!RenderManager.Instance.useMeshInstancing)
        {
            //render non-instanced no-style for debugging
            for (int i = 0; i < instanceCount; i++)
            {
                Graphics.RenderMesh(renderParams, mesh, 0, instData[i]);
            }
            return;
        }

        //batch by 1k max instances
        int index = 0;
        int batchSize = instanceCount;
        while (batchSize > 0)
        {
            int currBatch = Mathf.Min(batchSize, RenderManager.MAX_INSTANCE_COUNT);
            // A material without instancing logs an error and skips this batch and all remaining
            // ones.
            if (!renderParams.material.enableInstancing)
            {
                Debug.LogError("No instancing on " + renderParams.material.name + " mesh " + mesh.name);
                return;
            }
            
            Graphics.RenderMeshInstanced(renderParams, mesh, 0, instData, currBatch, index);
            index += currBatch;
            batchSize -= currBatch;
        }
    }

    public override string ToString()
    {
        if (null != mesh)
            return mesh.name;
        return "DirectRenderer";
    }
}
