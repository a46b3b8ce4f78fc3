/*
 * Turns game time into fish for a single-slot source. UpdateRegeneration adds a quarter of each
 * game-time delta to a stored progress value. Each whole unit of progress becomes one fish while
 * the slot has room. The progress is saved and loaded under "regen", and inventory listeners are
 * told only when a fish was actually added.
 */
using UnityEngine;

public class ItemSourceFish : ItemSource
{
    private const float FishGrowSpeed = 0.25f;

    public ProgressValue regenerationProgress;

    public ParticleStateManager bubblesParticleManager;

    public ItemSourceFish(ItemType itemType)
    {
        item = itemType;
    }

    public override void AwakeEntity()
    {
        base.AwakeEntity();
        // Created here rather than in the constructor, so the progress object has to exist before
        // LoadFromData writes into it.
        regenerationProgress = new ProgressValue(ItemType.Fish);
    }

    protected override void LoadFromData(ItemSourceData data)
    {
        // Progress is restored before the base load runs, so the base load already sees the saved
        // regeneration value.
        regenerationProgress.InitializeValue(data.GetFloat("regen"));
        base.LoadFromData(data);
    }

    protected override void SaveSubclassData(ItemSourceData data)
    {
        data.SetFloat("regen", regenerationProgress.currentValue);
    }

    public override bool IsGrown()
    {
        return true;
    }

    public void UpdateRegeneration()
    {
        // At 0.25 per unit of game time, one fish takes four units of game time.
        float regenChange = TimeManager.deltaGameTime * FishGrowSpeed;
        float regenerationValue = regenerationProgress.currentValue + regenChange;
        var spawnedItem = false;

        while (regenerationValue >= 1f && !singleItemInventory.singleItemSlot.isFull)
        {
            regenerationValue -= 1;
            singleItemInventory.AddItem(ItemType.Fish);
            spawnedItem = true;
        }
        // When the slot is full the loop stops early, so progress is capped at 1 instead of piling
        // up; the next fish then comes as soon as space opens.
        if (regenerationValue > 1f)
        {
            regenerationValue = 1f;
        }
        regenerationProgress.InitializeValue(regenerationValue);
        if (spawnedItem)
        {
            OnInventoryChanged(InventoryChangeMode.Add);
        }
    }
}
