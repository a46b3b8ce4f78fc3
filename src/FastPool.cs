using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A fixed-size pool handed out in order and taken back all at once by Reset. Objects are made as
/// they are first needed; once all size of them are out, the pool starts again from the first,
/// so at most size objects show at a time.
/// </summary>
public class FastPool<T> where T : MonoBehaviour
{
    private readonly GameObject sourcePrefab;
    private readonly Transform parentTransform;
    private readonly int size;
    private readonly List<T> objects;
    private int nextIndex;
    private int inUseCount;

    public FastPool(GameObject prefab, int size, Transform parent)
    {
        sourcePrefab = prefab;
        parentTransform = parent;
        this.size = size;
        objects = new List<T>(size);
    }

    public T PooledObject()
    {
        if (nextIndex >= size)
        {
            nextIndex = 0;
        }
        if (nextIndex == objects.Count)
        {
            objects.Add(Object.Instantiate(sourcePrefab, parentTransform).GetComponent<T>());
        }
        T obj = objects[nextIndex++];
        if (inUseCount < nextIndex)
        {
            inUseCount = nextIndex;
        }
        obj.gameObject.SetActive(true);
        return obj;
    }

    /// <summary>
    /// Hides every object handed out since the last reset.
    /// </summary>
    public void Reset()
    {
        for (int i = 0; i < inUseCount; i++)
        {
            objects[i].gameObject.SetActive(false);
        }
        nextIndex = 0;
        inUseCount = 0;
    }
}
