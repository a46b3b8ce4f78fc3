using System.Collections.Generic;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;
using static GameStart;

// A campaign and a tutorial map started from the menus; the tutorial moves on as its steps are done.
public class TutorialTests
{
    static GameManager gm => GameManager.Instance;
    static TutorialManager tutorial => TutorialManager.Instance;
    static TutorialPanel tutorialPanel => Menu.Instance.tutorialPanel;

    static CampaignSelectPanel OpenCampaignMenu()
    {
        GameStart.Run(10);
        Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.CreateCampaign);
        PlayerLoopRunner.RunFrames(2);
        return Menu.Instance.campaignSelectPanel;
    }

    static void StartFirstCampaign()
    {
        CampaignSelectPanel panel = OpenCampaignMenu();
        Assert.True(panel.confirmButton.interactable);
        panel.OnConfirmPressed();
        RunUntil(() => gm.gameState == GameState.InGame && tutorialPanel.IsVisible());
    }

    // The tutorial panel's confirm button, as the player presses it.
    static void ConfirmStep()
    {
        Assert.True(tutorialPanel.isReadyToAdvance);
        tutorialPanel.confirmButton.OnClick();
        PlayerLoopRunner.RunFrames(2);
    }

    static void BuildHouse() => Build(BuildingType.Lodge);

    static void ToggleGoals() => Menu.Instance.buildActionPanel.PerformAction(PlayerActionMode.VictoryConditions);

    // Picked from the build menu once its cost is in stock, and placed with a click where it fits,
    // nearest the base (or another place) first.
    static Building Build(BuildingType type, GridPos? near = null)
    {
        RunGameUntil(() => GameManager.CanPlayerAfford(Crafting.GetCachedBuildingCost(type)));
        GridPos origin = near ?? BlockManager.Instance.baseOrigin;
        foreach (Coord offset in GameUtility.ExpandingCoordList(near == null ? 4 : 2, 20))
        {
            GridPos p = BlockManager.GetTerrainPos(origin.x + offset.x, origin.z + offset.z);
            if (BlockValidator.CalcValidityBuilding(type, p, 0) == InvalidReason.None)
            {
                var before = BuildingManager.Instance.buildings.GetList(type)?.ToList() ?? new List<Building>();
                BuildTests.PickFromBuildMenu(BuildCategoryType.Building, EntityId.FromBuilding(type));
                Click(p.x, p.z);
                CustomCursor.Instance.RevertToSelect();
                PlayerLoopRunner.RunFrames(2);
                Building b = BuildingManager.Instance.buildings.GetList(type)?.FirstOrDefault(x => !before.Contains(x));
                Assert.True(b != null, type + " not placed at " + p + ": " + CustomCursor.Instance.cursorTool);
                return b;
            }
        }
        Assert.Fail("no place for a " + type);
        return null;
    }

    // The building's panel, opened with a click on it (the cursor moved off first: the spot a building
    // was just placed on ignores the cursor until it leaves): its production tab's worker row's plus
    // button.
    static void AddWorker(Building b)
    {
        Hover(b.block.Position.x + 3, b.block.Position.z + 3);
        Click(b.block.Position.x, b.block.Position.z);
        OpenTab(ActionTabType.Production).layoutGroup.GetComponentInChildren<WorkerAssignmentButton>().addButton.OnClick();
    }

    // A tab of the shown building's panel, clicked.
    static ActionButtonPanel OpenTab(ActionTabType type)
    {
        ActionButtonPanel panel = Menu.Instance.actionButtonPanel;
        Assert.True(panel.menuTabItem.TryGetTab(type, out MenuTabButton tab));
        tab.OnClick();
        return panel;
    }

    // In the shown building's recipes tab, each recipe's checkbox clicked turns it on or off.
    static void ToggleRecipes(params RecipeType[] recipes)
    {
        ActionButtonPanel panel = OpenTab(ActionTabType.Recipes);
        foreach (RecipeType recipe in recipes)
        {
            panel.layoutGroup.GetComponentsInChildren<RecipeSelectItem>().First(row => row.recipe.type == recipe).toggle.OnClick();
        }
    }

    // A path laid as the build cursor lays a dragged one (BlockManager.CreateStructurePathFromCursor):
    // a drag here sometimes placed nothing, depending on where the buildings before it stood.
    static void LayPath(StructureType type, IEnumerable<Coord> cells)
    {
        BlockManager.Instance.CreateStructurePathFromCursor(cells.Select(c => new PathPlannerItem { type = type, position = BlockManager.GetTerrainPos(c.x, c.z), layerResult = StructureLayerResult.Replace }).ToList());
        PlayerLoopRunner.RunFrames(2);
    }

    static void OrderHarvest(IEnumerable<ItemAgent> workers, ItemType item, BehaviorTarget to)
    {
        foreach (ItemAgent worker in workers)
        {
            TownTests.OrderHarvest(worker, TownTests.NearestSource(item, 0), to);
        }
    }

    static ItemAgent[] Workers => AgentManager.Instance.agents.Where(a => a.type == ItemType.Worker).ToArray();

    // Game time runs, up to ten minutes, until the condition holds.
    static void RunGameUntil(Func<bool> condition)
    {
        for (int second = 0; second < 600 && !condition(); second++)
        {
            PlayerLoopRunner.RunFrames(60);
        }
        Assert.True(condition(), tutorial.currentState + "\n" + string.Join("\n", errors));
    }

    // Game time runs until the step shown is done; the player confirms it and the next step shows.
    static void Advance(TutorialState next)
    {
        RunGameUntil(() => tutorialPanel.isReadyToAdvance);
        ConfirmStep();
        Assert.Equal(next, tutorial.currentState);
    }

    // The worker tool from the action bar, clicked beside the base, as the step asks.
    static void PlaceWorker()
    {
        int workers = AgentManager.NumAgentsOfType(ItemType.Worker);
        GridPos origin = BlockManager.Instance.baseOrigin;
        CustomCursor.Instance.AssignPrimaryActionFromObject(EntityId.FromItemConveyor(ItemType.Worker));
        foreach (Coord offset in GameUtility.ExpandingCoordList(3, 10))
        {
            Click(origin.x + offset.x, origin.z + offset.z);
            if (AgentManager.NumAgentsOfType(ItemType.Worker) > workers)
            {
                return;
            }
        }
        Assert.Fail("no place for a worker");
    }

    [Fact]
    public void TheFirstCampaignRunsTheTutorialStepByStep()
    {
        StartFirstCampaign();
        Assert.Equal(1, gm.campaignNum);
        Assert.Equal(TutorialState.WelcomeMessage, tutorial.currentState);
        // The chapter starts with the 5 workers and 10 wood the tutorial's steps count from.
        Assert.Equal(5, AgentManager.NumAgentsOfType(ItemType.Worker));
        Assert.Equal(10, gm.sharedInventory.Count(ItemType.Wood));
        // The goals looked at early, and closed with their button.
        ToggleGoals();
        ToggleGoals();
        Assert.False(Menu.Instance.victoryConditionsPanel.IsVisible());

        ConfirmStep();
        Assert.Equal(TutorialState.MoveCamera, tutorial.currentState);
        // The look key held, then let go.
        CustomCursor.Instance.TryActivateCameraLook();
        CustomCursor.Instance.userInput.ClearCameraMoveFlags();
        ConfirmStep();
        Assert.Equal(TutorialState.BuildHouse, tutorial.currentState);
        BuildHouse();
        ConfirmStep();

        Assert.Equal(TutorialState.CreateWorker, tutorial.currentState);
        Assert.Equal(0, tutorial.numWorkersCreated);
        PlaceWorker();
        PlaceWorker();
        Assert.Equal(2, tutorial.numWorkersCreated);
        ConfirmStep();

        // No wood gathered yet: the step waits for it.
        Assert.Equal(TutorialState.GatherWood, tutorial.currentState);
        Assert.Equal(0, tutorial.numWoodGathered);
        Assert.False(tutorialPanel.isReadyToAdvance);
        BuildingManager.TryGetAnyBase(out Base townCenter);
        ItemAgent[] workers = Workers;
        OrderHarvest(workers.Take(3), ItemType.Wood, townCenter);
        Advance(TutorialState.BuildPath);

        GridPos origin = BlockManager.Instance.baseOrigin;
        CustomCursor.Instance.AssignPrimaryActionFromObject(EntityId.FromStructure(StructureType.FootPath));
        Drag(origin.x - 2, origin.z + 5, origin.x + 2, origin.z + 5);
        CustomCursor.Instance.RevertToSelect();
        Advance(TutorialState.PauseGame);
        TimeManager.TogglePause();
        TimeManager.TogglePause();
        Advance(TutorialState.SupplyHouse);

        // Grain harvested and brought to the house, which pays for each one it eats.
        House house = (House)BuildingManager.Instance.buildings.GetList(BuildingType.Lodge).First();
        OrderHarvest(workers.Skip(3), ItemType.Grain, house);
        Advance(TutorialState.BuildLumberMill);

        // Stone for the mill, harvested as the wood was, by the grain carriers too, who then go back
        // to the house's grain: stone is fetched when a cost asks it, and the base keeps a free slot
        // for the belts the tutorial gives later.
        OrderHarvest(workers.Skip(3), ItemType.Stone, townCenter);
        RunGameUntil(() => GameManager.CanPlayerAfford(Crafting.GetCachedBuildingCost(BuildingType.LumberMill)));
        OrderHarvest(workers.Skip(3), ItemType.Grain, house);
        // Beside trees, which its own wood recipe cuts.
        Building mill = Build(BuildingType.LumberMill, TownTests.NearestSource(ItemType.Wood, 0).block.Position);
        // The mill's default recipes include planks, so the recipe step is passed over.
        Advance(TutorialState.BringWoodToLumberMill);
        // Every citizen is a worker already: a second house makes room for the mill's.
        BuildHouse();
        AddWorker(mill);
        Assert.Equal(1, mill.workersAssigned);
        // Its paper and wheels are turned off, so its wood goes into planks that stay planks.
        ToggleRecipes(RecipeType.MakePaper, RecipeType.MakeWoodWheel);
        Assert.False(mill.IsRecipeTypeAssigned(RecipeType.MakeWoodWheel));
        TownTests.OrderCarry(workers[0], townCenter, mill);
        Advance(TutorialState.CollectPlanks);
        TownTests.OrderCarry(workers[1], mill, townCenter, ItemType.Plank);
        Advance(TutorialState.UpgradeHouse);
        TownTests.OrderCarry(workers[1], mill, house, ItemType.Plank);
        // Five planks in the house upgrade it; its worker was added at the mill already.
        Advance(TutorialState.UpgradeTechLevel);
        Assert.Equal(1, house.primaryUpgradeCount);

        // The milestones' buttons, once the wood, then the happiness they ask for is there.
        MilestonePanel milestones = Menu.Instance.milestonePanel;
        RunGameUntil(() => !milestones.techLevelGroup.confirmUpgradeButton.isDisabled);
        VictoryTests.Confirm(milestones.techLevelGroup);
        Advance(TutorialState.UpgradePopulationLevel);
        House secondHouse = (House)BuildingManager.Instance.buildings.GetList(BuildingType.Lodge).First(h => h != house);
        TownTests.OrderHarvest(workers[3], TownTests.NearestSource(ItemType.Grain, 0), house);
        TownTests.OrderHarvest(workers[4], TownTests.NearestSource(ItemType.Grain, 0), secondHouse);
        RunGameUntil(() => !milestones.populationLevelGroup.confirmUpgradeButton.isDisabled);
        VictoryTests.Confirm(milestones.populationLevelGroup);
        Advance(TutorialState.BuildMarket);

        // Planks to the base pay for the market.
        TownTests.OrderCarry(workers[1], mill, townCenter, ItemType.Plank);
        Market market = (Market)Build(BuildingType.Market);
        // Footpaths join the market and the houses to the base, whose town they make (on this map
        // the market and the first house stand south of the base, the second house west of it): a
        // row along the base's south side and a column along its west side.
        GridPos at = townCenter.block.Position;
        LayPath(StructureType.FootPath, Enumerable.Range(-4, 5).Select(x => new Coord(at.x + x, at.z - 2))
            .Concat(Enumerable.Range(-1, 4).Select(z => new Coord(at.x - 2, at.z + z))));
        Assert.Contains(house, market.linkedHouses);
        Assert.Contains(secondHouse, townCenter.townNetwork.houses);
        Advance(TutorialState.SupplyMarket);
        TownTests.OrderHarvest(workers[4], TownTests.NearestSource(ItemType.Grain, 0), market);
        Advance(TutorialState.BuildGeneralGoods);

        // And for the store.
        Building store = Build(BuildingType.GeneralGoods);
        Advance(TutorialState.SupplyGeneralGoods);
        // The mill's wheels, turned on again, carried to the store.
        Click(mill.block.Position.x, mill.block.Position.z);
        ToggleRecipes(RecipeType.MakeWoodWheel);
        TownTests.OrderCarry(workers[2], mill, store, ItemType.WoodWheel);
        Advance(TutorialState.UpgradeBase);

        // The second house, by the base's door, is in its town: raised a level, the town holds the
        // two house levels the base asks, beside the planks brought to it.
        TownTests.OrderCarry(workers[1], mill, secondHouse, ItemType.Plank);
        TownTests.OrderCarry(workers[0], mill, townCenter, ItemType.Plank);
        RunGameUntil(() => townCenter.linkedHouseLevels >= 2 && gm.sharedInventory.Count(ItemType.Plank) >= 20);
        Click(townCenter.block.Position.x, townCenter.block.Position.z);
        UpgradeButton upgrade = OpenTab(ActionTabType.Upgrades).layoutGroup.GetComponentInChildren<UpgradeButton>();
        upgrade.OnCursorPress();
        upgrade.OnCursorRelease();
        Advance(TutorialState.CraftPaper);
        Assert.Equal(2, gm.baseLevel);
        // The mill's paper, turned on again; planks and stone at the base pay for the school.
        Click(mill.block.Position.x, mill.block.Position.z);
        ToggleRecipes(RecipeType.MakePaper);
        Advance(TutorialState.BuildSchool);
        OrderHarvest(workers.Skip(3), ItemType.Stone, townCenter);
        Building school = Build(BuildingType.School);
        // One stays on stone, for the grain mill.
        OrderHarvest(workers.Skip(4), ItemType.Grain, house);
        Advance(TutorialState.EarnResearchPoint);

        // The mill's paper carried to the school, which turns each sheet into a research point.
        foreach (ItemAgent worker in workers.Take(3))
        {
            TownTests.OrderCarry(worker, mill, school, ItemType.Paper);
        }
        Advance(TutorialState.OpenResearchPanel);
        Menu.Instance.buildActionPanel.PerformAction(PlayerActionMode.Research);
        Menu.Instance.researchPanel.Hide();
        Advance(TutorialState.CompleteResearch);
        // Grain processing comes after farming: both are bought from the panel with the points.
        RunGameUntil(() => gm.sharedInventory.Count(ItemType.ResearchPointsGeneral) >= 20);
        ResearchTests.ClickResearch(RecipeType.ResearchFarming);
        ResearchTests.ClickResearch(RecipeType.ResearchGrainProcessing);
        Menu.Instance.researchPanel.Hide();
        Advance(TutorialState.BuildGrainMill);

        Building grainMill = Build(BuildingType.GrainMill);
        Advance(TutorialState.SellFlour);
        // Grain harvested for the grain mill, its flour carried to the market, which sells it to the
        // house it reaches.
        AddWorker(grainMill);
        Assert.Equal(1, grainMill.workersAssigned);
        TownTests.OrderHarvest(workers[3], TownTests.NearestSource(ItemType.Grain, 0), grainMill);
        TownTests.OrderCarry(workers[4], grainMill, market, ItemType.Flour);
        Advance(TutorialState.BuildConveyorBelt);

        // Five of the gifted wooden belts laid in a row.
        Assert.Equal(25, gm.sharedInventory.Count(ItemType.ConveyorBeltWooden));
        LayPath(StructureType.ConveyorBeltWooden, Enumerable.Range(-2, 5).Select(x => new Coord(origin.x + x, origin.z + 7)));
        Advance(TutorialState.ViewPipes);
        // The water pipes' view opened from the action bar, and left with the grid view's button.
        Menu.Instance.buildActionPanel.PerformAction(PlayerActionMode.ViewWater);
        Assert.Equal(StructureOverlayLayer.Water, Menu.Instance.OverlayState());
        Menu.Instance.buildActionPanel.PerformAction(PlayerActionMode.ToggleGridView);
        Assert.False(Menu.Instance.IsInOverlayState());
        Advance(TutorialState.OpenVictoryConditions);
        ToggleGoals();
        ToggleGoals();
        Advance(TutorialState.FinishTutorial);
        ConfirmStep();
        Assert.Equal(TutorialState.Completed, tutorial.currentState);
        Assert.False(TutorialManager.IsRunningTutorial);

        Assert.Empty(GameStart.errors);
    }

    // A step is only done by what it asks while it is the step shown, and the tutorial waits for the
    // player to confirm it before moving on.
    [Fact]
    public void AStepWaitsForItsOwnActionAndForTheConfirm()
    {
        StartFirstCampaign();
        ConfirmStep();

        BuildHouse();
        Assert.False(tutorialPanel.isReadyToAdvance);
        Assert.Equal(TutorialState.MoveCamera, tutorial.currentState);

        CustomCursor.Instance.TryActivateCameraLook();
        PlayerLoopRunner.RunFrames(30);
        Assert.Equal(TutorialState.MoveCamera, tutorial.currentState);
        ConfirmStep();
        // The house built before its step counts: that step is passed over.
        Assert.Equal(TutorialState.CreateWorker, tutorial.currentState);
        Assert.Empty(GameStart.errors);
    }

    // The tutorial panel's goal row shows the step's goal, and footpaths dragged with the build
    // cursor count for the path step, before it is reached too.
    [Fact]
    public void TheGoalRowShowsTheStepAndDraggedFootpathsCount()
    {
        StartFirstCampaign();
        ConfirmStep();
        VictoryConditionListButton goal = tutorialPanel.victoryConditionListItem;
        Assert.True(goal.gameObject.activeSelf);
        Assert.Equal(TextDisplay.HeaderLabelForTutorialState(TutorialState.MoveCamera), goal.mainLabel.text);

        GridPos origin = BlockManager.Instance.baseOrigin;
        CustomCursor.Instance.AssignPrimaryActionFromObject(EntityId.FromStructure(StructureType.FootPath));
        Drag(origin.x - 2, origin.z + 5, origin.x + 2, origin.z + 5);
        Assert.Equal(5, tutorial.numFootPathsCreated);
        Assert.True(tutorial.hasBuiltFootpath);
        Assert.Empty(GameStart.errors);
    }

    // A tutorial map chosen in the guide loads as a map of its own, with no campaign steps.
    [Fact]
    public void ATutorialMapLoadsFromTheGuide()
    {
        GameStart.Run(10);
        Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.Help);
        PlayerLoopRunner.RunFrames(2);
        ListButton markets = Menu.Instance.guideMenu.GetComponentsInChildren<ListButton>()
            .First(b => b.loadedObject is TutorialDef def && def.map == TutorialMap.Markets);

        markets.OnClick();
        RunUntil(() => gm.gameState == GameState.InGame);

        Assert.Equal(FileSource.StreamingTutorial, gm.currentFileSource);
        Assert.Null(gm.currentFileName);
        Assert.Equal(0, gm.campaignNum);
        Assert.False(TutorialManager.IsRunningTutorial);
        Assert.Equal(1, BuildingManager.Instance.NumPlayerCompletedBuildingsOfType(BuildingType.Base));
        // The map carries the base's starting workers.
        Assert.Equal(4, AgentManager.NumAgentsOfType(ItemType.Worker));
        Assert.Empty(GameStart.errors);
    }

    // The campaign menu shows a button for each chapter; only an open one can be confirmed.
    [Fact]
    public void TheCampaignMenuShowsEachChapterAndConfirmsOnlyAnOpenOne()
    {
        CampaignSelectPanel panel = OpenCampaignMenu();
        var chapters = panel.listItems.Cast<ListButton>().Select(b => (CampaignDef)b.loadedObject).ToList();
        Assert.Equal(CampaignData.campaignDefinitions.list, chapters);

        panel.listItems[1].OnClick();
        Assert.False(panel.confirmButton.interactable);
        panel.listItems[0].OnClick();
        Assert.True(panel.confirmButton.interactable);
        Assert.Empty(GameStart.errors);
    }

    // A picked chapter's button grows while it stays picked, frame after frame.
    [Fact]
    public void APickedChapterButtonAnimatesWithoutErrors()
    {
        CampaignSelectPanel panel = OpenCampaignMenu();
        panel.listItems[0].OnClick();
        PlayerLoopRunner.RunFrames(30);

        Assert.True(((CampaignSelectButton)panel.listItems[0]).scaleAnimator.targetState);
        Assert.Empty(GameStart.errors);
    }

    // A campaign chapter is locked until the one before it is won; winning marks it complete, and the
    // next chapter then loads its own map, with its base and its goals shown.
    [Fact]
    public void WinningACampaignUnlocksTheNext()
    {
        StartFirstCampaign();
        CampaignDef second = CampaignData.campaignDefinitions.list.First(d => d.campaignNum == 2);
        Assert.False(second.IsUnlocked());

        gm.DeclareVictory();
        PlayerLoopRunner.RunFrames(2);

        Assert.True(CampaignData.IsCampaignComplete(1));
        Assert.True(second.IsUnlocked());

        Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.NextCampaign);
        Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.CloseWithoutSaving);
        RunUntil(() => gm.gameState == GameState.InGame);
        Assert.Equal(2, gm.campaignNum);
        Assert.False(TutorialManager.IsRunningTutorial);
        Assert.Equal(1, BuildingManager.Instance.NumPlayerCompletedBuildingsOfType(BuildingType.Base));
        Assert.Equal(4, AgentManager.NumAgentsOfType(ItemType.Worker));
        Assert.True(Menu.Instance.milestonePanel.IsVisible());
        Assert.True(Menu.Instance.milestonePanel.victoryConditionsGroup.gameObject.activeInHierarchy);
        Assert.NotEmpty(Menu.Instance.milestonePanel.victoryConditionsGroup.milestoneItems);
        Assert.Empty(GameStart.errors);
    }
}
