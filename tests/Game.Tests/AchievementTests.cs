/*
 * Drives the game through its menus and managers as a player would, then checks the platform's
 * achievements, stats and campaign unlocks, calling Restart to see what a new start keeps. Each
 * test begins with GameStart.Run(10), and several finish by asserting that GameStart.errors is
 * empty. The helpers press a button and then run frames so the game's update loop handles the
 * press before the next step.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;
using static GameStart;

// Achievements and stats reported through the platform; with no Steam or GOG client the
// standalone platform records them in the player's preferences.
public class AchievementTests
{

    static bool IsUnlocked(int campaignNum)
    {
        // A campaign number with no definition counts as locked; TryGetValue short-circuits, so
        // IsUnlocked is never called on a missing definition.
        return CampaignData.campaignDefinitions.TryGetValue(campaignNum, out CampaignDef def) && def.IsUnlocked();
    }

    // A milestone's confirm button, pressed as the player does.
    static void Confirm(MilestoneGroup group)
    {
        // A disabled button means the milestone's requirement is not met yet, so the failure shows
        // here rather than at the later victory check.
        Assert.False(group.confirmUpgradeButton.isDisabled);
        group.confirmUpgradeButton.OnClick();
        PlayerLoopRunner.RunFrames(2);
    }

    // A welcome menu button, clicked as the player does.
    static void Choose(MenuFunction function)
    {
        // First throws if the shown menu has no item linked to the function, and the cast expects
        // every list item to be a BasicMenuListItem.
        Menu.Instance.basicMenu.listItems.First(i => ((BasicMenuListItem)i).linkedFunction == function).OnClick();
        PlayerLoopRunner.RunFrames(1);
    }

    [Fact]
    public void WinningACampaignChapterEarnsItsAchievementOnTheStandalonePlatform()
    {
        GameStart.Run(10);
        Assert.IsType<PlatformStandalone>(Platform.Instance);
        // A fresh start has earned nothing and chapter 2 is locked, so the later asserts show the
        // win caused the change.
        Assert.False(Platform.Instance.HasEarnedAchievement(AchievementType.Campaign1));
        Assert.False(IsUnlocked(2));

        // The player turns the tutorial off (Options > Interface), so the chapter shows its
        // victory goal from the start.
        Choose(MenuFunction.Options);
        Choose(MenuFunction.Interface);
        VideoPreferencesMenu interfaceMenu = Menu.Instance.videoPreferencesMenu;
        interfaceMenu.categoryItems.Cast<PreferenceCategoryItem>().First(i => i.preferenceKey == "PrefInterfaceKeyTutorial").OnClick();
        // Buttons are matched by the option they carry, here the Off value.
        interfaceMenu.listItems.OfType<ListButton>().First(i => (string)i.loadedObject == Preferences.Off).OnClick();
        PlayerLoopRunner.RunFrames(1);
        Assert.False(Preferences.IsTutorialEnabled);
        interfaceMenu.OnBackButtonPressed();

        // The first chapter, from the campaign menu.
        Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.CreateCampaign);
        PlayerLoopRunner.RunFrames(2);
        Menu.Instance.campaignSelectPanel.OnConfirmPressed();
        // Waits until play has begun and the active campaign is chapter 1.
        RunUntil(() => GameManager.Instance.gameState == GameState.InGame && GameManager.Instance.campaignNum == 1);

        // Won through its milestones: the tech levels its victory asks for, then the victory confirm.
        MilestonePanel milestones = Menu.Instance.milestonePanel;
        // Each batch of produced items meets one tech level; its confirm is pressed only after
        // frames let the milestone see the count.
        GameManager.Instance.AddProductionCount(ItemType.Wood, 20);
        PlayerLoopRunner.RunFrames(2);
        Confirm(milestones.techLevelGroup);
        GameManager.Instance.AddProductionCount(ItemType.Plank, 20);
        PlayerLoopRunner.RunFrames(2);
        Confirm(milestones.techLevelGroup);
        Confirm(milestones.victoryConditionsGroup);
        // The victory confirm takes effect over frames, so sixty are run before the state is
        // checked.
        PlayerLoopRunner.RunFrames(60);
        Assert.Equal(GameState.Victory, GameManager.Instance.gameState);

        Assert.True(Platform.Instance.HasEarnedAchievement(AchievementType.Campaign1));
        Assert.False(Platform.Instance.HasEarnedAchievement(AchievementType.Campaign2));
        Assert.True(IsUnlocked(2));
        Assert.Empty(GameStart.errors);
        // After a restart the achievement and the unlock are still there.
        Restart();
        Assert.True(Platform.Instance.HasEarnedAchievement(AchievementType.Campaign1));
        Assert.True(IsUnlocked(2));
    }

    [Fact]
    public void AChapterKeptInTheProgressFileEarnsItsAchievementAtTheNextStart()
    {
        GameStart.Run(10);
        // Marks chapter 3 as complete.
        CampaignData.SetCampaignComplete(3, 1);
        // The player's preferences are lost; the progress file in the platform's storage stays.
        File.Delete(Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"));

        // Only the progress file still records chapter 3, so the achievement is granted again from
        // it; Campaign1 stays unearned because only completed chapters are awarded.
        Restart();
        Assert.True(CampaignData.IsCampaignComplete(3));
        Assert.True(Platform.Instance.HasEarnedAchievement(AchievementType.Campaign3));
        Assert.False(Platform.Instance.HasEarnedAchievement(AchievementType.Campaign1));
    }

    // Research completed in play is counted in the platform's stats; loading a game with research
    // already done counts none of it again.
    [Fact]
    public void ResearchDoneInPlayIsCountedAndLoadingItIsNot()
    {
        GameStart.Run(10);
        Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.CreateDefault);
        PlayerLoopRunner.RunFrames(60);
        // A new game starts with the stat at zero.
        Assert.Equal(0, Platform.Instance.GetStat(StatType.ResearchCompleted));

        ResearchTests.Learn(RecipeType.ResearchFarming);
        Assert.Equal(BuildObjectAvailability.Completed, UnlockManager.GetRecipeAvailability(RecipeType.ResearchFarming));
        Assert.Equal(1, Platform.Instance.GetStat(StatType.ResearchCompleted));

        Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.SaveAs);
        Menu.Instance.fileMenu.fileNameInputField.text = "Farms";
        Menu.Instance.fileMenu.OnActionButtonPressed();
        PlayerLoopRunner.RunFrames(5);
        Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.Quit);
        RunUntil(() => Menu.Instance.basicMenu.currentDisplayedMenu == MenuFunction.Welcome);
        Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.ResumeLastGame);
        RunUntil(() => GameManager.loadState == LoadState.Loaded && GameManager.Instance.gameState == GameState.InGame);
        Assert.Equal(BuildObjectAvailability.Completed, UnlockManager.GetRecipeAvailability(RecipeType.ResearchFarming));
        // The loaded game already has the research done, yet the stat stays at 1, so loading does
        // not count it again.
        Assert.Equal(1, Platform.Instance.GetStat(StatType.ResearchCompleted));
        Assert.Empty(GameStart.errors);
    }

    [Fact]
    public void StatsAddUpASetStatReplacesAndBothAreKept()
    {
        GameStart.Run(10);
        // Added stats sum: 50 + 25 reads back as 75.
        Platform.Instance.AddStat(StatType.YellowCoinsEarned, 50);
        Platform.Instance.AddStat(StatType.YellowCoinsEarned, 25);
        // A set stat replaces, not keeps the maximum: 4 then 1 reads back as 1.
        Platform.Instance.SetStat(StatType.MaxBaseLevel, 4);
        Platform.Instance.SetStat(StatType.MaxBaseLevel, 1);
        // The None stat and None achievement are ignored; after the restart they read 0 and
        // unearned.
        Platform.Instance.AddStat(StatType.None, 5);
        Platform.Instance.EarnAchievement(AchievementType.None);

        Restart();
        Assert.Equal(75, Platform.Instance.GetStat(StatType.YellowCoinsEarned));
        Assert.Equal(1, Platform.Instance.GetStat(StatType.MaxBaseLevel));
        // A stat never touched reads 0.
        Assert.Equal(0, Platform.Instance.GetStat(StatType.RedCoinsEarned));
        Assert.Equal(0, Platform.Instance.GetStat(StatType.None));
        Assert.False(Platform.Instance.HasEarnedAchievement(AchievementType.None));
    }
}
