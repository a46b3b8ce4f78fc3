using UnityEngine;

/// <summary>
/// Farmland: crops planted on it yield more, and more again while it holds water and fertilizer,
/// one unit of each in its slots. A tile beside water counts as watered.
/// </summary>
public class FarmTile : Structure
{
    public readonly ItemSlot waterSlot = new ItemSlot(SlotType.Input, ItemType.Water, 1);
    public readonly ItemSlot fertilizerSlot = new ItemSlot(SlotType.Input, ItemType.Fertilizer, 1);

    public bool isWaterAdjacent
    {
        get { return block != null && BlockManager.Instance.IsWaterAdjacent(block.Position); }
    }

    public bool waterState
    {
        get { return isWaterAdjacent || waterSlot.itemCount > 0; }
    }

    public bool fertilizerState
    {
        get { return fertilizerSlot.itemCount > 0; }
    }

    /// <summary>
    /// Fills the water or fertilizer slot; false when it was full already or the action is neither.
    /// </summary>
    public bool ApplyFarmingAction(FarmingAction action)
    {
        ItemSlot slot;
        ItemType item;
        if (action == FarmingAction.ApplyWater)
        {
            slot = waterSlot;
            item = ItemType.Water;
        }
        else if (action == FarmingAction.ApplyFertilizer)
        {
            slot = fertilizerSlot;
            item = ItemType.Fertilizer;
        }
        else
        {
            return false;
        }
        if (slot.itemCount > 0)
        {
            return false;
        }
        bool added = slot.TryAddItem(item, 1) > 0;
        if (added)
        {
            UpdateDisplay();
        }
        return added;
    }

    public override void GetData(StructureData d)
    {
        base.GetData(d);
        if (waterSlot.itemCount > 0)
        {
            d.SetInt("water", waterSlot.itemCount);
        }
        if (fertilizerSlot.itemCount > 0)
        {
            d.SetInt("fertilizer", fertilizerSlot.itemCount);
        }
    }

    protected override void LoadFromData(StructureData data)
    {
        base.LoadFromData(data);
        if (data.TryGetInt("water", out int water) && water > 0)
        {
            waterSlot.AddItemNoLimits(ItemType.Water, water);
        }
        if (data.TryGetInt("fertilizer", out int fertilizer) && fertilizer > 0)
        {
            fertilizerSlot.AddItemNoLimits(ItemType.Fertilizer, fertilizer);
        }
    }
}
