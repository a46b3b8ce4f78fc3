using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A pool handed out in order and taken back all at once by Reset. Objects are made as they are
/// first needed and kept; size is the expected count, and more are made when it is passed.
/// </summary>
public class FastPool<T> where T : MonoBehaviour
{
    private readonly GameObject sourcePrefab;
    private readonly Transform parentTransform;
    private readonly List<T> objects;
    private int nextIndex;

    public FastPool(GameObject prefab, int size, Transform parent)
    {
        sourcePrefab = prefab;
        parentTransform = parent;
        objects = new List<T>(size);
    }

    public T PooledObject()
    {
        if (nextIndex == objects.Count)
        {
            objects.Add(Object.Instantiate(sourcePrefab, parentTransform).GetComponent<T>());
        }
        T obj = objects[nextIndex++];
        obj.gameObject.SetActive(true);
        return obj;
    }

    /// <summary>
    /// Hides every object handed out since the last reset.
    /// </summary>
    public void Reset()
    {
        for (int i = 0; i < nextIndex; i++)
        {
            objects[i].gameObject.SetActive(false);
        }
        nextIndex = 0;
    }
}
