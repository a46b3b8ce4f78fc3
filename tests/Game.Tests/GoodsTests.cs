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
    // and a row picked there becomes its recipe. A building that employs workers gets one with its
    // production tab's plus button.
    static void PickRecipe(Building b, RecipeType recipe)
    {
        CustomCursor.Instance.RevertToSelect();
        Hover(b.block.Position.x, b.block.Position.z + 4);
        Click(b.block.Position.x, b.block.Position.z);
        Assert.Same(b, panel.target);
        panel.layoutGroup.GetComponentInChildren<WorkerAssignmentButton>()?.addButton.OnClick();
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

    // The building's recipe picked in its panel makes the output from two of the input handed to
    // it.
    static void Produce(Building b, RecipeType recipe, ItemType input, ItemType output)
    {
        PickRecipe(b, recipe);
        PlayerLoopRunner.RunFrames(1);
        Assert.Equal(2, b.inventory.AddItem(input, 2));
        b.OnInventoryChanged(InventoryChangeMode.Add);
        PlayerLoopRunner.RunFrames(60 * 15);
        Assert.True(b.inventory.Count(output) >= 1);
    }

    // The first tech level's goal met and confirmed in the milestone panel.
    static void GainTechLevel()
    {
        gm.AddProductionCount(ItemType.Wood, 20);
        PlayerLoopRunner.RunFrames(2);
        Menu.Instance.milestonePanel.techLevelGroup.confirmUpgradeButton.OnClick();
        PlayerLoopRunner.RunFrames(2);
    }

    // A store from its slot of the second hotbar row, a lodge and the footpath between them; a
    // worker carries the producer's item to the store, which sells it to the house as the category.
    static void TheStoreSellsItToAHouse(int slot, BuildingType storeType, Building producer, ItemType item, ItemType category)
    {
        Assert.Equal(BuildObjectAvailability.Available, UnlockManager.GetAvailability(EntityId.FromBuilding(storeType)));
        Market store = (Market)BuildFromHotbar(2, slot, 6, 0);
        Assert.Equal(storeType, store.type);
        House lodge = (House)BuildFromHotbar(1, 11, 6, -4);
        BuildFromHotbar(1, 2, 6, -2);
        PlayerLoopRunner.RunFrames(2);
        Assert.Contains(lodge, store.linkedHouses);
        int gold = gm.sharedInventory.Count(ItemType.Gold);

        TownTests.OrderCarry(TownTests.SpawnWorker(3, -4), producer, store, item);
        PlayerLoopRunner.RunFrames(60 * 20);

        Assert.True(lodge.CurrentAndMaxHappinessForSatisfactionCategory(category).current > 0);
        Assert.True(gm.sharedInventory.Count(ItemType.Gold) > gold);
        Assert.Equal(1, gm.itemSaleCounts.Count(item));
    }

    [Fact]
    public void TheLumberMillMakesPaperFromWood()
    {
        StartDefaultGame();
        gm.AddToShared(ItemType.Stone, 5);
        Building mill = BuildFromHotbar(2, 1, 6, -8);
        Assert.Equal(BuildingType.LumberMill, mill.type);
        Produce(mill, RecipeType.MakePaper, ItemType.Wood, ItemType.Paper);
        Assert.True(gm.itemProductionCounts.Count(ItemType.Paper) >= 1);
        Assert.Empty(GameStart.errors);
    }

    // The General Store opens with the first tech level, as the food market does, and sells the
    // lumber mill's wood wheels as hardware.
    [Fact]
    public void TheGeneralStoreSellsTheLumberMillsWoodWheelsToAHouse()
    {
        StartDefaultGame();
        gm.AddToShared(ItemType.Stone, 5);
        gm.AddToShared(ItemType.Plank, 20);
        Building mill = BuildFromHotbar(2, 1, 6, -8);
        Produce(mill, RecipeType.MakeWoodWheel, ItemType.Plank, ItemType.WoodWheel);

        Assert.Equal(BuildObjectAvailability.LockedByRequirements, UnlockManager.GetAvailability(EntityId.FromBuilding(BuildingType.GeneralGoods)));
        GainTechLevel();
        TheStoreSellsItToAHouse(13, BuildingType.GeneralGoods, mill, ItemType.WoodWheel, ItemType.FilterCategoryGeneralHardware);
        Assert.Empty(GameStart.errors);
    }

    // Woodworking research unlocks the Workshop, whose wood axes the General Store sells as tools.
    [Fact]
    public void TheWorkshopMakesWoodAxesThatTheGeneralStoreSells()
    {
        StartDefaultGame();
        gm.AddToShared(ItemType.Plank, 20);
        Assert.Equal(BuildObjectAvailability.LockedByRequirements, UnlockManager.GetAvailability(EntityId.FromBuilding(BuildingType.Workshop)));
        ResearchTests.ClickResearch(RecipeType.ResearchWoodworking);
        Menu.Instance.researchPanel.Hide();
        Building workshop = BuildFromHotbar(2, 3, 6, -8);
        Assert.Equal(BuildingType.Workshop, workshop.type);
        Produce(workshop, RecipeType.MakeWoodAxe, ItemType.Plank, ItemType.WoodAxe);

        GainTechLevel();
        TheStoreSellsItToAHouse(13, BuildingType.GeneralGoods, workshop, ItemType.WoodAxe, ItemType.FilterCategoryGeneralTools);
        Assert.Empty(GameStart.errors);
    }

    // The bakery research unlocks the Fancy Food store beside the bakery, whose cakes it sells as
    // gourmet food.
    [Fact]
    public void TheBakerysCakesSellAtTheFancyFoodStore()
    {
        StartDefaultGame();
        gm.AddToShared(ItemType.Plank, 20);
        gm.AddToShared(ItemType.Stone, 10);
        ResearchTests.ClickResearch(RecipeType.ResearchFarming);
        ResearchTests.ClickResearch(RecipeType.ResearchGrainProcessing);
        Assert.Equal(BuildObjectAvailability.LockedByRequirements, UnlockManager.GetAvailability(EntityId.FromBuilding(BuildingType.FancyFoods)));
        ResearchTests.ClickResearch(RecipeType.ResearchBakery);
        Menu.Instance.researchPanel.Hide();
        Building bakery = BuildFromHotbar(2, 9, 6, -8);
        Produce(bakery, RecipeType.MakeCake, ItemType.Flour, ItemType.Cake);

        TheStoreSellsItToAHouse(14, BuildingType.FancyFoods, bakery, ItemType.Cake, ItemType.FilterCategorySpecialtyGourmet);
        Assert.Empty(GameStart.errors);
    }

    // Basic medicine research unlocks the Medicine Hut and the Hospital; the hut's poultices sell
    // there as basic medicine.
    [Fact]
    public void TheMedicineHutsPoulticesSellAtTheHospital()
    {
        StartDefaultGame();
        gm.AddToShared(ItemType.Plank, 20);
        gm.AddToShared(ItemType.Stone, 5);
        ResearchTests.ClickResearch(RecipeType.ResearchFarming);
        Assert.Equal(BuildObjectAvailability.LockedByRequirements, UnlockManager.GetAvailability(EntityId.FromBuilding(BuildingType.MedicineHut)));
        ResearchTests.ClickResearch(RecipeType.ResearchMedicineBasic);
        Menu.Instance.researchPanel.Hide();
        Building hut = BuildFromHotbar(4, 3, 6, -8);
        Assert.Equal(BuildingType.MedicineHut, hut.type);
        Produce(hut, RecipeType.MakePoultice, ItemType.Grain, ItemType.Poultice);

        TheStoreSellsItToAHouse(15, BuildingType.Hospital, hut, ItemType.Poultice, ItemType.FilterCategoryMedicineBasic);
        Assert.Empty(GameStart.errors);
    }

    // Mana research unlocks the Specialty Store, which sells the Workshop's books.
    [Fact]
    public void TheWorkshopsBooksSellAtTheSpecialtyStore()
    {
        StartDefaultGame();
        gm.AddToShared(ItemType.Plank, 20);
        ResearchTests.ClickResearch(RecipeType.ResearchWoodworking);
        Menu.Instance.researchPanel.Hide();
        Building workshop = BuildFromHotbar(2, 3, 6, -8);
        Produce(workshop, RecipeType.MakeBook, ItemType.Paper, ItemType.Book);

        Assert.Equal(BuildObjectAvailability.LockedByRequirements, UnlockManager.GetAvailability(EntityId.FromBuilding(BuildingType.SpecialtyGoods)));
        ResearchTests.ClickResearch(RecipeType.ResearchMana);
        Menu.Instance.researchPanel.Hide();
        TheStoreSellsItToAHouse(16, BuildingType.SpecialtyGoods, workshop, ItemType.Book, ItemType.FilterCategoryBook);
        Assert.Empty(GameStart.errors);
    }

    // The packager (its machinery research comes with the machine shop, and is completed here)
    // packs ten wood, and no fewer, into a package of wood, and with its unpack recipe picked opens
    // it again.
    [Fact]
    public void ThePackagerPacksTenWoodIntoAPackageAndUnpacksIt()
    {
        StartDefaultGame();
        gm.AddToShared(ItemType.Plank, 10);
        gm.AddToShared(ItemType.Stone, 10);
        Assert.Equal(BuildObjectAvailability.LockedByRequirements, UnlockManager.GetAvailability(EntityId.FromBuilding(BuildingType.Packager)));
        Research.SetCompleted(ItemType.KnowledgeMachinery);
        Building packager = BuildFromHotbar(2, 19, 6, -8);
        Assert.Equal(BuildingType.Packager, packager.type);

        // Nine wood wait for the tenth.
        Assert.Equal(9, packager.inventory.AddItem(ItemType.Wood, 9));
        packager.OnInventoryChanged(InventoryChangeMode.Add);
        PlayerLoopRunner.RunFrames(60 * 10);
        Assert.Equal(0, packager.inventory.Count(Item.PackedItem(ItemType.Wood)));
        packager.inventory.AddItem(ItemType.Wood, 1);
        packager.OnInventoryChanged(InventoryChangeMode.Add);
        PlayerLoopRunner.RunFrames(60 * 10);
        Assert.Equal(1, packager.inventory.Count(Item.PackedItem(ItemType.Wood)));
        Assert.Equal(0, packager.inventory.Count(ItemType.Wood));

        PickRecipe(packager, RecipeType.Unpackage);
        PlayerLoopRunner.RunFrames(60 * 10);
        Assert.Equal(0, packager.inventory.Count(Item.PackedItem(ItemType.Wood)));
        Assert.Equal(10, packager.inventory.Count(ItemType.Wood));
        Assert.Empty(GameStart.errors);
    }
}
