/*
 * Shows a row of cost icons for an item list or a recipe and colors each one by whether a payer
 * can afford it. dynamicIcons is the pool that visibility, locking, raycast and affordability
 * updates act on. LoadItemList and LoadPlayerCost reuse pooled icons by item type: they hide the
 * whole pool, then show or create one icon per positive count. The LoadBuildingRecipe overloads
 * instead add new icons on every call, then an arrow and the outputs, and they set loadedEntity
 * for the lock icon. displayedCost holds a copy of the last loaded list, and SetLockedState(false)
 * uses it to decide which pooled icons to show again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CostGrid : MonoBehaviour {
    public LayoutGroup grid;
    [NonSerialized]
    public List<CostIcon> dynamicIcons;
    /// <summary>
    /// Filled only by the LoadItemList and LoadPlayerCost paths. The recipe loaders never write it.
    /// </summary>
    private ItemList displayedCost;
    public EntityId loadedEntity;
    /// <summary>
    /// Created on the first lock and then only shown or hidden.
    /// </summary>
    private LockedIcon lockedIcon;
    public void Awake() {
        this.dynamicIcons = new List<CostIcon>();
    }
    /// <summary>
    /// Creates the list on first use, so callers always get a non-null list.
    /// </summary>
    public ItemList ConfirmedDisplayedCost()
    {
        if (this.displayedCost == null)
        {
            this.displayedCost = new ItemList();
        }
        return this.displayedCost;
    }
    private List<CostIcon> ConfirmedDynamicIcons() {
        if (this.dynamicIcons == null) {
            this.dynamicIcons = new List<CostIcon>();
        }
        return this.dynamicIcons;
    }
    /// <summary>
    /// Empties both the grid and the icon pool. displayedCost keeps its last contents.
    /// </summary>
    public void Clear() {
	    Menu.ClearGrid(this.grid);
        this.dynamicIcons?.Clear();
    }
    public void SetExistingIconsVisible(bool isVisible) {
        foreach (CostIcon i in this.ConfirmedDynamicIcons()) {
            i.gameObject.SetActive(isVisible);
        }
    }
    public void LoadItemList(ItemList list) {
        ItemList confirmedDisplayedCost = this.ConfirmedDisplayedCost();
        if (confirmedDisplayedCost != null) {
            // The incoming list is copied into displayedCost rather than kept by reference. The
            // whole pool is hidden before matching icons are shown again. For example, after {Wood
            // 3, Stone 2}, loading {Wood 5} reuses the Wood icon showing 5 and leaves Stone
            // hidden. Entries with a count of 0 or less get no icon.
            confirmedDisplayedCost.Clear();
            confirmedDisplayedCost.AddList(list);
            this.SetExistingIconsVisible(false);
            foreach (var pair in confirmedDisplayedCost.items) {
                if (pair.Value > 0) {
                    this.AddItemCount(new ItemCount(pair.Key, pair.Value));
                }
            }
        }
    }
    public void LoadPlayerCost(ItemList cost) {
        this.LoadItemList(cost);
        foreach (CostIcon i in this.ConfirmedDynamicIcons()) {
            // Every pooled icon is marked as paid by the player, including ones left hidden, so
            // the FromPlayer branch of UpdateAffordability applies to them.
            i.costSourceOverride = CostSource.FromPlayer;
        }
    }
    public void LoadPlayerCost(ItemCount itemCount) {
        ItemList confirmedDisplayedCost = this.ConfirmedDisplayedCost();
        confirmedDisplayedCost.Clear();
        confirmedDisplayedCost.AddItemCount(itemCount);
        this.SetExistingIconsVisible(false);
        // A zero count is still recorded in displayedCost but gets no visible icon.
        if (itemCount.count > 0)
        {
            this.AddItemCount(itemCount).costSourceOverride = CostSource.FromPlayer;
        }
    }
    public CostIcon AddItemCount(ItemCount c) {
        // The first pooled icon with the same item type is shown and reloaded. Only when none
        // exists is a new icon created in the grid, added to the pool and set to passthrough.
        foreach (CostIcon icon in this.ConfirmedDynamicIcons()) {
            if (icon.loadedItem == c.itemType)
            {
                icon.gameObject.SetActive(true);
                icon.LoadCost(c);
                return icon;
            }
        }
        CostIcon newIcon = Menu.Instance.AddCostIcon(this.grid.transform, c);
        this.dynamicIcons.Add(newIcon);
        newIcon.SetPassthrough(true);
        return newIcon;
    }
    /// <summary>
    /// Adds an empty icon to the grid and the pool for the caller to fill.
    /// </summary>
    public CostIcon AddIcon() {
        CostIcon newIcon = Menu.Instance.AddCostIcon(this.grid.transform);
        ConfirmedDynamicIcons().Add(newIcon);
        return newIcon;
    }
    public void LoadBuildingRecipe(RecipeInstance recipe, Building t) {
        // Inputs with a zero count are skipped. Each input icon takes its cost source from the
        // recipe template and joins the pool. Icons are placed under this object's own transform,
        // not grid.transform.
        this.loadedEntity = EntityId.FromRecipe(recipe.type);
        foreach (ItemCount input in recipe.inputs) {
            if (input.count != 0) {
                CostIcon icon = Menu.Instance.AddCostIcon(this.transform, input);
                icon.costSourceOverride = recipe.recipeTemplate.GetCostSource(input.itemType);
                ConfirmedDynamicIcons().Add(icon);
                icon.SetPassthrough(true);
            }
        }
        if (recipe.recipeTemplate.externallyRequiredResources != null) {
            foreach (KeyValuePair<ItemType, int> value in recipe.recipeTemplate.externallyRequiredResources.items) {
                // Externally required resources show the natural-resource sprite in place of the
                // item sprite. They are tagged FromNaturalResources and have no item tooltip type.
                ItemCount headless = new ItemCount(value.Key, value.Value);
                CostIcon icon2 = Menu.Instance.AddCostIcon(this.transform, headless);
                icon2.itemIcon.sprite = IconManager.SpriteForNaturalResource(headless.itemType);
                icon2.costSourceOverride = CostSource.FromNaturalResources;
                icon2.tooltipType = TooltipType.None;
                ConfirmedDynamicIcons().Add(icon2);
                icon2.SetPassthrough(true);
            }
        }
        this.AddArrow();
        bool specialty = recipe.isSpecialty;
        foreach (ItemCount output in recipe.outputs) {
            if (output.count != 0) {
                CostIcon icon3 = Menu.Instance.AddCostIcon(this.transform, output);
                icon3.sourceBehaviorTarget = t;
                // Byproduct outputs are shown but not pooled, so affordability, visibility and
                // raycast updates skip them. Other outputs are tagged Output and checked against
                // the target's storage space.
                if (!Item.IsByproduct(output.itemType)) {
                    icon3.costSourceOverride = CostSource.Output;
                    ConfirmedDynamicIcons().Add(icon3);
                }
                icon3.SetPassthrough(true);
                if (specialty && Item.CanBeDoubledSpecialty(output.itemType)) {
                    // The doubled flag from the instance decides whether the count text gets the
                    // specialty highlight color.
                    icon3.SetSpecialtyState(true, t.SpecialtyRecipeChance(recipe.recipeTemplate), recipe.isDoubledOutput);
                }
            }
        }
    }

    public void AddArrow() {
        Instantiate(Menu.Instance.craftArrowPrefab, this.transform);
    }
    public void LoadBuildingRecipe(Recipe recipe, BehaviorTarget t) {
        this.loadedEntity = EntityId.FromRecipe(recipe.type);
        // Specialty applies only when the target is a Building that reports this recipe as its
        // specialty.
        bool specialty = t is Building building && building.IsSpecialtyRecipe(recipe);
        foreach (ItemCount inp in recipe.cachedInput) {
            if (inp.count != 0) {
                CostIcon icon = Menu.Instance.AddCostIcon(this.transform, inp);
                icon.costSourceOverride = recipe.GetCostSource(inp.itemType);
                ConfirmedDynamicIcons().Add(icon);
                icon.SetPassthrough(true);
            }
        }
        foreach (KeyValuePair<ItemType, int> value in recipe.externallyRequiredResources.items) {
            ItemCount headless = new ItemCount(value.Key, value.Value);
            CostIcon icon2 = Menu.Instance.AddCostIcon(this.transform, headless);
            icon2.itemIcon.sprite = IconManager.SpriteForNaturalResource(headless.itemType);
            icon2.costSourceOverride = CostSource.FromNaturalResources;
            ConfirmedDynamicIcons().Add(icon2);
            icon2.SetPassthrough(true);
        }
        // A work-units icon is added only for a positive crafting time on a non-trade recipe. It
        // is not pooled.
        if (recipe.craftingTime > 0 && recipe.category != RecipeCategory.Trade)
        {
            Menu.Instance.AddWorkUnitsIcon(this.transform, recipe.craftingTime).SetPassthrough(true);
        }
        Instantiate(Menu.Instance.craftArrowPrefab, this.transform);
        // In this overload no output icon is pooled, so the update methods never touch outputs
        // here.
        foreach (ItemCount c in recipe.cachedOutput) {
            if (c.count != 0) {
                CostIcon icon3;
                if (specialty && Item.CanBeDoubledSpecialty(c.itemType) && t is Building b) {
                    float percent = b.SpecialtyRecipeChance(recipe);
                    // With doubling on, the icon shows twice the recipe count. For example, an
                    // output of 2 shows 4. Otherwise it shows the plain count. Either way it gets
                    // the specialty marker with the building's chance, and the doubled highlight
                    // is never set here.
                    if (GameManager.specialtyDoublesOutput) {
                        ItemCount dupe = new ItemCount(c.itemType, c.count * 2);
                        icon3 = Menu.Instance.AddCostIcon(this.transform, dupe);
                        icon3.SetSpecialtyState(true, percent, false);
                    }
                    else {
                        icon3 = Menu.Instance.AddCostIcon(this.transform, c);
                        icon3.SetSpecialtyState(true, percent, false);
                    }
                }
                else {
                    icon3 = Menu.Instance.AddCostIcon(this.transform, c);
                }
                icon3.sourceBehaviorTarget = t;
                icon3.SetPassthrough(true);
            }
        }
    }
    public void UpdatePlayerAffordability() {
        foreach (CostIcon i in this.ConfirmedDynamicIcons()) {
            // Every pooled icon is checked against the player's stock, whatever its cost source.
            i.SetAffordableState(GameManager.CanPlayerAfford(i.loadedItem, i.count));
        }
    }
    public void UpdateAffordability(BehaviorTarget sourceBehaviorTarget, bool targetState) {
        foreach (CostIcon i in this.ConfirmedDynamicIcons()) {
            // On a Building, nearby-water and fishing-tile icons are checked against the
            // building's surroundings. Every other icon takes the caller's single state.
            if (sourceBehaviorTarget is Building building && (i.loadedItem == ItemType.UtilityNearbyWater || i.loadedItem == ItemType.UtilityNearbyFishingTiles)) {
                i.SetAffordableState(building.ExternalResourceAffordability(i.loadedItem, i.count));
            }
            else {
                i.SetAffordableState(targetState);
            }
        }
    }
    public void UpdateAffordability(BehaviorTarget sourceBehaviorTarget) {
        foreach (CostIcon i in this.ConfirmedDynamicIcons()) {
            // Checks run in order and the first match wins. Player-paid icons, or any icon when
            // there is no target, use the player's stock. Next come the building surroundings
            // checks for the two nearby utilities, then natural resources, then storage space for
            // outputs. Anything else uses the target's own CanAfford.
            if (i.costSourceOverride == CostSource.FromPlayer || sourceBehaviorTarget == null) {
                i.SetAffordableState(GameManager.CanPlayerAfford(i.loadedItem, i.count));
            } else if (sourceBehaviorTarget is Building b && (i.loadedItem == ItemType.UtilityNearbyWater || i.loadedItem == ItemType.UtilityNearbyFishingTiles)) {
                i.SetAffordableState(b.ExternalResourceAffordability(i.loadedItem, i.count));
            }
            else if (i.costSourceOverride == CostSource.FromNaturalResources) {
                i.SetAffordableState(sourceBehaviorTarget.CanAffordNaturalResource(i.loadedItem, i.count));
            }
            else if (i.costSourceOverride == CostSource.Output) {
                i.SetAffordableState(sourceBehaviorTarget.inventory.HasSpaceForProductionOutput(i.loadedItem, i.count));
            }
            else {
                i.SetAffordableState(sourceBehaviorTarget.CanAfford(i.loadedItem, i.count));
            }
        }
    }
    public void SetLockedState(bool state) {
        if (state) {
            // Locking hides the pooled icons but keeps the grid object active so the lock icon can
            // show. The lock icon receives loadedEntity, which only the recipe loaders set.
            this.SetExistingIconsVisible(false);
            base.gameObject.SetActive(true);
            if (null == this.lockedIcon) {
                GameObject iconGo = GameObject.Instantiate(Menu.Instance.lockedIconPrefab, this.transform);
                this.lockedIcon = iconGo.GetComponent<LockedIcon>();
            }
            else {
                this.lockedIcon.gameObject.SetActive(true);
            }
            this.lockedIcon.loadedObject = this.loadedEntity;
        }
        else {
            // Only the icons of the loaded cost that have a positive count are shown again, as
            // LoadItemList shows them.
            foreach (CostIcon i in this.ConfirmedDynamicIcons()) {
                i.gameObject.SetActive(this.ConfirmedDisplayedCost().Count(i.loadedItem) > 0);
            }
            if (null != this.lockedIcon) {
                this.lockedIcon.gameObject.SetActive(false);
            }
        }
    }
    public void SetRaycastState(bool nextState) {
        // Reads dynamicIcons directly, so it acts only on pooled icons.
        foreach (CostIcon icon in this.dynamicIcons) {
            icon.itemIcon.raycastTarget = nextState;
        }
    }
}
