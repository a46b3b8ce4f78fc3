/*
 * Keeps selection outlines for each world entity, and recycles the standalone outline objects that
 * stand in for meshes with no GameObject of their own. The constructor stores itself as the static
 * singleton, so it must run before any static method, since each one reads _instance. Outlines
 * come from two sources: Outline components added across an entity's GameObject hierarchy, and
 * pooled TempOutline objects placed to match ResourceRenderSource or InstanceHandle render chunks.
 * SetToColor builds outlines on demand, then recolors and enables them or hides them.
 * ClearOutlines and ClearAll send pooled objects back to reusableOutlines.
 */
using System.Collections.Generic;
using UnityEngine;

public class OutlineManager
{
    static OutlineManager _instance = null;
    public static OutlineManager Instance { get { return _instance; } }

    /// <summary>
    /// Layer 2 marks objects that must never be outlined. Standalone outline objects are put on it,
    /// and CreateOutlineOnParentObject skips any renderer or child subtree on it, so outline
    /// objects are not outlined themselves.
    /// </summary>
    public const int OutlineExcludeLayer = 2;

    /// <summary>
    /// Outlines per entity. An empty list tells SetToColor the outlines have to be built again,
    /// while a missing key and an empty list are handled the same way.
    /// </summary>
    public readonly Dictionary<WorldEntity, List<cakeslice.Outline>> allOutlines;

    /// <summary>
    /// Standalone outlines waiting to be reused, used as a stack: GetPooledOutline takes from the
    /// end.
    /// </summary>
    public List<TempOutline> reusableOutlines;

    public OutlineManager()
    {
        _instance = this;

        allOutlines = new Dictionary<WorldEntity, List<cakeslice.Outline>>(97);
        reusableOutlines = new List<TempOutline>(20);
    }

    /// <summary>
    /// Adds up the list sizes over all entities. For example, entities with 3 and 4 outlines give
    /// 7, and an entity whose list was cleared adds 0.
    /// </summary>
    public static int NumCachedOutlines()
    {
        int count = 0;
        foreach (var val in _instance.allOutlines.Values)
        {
            count += val.Count;
        }
        return count;
    }

    /// <summary>
    /// Turns an entity's standalone outlines to match its render chunks after it rotates. Each
    /// standalone outline takes the rotation of the first chunk of a known kind, so all of them
    /// share that one rotation. Components added to GameObjects move with their object and are
    /// skipped.
    /// </summary>
    public static void UpdateOutlineRotation(WorldEntity e)
    {
        if (_instance.allOutlines.TryGetValue(e, out var list))
        {
            foreach (cakeslice.Outline outline in list)
            {
                if (outline.isTempStandalone)
                {
                    if (e.pathRenders != null)
                    {
                        foreach (var chunk in e.pathRenders)
                        {
                            if (chunk is GameObject go)
                            {
                                outline.transform.rotation = go.transform.rotation;
                                break;
                            }
                            else if (chunk is ResourceRenderSource resChunk)
                            {
                                outline.transform.rotation = resChunk.rotation;
                                break;
                            }
                            else if (chunk is InstanceHandle instHandle)
                            {
                                // InstanceHandle stores yaw in radians, so a rotationData of about
                                // 1.5708 becomes 90 degrees about Y. This branch sets
                                // localRotation, while the other two set world rotation.
                                outline.transform.localRotation = Quaternion.Euler(0, instHandle.rotationData * Mathf.Rad2Deg, 0f);
                                break;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// A negative color hides the outlines: standalone ones go back to the pool and leave the list,
    /// while components on the entity stay, disabled, for reuse unless standalone ones were also
    /// present, in which case everything is cleared so the next show rebuilds all of them.
    /// </summary>
    public static void SetToColor(WorldEntity e, int targetColor)
    {
        if(targetColor < 0)
        {
            if(_instance.allOutlines.TryGetValue(e, out var list))
            {
                foreach(var outline in list)
                {
                    // Each outline is disabled before pooling, so parked objects stay invisible
                    // until GetPooledOutline enables them again.
                    outline.enabled = false;
                    if(outline.isTempStandalone && outline.TryGetComponent(out TempOutline tempOutline))
                    {
                        _instance.reusableOutlines.Add(tempOutline);
                    }
                }

                // By the time ClearOutlines runs here, the standalone entries are already gone, so
                // it only destroys the attached components and does not add any pooled object to
                // reusableOutlines a second time.
                if (list.RemoveAll(x => x.isTempStandalone) > 0)
                {
                    ClearOutlines(e);
                }
            }
        }
        else
        {
            // Showing makes sure a list exists and fills it only when it is empty. Components that
            // were hidden but kept are simply enabled again with the new color.
            if (_instance.allOutlines.TryGetValue(e, out var targetList) == false)
            {
                targetList = new List<cakeslice.Outline>();
                _instance.allOutlines[e] = targetList;
            }

            if (targetList.Count == 0)
            {
                // CreateOutlines fills the same list object stored in the dictionary, so the loop
                // below sees the new entries.
                CreateOutlines(e);
            }

            foreach(var outline in targetList)
            {
                outline.color = targetColor;
                outline.enabled = true;
            }
        }
    }

    public static void PreloadOutline(WorldEntity e)
    {
    }

    /// <summary>
    /// Adds outlines to the entity's list without clearing it first. SetToColor only calls it when
    /// the list is empty.
    /// </summary>
    public static void CreateOutlines(WorldEntity e)
    {
        if(_instance.allOutlines.TryGetValue(e, out var targetList) == false)
        {
            targetList = new List<cakeslice.Outline>();
            _instance.allOutlines[e] = targetList;
        }

        // The entity's own GameObject hierarchy is outlined first, then each render chunk in
        // pathRenders.
        if(null != e.entityComponent)
        {
            CreateOutlineOnParentObject(targetList, e.entityComponent.gameObject);
        }

        if (e.pathRenders != null)
        {
            foreach (var obj in e.pathRenders)
            {
                if (obj is GameObject go)
                {
                    // A GameObject chunk is outlined only when the entity also has an
                    // entityComponent. Otherwise an error is logged and the chunk is skipped.
                    if (null == e.entityComponent)
                    {
                        Debug.LogError("Null gameObject when trying to create outlines, on object " + e);
                    }
                    else
                    {
                        CreateOutlineOnParentObject(targetList, go);
                    }
                }
                else if (obj is ResourceRenderSource resSource)
                {
                    if (null != resSource.renderer)
                    {
                        // The pooled outline copies the resource's mesh, position, rotation and
                        // uniform scale, so it covers the rendered mesh exactly.
                        var to = _instance.GetPooledOutline();
                        var t = to.transform;
                        t.position = resSource.renderPosition;
                        to.meshFilter.sharedMesh = resSource.renderer.mesh;
                        t.localRotation = resSource.rotation;
                        float scale = resSource.scale;
                        t.localScale = new Vector3(scale, scale, scale);
                        targetList.Add(to.outline);
                    }
                }
                else if (obj is InstanceHandle handle)
                {
                    if(handle.renderInstanceGroup != null)
                    {
                        // No scale is set for instanced chunks. A reused outline was reset to unit
                        // scale by GetPooledOutline, and a new one keeps the prefab's scale.
                        var to = _instance.GetPooledOutline();
                        to.transform.position = handle.positionData;
                        to.meshFilter.sharedMesh = handle.renderInstanceGroup.instanceMesh;
                        to.transform.localRotation = Quaternion.Euler(0f, handle.rotationData * Mathf.Rad2Deg, 0f);
                        targetList.Add(to.outline);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Pops the last pooled outline or creates a new one from the prefab. New ones go on the
    /// exclude layer and get isTempStandalone, which is the flag every other method uses to tell
    /// them apart from attached components. Reused ones are enabled again and set back to unit
    /// scale, because a resource chunk may have scaled them.
    /// </summary>
    TempOutline GetPooledOutline()
    {
        int reusableCount = reusableOutlines.Count;
        if (reusableCount > 0)
        {
            var reused = reusableOutlines[reusableCount - 1];
            reusableOutlines.RemoveAt(reusableCount - 1);
            reused.outline.enabled = true;
            reused.transform.localScale = new Vector3(1f, 1f, 1f);
            return reused;
        }
        else
        {
            var tempObj = GameObject.Instantiate(PrefabManager.Instance.tempOutlinePrefab);
            tempObj.layer = OutlineExcludeLayer;
            var to = tempObj.GetComponent<TempOutline>();
            to.outline.isTempStandalone = true;
            return to;
        }
    }

    /// <summary>
    /// Walks the hierarchy depth first and adds an Outline to each GameObject that has a
    /// MeshRenderer. A renderer on the exclude layer stops the walk at that object, and child
    /// subtrees on that layer are not entered.
    /// </summary>
    public static void CreateOutlineOnParentObject(List<cakeslice.Outline> targetList, GameObject obj)
    {
        if(obj.TryGetComponent<MeshRenderer>(out var root))
        {
            if(root.gameObject.layer == OutlineExcludeLayer)
            {
                return;
            }

            var outline = root.gameObject.AddComponent<cakeslice.Outline>();
            targetList.Add(outline);
        }

        foreach(var child in obj.transform)
        {
            // Enumerating a Transform yields its direct children as object, so each one is cast
            // back.
            var ch = (Transform)child;
            if (ch.gameObject.layer != OutlineExcludeLayer)
            {
                CreateOutlineOnParentObject(targetList, ch.gameObject);
            }
        }
    }

    /// <summary>
    /// Standalone outlines are disabled and pooled, and other outlines have only their Outline
    /// component destroyed. The list is emptied but left in the dictionary unless alsoClearList is
    /// true.
    /// </summary>
    public static void ClearOutlines(WorldEntity e, bool alsoClearList = false)
    {
        if(_instance.allOutlines.TryGetValue(e, out var list))
        {
            foreach(var outline in list)
            {
                if(outline.isTempStandalone && outline.TryGetComponent(out TempOutline tempOutline))
                {
                    outline.enabled = false;
                    _instance.reusableOutlines.Add(tempOutline);
                }
                else
                {
                    GameObject.Destroy(outline);
                }
            }

            list.Clear();
            if(alsoClearList)
            {
                _instance.allOutlines.Remove(e);
            }
        }
    }

    /// <summary>
    /// Sends every standalone outline back to the pool. Attached Outline components are not
    /// destroyed here, only dropped from tracking, and then every entity key is removed.
    /// </summary>
    public static void ClearAll()
    {
        foreach(var list in _instance.allOutlines.Values)
        {
            foreach (var outline in list)
            {
                if (outline.isTempStandalone && outline.TryGetComponent(out TempOutline tempOutline))
                {
                    outline.enabled = false;
                    _instance.reusableOutlines.Add(tempOutline);
                }
            }

            list.Clear();
        }

        _instance.allOutlines.Clear();
    }
}
