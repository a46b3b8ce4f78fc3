using System;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// A worker: an agent with a look of its own, picked at random when created and saved with it,
/// that visibly carries what it holds.
/// </summary>
public class PersonAgent : ItemAgent
{
    public WorkerSkin skin;
    public WorkerHairStyle hairStyle;
    public WorkerHairColor hairColor;
    public WorkerShirt shirt;

    /// <summary>
    /// Where a carried item sits, relative to the worker.
    /// </summary>
    static readonly Vector3 CarriedItemOffset = new Vector3(0f, 0.5f, 0.2f);

    protected override void OnCreatedFromCursor(ItemType conveyorType)
    {
        base.OnCreatedFromCursor(conveyorType);

        // A pasted worker already has the look loaded from its copy, and keeps it.
        if (skin == WorkerSkin.None)
        {
            skin = RandomValue<WorkerSkin>();
            hairStyle = RandomValue<WorkerHairStyle>();
            hairColor = RandomValue<WorkerHairColor>();
            shirt = RandomValue<WorkerShirt>();
        }
        ApplyCustomization();
    }

    /// <summary>
    /// Picks any value but None, which is the first of each enum.
    /// </summary>
    static T RandomValue<T>() where T : Enum
    {
        Array values = Enum.GetValues(typeof(T));
        return (T)values.GetValue(Random.Range(1, values.Length));
    }

    public override AgentData GetData()
    {
        AgentData data = base.GetData();
        data.SetInt("skin", (int)skin);
        data.SetInt("hairStyle", (int)hairStyle);
        data.SetInt("hairColor", (int)hairColor);
        data.SetInt("shirt", (int)shirt);
        return data;
    }

    /// <summary>
    /// A save without a look keeps the one picked when the worker was made.
    /// </summary>
    public override void LoadFromData(AgentData data)
    {
        base.LoadFromData(data);

        if (data.TryGetInt("skin", out int savedSkin))
        {
            skin = (WorkerSkin)savedSkin;
        }
        if (data.TryGetInt("hairStyle", out int savedHairStyle))
        {
            hairStyle = (WorkerHairStyle)savedHairStyle;
        }
        if (data.TryGetInt("hairColor", out int savedHairColor))
        {
            hairColor = (WorkerHairColor)savedHairColor;
        }
        if (data.TryGetInt("shirt", out int savedShirt))
        {
            shirt = (WorkerShirt)savedShirt;
        }
        ApplyCustomization();
    }

    void ApplyCustomization()
    {
        if (entityComponent is Person person)
        {
            person.UpdateCustomization();
        }
    }

    /// <summary>
    /// Shows the first item held as the carried item; the old render goes back to its pool first.
    /// </summary>
    protected override void ConfigureVisibleItems()
    {
        base.ConfigureVisibleItems();

        Person person = entityComponent as Person;
        if (person == null)
        {
            return;
        }

        if (null != person.carriedItem)
        {
            person.carriedItem.transform.SetParent(null);
            person.carriedItem.ReturnToPool();
            person.carriedItem = null;
        }

        ItemType heldItem = inventory.AnyItem();
        if (heldItem == ItemType.None)
        {
            return;
        }

        PhysicalItemRender render = PrefabManager.PooledItemRender(heldItem);
        Transform renderTransform = render.transform;
        renderTransform.SetParent(person.transform);
        renderTransform.localPosition = CarriedItemOffset;
        renderTransform.localRotation = null != render.spriteRenderer ? Quaternion.Euler(90f, 0f, 0f) : Quaternion.identity;
        renderTransform.localScale = Vector3.one;
        person.carriedItem = render;
    }

    public override void RemoveFromGame(bool updateMetadata)
    {
        if (entityComponent is Person person && null != person.carriedItem)
        {
            person.carriedItem.transform.SetParent(null);
            person.carriedItem.ReturnToPool();
            person.carriedItem = null;
        }
        base.RemoveFromGame(updateMetadata);
    }
}
