using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A natural resource placed on a block: crop, tree, stone, ore or fish. Its stock sits in one
/// Resource slot, and it grows (back) to the yield of its tile.
/// </summary>
public class ItemSource : BehaviorTarget, ITargetable
{
    /// <summary>
    /// Growth progress per second of game time, so regrowing takes twenty seconds.
    /// </summary>
    private const float RegrowSpeed = 0.05f;

    private const float HarvestAnimationDuration = 0.3f;
    private const float HarvestHopHeight = 0.1f;

    public int targetID { get; set; }

    public ItemType item;
    public Block block;
    public SingleItemInventory singleItemInventory;

    /// <summary>
    /// 0 when just planted or harvested out, 1 when grown.
    /// </summary>
    public float growProgress;
    public float growSpeed;
    public bool isInGrowArray;

    public bool isLinkedToEarthShrine;

    /// <summary>
    /// Earth mana sent by shrines, spent to grow the source back; only sources whose yield follows
    /// affinity have it.
    /// </summary>
    public ProgressValue localEarthManaAmount;

    public ItemSourceUnderground belowGroundComponent;
    public readonly EntityLinkSet<ItemSource, Building> linkedBuildings;

    private float harvestAnimationTime;

    public ItemSource()
    {
        linkedBuildings = new EntityLinkSet<ItemSource, Building>(this);
        linkedBuildings.onChildModified = OnLinkedBuildingModified;
    }

    public override void AwakeEntity()
    {
        base.AwakeEntity();
        // A grown tree stands in the way, so it is harvested from beside it.
        isAdjacentTransferAllowed = Item.IsUnwalkableWhenGrown(item);
        if (Item.HasCropAffinity(item))
        {
            localEarthManaAmount = new ProgressValue(ItemType.UtilityRegenerateResources);
        }
    }

    protected override void InitInventory()
    {
        singleItemInventory = new SingleItemInventory(this);
        singleItemInventory.AddSlot(new ItemSlot(SlotType.Resource, item, GetDefaultYield(item)));
        inventory = singleItemInventory;
    }

    /// <summary>
    /// Only underground sources need setting up for their position.
    /// </summary>
    public virtual void ConfigureForPosition()
    {
    }

    //
    // Stock and yield
    //
    public bool isEmpty
    {
        get { return inventory.totalItemCount <= 0; }
    }

    public virtual bool IsGrown()
    {
        return growProgress >= 1f;
    }

    public bool IsHarvestable()
    {
        return IsGrown() && !isEmpty;
    }

    /// <summary>
    /// The stock a source of this item holds by default, from its resource generation record: the
    /// map's, or the content's for an item the map's resources leave out (such as fish placed by
    /// hand).
    /// </summary>
    public static int GetDefaultYield(ItemType t)
    {
        ResourceGenData config;
        if (BlockManager.Instance.cachedResourceConfig.TryGetValue(t, out config))
        {
            return config.yield;
        }
        ResourceGenDef def = Data.Instance.DefaultResourceDef(t);
        return def != null ? def.yield : 0;
    }

    /// <summary>
    /// The stock this source grows to on its tile, after terrain, affinity and tile bonuses.
    /// </summary>
    public int Yield()
    {
        return BlockManager.Instance.GetFarmAssessment(item, block.Position).yield;
    }

    public bool ShouldShowYield()
    {
        return Item.HasCropAffinity(item);
    }

    /// <summary>
    /// Only underground sources use anything up when they yield.
    /// </summary>
    public virtual void ConsumeYieldResources()
    {
    }

    public bool IsLinkedToOmniPlanter()
    {
        return block != null && block.HasDefaultStructureOfType(StructureType.OmniPlanter);
    }

    public override void ProcessInventoryChange(InventoryChangeMode pendingInventoryChange)
    {
        using (CustomProfiling.ProcInventoryChangeItemSource.Auto())
        {
            base.ProcessInventoryChange(pendingInventoryChange);
            CalcGrowthState();
            // New stock (grown, or fish refilled) can restart the buildings waiting on it.
            if (pendingInventoryChange == InventoryChangeMode.Add || pendingInventoryChange == InventoryChangeMode.AddAndRemove)
            {
                CheckLinkedBuildingsForRecipeActivation();
            }
        }
    }

    protected void CheckLinkedBuildingsForRecipeActivation()
    {
        foreach (Building b in linkedBuildings.childEntities)
        {
            b.ScanForRecipeState(ProductionState.ExternalInputStarved);
        }
    }

    //
    // Growth
    //

    /// <summary>
    /// A grown source with stock does nothing. One harvested out is kept to grow again when its
    /// resource def preserves depleted sources or earth mana is stored in it, and is removed
    /// otherwise. Mine outputs grow only while earth mana is stored; everything else grows on its
    /// own. A growing source is registered with BuildingManager.
    /// </summary>
    public void CalcGrowthState()
    {
        if (IsGrown())
        {
            // Fish refill through their own regeneration instead.
            if (!isEmpty || this is ItemSourceFish)
            {
                growSpeed = 0f;
                return;
            }
            if (!PreservesDepleted() && !HasEarthMana())
            {
                RemoveFromGame(true);
                return;
            }
            growProgress = 0f;
            CreateRandomRender();
        }
        bool needsEarthMana = Item.MatchesFilterCache(item, ItemType.FilterMineOutput);
        growSpeed = (!needsEarthMana || HasEarthMana()) ? RegrowSpeed : 0f;
        BuildingManager.Instance.SetGrowing(this, growSpeed > 0f);
    }

    private bool HasEarthMana()
    {
        return localEarthManaAmount != null && localEarthManaAmount.currentValue > 0f;
    }

    private bool PreservesDepleted()
    {
        NaturalResourceDef def = Crafting.GetCachedNaturalResourceDef(Item.NaturalResourceFromItem(item));
        return def != null && def.autoReplant;
    }

    /// <summary>
    /// Called by BuildingManager for every growing source. A finished source is queued for removal
    /// from the growing set, which cannot change while it is being walked.
    /// </summary>
    public void UpdateGrowth(float deltaTime)
    {
        if (!IsGrown())
        {
            growProgress += growSpeed * deltaTime;
            if (growProgress >= 1f)
            {
                CompleteGrowth();
            }
        }
        if (IsGrown())
        {
            isInGrowArray = false;
            BuildingManager.Instance.growCompleteItemSources.Add(targetID);
        }
    }

    /// <summary>
    /// Fills the stock to this tile's yield, using up what a yield takes. Growth that earth mana
    /// paid for (a mine output, or a source its def would not have kept) spends one unit.
    /// </summary>
    public void CompleteGrowth()
    {
        if (HasEarthMana() && (Item.MatchesFilterCache(item, ItemType.FilterMineOutput) || !PreservesDepleted()))
        {
            localEarthManaAmount.ModifyValue(-1f);
        }
        growProgress = 1f;
        growSpeed = 0f;

        int stock = Yield();
        ItemSlot slot = singleItemInventory.singleItemSlot;
        slot.SetAsEmpty();
        slot.Resize(stock);
        singleItemInventory.CalcItemListMetadata();
        if (stock > 0)
        {
            singleItemInventory.AddItem(item, stock);
            ConsumeYieldResources();
        }

        CreateRandomRender();
        OnInventoryChanged(InventoryChangeMode.Add);
    }

    //
    // Links
    //
    protected virtual void OnLinkedBuildingModified(Building modifiedBuilding, bool nextState)
    {
        isLinkedToEarthShrine = false;
        foreach (Building b in linkedBuildings.childEntities)
        {
            if (b.type == BuildingType.EarthShrine)
            {
                isLinkedToEarthShrine = true;
                break;
            }
        }
    }

    public override void HighlightAllEntityLinks(PreviewDuration duration)
    {
        base.HighlightAllEntityLinks(duration);
        foreach (Building b in linkedBuildings.childEntities)
        {
            TileHighlightManager.HighlightExistingLink(b, duration);
        }
    }

    //
    // Display
    //
    public override Vector3 ArrowTargetPosition()
    {
        if (block != null) return block.Position.WorldVector;
        return base.ArrowTargetPosition();
    }

    public override Vector3 InstancePosition()
    {
        return block.Position.WorldVector;
    }

    public override bool ShouldShowTab(ActionTabType tabType)
    {
        switch (tabType)
        {
            case ActionTabType.Farming:
                return true;
            case ActionTabType.Yield:
                return ShouldShowYield();
            default:
                return base.ShouldShowTab(tabType);
        }
    }

    /// <summary>
    /// Draws the grown model picked for this position, with its detail (fruit and the like) while
    /// there is stock. An ungrown source draws nothing.
    /// </summary>
    public void CreateRandomRender()
    {
        ClearPathRenders();
        if (block == null || RenderManager.Instance == null)
        {
            return;
        }
        if (pathRenders == null)
        {
            pathRenders = new List<object>(2);
        }
        AddMeshInstance(RenderManager.Instance.RandomInstancerForItemSource(item, IsGrown(), block.Position));
        if (IsGrown() && !isEmpty)
        {
            AddMeshInstance(RenderManager.Instance.RandomDetailInstancerForItemSource(item, block.Position));
        }
    }

    private void AddMeshInstance(MeshInstancer instancer)
    {
        if (instancer == null) return;

        InstanceHandle instanceSetup = new InstanceHandle();
        instanceSetup.AddData(instancer, InstancePosition(), 0f);
        pathRenders.Add(instanceSetup);
    }

    /// <summary>
    /// A short hop of the source's render, run by BuildingManager until it finishes.
    /// </summary>
    public void AnimateHarvest()
    {
        harvestAnimationTime = HarvestAnimationDuration;
        BuildingManager.Instance.animatingItemSources[targetID] = this;
    }

    public void UpdateAnimation(float deltaTime)
    {
        harvestAnimationTime -= deltaTime;
        bool hasRender = pathRenders != null && pathRenders.Count > 0;
        if (harvestAnimationTime > 0f)
        {
            if (hasRender)
            {
                float phase = harvestAnimationTime / HarvestAnimationDuration;
                UpdateRenderPosition(InstancePosition() + Vector3.up * (HarvestHopHeight * Mathf.Sin(phase * Mathf.PI)));
            }
            return;
        }
        if (hasRender)
        {
            UpdateRenderPosition(InstancePosition());
        }
        BuildingManager.Instance.animationCompleteItemSources.Add(targetID);
    }

    //
    // Saving and removal
    //
    public ItemSourceData GetData()
    {
        ItemSourceData data = new ItemSourceData();
        data.targetID = targetID;
        data.item = item;
        data.inventory = new List<ItemSlot> { singleItemInventory.singleItemSlot.GetCopy() };
        if (!IsGrown())
        {
            data.SetFloat("grow", growProgress);
        }
        if (localEarthManaAmount != null && localEarthManaAmount.currentValue > 0f)
        {
            data.SetFloat("earthMana", localEarthManaAmount.currentValue);
        }
        SaveSubclassData(data);
        return data;
    }

    /// <summary>
    /// Sources with state of their own add it here.
    /// </summary>
    protected virtual void SaveSubclassData(ItemSourceData data)
    {
    }

    /// <summary>
    /// Setup this source given saved data.
    /// </summary>
    public void PerformLoadFromData(ItemSourceData data)
    {
        LoadFromData(data);
    }

    protected virtual void LoadFromData(ItemSourceData data)
    {
        targetID = data.targetID;
        item = data.item;
        if (data.inventory != null && data.inventory.Count == 1)
        {
            singleItemInventory.InitializeFromSlots(data.inventory);
        }
        float grow;
        growProgress = data.TryGetFloat("grow", out grow) ? grow : 1f;
        if (localEarthManaAmount != null)
        {
            localEarthManaAmount.InitializeValue(data.GetFloat("earthMana"));
        }
    }

    public override void RemoveFromGame(bool updateMetadata)
    {
        if (!GameManager.isClearing)
        {
            BuildingManager.Instance.RemoveItemSource(this);
            // Copied, because each building's unlink may edit this list.
            foreach (Building b in new List<Building>(linkedBuildings.childEntities))
            {
                b.linkedItemSources.RemoveChild(this, true);
            }
        }
        linkedBuildings.Clear(false);

        if (belowGroundComponent != null)
        {
            belowGroundComponent.aboveGroundComponent = null;
        }

        if (block != null && block.itemSource == this)
        {
            block.itemSource = null;
            if (updateMetadata)
            {
                block.OnComponentRemoved();
            }
        }

        base.RemoveFromGame(updateMetadata);
    }
}
