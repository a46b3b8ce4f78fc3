using Xunit;

// The startup phases run to the main menu, and the platform falls back to standalone.
public class StartupTests
{
    [Fact]
    public void StartupRunsToTheWelcomeMenuOnTheStandalonePlatform()
    {
        GameStart.Run(10);

        Assert.Equal(StartupPhase.Complete, StartupManager.Instance.startupPhase);
        Assert.IsType<PlatformStandalone>(Platform.Instance);
        Assert.True(Platform.isOfflineMode);
        Assert.True(Menu.Instance.basicMenu.IsVisible());
        Assert.Equal(MenuFunction.Welcome, Menu.Instance.basicMenu.currentDisplayedMenu);
        Assert.True(GameManager.Instance.enabled);
        Assert.Empty(GameStart.errors);
    }
}
