/*
 * Keeps a reusable set of instantiated prefab components, tracking idle ones and handed-out ones
 * in two dictionaries keyed by GameObject instance ID. Callers take objects with PooledObject and
 * give them back with TryReturnToPool; when no idle object is left, it instantiates another copy
 * rather than failing. While SetObjectLock(true) is in effect, takes and returns are recorded in
 * two side sets instead of changing the dictionaries. SetObjectLock(false) then applies them in
 * one pass, returns first. Optional callbacks run when an object is created and when it comes back
 * to the idle set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DynamicPool<T> where T : MonoBehaviour
{
    public delegate void PoolDelegate(T returnedObject);
    
    private readonly GameObject sourcePrefab;
    private readonly Transform parentTransform;
    private readonly int forcedLayer;
    
    public readonly Dictionary<int, T> availableObjects;
    public readonly Dictionary<int, T> inUseObjects;
    private readonly HashSet<T> retiringObjects;
    private readonly HashSet<T> pendingObjects;
    private bool hasProcessQueue = false;
    /// <summary>
    /// When true, takes and returns go to pendingObjects and retiringObjects, and hasProcessQueue
    /// records that a flush is owed on unlock.
    /// </summary>
    private bool isLockedForProcessing;
    
    private bool debugDisplay;

    private readonly PoolDelegate returnDelegate;
    private readonly PoolDelegate addDelegate;

    public DynamicPool(GameObject prefab, int defaultAmount, Transform parent, bool debugDisplay = false, 
        PoolDelegate onAddedItem = null, PoolDelegate onReturnedItem = null)
    {
        parentTransform = parent;
        sourcePrefab = prefab;
        availableObjects = new Dictionary<int, T>(defaultAmount);
        inUseObjects = new Dictionary<int, T>(defaultAmount);
        retiringObjects = new HashSet<T>();
        pendingObjects = new HashSet<T>();
        addDelegate = onAddedItem;
        returnDelegate = onReturnedItem;
        forcedLayer = -1;
        this.debugDisplay = debugDisplay;
        for (int i = 0; i < defaultAmount; ++i)
        {
            var obj = NewObjectInstance();
            var instance = obj.gameObject;
            availableObjects[instance.GetInstanceID()] = obj;
            instance.SetActive(false);
        }
    }

    /// <summary>
    /// Unlike the other constructor, this one sets a layer applied to every new instance and leaves
    /// both callbacks unset, so no add or return hook ever fires.
    /// </summary>
    public DynamicPool(GameObject prefab, int defaultAmount, Transform parent, int layer)
    {
        parentTransform = parent;
        sourcePrefab = prefab;
        availableObjects = new Dictionary<int, T>(defaultAmount);
        inUseObjects = new Dictionary<int, T>(defaultAmount);
        retiringObjects = new HashSet<T>();
        pendingObjects = new HashSet<T>();

        forcedLayer = layer;
        
        for (int i = 0; i < defaultAmount; ++i)
        {
            var obj = NewObjectInstance();
            var instance = obj.gameObject;
            availableObjects[instance.GetInstanceID()] = obj;
            instance.SetActive(false);
        }
    }

    public void Clear()
    {
        foreach (var avail in availableObjects.Values)
        {
            // Unity defers Destroy to the end of the frame, so the dictionaries are emptied below
            // while the objects still exist for the rest of this frame.
            UnityEngine.Object.Destroy(avail.gameObject);
        }
        
        foreach(var used in inUseObjects.Values)
        {
            UnityEngine.Object.Destroy(used.gameObject);
        }
        
        availableObjects.Clear();
        inUseObjects.Clear();
    }

    public void Reset()
    {
        foreach (var useObj in inUseObjects)
        {
            availableObjects[useObj.Key] = useObj.Value;
            useObj.Value.gameObject.SetActive(false);
            retiringObjects.Clear();
        }
        inUseObjects.Clear();
    }

    /// <summary>
    /// The new instance is not put in either dictionary here; the constructors and PooledObject
    /// register it themselves.
    /// </summary>
    public T NewObjectInstance()
    {
        var newgo = UnityEngine.Object.Instantiate(sourcePrefab, parentTransform);

        if (forcedLayer >= 0)
        {
            newgo.SetLayerRecursively(forcedLayer);
        }
        
        newgo.hideFlags = HideFlags.HideInHierarchy;
        var NewPoolObject = newgo.GetComponent<T>();
        addDelegate?.Invoke(NewPoolObject);
        return NewPoolObject;
    }

    public T PooledObject()
    {
        //get an available object. If none available, make a new one.
        foreach (var obj in availableObjects)
        {
            int objid = obj.Key;
            var retobj = obj.Value;
            // Removing from the dictionary being enumerated works only because the method returns
            // within this same iteration; continuing the loop afterwards would throw. The result
            // is whichever entry the enumeration yields first.
            availableObjects.Remove(objid);
            if (isLockedForProcessing)
            {
                // While locked, the object leaves the idle set at once, so it can't be handed out
                // twice, but it joins inUseObjects only at unlock.
                pendingObjects.Add(retobj);
                hasProcessQueue = true;
            }
            else
            {
                inUseObjects[objid] = retobj;
            }
            retobj.gameObject.SetActive(true);
            return retobj;
        }

        // There isn't one in the pool. Make one with a slight performance hit until new pool members are restocked
        var newobj = NewObjectInstance();
        if (isLockedForProcessing)
        {
            pendingObjects.Add(newobj);
            hasProcessQueue = true;
        } else inUseObjects[newobj.gameObject.GetInstanceID()] = newobj;

        return newobj;
    }

    public void SetObjectLock(bool lockState)
    {
        // Only a change of state does anything, and unlocking with nothing queued just clears the
        // flag.
        if (lockState != isLockedForProcessing)
        {
            isLockedForProcessing = lockState;
            if(!isLockedForProcessing && hasProcessQueue)
            {
                FinalizeQueuedObjects();
            }
        }
    }

    private void FinalizeQueuedObjects()
    {
        // Returns are applied before takes. Example: an object taken and then returned during the
        // same lock sits in both sets. The first loop puts it in availableObjects, so the
        // ContainsKey check below skips it and it ends idle.
        foreach (var retiring in retiringObjects)
        {
            int retId = retiring.gameObject.GetInstanceID();
            inUseObjects.Remove(retId);
            availableObjects[retId] = retiring;
            returnDelegate?.Invoke(retiring);
        }
        
        retiringObjects.Clear();

        foreach (var pend in pendingObjects)
        {
            int pendId = pend.gameObject.GetInstanceID();
            if (availableObjects.ContainsKey(pendId)) continue;
            inUseObjects[pendId] = pend;
        }
        
        pendingObjects.Clear();
        hasProcessQueue = false;
    }
    
    public void TryReturnToPool(T poolObject)
    {
        if (null == poolObject) return;
        
        var gameObject = poolObject.gameObject;
        // The object is deactivated immediately even when locked, so it stops updating and
        // rendering before its bookkeeping move is applied.
        gameObject.SetActive(false);

        if (isLockedForProcessing)
        {
            retiringObjects.Add(poolObject);
            hasProcessQueue = true;
        }
        else
        {
            int objID = gameObject.GetInstanceID();
            inUseObjects.Remove(objID);
            availableObjects[objID] = poolObject;
            returnDelegate?.Invoke(poolObject);
        }
    }
}
