using System.Linq;
using UnityEngine;
using Xunit;
using static GameStart;

// The goods buildings of the default hotbars: each is researched or unlocked, built from its hotbar
// slot, and makes or sells its goods.
public class GoodsTests
{
    static GameManager gm => GameManager.Instance;
    static ActionButtonPanel panel => Menu.Instance.actionButtonPanel;

    // The cursor comes back onto the building and selects it; its recipes tab lists what it makes
    // and a row picked there becomes its recipe. A worker is assigned with its production tab's
    // plus button.
    static void PickRecipe(Building b, RecipeType recipe)
    {
        CustomCursor.Instance.RevertToSelect();
        Hover(b.block.Position.x, b.block.Position.z + 4);
        Click(b.block.Position.x, b.block.Position.z);
        Assert.Same(b, panel.target);
        panel.layoutGroup.GetComponentInChildren<WorkerAssignmentButton>().addButton.OnClick();
        Assert.True(panel.menuTabItem.TryGetTab(ActionTabType.Recipes, out MenuTabButton tab));
        tab.OnClick();
        panel.layoutGroup.GetComponentsInChildren<RecipeSelectItem>().First(row => row.recipe.type == recipe).OnClick();
        Assert.True(b.IsRecipeTypeAssigned(recipe));
    }

    // A building taken from a slot of one of the default hotbar rows (1 to 4) and placed where the
    // cursor is moved to.
    static Building BuildFromHotbar(int row, int slot, int x, int z)
    {
        Menu.Instance.hotbarPanel.LoadConfigIndex(row - 1);
        Menu.Instance.hotbarPanel.ActivateHotbarNum(slot);
        Hover(x, z);
        Click(x, z);
        return BlockManager.Instance.GetBlock(BlockManager.GetTerrainPos(x, z)).building;
    }

    static void Stock(Building b, ItemType item, int count)
    {
        b.inventory.AddItem(item, count);
        b.OnInventoryChanged(InventoryChangeMode.Add);
    }

    [Fact]
    public void TheLumberMillMakesPaperFromWood()
    {
        StartDefaultGame();
        gm.AddToShared(ItemType.Stone, 5);
        Building mill = BuildFromHotbar(2, 1, 6, -8);
        Assert.Equal(BuildingType.LumberMill, mill.type);
        PickRecipe(mill, RecipeType.MakePaper);
        Stock(mill, ItemType.Wood, 2);

        PlayerLoopRunner.RunFrames(60 * 15);
        Assert.True(mill.inventory.Count(ItemType.Paper) >= 1);
        Assert.True(gm.itemProductionCounts.Count(ItemType.Paper) >= 1);
        Assert.Empty(GameStart.errors);
    }

    // The General Store opens with the first tech level, as the food market does; a worker brings
    // it the lumber mill's wood wheels, which it sells to the house beside its road as hardware.
    [Fact]
    public void TheGeneralStoreSellsTheLumberMillsWoodWheelsToAHouse()
    {
        Base townCenter = StartDefaultGame();
        gm.AddToShared(ItemType.Stone, 5);
        gm.AddToShared(ItemType.Plank, 20);
        Building mill = BuildFromHotbar(2, 1, 6, -8);
        PickRecipe(mill, RecipeType.MakeWoodWheel);
        Stock(mill, ItemType.Plank, 2);
        PlayerLoopRunner.RunFrames(60 * 15);
        Assert.True(mill.inventory.Count(ItemType.WoodWheel) >= 1);

        EntityId store = EntityId.FromBuilding(BuildingType.GeneralGoods);
        Assert.Equal(BuildObjectAvailability.LockedByRequirements, UnlockManager.GetAvailability(store));
        gm.AddProductionCount(ItemType.Wood, 20);
        PlayerLoopRunner.RunFrames(2);
        Menu.Instance.milestonePanel.techLevelGroup.confirmUpgradeButton.OnClick();
        PlayerLoopRunner.RunFrames(2);
        Assert.Equal(BuildObjectAvailability.Available, UnlockManager.GetAvailability(store));

        Market market = (Market)BuildFromHotbar(2, 13, 6, 0);
        Assert.Equal(BuildingType.GeneralGoods, market.type);
        House lodge = (House)TownTests.Place(BuildingType.Lodge, 6, -4);
        BuildFromHotbar(1, 2, 6, -2);
        PlayerLoopRunner.RunFrames(2);
        Assert.Contains(lodge, market.linkedHouses);
        int gold = gm.sharedInventory.Count(ItemType.Gold);

        TownTests.OrderCarry(TownTests.SpawnWorker(3, -4), mill, market, ItemType.WoodWheel);
        PlayerLoopRunner.RunFrames(60 * 20);

        Assert.True(lodge.CurrentAndMaxHappinessForSatisfactionCategory(ItemType.FilterCategoryGeneralHardware).current > 0);
        Assert.True(gm.sharedInventory.Count(ItemType.Gold) > gold);
        Assert.Equal(1, gm.itemSaleCounts.Count(ItemType.WoodWheel));
        Assert.Empty(GameStart.errors);
    }
}
