/*
 * Holds a named set of per-item resource generation definitions and turns them into randomized
 * generation data for a map. RandomizeAndLoad converts each definition into a ResourceGenData with
 * offsets drawn from a seeded random source. It then has the shared ResourceBalancer rebuild its
 * requirements, so ResourceBalancer.Instance has to exist before it runs. GetCopy gives a separate
 * set of definition objects for editing, and the save-as handler opens the file menu with this
 * config attached.
 */
using System.Collections.Generic;
using UnityEngine;

public class ResourceConfig
{
    /// <summary>
    /// One definition per item type; Add replaces any existing entry for the same item.
    /// </summary>
    public readonly Dictionary<
        ItemType,
        ResourceGenDef
    > resourceGenRecords;

    public string localizationKey;
    public string name;

    [System.NonSerialized]
    public bool isEditable;

    public ResourceConfig()
    {
        resourceGenRecords = new Dictionary<
            ItemType,
            ResourceGenDef
        >(GameUtility.SharedEqualityComparer);
    }

    public static void RandomizeAndLoad(
        Dictionary<ItemType, ResourceGenDef> records,
        Dictionary<ItemType, ResourceGenData> target,
        int masterSeed)
    {
        var seededRandom = RepeatableRandom.SeededInstance(masterSeed);
        // Cleared first so items left out of records don't keep data from an earlier load.
        target.Clear();

        // Create generation data with random offsets
        foreach (var pair in records)
        {
            var genData = new ResourceGenData(pair.Value);
            genData.RandomizeOffset(seededRandom);
            genData.version = 2;
            target[pair.Key] = genData;
        }

        // Dereferences the static instance, so a balancer must have been constructed before this
        // call.
        ResourceBalancer.Instance.LoadDefaultRequirements(target);
    }

    public ResourceConfig GetCopy()
    {
        var copy = new ResourceConfig();

        foreach (var pair in resourceGenRecords)
        {
            // Each definition is copied, so edits to the copy's definitions leave this config's
            // definitions unchanged.
            var copyDef = new ResourceGenDef(pair.Value);
            copy.resourceGenRecords[pair.Key] = copyDef;
        }

        copy.localizationKey = localizationKey;
        copy.isEditable = isEditable;
        return copy;
    }

    public void SetAsCustom()
    {
        localizationKey = "Custom";
    }

    public void Add(ResourceGenDef genDef)
    {
        resourceGenRecords[genDef.itemType] = genDef;
    }

    public ResourceGenDef DefForItem(ItemType t)
    {
        // Returns null for items without a definition, so callers must handle that case.
        if (resourceGenRecords.TryGetValue(t, out var record))
        {
            return record;
        }

        return null;
    }

    public void OnSavePressed(InteractiveMenuElement element)
    {
    }

    public void OnSaveAsPressed(InteractiveMenuElement element)
    {
        Menu.Instance.fileMenu.ShowSave(
            name,
            FileType.ResourceConfig,
            Menu.BackToRoot,
            this);
    }
}
