using UnityEngine;

/// <summary>
/// One mesh instance drawn by a MeshInstancer: its position and yaw, and the slot it holds there.
/// </summary>
public class InstanceHandle
{
    public MeshInstancer renderInstanceGroup;
    public int instanceIndex;
    public Vector3 positionData;

    /// <summary>
    /// Yaw around the vertical axis, in radians.
    /// </summary>
    public float rotationData;

    /// <summary>
    /// Position in xyz with the yaw in w, the form rotating instancers upload.
    /// </summary>
    public Vector4 positionAndRotationData
    {
        get { return new Vector4(positionData.x, positionData.y, positionData.z, rotationData); }
    }

    /// <summary>
    /// Sets the data first, since the instancer copies it into its buffer while adding.
    /// </summary>
    public void AddData(MeshInstancer instancer, Vector3 position, float rotation)
    {
        positionData = position;
        rotationData = rotation;
        instanceIndex = instancer.AddInstanceData(this);
    }

    public void UpdatePosition(Vector3 position)
    {
        positionData = position;
        UpdateInstancer();
    }

    public void UpdateRotation(float rotation)
    {
        rotationData = rotation;
        UpdateInstancer();
    }

    public void UpdatePositionAndRotation(Vector3 position, float rotation)
    {
        positionData = position;
        rotationData = rotation;
        UpdateInstancer();
    }

    /// <summary>
    /// A removed handle is detached, so a second call does nothing.
    /// </summary>
    public void Remove()
    {
        if (renderInstanceGroup == null)
        {
            return;
        }
        renderInstanceGroup.RemoveInstance(this);
        renderInstanceGroup = null;
    }

    private void UpdateInstancer()
    {
        if (renderInstanceGroup != null)
        {
            renderInstanceGroup.UpdateInstance(this, instanceIndex);
        }
    }
}
