using System.Linq;
using UnityEngine;
using Xunit;
using static GameStart;

// The production buildings of the default hotbars' second and fourth rows and their
// structures, researched from the panel, built from their hotbar slots and set to work.
public class ProductionTests
{
    static GameManager gm => GameManager.Instance;

    // The hotbar's row and the slot's number, as the number keys pick them, with the build cursor
    // put down first (a slot picked again while its item is held puts it down).
    static void FromHotbar(int row, int slot)
    {
        CustomCursor.Instance.RevertToSelect();
        Menu.Instance.hotbarPanel.LoadConfigIndex(row - 1);
        Menu.Instance.hotbarPanel.ActivateHotbarNum(slot);
    }

    static Building BuiltAt(int x, int z) => BlockManager.Instance.GetBlock(BlockManager.GetTerrainPos(x, z)).building;

    // One item taken from a building's inventory and delivered to another's.
    static void Carry(Building from, Building to, ItemType item)
    {
        from.inventory.RemoveItem(item, 1);
        from.OnInventoryChanged(InventoryChangeMode.Remove);
        to.inventory.AddItem(item, 1);
        to.OnInventoryChanged(InventoryChangeMode.Add);
    }

    // One item carried to a building, which makes one of its output of it within ten seconds.
    static void CarryAndMake(Building from, Building to, ItemType item, ItemType output)
    {
        Carry(from, to, item);
        PlayerLoopRunner.RunFrames(60 * 10);
        Assert.Equal(1, to.inventory.Count(output));
    }

    // Forestry, after woodwork, unlocks the forester and the tree planter, which the build menu then
    // lists: the forester beside the trees cuts wood with a worker and links the planter set beside
    // it, where a tree is planted; the lumber mill saws the forester's wood into planks.
    [Fact]
    public void TheForesterCutsWoodThatTheLumberMillSaws()
    {
        StartDefaultGame();
        ResearchTests.Learn(RecipeType.ResearchWoodworking, RecipeType.ResearchForestry);
        Menu.Instance.buildActionPanel.OnBuildPressed();
        Menu.Instance.buildMenu.SelectCategory(BuildCategoryType.Building);
        Assert.Contains(Menu.Instance.buildMenu.GetComponentsInChildren<BuildButton>(), b => b.loadedEntityId.Equals(EntityId.FromBuilding(BuildingType.Forester)));

        Build(1, 11, BuildingType.Lodge);
        Building forester = Build(2, 5, BuildingType.Forester, (x, z) => InReach(x, z, ItemType.Wood));
        FromHotbar(4, 16);
        GridPos beside = forester.block.Position.Offset(new GridPos(3, 0, 0));
        Click(beside.x, beside.z);
        Structure planter = BlockManager.Instance.GetBlock(beside).structure;
        Assert.Equal(StructureType.TreePlanter, planter.type);
        CustomCursor.Instance.AssignPrimaryActionFromObject(EntityId.FromFarmingAction(FarmingAction.PlaceWood));
        Click(beside.x, beside.z);
        Assert.Equal(ItemType.Wood, BlockManager.Instance.GetBlock(beside).itemSource.item);
        BlockManager.Instance.ProcessMetadataQueue();
        Assert.Contains(planter, forester.linkedStructures.childEntities);
        Building mill = Build(2, 1, BuildingType.LumberMill);
        mill.SetActiveRecipe(RecipeType.SawPlank);
        forester.ModifyAssignedWorkers(1);
        mill.ModifyAssignedWorkers(1);

        PlayerLoopRunner.RunFrames(60 * 15);
        CarryAndMake(forester, mill, ItemType.Wood, ItemType.Plank);
        Assert.Empty(GameStart.errors);
    }

    // The trees a lumber mill reaches keep it among their buildings, and forget it once it is
    // removed.
    [Fact]
    public void ARemovedBuildingIsDroppedFromItsSourcesLinks()
    {
        StartDefaultGame();
        Building mill = Build(2, 1, BuildingType.LumberMill, (x, z) => InReach(x, z, ItemType.Wood));
        ItemSource tree = mill.linkedItemSources.childEntities.First();
        Assert.Contains(mill, tree.linkedBuildings.childEntities);

        // The delete key's call on a selected building.
        mill.DeleteFromCursor();
        Assert.Null(mill.block.building);
        Assert.Empty(tree.linkedBuildings.childEntities);
        Assert.Empty(GameStart.errors);
    }

    // New Game > Advanced with the mineral focus resources, whose map holds iron ore and coal.
    static void StartMineralGame()
    {
        CreateGameMenu menu = NewGameTests.OpenRandomMapSettings();
        NewGameTests.Item(menu.categoryItems, CreateGameProperty.Resources).OnClick();
        menu.listItems.OfType<ListButton>().First().OnClick();
        Menu.Instance.popupMenu.listItems.OfType<LabelButton>().First(b => b.label.text == TextDisplay.Text("ResourcesMineralFocus")).OnClick();
        PlayerLoopRunner.RunFrames(120);
        menu.OnConfirmButtonPressed();
        PlayerLoopRunner.RunFrames(60);
    }

    // A building from its hotbar slot, put down at the nearest free place to the base that suits it;
    // the player is given what it costs.
    static Building Build(int row, int slot, BuildingType type, System.Func<int, int, bool> suits = null)
    {
        gm.AddToShared(Crafting.GetCachedBuildingDef(type).cost);
        PlayerLoopRunner.RunFrames(1);
        var site = (from x in Enumerable.Range(-40, 81) from z in Enumerable.Range(-40, 81)
                    where BlockValidator.CalcValidityBuilding(type, BlockManager.GetTerrainPos(x, z), 0) == InvalidReason.None && (suits == null || suits(x, z))
                    orderby x * x + z * z select (x, z)).First();
        FromHotbar(row, slot);
        Click(site.x, site.z);
        Building building = BuiltAt(site.x, site.z);
        Assert.Equal(type, building.type);
        return building;
    }

    // A mine where it reaches the ore, set to dig it.
    static Building PlaceMine(ItemType ore, RecipeType recipe)
    {
        Building mine = Build(2, 8, BuildingType.Mine, (x, z) => InReach(x, z, ore));
        mine.SetActiveRecipe(RecipeType.MineStone, false);
        mine.SetActiveRecipe(recipe, true);
        mine.ModifyAssignedWorkers(1);
        return mine;
    }

    static bool InReach(int x, int z, ItemType ore)
    {
        for (int dx = -4; dx <= 4; dx++)
        {
            for (int dz = -4; dz <= 4; dz++)
            {
                if (BlockManager.Instance.TopTerrainBlock(x + dx, z + dz)?.itemSource?.item == ore)
                {
                    return true;
                }
            }
        }
        return false;
    }

    // Mining, after stonework, unlocks the mine; metalwork the forge, and machinery the machine
    // shop. Mines set where they reach iron ore and coal dig
    // them, the forge smelts them into an iron plate and the machine shop makes nails of it.
    [Fact]
    public void TheMineDigsOreThatTheForgeSmeltsAndTheMachineShopWorks()
    {
        StartMineralGame();
        ResearchTests.Learn(RecipeType.ResearchWoodworking, RecipeType.ResearchStone, RecipeType.ResearchMining, RecipeType.ResearchMetal, RecipeType.ResearchMachinery);

        // Lodges give the population for the four buildings' workers.
        Build(1, 11, BuildingType.Lodge);
        Build(1, 11, BuildingType.Lodge);
        Building ironMine = PlaceMine(ItemType.IronOre, RecipeType.MineIronOre);
        Building coalMine = PlaceMine(ItemType.Coal, RecipeType.MineCoal);

        Building forge = Build(2, 10, BuildingType.Forge);
        Building shop = Build(4, 2, BuildingType.MachineShop);
        forge.ModifyAssignedWorkers(1);
        shop.ModifyAssignedWorkers(1);

        PlayerLoopRunner.RunFrames(60 * 30);
        Assert.True(ironMine.inventory.Count(ItemType.IronOre) >= 1);
        Assert.True(coalMine.inventory.Count(ItemType.Coal) >= 1);
        Carry(ironMine, forge, ItemType.IronOre);
        CarryAndMake(coalMine, forge, ItemType.Coal, ItemType.IronPlate);
        CarryAndMake(forge, shop, ItemType.IronPlate, ItemType.Nails);
        Assert.Empty(GameStart.errors);
    }

    // Pasture, after farming, unlocks the pasture: grain the farm harvests feeds it, and it makes
    // wool of it.
    [Fact]
    public void GrainFromTheFarmFeedsThePastureThatMakesWool()
    {
        StartDefaultGame();
        ResearchTests.Learn(RecipeType.ResearchFarming, RecipeType.ResearchPasture);
        Build(1, 11, BuildingType.Lodge);
        Building farm = Build(2, 4, BuildingType.Farm, (x, z) => InReach(x, z, ItemType.Grain));
        Building pasture = Build(2, 6, BuildingType.Pasture);
        farm.ModifyAssignedWorkers(1);
        pasture.ModifyAssignedWorkers(1);

        PlayerLoopRunner.RunFrames(60 * 15);
        CarryAndMake(farm, pasture, ItemType.Grain, ItemType.Wool);
        Assert.Empty(GameStart.errors);
    }

    static bool IsWater(int x, int z) => BlockManager.IsWater(BlockManager.GetTerrainPos(x, z)) || BlockManager.IsWater(BlockManager.GetTerrainPos(x, z).Up);

    // The fishery research unlocks the fishery and the placing of fish: fish put in the pond north
    // of the base, the fishery on its shore harvests them.
    [Fact]
    public void TheFisheryHarvestsTheFishPlacedInThePondBesideIt()
    {
        StartDefaultGame();
        ResearchTests.Learn(RecipeType.ResearchFishery);
        Building fishery = Build(2, 7, BuildingType.Fishery, (x, z) => !IsWater(x, z) && IsWater(x, z + 2));
        GridPos shore = fishery.block.Position;
        CustomCursor.Instance.AssignPrimaryActionFromObject(EntityId.FromFarmingAction(FarmingAction.PlaceFish));
        Click(shore.x, shore.z + 3, 1);
        Click(shore.x - 1, shore.z + 3, 1);
        BlockManager.Instance.ProcessMetadataQueue();
        Assert.NotEmpty(fishery.linkedItemSources.childEntities);
        fishery.ModifyAssignedWorkers(1);

        PlayerLoopRunner.RunFrames(60 * 15);
        Assert.True(fishery.inventory.Count(ItemType.Fish) >= 1);
        Assert.Empty(GameStart.errors);
    }

    // The tech lab research, after woodwork, and the magic lab's after it: the tech lab makes
    // industry research points of planks and the magic lab magic ones of stone.
    [Fact]
    public void TheLabsMakeResearchPoints()
    {
        Base townCenter = StartDefaultGame();
        ResearchTests.Learn(RecipeType.ResearchWoodworking, RecipeType.ResearchTechLab, RecipeType.ResearchMagicLab);
        Build(1, 11, BuildingType.Lodge);
        Building techLab = Build(4, 1, BuildingType.TechLab);
        Building magicLab = Build(4, 4, BuildingType.MagicLab);
        techLab.ModifyAssignedWorkers(1);
        magicLab.ModifyAssignedWorkers(1);
        gm.AddToShared(ItemType.Plank, 1);
        gm.AddToShared(ItemType.Stone, 1);
        Carry(townCenter, techLab, ItemType.Plank);
        Carry(townCenter, magicLab, ItemType.Stone);

        PlayerLoopRunner.RunFrames(60 * 10);
        Assert.Equal(1, gm._playerInventory.Count(ItemType.ResearchPointsIndustry));
        Assert.Equal(1, gm._playerInventory.Count(ItemType.ResearchPointsMagic));
        Assert.Empty(GameStart.errors);
    }

    // A one-way block from its hotbar slot, set on a belt where a branch leaves it to the left and
    // turned to the branch: the wood the belt carries turns off into it.
    [Fact]
    public void AOneWayBlockOnABeltSendsWoodIntoTheBranch()
    {
        Base townCenter = StartDefaultGame();
        gm.AddToShared(ItemType.Plank, 20);
        PlayerLoopRunner.RunFrames(1);
        Structure head = TownTests.LayBelt(StructureType.ConveyorBeltWooden);
        CustomCursor.Instance.AssignPrimaryActionFromObject(EntityId.FromStructure(StructureType.ConveyorBeltWooden));
        Drag(5, -5, 5, -3);

        FromHotbar(3, 17);
        CustomCursor.Instance.derivedPlacementDir = 0;
        Click(5, -6);
        Assert.Equal(StructureType.OneWay, BlockManager.Instance.GetBlock(BlockManager.GetTerrainPos(5, -6)).overlayStructure.type);

        Assert.Contains(BlockManager.GetTerrainPos(5, -3), TownTests.WoodDroppedOnBeltEndsAt(townCenter, head));
        Assert.Empty(GameStart.errors);
    }
}
