/*
 * Shows an inventory's contents as pooled item models placed under this transform. Awake sizes the
 * slot array by arrangement: 5 slots for a hopper car, otherwise displayCapacity.
 * ConfigureVisibleItems chooses an item type for each index, and DisplayObjectAtIndex sends any
 * old model back to the pool, then places a new one at an offset based on the index.
 */
using UnityEngine;

public class PhysicalInventoryRegion : MonoBehaviour
{
    public float verticalOffset;
    public DisplayArrangement displayArrangement;

    private PhysicalItemRender[] displayedItems;

    /// <summary>
    /// This value is static and set to 1, so every region that is not a hopper car shows at most
    /// one model, and that model is centered.
    /// </summary>
    private static int displayCapacity = 1;
    private void Awake()
    {
        if(displayArrangement == DisplayArrangement.HopperCar)
        {
            displayedItems = new PhysicalItemRender[5];
        }
        else
        {
            displayedItems = new PhysicalItemRender[displayCapacity];
        }
    }

    public void ConfigureVisibleItems(Inventory inventory)
    {
        // A hopper car fills indices 0 to 2 with the type of the first non-empty slot, or clears
        // them. Indices 3 and 4 are never set by this method.
        if (displayArrangement == DisplayArrangement.HopperCar)
        {
            // HopperCar assumes lose items are already compacted, and only checks the dominant filled type
            if (inventory is SlotInventory hopperinv && hopperinv.totalItemCount > 0)
            {
                foreach (var slot in hopperinv.itemSlotList.itemSlots)
                {
                    if (slot.filledItemType == ItemType.None) continue;
                    for (int i = 0; i < 3; ++i)
                    {
                        DisplayObjectAtIndex(i, slot.filledItemType);
                    }
                    return;
                }
            }

            for (int i = 0; i < 3; ++i)
            {
                DisplayObjectAtIndex(i, ItemType.None);
            }

            return;
        }

        int displayCounter = 0;

        if (inventory is SingleItemInventory singlemat)
        {
            if (singlemat.totalItemCount > 0)
            {
                // Shows one model per unit, up to the capacity. For example, 5 units with a
                // capacity of 1 show a single model.
                for (int i = 0; i < singlemat.totalItemCount; ++i)
                {
                    DisplayObjectAtIndex(displayCounter, singlemat.singleItemType);
                    displayCounter += 1;
                    if (displayCounter >= displayCapacity) break;
                }
            }
        }
        else if (inventory is SlotInventory slotmat)
        {
            // A single slot repeats its type by item count. With several slots, each non-empty
            // slot shows its type once.
            if (slotmat.itemSlotList.itemSlots.Count == 1)
            {
                var itemSlot = slotmat.itemSlotList.itemSlots[0];
                for (int i = 0; i < itemSlot.itemCount; ++i)
                {
                    DisplayObjectAtIndex(displayCounter, itemSlot.filledItemType);
                    displayCounter += 1;
                    if (displayCounter >= displayCapacity) break;
                }
            }
            else
            {
                foreach (var itemSlot in slotmat.itemSlotList.itemSlots)
                {
                    if (itemSlot.filledItemType == ItemType.None) continue;
                    DisplayObjectAtIndex(displayCounter, itemSlot.filledItemType);
                    displayCounter += 1;
                    if (displayCounter >= displayCapacity) break;
                }
            }
        }

        // The remaining indices are cleared, so models left over from the previous call go back to
        // the pool.
        while(displayCounter < displayCapacity)
        {
            DisplayObjectAtIndex(displayCounter, ItemType.None);
            displayCounter += 1;
        }
    }

    private void DisplayObjectAtIndex(int i, ItemType typeToDisplay)
    {
        var item = displayedItems[i];

        // The old model always goes back to the pool first, so passing None simply empties the
        // index.
        if(null != displayedItems[i])
        {
            item.transform.SetParent(null);
            item.ReturnToPool();
            displayedItems[i] = null;
        }

        if(typeToDisplay == ItemType.None)
        {
            return;
        }

        var go = PrefabManager.PooledItemRender(typeToDisplay);
        go.transform.SetParent(this.transform);

        Vector3 localPos;
        if(displayArrangement == DisplayArrangement.HopperCar)
        {
            const float step = 0.3f;
            const float smallIterationOffset = 0.16f;
            const float largeIterationOffset = 0.33f;

            // Hopper layout: index 0 sits at the center, raised by 0.2. Indices 1 and 2 sit at z
            // ±0.3 and height 0.16, and indices 3 and 4 sit at z ±0.15 and height 0.33.
            if (i == 0)
            {
                localPos = new Vector3(0f, 0.2f, 0f);
            }
            else if (i == 1)
            {
                localPos = new Vector3(0f, smallIterationOffset, step);
            }
            else if (i == 2)
            {
                localPos = new Vector3(0f, smallIterationOffset, -step);
            }
            else if (i == 3)
            {
                localPos = new Vector3(0f, largeIterationOffset, 0.5f * step);
            }
            else
            {
                localPos = new Vector3(0f, largeIterationOffset, -0.5f * step);
            }
        }
        else
        {
            // Lays items out on a 2x2 grid: 0 at (-0.15, -0.2), 1 at (-0.15, 0.2), 2 at (0.15,
            // -0.2) and 3 at (0.15, 0.2). A capacity of 1 places the item at the center instead.
            float xOffset = i / 2 == 0 ? -0.15f : 0.15f;
            float zOffset = i % 2 == 0 ? -0.2f : 0.2f;

            if (displayCapacity == 1)
            {
                xOffset = 0f;
                zOffset = 0f;
            }

            localPos = new Vector3(xOffset, verticalOffset, zOffset);
        }

        displayedItems[i] = go;

        var goT = go.transform;
        goT.localPosition = localPos;

        if (null != go.spriteRenderer)
        {
            // Sprite renders are turned 90 degrees about X so they lie flat, while mesh renders
            // keep the parent's orientation.
            goT.localRotation = Quaternion.Euler(90f, 0f, 0f);
        }
        else
        {
            goT.localRotation = Quaternion.identity;
        }
        // The scale is reset to one, whatever scale the pooled render came back with.
        goT.localScale = Vector3.one;
    }
}
