using System.Linq;
using UnityEngine;
using Xunit;
using static GameStart;

// Job 5: research an item from the research panel, its cost paid, and what it unlocks becomes available.
public class ResearchTests
{

    // The research button of the action bar opens the panel; a row is clicked as the player does.
    static void ClickResearch(RecipeType research)
    {
        if (!Menu.Instance.researchPanel.IsVisible())
        {
            Menu.Instance.buildActionPanel.PerformAction(PlayerActionMode.Research);
            PlayerLoopRunner.RunFrames(2);
        }
        ResearchListItem row = Menu.Instance.researchPanel.GetComponentsInChildren<ResearchListItem>(true)
            .First(item => item.loadedResearch == research && item.gameObject.activeSelf);
        row.OnClick();
        PlayerLoopRunner.RunFrames(2);
    }

    static int Gold => GameManager.Instance._playerInventory.Count(ItemType.Gold);

    [Fact]
    public void ResearchBoughtFromThePanelIsPaidAndUnlocksWhatNeedsIt()
    {
        StartDefaultGame();
        Assert.Equal(BuildObjectAvailability.LockedByRequirements, UnlockManager.GetAvailability(EntityId.FromBuilding(BuildingType.Farm)));
        int gold = Gold;

        ClickResearch(RecipeType.ResearchFarming);

        Assert.Equal(gold - 10, Gold);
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
        int gold = Gold;

        ClickResearch(RecipeType.ResearchStone);
        Assert.Equal(gold, Gold);
        Assert.Equal(BuildObjectAvailability.LockedByRequirements, UnlockManager.GetRecipeAvailability(RecipeType.ResearchStone));

        ClickResearch(RecipeType.ResearchWoodworking);
        Assert.Equal(BuildObjectAvailability.Available, UnlockManager.GetRecipeAvailability(RecipeType.ResearchStone));
        Assert.Equal(BuildObjectAvailability.LockedByRequirements, UnlockManager.GetAvailability(EntityId.FromStructure(StructureType.Road)));
        ClickResearch(RecipeType.ResearchStone);
        Assert.Equal(gold - 20, Gold);
        Assert.Equal(BuildObjectAvailability.Available, UnlockManager.GetAvailability(EntityId.FromStructure(StructureType.Road)));

        GameManager.Instance.ModifyPlayerResource(0, ItemType.Gold, 5 - Gold);
        ClickResearch(RecipeType.ResearchFarming);
        Assert.Equal(5, Gold);
        Assert.Equal(BuildObjectAvailability.Available, UnlockManager.GetRecipeAvailability(RecipeType.ResearchFarming));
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

        ClickResearch(RecipeType.ResearchFarming);
        ClickResearch(RecipeType.ResearchGrainProcessing);
        ClickResearch(RecipeType.ResearchBakery);
        Assert.Equal(BuildObjectAvailability.Available, UnlockManager.GetAvailability(EntityId.FromBuilding(BuildingType.GrainMill)));
        Assert.Equal(BuildObjectAvailability.Available, UnlockManager.GetAvailability(EntityId.FromBuilding(BuildingType.Bakery)));

        Menu.Instance.researchPanel.Hide();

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
}
