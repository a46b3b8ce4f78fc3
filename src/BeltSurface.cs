/*
 * Caches the object's MeshRenderer, falling back to GetComponent in Awake when none was assigned.
 */
using UnityEngine;

public class BeltSurface : MonoBehaviour
{
    public MeshRenderer meshRenderer;

    private float beltOffset;

    public int materialId;

    void Awake()
    {
        if (null == meshRenderer)
        {
            meshRenderer = GetComponent<MeshRenderer>();
        }
    }
}
