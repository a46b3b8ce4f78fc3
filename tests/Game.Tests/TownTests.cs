using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static GameStart;

// Run the town. Buildings are placed through the calls the build cursor makes on confirm,
// workers take orders as the cursor gives them, and frames run through TimeManager.
public class TownTests
{
    static BlockManager bm => BlockManager.Instance;
    static GameManager gm => GameManager.Instance;

    internal static Building Place(BuildingType type, int x, int z, int facingDir = 0)
    {
        GridPos p = BlockManager.GetTerrainPos(x, z);
        Assert.Equal(InvalidReason.None, BlockValidator.CalcValidityBuilding(type, p, facingDir));
        Building b = bm.CreateBuildingFromCursor(type, p, facingDir);
        bm.ProcessMetadataQueue();
        return b;
    }

    // The world editor's lower tool levels the ground and digs a pond in it.
    internal static void DigPond()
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
    internal static ItemAgent SpawnWorker(int x, int z)
    {
        return (ItemAgent)CursorActionPlaceWorker.PerformCreateWorker(ItemType.Worker, NavManager.GetNode(BlockManager.GetTerrainPos(x, z)), null);
    }

    // The cursor's pick-up-then-drop-off order for a worker, with the chosen item (Wood unless
    // another is given).
    internal static void OrderCarry(ItemAgent worker, BehaviorTarget from, BehaviorTarget to, ItemType item = ItemType.Wood)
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

    static bool TabShown(ActionTabType tab)
    {
        return Menu.Instance.actionButtonPanel.menuTabItem.TryGetTab(tab, out MenuTabButton button) && button.gameObject.activeSelf;
    }

    [Fact]
    public void ASelectedBuildingsPanelShowsItsTabsAndItsPlusButtonAssignsAWorker()
    {
        Base townCenter = StartDefaultGame();
        Building mill = Place(BuildingType.LumberMill, 6, 0);
        House lodge = (House)Place(BuildingType.Lodge, -6, 0);
        Building school = Place(BuildingType.School, 6, -8);
        ActionButtonPanel panel = Menu.Instance.actionButtonPanel;

        // A mill opens on its production tab, whose worker row's plus button assigns a worker.
        Click(6, 0);
        Assert.Same(mill, panel.target);
        Assert.Equal(ActionTabType.Production, panel.menuTabItem.displayedTabType);
        Assert.True(TabShown(ActionTabType.Recipes));
        panel.layoutGroup.GetComponentInChildren<WorkerAssignmentButton>().addButton.OnClick();
        Assert.Equal(1, mill.workersAssigned);

        // Houses and the town show their status and upgrades; a school its research.
        Click(-6, 0);
        Assert.Same(lodge, panel.target);
        Assert.True(TabShown(ActionTabType.Status) && TabShown(ActionTabType.Upgrades));
        Assert.False(TabShown(ActionTabType.Production));
        Click(townCenter.block.Position.x, townCenter.block.Position.z);
        Assert.True(TabShown(ActionTabType.Status) && TabShown(ActionTabType.Upgrades));
        Click(6, -8);
        Assert.Same(school, panel.target);
        Assert.True(TabShown(ActionTabType.Research) && TabShown(ActionTabType.Production));
        Assert.Empty(GameStart.errors);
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

    // The timer's panel has a row of buttons for its triggers; pressing Start starts it.
    [Fact]
    public void TheTimersPanelStartsIt()
    {
        StartDefaultGame();
        Structure timer = PlaceStructure(StructureType.LogicFunctionTimer, 4, 6);
        var processor = (LogicProcessorTimer)timer.GetLogicStructure();
        processor.maxTime.ChangeValue(1f);
        CustomCursor.Instance.SetSelection(timer);
        PlayerLoopRunner.RunFrames(2);

        var buttons = Menu.Instance.actionButtonPanel.layoutGroup.GetComponentsInChildren<ListButton>();
        ListButton start = System.Array.Find(buttons, button => button.loadedObject is LogicMessageType.StartTimer);
        Assert.Contains(buttons, button => button.loadedObject is LogicMessageType.StopTimer);
        start.OnCursorPress();
        start.OnCursorRelease();
        PlayerLoopRunner.RunFrames(2);

        Assert.True(processor.isRunning.value);
        Assert.Empty(GameStart.errors);
    }

    [Fact]
    public void AWorkerWalkingOntoAnAgentTriggerLightsItsLamp()
    {
        StartDefaultGame();
        Structure trigger = PlaceStructure(StructureType.AgentTrigger, 3, -6);
        Structure lamp = PlaceStructure(StructureType.LogicLamp, 5, -6);
        trigger.GetLogicStructure().LinkStructure(lamp.GetLogicStructure());
        Assert.False(lamp.GetLogicStructure().DisplayedState());

        // A worker sent across the trigger's cell sets the lamp on its way.
        var worker = SpawnWorker(3, -4);
        worker.AssignBehavior(PreviewType.Move, new TargetData(NavManager.GetNode(BlockManager.GetTerrainPos(3, -8))));
        PlayerLoopRunner.RunFrames(60 * 5);
        Assert.Equal(BlockManager.GetTerrainPos(3, -8), worker.occupiedNode.position);
        Assert.True(lamp.GetLogicStructure().DisplayedState());
        Assert.Empty(GameStart.errors);
    }

    // A belt laid through the build cursor's call along the row z -6, from x 1 to 7, running east;
    // its head piece.
    internal static Structure LayBelt(StructureType beltType)
    {
        var belt = new List<PathPlannerItem>();
        for (int x = 1; x <= 7; x++)
        {
            belt.Add(new PathPlannerItem { type = beltType, position = BlockManager.GetTerrainPos(x, -6), layerResult = StructureLayerResult.Replace, facingDir = 1 });
        }
        bm.CreateStructurePathFromCursor(belt);
        Structure first = bm.GetBlock(belt[0].position).pathStructure;
        Assert.NotNull(first);
        return first;
    }

    // A worker takes wood from the base to the belt or chute piece.
    static void DropWoodOn(Base townCenter, Structure belt)
    {
        var worker = SpawnWorker(1, -4);
        CustomCursor.Instance.transferItemTypes.Clear();
        CustomCursor.Instance.transferItemTypes.Add(ItemType.Wood);
        worker.AssignBehavior(PreviewType.ItemPickup, new TargetData(townCenter) { isSpecified = true });
        worker.AddDropoffBehavior(new TargetData(belt), null, CustomCursor.Instance.transferItemTypes);
        worker.FinalizeBehaviorAssignment();
    }

    // Wood dropped on the belt or chute piece; after 20 seconds, where the wood on it is.
    internal static List<GridPos> WoodDroppedOnBeltEndsAt(Base townCenter, Structure belt)
    {
        DropWoodOn(townCenter, belt);
        PlayerLoopRunner.RunFrames(60 * 20);
        var ends = new List<GridPos>();
        foreach (AutoMover mover in AgentManager.Instance.inUseAutoMovers)
        {
            Assert.Equal(1, mover.inventory.Count(ItemType.Wood));
            ends.Add(mover.occupiedNode.position);
        }
        return ends;
    }

    [Fact]
    public void AWorkerDropsWoodOnABeltThatCarriesItAlong()
    {
        Base townCenter = StartDefaultGame();
        Structure head = LayBelt(StructureType.ConveyorBeltWooden);

        // The worker brings wood to the belt's head, and the belt runs it to its far end.
        Assert.Contains(BlockManager.GetTerrainPos(7, -6), WoodDroppedOnBeltEndsAt(townCenter, head));

        // Another worker, told to carry from the belt's end to the base, picks the wood up there.
        var worker = SpawnWorker(7, -5);
        worker.AssignBehavior(PreviewType.ItemPickup, new TargetData(bm.GetBlock(BlockManager.GetTerrainPos(7, -6)).pathStructure) { isSpecified = true });
        worker.AddDropoffBehavior(new TargetData(townCenter) { isSpecified = true }, null, CustomCursor.Instance.transferItemTypes);
        worker.FinalizeBehaviorAssignment();
        PlayerLoopRunner.RunFrames(60 * 2);
        Assert.Equal(1, worker.inventory.Count(ItemType.Wood));
        Assert.Empty(GameStart.errors);
    }

    // The chute, researched from the panel; wood is rollable: dropped on a chute laid east to west,
    // it rolls to the chute's end.
    [Fact]
    public void AWorkerDropsWoodIntoAChuteThatRollsItToTheEnd()
    {
        Base townCenter = StartDefaultGame();
        ResearchTests.Learn(RecipeType.ResearchChute);
        Assert.Equal(BuildObjectAvailability.Available, UnlockManager.GetAvailability(EntityId.FromStructure(StructureType.Chute)));
        var chute = new List<PathPlannerItem>();
        for (int x = 2; x <= 8; x++)
        {
            chute.Add(new PathPlannerItem { type = StructureType.Chute, position = BlockManager.GetTerrainPos(x, -6), layerResult = StructureLayerResult.Replace, includedPaths = 0b1010, facingDir = 1 });
        }
        bm.CreateStructurePathFromCursor(chute);
        Structure first = bm.GetBlock(chute[0].position).pathStructure;

        Assert.Contains(chute[chute.Count - 1].position, WoodDroppedOnBeltEndsAt(townCenter, first));
        Assert.Empty(GameStart.errors);
    }

    // A splitter, researched and picked from the build menu, set on a belt where a branch leaves
    // it to the left: its first outlet is the left one, so the wood turns off into the branch.
    [Fact]
    public void ASplitterBuiltOnABeltSendsWoodIntoTheBranch()
    {
        Base townCenter = StartDefaultGame();
        GameManager.Instance.AddToShared(ItemType.Plank, 20);
        ResearchTests.Learn(RecipeType.ResearchLogicBasic);
        CustomCursor.Instance.AssignPrimaryActionFromObject(EntityId.FromStructure(StructureType.ConveyorBeltWooden));
        Drag(2, -6, 8, -6);
        Drag(5, -5, 5, -3);

        Menu.Instance.buildActionPanel.OnBuildPressed();
        Menu.Instance.buildMenu.SelectCategory(BuildCategoryType.BlockLogistic);
        Menu.Instance.buildMenu.GetComponentsInChildren<BuildButton>().First(b => b.loadedEntityId.Equals(EntityId.FromStructure(StructureType.Splitter))).OnClick();
        CustomCursor.Instance.derivedPlacementDir = 1;
        Click(5, -6);
        Assert.IsType<Splitter>(bm.GetBlock(BlockManager.GetTerrainPos(5, -6)).overlayStructure);

        Structure head = bm.GetBlock(BlockManager.GetTerrainPos(2, -6)).pathStructure;
        Assert.Contains(BlockManager.GetTerrainPos(5, -3), WoodDroppedOnBeltEndsAt(townCenter, head));
        Assert.Empty(GameStart.errors);
    }

    [Fact]
    public void AMetalBeltCarriesWoodAtItsOwnSpeed()
    {
        Base townCenter = StartDefaultGame();
        DropWoodOn(townCenter, LayBelt(StructureType.ConveyorBelt));

        // Half a second after the wood is put down it runs at the metal belt's speed, not the
        // wooden one's.
        RunUntil(() => AgentManager.Instance.inUseAutoMovers.Count > 0);
        PlayerLoopRunner.RunFrames(30);
        Assert.All(AgentManager.Instance.inUseAutoMovers, mover => Assert.Equal(Data.ConveyorBeltMetalSpeed, mover.currentMoveSpeed));
        Assert.Empty(GameStart.errors);
    }

    [Fact]
    public void ABeltEndingAtACratesDoorCarriesWoodIntoIt()
    {
        Base townCenter = StartDefaultGame();
        // The crate turned to face west has its door on the belt's last cell.
        Building crate = Place(BuildingType.Crate, 8, -6, 1);
        Assert.Equal(BlockManager.GetTerrainPos(7, -6), crate.accessPoints[0].accessNode.position);
        DropWoodOn(townCenter, LayBelt(StructureType.ConveyorBeltWooden));

        PlayerLoopRunner.RunFrames(60 * 25);
        Assert.True(crate.inventory.Count(ItemType.Wood) >= 1);
        Assert.Empty(AgentManager.Instance.inUseAutoMovers);
        Assert.Empty(GameStart.errors);
    }

    internal static Market PlaceMarketAndLodgeOnARoad(out House lodge)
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

    // Airships, researched from the panel: an airship built with the cursor takes a dock's wood to
    // the other dock.
    [Fact]
    public void AnAirshipCarriesWoodFromDockToDock()
    {
        StartDefaultGame();
        gm.AddToShared(ItemType.Plank, 20);
        ResearchTests.Learn(RecipeType.ResearchAirship, RecipeType.ResearchAirshipDock);
        Building from = Place(BuildingType.AirshipDock, -6, 0);
        Building to = Place(BuildingType.AirshipDock, 5, -12);
        from.inventory.AddItem(ItemType.Wood, 5);

        CustomCursor.Instance.AssignPrimaryActionFromObject(EntityId.FromItemConveyor(ItemType.Airship));
        Click(-12, -7);
        OrderCarry(Assert.Single(AgentManager.Instance.airships), from, to);
        PlayerLoopRunner.RunFrames(60 * 20);

        Assert.Equal(0, from.inventory.Count(ItemType.Wood));
        Assert.Equal(5, to.inventory.Count(ItemType.Wood));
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

    // A well on the pond's shore links the water beside it and draws water by its recipe.
    [Fact]
    public void AWellOnTheShoreDrawsWater()
    {
        StartDefaultGame();
        DigPond();
        Building well = Place(BuildingType.Well, -4, 6);
        Assert.True(well.linkedResources.Count(ItemType.UtilityNearbyWater) > 0);

        PlayerLoopRunner.RunFrames(60 * 10);
        Assert.True(well.inventory.Count(ItemType.Water) >= 1);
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

    // A pump on the pond's shore sends its water along a pipe laid with the cursor over the roofs
    // to a pump away from the water, whose recipe takes water in.
    [Fact]
    public void APumpsWaterFlowsAlongALaidPipeIntoAPumpAwayFromTheWater()
    {
        StartDefaultGame();
        DigPond();
        Building pump = Place(BuildingType.WaterPump, -4, 6);
        Building dry = Place(BuildingType.WaterPump, -10, 12);
        Assert.Equal(0, dry.linkedResources.Count(ItemType.UtilityNearbyWater));

        // A connector on each roof, and the pipe dragged from the one to the other.
        CustomCursor.Instance.AssignPrimaryActionFromObject(EntityId.FromStructure(StructureType.WaterConnector));
        Click(-4, 6, 1);
        Click(-10, 12, 1);
        CustomCursor.Instance.AssignPrimaryActionFromObject(EntityId.FromStructure(StructureType.WaterPipe));
        Drag(-4, 6, -10, 12, 1);

        // The shore pump's connector is set in its panel to send out.
        SetToSend(bm.GetBlock(pump.block.Position.Up).overlayStructure);

        // Pumped water fills the shore pump's input first; once that is full it runs along the pipe.
        PlayerLoopRunner.RunFrames(60 * 30);
        Assert.True(dry.inventory.Count(ItemType.Water) >= 1);
        Assert.Equal(0, dry.linkedResources.Count(ItemType.UtilityNearbyWater));
        Assert.Empty(GameStart.errors);
    }

    // A connector's panel: its access set to send out.
    internal static void SetToSend(Structure connector)
    {
        CustomCursor.Instance.SetSelection(connector);
        PlayerLoopRunner.RunFrames(2);
        Menu.Instance.GetComponentsInChildren<TriggerTypeGridItem>().Single(item => item.configurableProperty is ConfigurableAccess).OnClick();
        ListButton send = Menu.Instance.filterConfigPanel.GetComponentsInChildren<ListButton>().First(button => button.loadedObject is AccessType.Out);
        send.OnCursorPress();
        send.OnCursorRelease();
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
        Assert.Null(BlockManager.Instance.GetBlock(BlockManager.GetTerrainPos(-10, 9))?.pathStructure);
        Assert.Equal(0, pump.linkedResources.Count(ItemType.UtilityNearbyWater));
        PlayerLoopRunner.RunFrames(60 * 5);
        Assert.Equal(0, pump.inventory.Count(ItemType.Water));
        Assert.Empty(GameStart.errors);
    }

    // The cursor's harvest order for a worker: the source's item, brought to the base (or another
    // building).
    internal static void OrderHarvest(ItemAgent worker, ItemSource source, BehaviorTarget townCenter)
    {
        CustomCursor.Instance.transferItemTypes.Clear();
        CustomCursor.Instance.transferItemTypes.Add(source.item);
        worker.ClearCommandBehavior();
        worker.AssignBehavior(PreviewType.Harvest, new TargetData(source) { specifiedItem = source.item, isSpecified = true });
        worker.AddDropoffBehavior(new TargetData(townCenter) { isSpecified = true }, null, CustomCursor.Instance.transferItemTypes);
        worker.FinalizeBehaviorAssignment();
    }

    // The new map's natural source of the item nearest the base whose ground lies at least the
    // given number of steps below the base's.
    internal static ItemSource NearestSource(ItemType item, int stepsDown)
    {
        foreach (Coord c in GameUtility.ExpandingCoordList(0, 40))
        {
            GridPos p = BlockManager.GetTerrainPos(c.x, c.z);
            ItemSource source = bm.GetBlock(p)?.itemSource;
            if (source != null && source.item == item && bm.baseOrigin.y - p.y >= stepsDown)
            {
                return source;
            }
        }
        Assert.Fail("no " + item + " " + stepsDown + " steps below the base");
        return null;
    }

    [Fact]
    public void AWorkerHarvestsATreeFromBesideIt()
    {
        Base townCenter = StartDefaultGame();
        ItemSource tree = NearestSource(ItemType.Wood, 0);
        int stock = tree.inventory.Count(ItemType.Wood);

        // The nearest tree is two steps below, some 25 cells' walk away: the first wood is back
        // after about 52 seconds.
        OrderHarvest(SpawnWorker(3, -4), tree, townCenter);
        PlayerLoopRunner.RunFrames(60 * 60);

        Assert.True(tree.inventory.Count(ItemType.Wood) < stock);
        Assert.True(townCenter.inventory.Count(ItemType.Wood) > 20);
        Assert.Empty(GameStart.errors);
    }

    [Fact]
    public void AWorkerWalksDownTheStepsOffThePlateauToHarvestGrain()
    {
        Base townCenter = StartDefaultGame();
        // The plateau is ringed by one-step slopes: grain two steps below it, the nearest some 48
        // cells' walk away, so the first grain is back after about 102 seconds.
        ItemSource grain = NearestSource(ItemType.Grain, 2);

        OrderHarvest(SpawnWorker(3, -4), grain, townCenter);
        PlayerLoopRunner.RunFrames(60 * 110);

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

    // A market moved with the Move tool works its accepted goods out again: the food its
    // categories stand for.
    [Fact]
    public void AMovedMarketStillTakesTheFlourAWorkerBrings()
    {
        Base townCenter = StartDefaultGame();
        Place(BuildingType.Market, 5, -5);
        Menu.Instance.buildActionPanel.PerformAction(PlayerActionMode.Move);
        Click(5, -5);
        Click(5, 1);
        Market market = (Market)bm.GetBlock(BlockManager.GetTerrainPos(5, 1)).building;
        Assert.Equal(5, townCenter.inventory.AddItem(ItemType.Flour, 5));

        OrderCarry(SpawnWorker(3, -4), townCenter, market, ItemType.Flour);
        PlayerLoopRunner.RunFrames(60 * 20);

        Assert.True(market.inventory.Count(ItemType.Flour) > 0);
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
