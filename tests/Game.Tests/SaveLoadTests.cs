using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

// Job 6: save, autosave, load and list games; export and import.
public class SaveLoadTests
{
    static void StartDefaultGame()
    {
        GameStart.Run(10);
        Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.CreateDefault);
        PlayerLoopRunner.RunFrames(60);
        Assert.Equal(GameState.InGame, GameManager.Instance.gameState);
    }

    static Building TheBase()
    {
        Assert.True(BuildingManager.TryGetBuildingsOfType(BuildingType.Base, out var bases));
        return bases.Single();
    }

    // Loading waits on the clock (the game awaits short delays), so frames run until it is done.
    static void RunFramesUntil(Func<bool> done)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!done() && clock.Elapsed.TotalSeconds < 20)
        {
            PlayerLoopRunner.RunFrame();
            Thread.Sleep(5);
        }
        Assert.True(done(), string.Join("\n", GameStart.errors) + " state " + GameManager.loadState + " " + GameManager.Instance.gameState);
        PlayerLoopRunner.RunFrames(10);
    }

    static ListButton ListedFile(string name)
    {
        return Menu.Instance.fileMenu.listItems.OfType<ListButton>().FirstOrDefault(b => b.buttonText.text == name);
    }

    [Fact]
    public void TheGameMenuSavesTheGameTheLoadListShowsItAndLoadingItRestoresTheState()
    {
        StartDefaultGame();
        Building townBase = TheBase();
        townBase.inventory.AddItem(ItemType.Stone, 7);
        int stone = townBase.inventory.Count(ItemType.Stone);
        GridPos basePos = townBase.block.Position;

        // Game menu > Save As, type a name, Save.
        BasicMenu basicMenu = Menu.Instance.basicMenu;
        FileMenu fileMenu = Menu.Instance.fileMenu;
        basicMenu.ExecuteFunction(MenuFunction.SaveAs);
        fileMenu.fileNameInputField.text = "My Town";
        fileMenu.OnActionButtonPressed();
        PlayerLoopRunner.RunFrames(5);
        Assert.False(fileMenu.IsVisible());
        Assert.Equal("My Town", GameManager.Instance.currentFileName);

        // Change the running game, then load the save back from the load list.
        townBase.inventory.AddItem(ItemType.Stone, 5);
        basicMenu.ExecuteFunction(MenuFunction.Load);
        PlayerLoopRunner.RunFrames(5);
        ListButton listed = ListedFile("My Town");
        Assert.NotNull(listed);
        listed.OnClick();
        fileMenu.OnActionButtonPressed();
        if (Menu.Instance.basicMenu.currentDisplayedMenu == MenuFunction.SavePrompt)
        {
            basicMenu.ExecuteFunction(MenuFunction.CloseWithoutSaving);
        }
        RunFramesUntil(() => GameManager.loadState == LoadState.Loaded && GameManager.Instance.gameState == GameState.InGame);

        Building loadedBase = TheBase();
        Assert.NotSame(townBase, loadedBase);
        Assert.Equal(basePos, loadedBase.block.Position);
        Assert.Equal(stone, loadedBase.inventory.Count(ItemType.Stone));
        Assert.Equal("My Town", GameManager.Instance.currentFileName);
        Assert.Empty(GameStart.errors);
    }
}
