using System.IO;
using UnityEngine;
using Xunit;

// Job 14: achievements and stats reported through the platform; with no Steam or GOG client the
// standalone platform records them in the player's preferences.
public class AchievementTests
{
    // Quits and starts the game again on the same player data folder.
    static void Restart()
    {
        PlayerLoopRunner.Reset();
        Program.LoadScene();
        PlayerLoopRunner.RunFrames(10);
    }

    static bool IsUnlocked(int campaignNum)
    {
        return CampaignData.campaignDefinitions.TryGetValue(campaignNum, out CampaignDef def) && def.IsUnlocked();
    }

    [Fact]
    public void WinningACampaignChapterEarnsItsAchievementOnTheStandalonePlatform()
    {
        GameStart.Run(10);
        Assert.IsType<PlatformStandalone>(Platform.Instance);
        Assert.False(Platform.Instance.HasEarnedAchievement(AchievementType.Campaign1));
        Assert.False(IsUnlocked(2));

        // What GameManager.DeclareVictory does when chapter 1 is won.
        CampaignData.SetCampaignComplete(1, 1);

        Assert.True(Platform.Instance.HasEarnedAchievement(AchievementType.Campaign1));
        Assert.False(Platform.Instance.HasEarnedAchievement(AchievementType.Campaign2));
        Assert.True(IsUnlocked(2));
        Restart();
        Assert.True(Platform.Instance.HasEarnedAchievement(AchievementType.Campaign1));
        Assert.True(IsUnlocked(2));
    }

    [Fact]
    public void AChapterKeptInTheProgressFileEarnsItsAchievementAtTheNextStart()
    {
        GameStart.Run(10);
        CampaignData.SetCampaignComplete(3, 1);
        // The player's preferences are lost; the progress file in the platform's storage stays.
        File.Delete(Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"));

        Restart();
        Assert.True(CampaignData.IsCampaignComplete(3));
        Assert.True(Platform.Instance.HasEarnedAchievement(AchievementType.Campaign3));
        Assert.False(Platform.Instance.HasEarnedAchievement(AchievementType.Campaign1));
    }

    [Fact]
    public void StatsAddUpASetStatReplacesAndBothAreKept()
    {
        GameStart.Run(10);
        Platform.Instance.AddStat(StatType.YellowCoinsEarned, 50);
        Platform.Instance.AddStat(StatType.YellowCoinsEarned, 25);
        Platform.Instance.SetStat(StatType.MaxBaseLevel, 4);
        Platform.Instance.SetStat(StatType.MaxBaseLevel, 1);
        Platform.Instance.AddStat(StatType.None, 5);
        Platform.Instance.EarnAchievement(AchievementType.None);

        Restart();
        Assert.Equal(75, Platform.Instance.GetStat(StatType.YellowCoinsEarned));
        Assert.Equal(1, Platform.Instance.GetStat(StatType.MaxBaseLevel));
        Assert.Equal(0, Platform.Instance.GetStat(StatType.RedCoinsEarned));
        Assert.Equal(0, Platform.Instance.GetStat(StatType.None));
        Assert.False(Platform.Instance.HasEarnedAchievement(AchievementType.None));
    }
}
