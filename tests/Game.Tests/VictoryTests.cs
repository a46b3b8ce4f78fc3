using System.Linq;
using UnityEngine;
using Xunit;
using static GameStart;

// A game's victory conditions, met through its milestones, end in the victory panel.
public class VictoryTests
{
    static GameManager gm => GameManager.Instance;
    static MilestonePanel milestones => Menu.Instance.milestonePanel;

    // A milestone's confirm button, pressed as the player does: a disabled one takes no click.
    internal static void Confirm(MilestoneGroup group)
    {
        Assert.True(group.gameObject.activeInHierarchy);
        Assert.False(group.confirmUpgradeButton.isDisabled);
        group.confirmUpgradeButton.OnClick();
        PlayerLoopRunner.RunFrames(2);
    }

    // What the recipes report as they finish items.
    static void Produce(ItemType item, int count)
    {
        gm.AddProductionCount(item, count);
        PlayerLoopRunner.RunFrames(2);
    }

    [Fact]
    public void ReachingTheTechLevelTheGameAsksForShowsTheVictoryPanel()
    {
        StartDefaultGame();
        Assert.Equal(3, gm.victoryConditions.techLevelRequirement.requiredLevel);
        Assert.True(milestones.victoryConditionsGroup.confirmUpgradeButton.isDisabled);
        Assert.True(milestones.techLevelGroup.confirmUpgradeButton.isDisabled);

        Produce(ItemType.Wood, 20);
        Confirm(milestones.techLevelGroup);
        Assert.Equal(1, gm.numTechLevelsGained);
        Assert.True(milestones.victoryConditionsGroup.confirmUpgradeButton.isDisabled);
        Produce(ItemType.Plank, 20);
        Confirm(milestones.techLevelGroup);
        Assert.Equal(2, gm.numTechLevelsGained);

        Confirm(milestones.victoryConditionsGroup);
        PlayerLoopRunner.RunFrames(60);

        Assert.True(gm.hasAchievedVictory);
        Assert.Equal(GameState.Victory, gm.gameState);
        Assert.True(Menu.Instance.victoryPanel.IsVisible());
        Assert.Empty(GameStart.errors);
    }

    // Each tech level asks for its own goals: what the previous level asked for does not carry over,
    // and the victory confirm does nothing while the goal is unmet.
    [Fact]
    public void TechLevelsWaitForTheirOwnGoalsAndUnmetVictoryIsNotDeclared()
    {
        StartDefaultGame();
        Produce(ItemType.Plank, 20);
        Assert.True(milestones.techLevelGroup.confirmUpgradeButton.isDisabled);
        Produce(ItemType.Wood, 20);
        Confirm(milestones.techLevelGroup);
        Assert.False(milestones.techLevelGroup.confirmUpgradeButton.isDisabled);

        gm.TryConfirmVictory();
        Assert.False(gm.hasAchievedVictory);
        Assert.False(Menu.Instance.victoryPanel.IsVisible());
        Assert.Empty(GameStart.errors);
    }

    // Goals lowered in the in-game victory editor are what the milestone panel shows and confirms.
    [Fact]
    public void TheMilestonePanelConfirmsTheGoalsTheVictoryEditorSets()
    {
        StartDefaultGame();
        Assert.True(milestones.victoryConditionsGroup.confirmUpgradeButton.isDisabled);
        Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.EditVictoryConditions);
        EditVictoryConditionsMenu editor = Menu.Instance.editVictoryConditionsMenu;
        ((ListButton)editor.categoryItems.First(e => e is ListButton b && CreateGameProperty.VictoryConditionTechLevel.Equals(b.loadedObject))).OnClick();
        TextElement level = (TextElement)editor.listItems.Single();
        level.inputField.text = "1";
        level.inputField.onEndEdit.Invoke("1");
        editor.BackFromRoot();
        Menu.Instance.basicMenu.Hide();

        Produce(ItemType.Wood, 20);
        Confirm(milestones.techLevelGroup);
        Confirm(milestones.victoryConditionsGroup);
        Assert.True(gm.hasAchievedVictory);
        Assert.Empty(GameStart.errors);
    }

    // A game without victory conditions has no victory goal to show and is never won.
    [Fact]
    public void AGameWithoutConditionsIsNeverWon()
    {
        StartDefaultGame();
        gm.victoryConditions.LoadPreset(VictoryConditionsPreset.None);
        milestones.RebuildVictoryConditions();

        Assert.False(milestones.victoryConditionsGroup.gameObject.activeSelf);
        gm.TryConfirmVictory();
        Assert.False(gm.hasAchievedVictory);
        Assert.Empty(GameStart.errors);
    }

    // A building count goal is met by completed buildings; after victory the player keeps playing
    // and the goal is not offered again.
    [Fact]
    public void ABuildingCountGoalIsWonAndPlayGoesOn()
    {
        StartDefaultGame();
        gm.victoryConditions.Reset();
        gm.victoryConditions.SetBuildingCount(BuildingType.Lodge, 1);
        milestones.RebuildVictoryConditions();
        Assert.True(milestones.victoryConditionsGroup.confirmUpgradeButton.isDisabled);

        GridPos origin = BlockManager.Instance.baseOrigin;
        foreach (Coord offset in GameUtility.ExpandingCoordList(4, 20))
        {
            GridPos p = BlockManager.GetTerrainPos(origin.x + offset.x, origin.z + offset.z);
            if (BlockValidator.CalcValidityBuilding(BuildingType.Lodge, p, 0) == InvalidReason.None)
            {
                BlockManager.Instance.CreateBuildingFromCursor(BuildingType.Lodge, p, 0);
                BlockManager.Instance.ProcessMetadataQueue();
                break;
            }
        }
        PlayerLoopRunner.RunFrames(2);
        Confirm(milestones.victoryConditionsGroup);
        PlayerLoopRunner.RunFrames(120);
        Assert.True(Menu.Instance.victoryPanel.IsVisible());

        Menu.Instance.victoryPanel.OnButtonPressed();
        PlayerLoopRunner.RunFrames(2);

        Assert.Equal(GameState.InGame, gm.gameState);
        Assert.False(Menu.Instance.victoryPanel.IsVisible());
        Assert.False(milestones.victoryConditionsGroup.gameObject.activeSelf);
        Assert.Empty(GameStart.errors);
    }
}
