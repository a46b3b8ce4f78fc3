/*
 * Refills a linked item source with its own item over game time, one unit at a time while its
 * inventory has room. LinkSource must run first; it records the source and subscribes to inventory
 * changes. The component disables itself when the inventory is full, which stops Update, and the
 * change callback re-enables it once space returns.
 */
using UnityEngine;

public class ResourceRegeneration : MonoBehaviour
{
    private ItemType itemToRegen;
    private ItemSource linkedItemSource;
    public float regenRate;
    public float regenProgress;

    private void Update()
    {
        if (TimeManager.isPaused || (linkedItemSource == null) || (itemToRegen == ItemType.None))
            return;

        // Progress is measured in whole items: a rate of 4 with 0.1 seconds of game time adds 0.4.
        regenProgress += (TimeManager.deltaGameTime * regenRate);

        if (regenProgress >= 1f)
        {
            var inventory = linkedItemSource.inventory;

            // When full, progress stays at 1 or more, so the first frame after re-enabling adds an
            // item straight away.
            if (inventory.HasSpaceForSingleItem(itemToRegen, SlotFilter.Deposit))
            {
                inventory.AddItem(itemToRegen, 1, SlotFilter.Deposit);
                // Subtracting rather than resetting keeps the remainder; at most one item is added
                // per frame, and any excess carries over to later frames.
                regenProgress -= 1f;
                linkedItemSource.OnInventoryChanged(InventoryChangeMode.Add);
            }
            else
            {
                // Suspend regeneration until inventory space freed
                enabled = false;
            }
        }
    }

    public void LinkSource(ItemSource sourceToLink, float resourcesRegeneratedPerSecond)
    {
        if (sourceToLink == null || (resourcesRegeneratedPerSecond <= 0f))
        {
            Debug.LogWarning("Unable to link source to regen script");
            return;
        }

        linkedItemSource = sourceToLink;
        itemToRegen = sourceToLink.item;
        // regenRate is the progress per second, one unit per resource, e.g. 4 gives four
        // resources a second.
        regenRate = resourcesRegeneratedPerSecond;
        linkedItemSource.inventory.onChangedDelegate += OnLinkedInventoryChanged;
    }

    public void OnLinkedInventoryChanged(Inventory inv)
    {
        // linkedItemSource is set whenever this runs, because the callback is only subscribed
        // after the source is assigned in LinkSource.
        if (!enabled && linkedItemSource.inventory.HasSpaceForSingleItem(itemToRegen, SlotFilter.Deposit))
        {
            // Resume regeneration
            enabled = true;
        }
    }
}
