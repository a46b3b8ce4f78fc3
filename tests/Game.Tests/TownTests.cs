using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static GameStart;

// Job 4: run the town. Buildings are placed through the calls the build cursor makes on confirm,
// workers take orders as the cursor gives them, and frames run through TimeManager.
public class TownTests
{
    static BlockManager bm => BlockManager.Instance;
    static GameManager gm => GameManager.Instance;

    internal static Building Place(BuildingType type, int x, int z)
    {
        GridPos p = BlockManager.GetTerrainPos(x, z);
        Assert.Equal(InvalidReason.None, BlockValidator.CalcValidityBuilding(type, p, 0));
        Building b = bm.CreateBuildingFromCursor(type, p, 0);
        bm.ProcessMetadataQueue();
        return b;
    }

    // The world editor's lower tool levels the ground and digs a pond in it.
    static void DigPond()
    {
        DebugCommands.ExecuteCommand("admin");
        PlayerLoopRunner.RunFrames(1);
        var dig = CustomCursor.Instance.terrainModificationTool;
        dig.ClampOrFillTerrainToWorldHeight(BlockManager.GetTerrainPos(-10, 6), 0f, Data.move_dir_down, 7, CursorTool.BlockDown);
        dig.ClampOrFillTerrainToWorldHeight(BlockManager.GetTerrainPos(-10, 4), -1f, Data.move_dir_down, 2, CursorTool.BlockDown);
        bm.ProcessMetadataQueue();
    }

    // A water pipe from the pond's shore (z 8 to 10), laid through the build cursor's call.
    static void LayPipeFromTheShore()
    {
        var pipe = new List<PathPlannerItem>();
        for (int z = 8; z <= 10; z++)
        {
            pipe.Add(new PathPlannerItem { type = StructureType.WaterPipe, position = BlockManager.GetTerrainPos(-10, z), layerResult = StructureLayerResult.Replace });
        }
        bm.CreateStructurePathFromCursor(pipe);
    }

    // A worker placed as the place-worker cursor action places it, on a column's terrain node.
    static ItemAgent SpawnWorker(int x, int z)
    {
        return (ItemAgent)CursorActionPlaceWorker.PerformCreateWorker(ItemType.Worker, NavManager.GetNode(BlockManager.GetTerrainPos(x, z)), null);
    }

    // The cursor's pick-up-then-drop-off order for a worker, with the chosen item (Wood unless
    // another is given).
    static void OrderCarry(ItemAgent worker, BehaviorTarget from, BehaviorTarget to, ItemType item = ItemType.Wood)
    {
        CustomCursor.Instance.transferItemTypes.Clear();
        CustomCursor.Instance.transferItemTypes.Add(item);
        worker.ClearCommandBehavior();
        worker.AssignBehavior(PreviewType.ItemPickup, new TargetData(from) { isSpecified = true });
        worker.AddDropoffBehavior(new TargetData(to) { isSpecified = true }, null, CustomCursor.Instance.transferItemTypes);
        worker.FinalizeBehaviorAssignment();
    }

    [Fact]
    public void AWorkerCarriesWoodFromTheBaseToAMillThatSawsPlanks()
    {
        Base townCenter = StartDefaultGame();

        // The default start: a base holding the starting wood, and its starting workers.
        Assert.Equal(20, townCenter.inventory.Count(ItemType.Wood));
        Assert.Equal(4, AgentManager.NumAgentsOfType(ItemType.Worker));
        int populationMax = gm.populationMax;

        House lodge = (House)Place(BuildingType.Lodge, -6, 0);
        Assert.Equal(populationMax + lodge.CalcCapacity(), gm.populationMax);

        Building mill = Place(BuildingType.LumberMill, 6, 0);
        mill.SetActiveRecipe(RecipeType.SawPlank);
        mill.ModifyAssignedWorkers(1);
        Assert.Equal(1, mill.workersAssigned);

        var worker = SpawnWorker(3, -4);
        OrderCarry(worker, townCenter, mill);

        PlayerLoopRunner.RunFrames(60 * 25);

        Assert.True(townCenter.inventory.Count(ItemType.Wood) < 20);
        Assert.True(mill.inventory.Count(ItemType.Plank) >= 1);
        Assert.Empty(GameStart.errors);
    }

    [Fact]
    public void EveryTerrainColumnOfTheNewMapHasANavNode()
    {
        StartDefaultGame();

        // Columns of every height, not only those as high as the first one scanned.
        var heights = new HashSet<int>();
        for (int x = -40; x <= 40; x += 4)
        {
            for (int z = -40; z <= 40; z += 4)
            {
                GridPos p = BlockManager.GetTerrainPos(x, z);
                heights.Add(p.y);
                Assert.NotNull(NavManager.GetNode(p));
            }
        }
        Assert.True(heights.Count > 1);
    }

    [Fact]
    public void APlacedBuildingHasItsDoorAndSlotsAndAPathToItEndsBesideIt()
    {
        Base townCenter = StartDefaultGame();
        Building crate = Place(BuildingType.Crate, 5, -5);

        Assert.NotEmpty(crate.accessPoints);
        Assert.NotNull(crate.accessPoints[0].accessNode);
        Assert.Equal(20, crate.inventory.AddItem(ItemType.Wood, 25));

        // A search for a building is met on its own cells, never on the road to it.
        var condition = new NavSearchCondition { targetNode = crate.TargetNavNode(), seekBuilding = crate };
        var path = new List<NavData>();
        NavData start = townCenter.accessPoints[0].accessNode;
        Assert.Equal(PathErrorType.None, NavManager.Instance.NavPathWithCondition(start, condition, null, path));
        Assert.Same(crate, path[path.Count - 1].GetObstructingBuilding());
        Assert.Null(path[path.Count - 2].GetObstructingBuilding());
    }

    [Fact]
    public void RecipesWaitForWorkersAndRoomAndWorkersNeedPopulation()
    {
        StartDefaultGame();
        Building mill = Place(BuildingType.LumberMill, 6, 0);
        mill.SetActiveRecipe(RecipeType.SawPlank);
        mill.inventory.AddItem(ItemType.Wood, 3);
        mill.OnInventoryChanged(InventoryChangeMode.Add);

        // Without workers nothing is made, and the recipe starts as soon as one arrives.
        PlayerLoopRunner.RunFrames(60 * 8);
        Assert.Equal(0, mill.inventory.Count(ItemType.Plank));
        mill.ModifyAssignedWorkers(1);
        PlayerLoopRunner.RunFrames(60 * 8);
        Assert.True(mill.inventory.Count(ItemType.Plank) >= 1);

        // No more workers than the population allows.
        int free = gm.populationMax - gm.populationCurrent;
        mill.ModifyAssignedWorkers(free + 1);
        Assert.Equal(1, mill.workersAssigned);
    }

    static Structure PlaceStructure(StructureType type, int x, int z)
    {
        var item = new PathPlannerItem { type = type, position = BlockManager.GetTerrainPos(x, z), layerResult = StructureLayerResult.Replace };
        bm.CreateStructurePathFromCursor(new List<PathPlannerItem> { item });
        return bm.GetBlock(item.position).structure;
    }

    [Fact]
    public void ATimerLinkedToALampSwitchesItOn()
    {
        StartDefaultGame();
        Structure timer = PlaceStructure(StructureType.LogicFunctionTimer, 4, 6);
        Structure lamp = PlaceStructure(StructureType.LogicLamp, 6, 6);

        // The link tool's confirm links the selected block to the one under the cursor.
        LogicLink link = timer.GetLogicStructure().LinkStructure(lamp.GetLogicStructure());
        Assert.Same(lamp.GetLogicStructure(), link.cachedTarget);
        Assert.False(lamp.GetLogicStructure().DisplayedState());

        var processor = (LogicProcessorTimer)timer.GetLogicStructure();
        processor.maxTime.ChangeValue(1f);
        // The timer's start and stop switch the lamp on and off again.
        processor.StartTimer();
        PlayerLoopRunner.RunFrames(2);
        Assert.True(lamp.GetLogicStructure().DisplayedState());
        PlayerLoopRunner.RunFrames(60 * 2);
        Assert.False(lamp.GetLogicStructure().DisplayedState());
        Assert.Empty(GameStart.errors);
    }

    [Fact]
    public void AWorkerDropsWoodOnABeltThatCarriesItAlong()
    {
        Base townCenter = StartDefaultGame();
        var belt = new List<PathPlannerItem>();
        for (int x = 2; x <= 8; x++)
        {
            belt.Add(new PathPlannerItem { type = StructureType.ConveyorBeltWooden, position = BlockManager.GetTerrainPos(x, -6), layerResult = StructureLayerResult.Replace, facingDir = 1 });
        }
        bm.CreateStructurePathFromCursor(belt);
        Structure first = bm.GetBlock(belt[0].position).pathStructure;
        Assert.NotNull(first);

        var worker = SpawnWorker(1, -4);
        CustomCursor.Instance.transferItemTypes.Clear();
        CustomCursor.Instance.transferItemTypes.Add(ItemType.Wood);
        worker.AssignBehavior(PreviewType.ItemPickup, new TargetData(townCenter) { isSpecified = true });
        worker.AddDropoffBehavior(new TargetData(first), null, CustomCursor.Instance.transferItemTypes);
        worker.FinalizeBehaviorAssignment();

        // The worker brings wood to the belt's head, and the belt runs it to its far end.
        PlayerLoopRunner.RunFrames(60 * 20);
        var ends = new List<GridPos>();
        foreach (AutoMover mover in AgentManager.Instance.inUseAutoMovers)
        {
            Assert.Equal(1, mover.inventory.Count(ItemType.Wood));
            ends.Add(mover.occupiedNode.position);
        }
        Assert.Contains(belt[belt.Count - 1].position, ends);
        Assert.Empty(GameStart.errors);
    }

    static Market PlaceMarketAndLodgeOnARoad(out House lodge)
    {
        Market market = (Market)Place(BuildingType.Market, 6, 0);
        lodge = (House)Place(BuildingType.Lodge, 6, -4);
        // One road cell between them: it touches the market's reach and one side of the house.
        PlaceStructure(StructureType.Road, 6, -2);
        bm.ProcessMetadataQueue();
        PlayerLoopRunner.RunFrames(2);
        return market;
    }

    [Fact]
    public void AMarketOnARoadBesideAHouseSellsItBreadAndMakesItHappy()
    {
        StartDefaultGame();
        Market market = PlaceMarketAndLodgeOnARoad(out House lodge);
        Assert.Contains(lodge, market.linkedHouses);

        int gold = gm.sharedInventory.Count(ItemType.Gold);
        market.inventory.AddItem(ItemType.Bread, 2);
        market.OnInventoryChanged(InventoryChangeMode.Add);
        PlayerLoopRunner.RunFrames(60 * 2);

        // The house takes one loaf, is happier for it, and the sale pays gold.
        Assert.Equal(1, market.inventory.Count(ItemType.Bread));
        Assert.True(lodge.currentHappinessProvided > 0);
        Assert.Equal(lodge.currentHappinessProvided, gm.happinessProvided);
        Assert.True(gm.sharedInventory.Count(ItemType.Gold) > gold);
        Assert.Empty(GameStart.errors);
    }

    [Fact]
    public void APumpDrawsWaterFromAPondThroughAPipe()
    {
        StartDefaultGame();
        DigPond();

        // A pipe from the shore to a pump that stands away from the water.
        LayPipeFromTheShore();
        Building pump = Place(BuildingType.WaterPump, -10, 12);
        Assert.False(BlockManager.Instance.IsWaterAdjacent(pump.block.Position, BuildingType.WaterPump, 0));
        Assert.True(pump.linkedResources.Count(ItemType.UtilityNearbyWater) > 0);

        // The pump soaks water up and pumps it on.
        PlayerLoopRunner.RunFrames(60 * 5);
        Assert.True(pump.inventory.Count(ItemType.Water) >= 1);
        Assert.Equal(ProductionState.Producing, pump.currentlyAssignedRecipes[0].productionState);
        Assert.Empty(GameStart.errors);
    }

    [Fact]
    public void APumpStandingFirstLinksThePipeLaidToItAfterwards()
    {
        StartDefaultGame();
        DigPond();

        // The pump stands first, without water; the pipe from the shore reaches it afterwards.
        Building pump = Place(BuildingType.WaterPump, -10, 12);
        Assert.Equal(0, pump.linkedResources.Count(ItemType.UtilityNearbyWater));
        LayPipeFromTheShore();
        Assert.True(pump.linkedResources.Count(ItemType.UtilityNearbyWater) > 0);

        PlayerLoopRunner.RunFrames(60 * 5);
        Assert.True(pump.inventory.Count(ItemType.Water) >= 1);
        Assert.Empty(GameStart.errors);
    }

    [Fact]
    public void RemovingAPipePieceMidLineCutsThePumpsWater()
    {
        StartDefaultGame();
        DigPond();
        LayPipeFromTheShore();
        Building pump = Place(BuildingType.WaterPump, -10, 12);
        Assert.True(pump.linkedResources.Count(ItemType.UtilityNearbyWater) > 0);

        // The remove tool takes out the middle piece: the pump is cut off and stops drawing.
        Hover(0, 0);
        Menu.Instance.buildActionPanel.PerformAction(PlayerActionMode.Remove);
        Click(-10, 9);
        Assert.Null(BlockManager.Instance.GetBlock(BlockManager.GetTerrainPos(-10, 9))?.structure);
        Assert.Equal(0, pump.linkedResources.Count(ItemType.UtilityNearbyWater));
        PlayerLoopRunner.RunFrames(60 * 5);
        Assert.Equal(0, pump.inventory.Count(ItemType.Water));
        Assert.Empty(GameStart.errors);
    }

    // The cursor's harvest order for a worker: the source's item, brought to the base.
    static void OrderHarvest(ItemAgent worker, ItemSource source, Base townCenter)
    {
        CustomCursor.Instance.transferItemTypes.Clear();
        CustomCursor.Instance.transferItemTypes.Add(source.item);
        worker.ClearCommandBehavior();
        worker.AssignBehavior(PreviewType.Harvest, new TargetData(source) { specifiedItem = source.item, isSpecified = true });
        worker.AddDropoffBehavior(new TargetData(townCenter) { isSpecified = true }, null, CustomCursor.Instance.transferItemTypes);
        worker.FinalizeBehaviorAssignment();
    }

    [Fact]
    public void AWorkerHarvestsATreeFromBesideIt()
    {
        Base townCenter = StartDefaultGame();
        // The nearest tree of the new map, just below the plateau's north-west edge.
        ItemSource tree = bm.GetBlock(BlockManager.GetTerrainPos(-9, 12)).itemSource;
        Assert.Equal(ItemType.Wood, tree.item);
        int stock = tree.inventory.Count(ItemType.Wood);

        OrderHarvest(SpawnWorker(3, -4), tree, townCenter);
        PlayerLoopRunner.RunFrames(60 * 50);

        Assert.True(tree.inventory.Count(ItemType.Wood) < stock);
        Assert.True(townCenter.inventory.Count(ItemType.Wood) > 20);
        Assert.Empty(GameStart.errors);
    }

    [Fact]
    public void AWorkerWalksDownTheStepsOffThePlateauToHarvestGrain()
    {
        Base townCenter = StartDefaultGame();
        // The plateau (height 2) is ringed by one-step slopes down to height 1, then to height 0.
        GridPos grainPos = BlockManager.GetTerrainPos(10, 20);
        Assert.Equal(0, grainPos.y);
        ItemSource grain = bm.GetBlock(grainPos).itemSource;
        Assert.Equal(ItemType.Grain, grain.item);

        OrderHarvest(SpawnWorker(3, -4), grain, townCenter);
        PlayerLoopRunner.RunFrames(60 * 65);

        Assert.True(townCenter.inventory.Count(ItemType.Grain) >= 1);
        Assert.Empty(GameStart.errors);
    }

    [Fact]
    public void AFootpathCarriesTheMarketsReachToAHouse()
    {
        StartDefaultGame();
        Market market = (Market)Place(BuildingType.Market, -4, 6);
        // Eleven footpath cells south from the market; the lodge stands beside the last three.
        var path = new List<PathPlannerItem>();
        for (int z = 4; z >= -6; z--)
        {
            path.Add(new PathPlannerItem { type = StructureType.FootPath, position = BlockManager.GetTerrainPos(-4, z), layerResult = StructureLayerResult.Replace });
        }
        bm.CreateStructurePathFromCursor(path);
        House lodge = (House)Place(BuildingType.Lodge, -2, -5);
        bm.ProcessMetadataQueue();
        PlayerLoopRunner.RunFrames(2);

        Assert.Contains(lodge, market.linkedHouses);
        Assert.Empty(GameStart.errors);
    }

    [Fact]
    public void AWorkerSuppliesAMarketWithFlourThatFeedsTheHouse()
    {
        Base townCenter = StartDefaultGame();
        Market market = PlaceMarketAndLodgeOnARoad(out House lodge);
        Assert.Equal(5, townCenter.inventory.AddItem(ItemType.Flour, 5));

        OrderCarry(SpawnWorker(3, -4), townCenter, market, ItemType.Flour);
        PlayerLoopRunner.RunFrames(60 * 20);

        // The market takes the flour its food filter stands for and sells it to the house, whose
        // basic food (the house happiness panel's first category) the market supplies.
        Assert.True(townCenter.inventory.Count(ItemType.Flour) < 5);
        Assert.True(Data.IsCategorySuppliedByMarketType(ItemType.FilterCategoryBasicFood, BuildingType.Market));
        Assert.True(lodge.CurrentAndMaxHappinessForSatisfactionCategory(ItemType.FilterCategoryBasicFood).current > 0);
        Assert.Empty(GameStart.errors);
    }

    [Fact]
    public void TheTargetPanelOfTheBaseOffersItsStoredItemsToPickUp()
    {
        Base townCenter = StartDefaultGame();
        ItemAgent worker = SpawnWorker(3, -4);

        // With a worker selected, the block cursor's confirm on the base opens its target panel.
        CustomCursor.Instance.SetSelection(worker);
        Click(0, 0);
        TargetInventoryPanel panel = Menu.Instance.targetInventoryPanel;
        Assert.True(panel.IsVisible());
        Assert.Same(townCenter, panel.displayedTarget);
        Assert.Contains(panel.GetComponentsInChildren<TargetItemIcon>(true), icon => icon.itemType == ItemType.Wood && icon.targetAction == TargetAction.PickUpOutputs);
        Assert.Empty(GameStart.errors);
    }

    [Fact]
    public void AHouseLevelsUpFromTheXpOfTheGoodsItBuys()
    {
        StartDefaultGame();
        Market market = PlaceMarketAndLodgeOnARoad(out House lodge);
        int capacity = lodge.CalcCapacity();
        market.inventory.AddItem(ItemType.Bread, 10);
        market.OnInventoryChanged(InventoryChangeMode.Add);

        // Each loaf sold gives the house xp; the first level's xp upgrades it and it houses more.
        PlayerLoopRunner.RunFrames(60 * 100);
        Assert.Equal(1, lodge.primaryUpgradeCount);
        Assert.True(lodge.CalcCapacity() > capacity);
        Assert.Empty(GameStart.errors);
    }
}
