/*
 * Writes one instance's transform into a shared DirectRenderer's matrix array at an assigned slot,
 * and only when the source is marked stale. Callers that change position, rotation, scale or
 * hidden state must set isStale so the next UpdateRenderData rewrites the slot.
 */
using UnityEngine;

public class ResourceRenderSource : IDirectRenderSource
{
    public bool isStale;
    public bool isHidden;

    public Quaternion rotation;
    public DirectRenderer renderer;
    public float scale;
    public Vector3 renderPosition;

    private int directRenderIndex;

    public void RemoveFromRenderer()
    {
        // Does nothing when no renderer is set.
        renderer?.RemoveAtIndex(directRenderIndex);
    }

    public void AssignToIndex(int index)
    {
        this.directRenderIndex = index;
        // A newly assigned slot does not yet hold this source's matrix, so it is marked stale to
        // be written on the next update.
        this.isStale = true;
    }

    public void UpdateRenderData()
    {
        if (isStale)
        {
            if (isHidden)
            {
                // A zero matrix scales the instance to nothing while keeping its slot.
                renderer.instData[directRenderIndex] = Matrix4x4.zero;
            }
            else if (renderer.ignoreRotation)
            {
                // Translation only, so rotation and scale are not applied to this renderer's
                // instances.
                renderer.instData[directRenderIndex] = Matrix4x4.Translate(renderPosition);
            }
            else
            {
                renderer.instData[directRenderIndex] = Matrix4x4.TRS(
                    renderPosition,
                    rotation,
                    new Vector3(scale, scale, scale));
            }

            isStale = false;
        }
    }
}
