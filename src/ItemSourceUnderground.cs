/*
 * Models an underground item source that can hold a single pickaxe in an input slot. The source
 * links itself to the surface source straight above it. ConfigureForPosition creates the slot and
 * registers the source with the building manager; the pickaxe flag is saved and loaded only if
 * that slot exists. Using up yield resources empties the slot and rechecks linked buildings.
 * Removal clears the link back from the surface source.
 */
using UnityEngine;

public class ItemSourceUnderground : ItemSource
{
    public ItemSlot pickaxeSlot;
    public ItemSource aboveGroundComponent;

    public ItemSourceUnderground(ItemType itemType)
    {
        item = itemType;
    }

    protected override void LoadFromData(ItemSourceData data)
    {
        if (pickaxeSlot != null)
        {
            // Only read when ConfigureForPosition has already created the slot; otherwise the
            // saved flag is ignored.
            pickaxeState = data.GetBool("px");
        }
        base.LoadFromData(data);
    }

    protected override void SaveSubclassData(ItemSourceData data)
    {
        if (pickaxeSlot != null)
        {
            data.SetBool("px", pickaxeState);
        }
    }

    public override void ConfigureForPosition()
    {
        pickaxeSlot = new ItemSlot(SlotType.Input, ItemType.Pickaxe, 1);
        BuildingManager.Instance.undergroundItemSources.Add(this);
    }

    public bool pickaxeState
    {
        get
        {
            return pickaxeSlot != null && pickaxeSlot.itemCount > 0;
        }
        set
        {
            if (pickaxeSlot == null) return;
            if (value)
            {
                pickaxeSlot.InitializeContents(ItemType.Pickaxe, 1);
            }
            else
            {
                pickaxeSlot.SetAsEmpty();
            }
        }
    }

    public void ApplyPickaxe()
    {
        pickaxeState = true;
        // Asks the menu to refresh in case it is showing this source's state.
        Menu.Instance.TestForStateDisplayChange(this);
    }

    public override void ConsumeYieldResources()
    {
        if (pickaxeSlot != null)
        {
            // Each yield uses up the pickaxe, so another one must be applied before the next
            // yield; buildings linked to this source are rechecked after that.
            pickaxeState = false;
            CheckLinkedBuildingsForRecipeActivation();
        }
    }

    public void CalcLinkedProductionTiles()
    {
        // Links only sources at height 1300. The surface source gets a back reference to this one,
        // so the two can reach each other.
        if (block.Position.y == 1300)
        {
            Block aboveBlock = BlockManager.Instance.TopTerrainBlock(block.Position.x, block.Position.z);
            if (aboveBlock != null)
            {
                // Assigned even when the surface block has no item source, which leaves this link
                // null.
                aboveGroundComponent = aboveBlock.itemSource;
                if (aboveBlock.itemSource != null)
                {
                    aboveBlock.itemSource.belowGroundComponent = this;
                }
            }
        }
    }

    public override void RemoveFromGame(bool updateMetadata)
    {
        if (aboveGroundComponent != null)
        {
            // Clears the back reference before removal so the surface source no longer points at a
            // removed object.
            aboveGroundComponent.belowGroundComponent = null;
        }
        base.RemoveFromGame(updateMetadata);
    }

    protected override void OnLinkedBuildingModified(Building modifiedBuilding, bool nextState)
    {
        base.OnLinkedBuildingModified(modifiedBuilding, nextState);
        // Linked building changes also re-pick this source's random visual.
        CreateRandomRender();
    }

    public override Vector3 InstancePosition()
    {
        return block.Position.WorldVectorPlus(0.25f);
    }
}
