using System.Linq;
using UnityEngine;
using Xunit;
using static GameStart;

// Research an item from the research panel, its cost paid, and what it unlocks becomes available.
public class ResearchTests
{

    // The research button of the action bar opens the panel; a row is pressed and released under
    // the cursor as the player does.
    internal static void ClickResearch(RecipeType research)
    {
        if (!Menu.Instance.researchPanel.IsVisible())
        {
            Menu.Instance.buildActionPanel.PerformAction(PlayerActionMode.Research);
            PlayerLoopRunner.RunFrames(2);
        }
        ResearchListItem row = Menu.Instance.researchPanel.GetComponentsInChildren<ResearchListItem>(true)
            .First(item => item.loadedResearch == research && item.gameObject.activeSelf);
        row.OnCursorPress();
        row.OnCursorRelease();
        PlayerLoopRunner.RunFrames(2);
    }

    // Research bought from the panel, which is closed again; the points it costs are given first,
    // as a school would earn them.
    internal static void Learn(params RecipeType[] research)
    {
        foreach (RecipeType r in research)
        {
            GameManager.Instance.AddToShared(Crafting.GetDynamicCost(EntityId.FromRecipe(r)));
            ClickResearch(r);
        }
        Menu.Instance.researchPanel.Hide();
    }

    static int Points => GameManager.Instance._playerInventory.Count(ItemType.ResearchPointsGeneral);

    static void EarnPoints(int count) => GameManager.Instance.ModifyPlayerResource(0, ItemType.ResearchPointsGeneral, count);

    // A school turns the paper brought to it into research points, which pay for research bought
    // from the panel.
    [Fact]
    public void ASchoolsResearchPointsBuyResearchThatUnlocksWhatNeedsIt()
    {
        StartDefaultGame();
        Assert.Equal(BuildObjectAvailability.LockedByRequirements, UnlockManager.GetAvailability(EntityId.FromBuilding(BuildingType.Farm)));
        Building school = TownTests.Place(BuildingType.School, 6, 0);
        school.inventory.AddItem(ItemType.Paper, 10);
        school.OnInventoryChanged(InventoryChangeMode.Add);
        PlayerLoopRunner.RunFrames(60 * 60);
        Assert.Equal(10, Points);
        Assert.Equal(0, school.inventory.Count(ItemType.Paper));

        ClickResearch(RecipeType.ResearchFarming);

        Assert.Equal(0, Points);
        Assert.Equal(BuildObjectAvailability.Completed, UnlockManager.GetRecipeAvailability(RecipeType.ResearchFarming));
        Assert.Equal(BuildObjectAvailability.Available, UnlockManager.GetAvailability(EntityId.FromBuilding(BuildingType.Farm)));
        Assert.Equal(BuildObjectAvailability.Available, UnlockManager.GetRecipeAvailability(RecipeType.BakeBread));
        ResearchListItem row = Menu.Instance.researchPanel.GetComponentsInChildren<ResearchListItem>(true).First(i => i.loadedResearch == RecipeType.ResearchFarming);
        Assert.True(row.isDisabled);
        Assert.Empty(GameStart.errors);
    }

    [Fact]
    public void LockedOrUnaffordableResearchIsNotBoughtAndPrerequisitesUnlockTheNext()
    {
        StartDefaultGame();
        EarnPoints(30);

        ClickResearch(RecipeType.ResearchStone);
        Assert.Equal(30, Points);
        Assert.Equal(BuildObjectAvailability.LockedByRequirements, UnlockManager.GetRecipeAvailability(RecipeType.ResearchStone));

        ClickResearch(RecipeType.ResearchWoodworking);
        Assert.Equal(BuildObjectAvailability.Available, UnlockManager.GetRecipeAvailability(RecipeType.ResearchStone));
        Assert.Equal(BuildObjectAvailability.LockedByRequirements, UnlockManager.GetAvailability(EntityId.FromStructure(StructureType.Road)));
        ClickResearch(RecipeType.ResearchStone);
        Assert.Equal(10, Points);
        Assert.Equal(BuildObjectAvailability.Available, UnlockManager.GetAvailability(EntityId.FromStructure(StructureType.Road)));

        EarnPoints(-5);
        ClickResearch(RecipeType.ResearchFarming);
        Assert.Equal(5, Points);
        Assert.Equal(BuildObjectAvailability.Available, UnlockManager.GetRecipeAvailability(RecipeType.ResearchFarming));
        Assert.Empty(GameStart.errors);
    }

    // The logic research from the panel unlocks the logic blocks; a counter built then counts what a
    // timer linked to it sends.
    [Fact]
    public void TheLogicResearchUnlocksLogicBlocksThatWorkTogether()
    {
        StartDefaultGame();
        GameManager.Instance.AddToShared(ItemType.Plank, 5);
        var counterId = EntityId.FromStructure(StructureType.LogicFunctionCounter);
        Assert.Equal(BuildObjectAvailability.LockedByRequirements, UnlockManager.GetAvailability(counterId));

        Learn(RecipeType.ResearchLogicBasic, RecipeType.ResearchLogic);
        Assert.All(new[] { StructureType.InventorySensor, StructureType.WaterSensor, StructureType.PlayerToggleSensor, StructureType.LogicGate, StructureType.LogicFunctionTimer, StructureType.LogicFunctionCounter },
            t => Assert.Equal(BuildObjectAvailability.Available, UnlockManager.GetAvailability(EntityId.FromStructure(t))));

        CustomCursor.Instance.AssignPrimaryActionFromObject(EntityId.FromStructure(StructureType.LogicFunctionTimer));
        Click(4, 6);
        CustomCursor.Instance.AssignPrimaryActionFromObject(counterId);
        Click(6, 6);
        LogicStructure timer = BlockManager.Instance.GetBlock(BlockManager.GetTerrainPos(4, 6)).structure.GetLogicStructure();
        LogicStructure counter = BlockManager.Instance.GetBlock(BlockManager.GetTerrainPos(6, 6)).structure.GetLogicStructure();
        Assert.Equal(LogicMessageType.Increment, timer.LinkStructure(counter).messageType);
        ((LogicProcessorTimer)timer).StartTimer();
        PlayerLoopRunner.RunFrames(2);
        Assert.True(counter.floatValue.value >= 1f);
        Assert.Empty(GameStart.errors);
    }

    // After a research is bought the panel looks along its list for the next row to focus: the
    // completed-research header above the bought row is passed over, not turned into a research row.
    [Fact]
    public void BuyingResearchLeavesTheListHeadersAsTheyAre()
    {
        StartDefaultGame();
        EarnPoints(10);

        ClickResearch(RecipeType.ResearchWoodworking);

        Assert.DoesNotContain(Menu.Instance.researchPanel.GetComponentsInChildren<ResearchListItem>(true), row => row.loadedResearch == RecipeType.None);
        Assert.Empty(GameStart.errors);
    }

    // A school hands in research points: they add up to the research's count, complete it once, and
    // points past completion are not kept.
    [Fact]
    public void ResearchPointsCompleteTheResearchOnceAtItsCount()
    {
        StartDefaultGame();
        int needed = Research.MaxCountForResearchType(ItemType.KnowledgeFarming);

        GameManager.Instance.ModifyPlayerResearch(0, ItemType.KnowledgeFarming, needed - 1, out bool completed);
        Assert.False(completed);
        Assert.False(Research.IsCompleted(ItemType.KnowledgeFarming));
        Assert.Equal(BuildObjectAvailability.LockedByRequirements, UnlockManager.GetAvailability(EntityId.FromBuilding(BuildingType.Farm)));

        GameManager.Instance.ModifyPlayerResearch(0, ItemType.KnowledgeFarming, 5, out completed);
        Assert.True(completed);
        Assert.Equal(1, Research.LevelOfKnowledge(ItemType.KnowledgeFarming));
        Assert.Equal(0, GameManager.Instance.researchInventory.Count(ItemType.KnowledgeFarming));
        Assert.Equal(BuildObjectAvailability.Available, UnlockManager.GetAvailability(EntityId.FromBuilding(BuildingType.Farm)));

        GameManager.Instance.ModifyPlayerResearch(0, ItemType.KnowledgeFarming, 5, out completed);
        Assert.False(completed);
        Assert.Equal(1, Research.LevelOfKnowledge(ItemType.KnowledgeFarming));
        Assert.Empty(GameStart.errors);
    }

    // Farming leads to grain processing and that to baking: the grain mill and the bakery they
    // unlock grind flour and bake bread.
    [Fact]
    public void GrainProcessingAndBakeryResearchUnlockTheMillAndBakeryThatMakeFlourAndBread()
    {
        StartDefaultGame();
        Assert.Equal(BuildObjectAvailability.LockedByRequirements, UnlockManager.GetAvailability(EntityId.FromBuilding(BuildingType.GrainMill)));
        Assert.Equal(BuildObjectAvailability.LockedByRequirements, UnlockManager.GetAvailability(EntityId.FromBuilding(BuildingType.Bakery)));

        Learn(RecipeType.ResearchFarming, RecipeType.ResearchGrainProcessing, RecipeType.ResearchBakery);
        Assert.Equal(BuildObjectAvailability.Available, UnlockManager.GetAvailability(EntityId.FromBuilding(BuildingType.GrainMill)));
        Assert.Equal(BuildObjectAvailability.Available, UnlockManager.GetAvailability(EntityId.FromBuilding(BuildingType.Bakery)));

        // A lodge gives the population for the two buildings' workers.
        TownTests.Place(BuildingType.Lodge, 0, 6);
        Building mill = TownTests.Place(BuildingType.GrainMill, 6, 0);
        Building bakery = TownTests.Place(BuildingType.Bakery, -6, 0);
        mill.inventory.AddItem(ItemType.Grain, 2);
        mill.OnInventoryChanged(InventoryChangeMode.Add);
        bakery.inventory.AddItem(ItemType.Flour, 2);
        bakery.OnInventoryChanged(InventoryChangeMode.Add);
        mill.ModifyAssignedWorkers(1);
        bakery.ModifyAssignedWorkers(1);
        PlayerLoopRunner.RunFrames(60 * 10);

        Assert.True(mill.inventory.Count(ItemType.Flour) >= 1);
        Assert.True(bakery.inventory.Count(ItemType.Bread) >= 1);
        Assert.Empty(GameStart.errors);
    }

    // The wooden belt, the wooden rail and the water pipe are researched from the panel and then
    // built from the build menu. (Owning what one costs unlocks it as well, for the rest of the
    // session: UnlockManager's hasEverOwned flags, so the planks come after the research.)
    [Fact]
    public void BeltRailAndPipeResearchedFromThePanelAreBuiltFromTheBuildMenu()
    {
        StartDefaultGame();
        EarnPoints(30);
        var kinds = new[] {
            (RecipeType.ResearchConveyorBeltWooden, BuildCategoryType.BlockLogistic, StructureType.ConveyorBeltWooden, -4),
            (RecipeType.ResearchRailwayWooden, BuildCategoryType.Path, StructureType.RailWooden, 7),
            (RecipeType.ResearchFluidPipe, BuildCategoryType.BlockLogistic, StructureType.WaterPipe, -6) };
        foreach (var (research, _, structure, _) in kinds)
        {
            ClickResearch(research);
            Assert.Equal(BuildObjectAvailability.Available, UnlockManager.GetAvailability(EntityId.FromStructure(structure)));
        }
        Menu.Instance.researchPanel.Hide();
        Assert.Equal(0, Points);

        GameManager.Instance.AddToShared(ItemType.Plank, 10);
        PlayerLoopRunner.RunFrames(1);
        foreach (var (_, category, structure, z) in kinds)
        {
            BuildTests.PickFromBuildMenu(category, EntityId.FromStructure(structure));
            Drag(-4, z, -2, z);
            Assert.All(Enumerable.Range(-4, 3), x => Assert.Equal(structure, BlockManager.Instance.GetBlock(BlockManager.GetTerrainPos(x, z)).pathStructure.type));
        }
        Assert.Empty(GameStart.errors);
    }

    // Each knowledge that a kind in the content (structure, building, cart or recipe, research
    // included) requires is given by a research in the content, so none stays locked for good.
    [Fact]
    public void EveryKnowledgeTheContentRequiresIsGivenByAResearch()
    {
        StartDefaultGame();
        Data data = Data.Instance;
        var kinds = data.defaultStructureDefinitions.Keys.Select(EntityId.FromStructure)
            .Concat(data.defaultBuildingDefs.Keys.Select(EntityId.FromBuilding))
            .Concat(data.defaultAgentDefs.Keys.Select(EntityId.FromItemConveyor))
            .Concat(data.defaultRecipeDefs.Keys.Select(EntityId.FromRecipe));
        var ungiven = kinds.SelectMany(id => Research.RequirementsForEntity(id).OfType<RequiredResearch>()
            .Where(r => Research.ResearchTypeForKnowledgeItem(r.requiredResearch) == RecipeType.None)
            .Select(r => id + " needs " + r.requiredResearch));
        Assert.Empty(ungiven);
        Assert.Empty(GameStart.errors);
    }
}
