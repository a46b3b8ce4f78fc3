/*
 * Drives saving and loading through the game's own menus, as a player would: the game menu's
 * functions, the file menu's name field and list, the export menu, and resuming the last game.
 * Each test changes the running game, saves, changes it again, then loads and checks that the
 * base's stone count and the workers' places match the saved state. Loading runs over several
 * frames, so RunFramesUntil pumps frames until the load state and game state settle. A load
 * replaces the world's objects, so TheBase and the agent list are looked up again afterwards
 * rather than reused.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;
using static GameStart;

// Save, autosave, load and list games; export and import.
public class SaveLoadTests
{
    /// <summary>
    /// Shares its name with GameStart.StartDefaultGame, and calls in this class reach this one,
    /// which adds the check that the game has reached InGame.
    /// </summary>
    static void StartDefaultGame()
    {
        GameStart.StartDefaultGame();
        Assert.Equal(GameState.InGame, GameManager.Instance.gameState);
    }

    static Building TheBase()
    {
        // Fails unless a base exists, and Single throws unless there is exactly one.
        Assert.True(BuildingManager.TryGetBuildingsOfType(BuildingType.Base, out var bases));
        return bases.Single();
    }

    // Loading waits on the clock (the game awaits short delays), so frames run until it is done.
    internal static void RunFramesUntil(Func<bool> done)
    {
        // Wall-clock time, not frames, bounds the wait, because the awaited delays only pass as
        // real time passes.
        Stopwatch clock = Stopwatch.StartNew();
        // The condition is checked before each frame; after 20 seconds the loop gives up and the
        // assert below fails with every error collected so far.
        while (!done() && clock.Elapsed.TotalSeconds < 20)
        {
            PlayerLoopRunner.RunFrame();
            Thread.Sleep(5);
        }
        Assert.True(done(), string.Join("\n", GameStart.errors));
        // Ten more frames run once the condition holds, before the caller goes on.
        PlayerLoopRunner.RunFrames(10);
    }

    static ListButton ListedFile(string name)
    {
        // Matches on the button's shown text; returns null when no listed file has that name,
        // which callers assert against.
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
        // The base's starting workers, each where it stands.
        string[] workers = WorkerPlaces();
        Assert.Equal(4, workers.Length);
        // An empty worker told to drop goods on open ground keeps the move queued until it carries
        // something; the save keeps its destination.
        ItemAgent worker = AgentManager.Instance.agents.First(a => a.type == ItemType.Worker);
        GridPos besideWorker = worker.occupiedNode.position;
        // A cell three steps along z from the worker; GetDataNearby finds navigation data near it
        // to drop at.
        besideWorker.z += 3;
        NavData dropAt = NavManager.Instance.GetDataNearby(besideWorker);
        worker.AddDropoffBehavior(new TargetData(dropAt), null, CustomCursor.Instance.transferItemTypes);
        // Single also asserts that the drop-off is the worker's only queued command.
        Assert.Null(((MoveToPosition)worker.commandBehaviors.Single()).targetNode);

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
        // The save prompt is answered only when it is shown, so the load goes ahead either way.
        if (Menu.Instance.basicMenu.currentDisplayedMenu == MenuFunction.SavePrompt)
        {
            basicMenu.ExecuteFunction(MenuFunction.CloseWithoutSaving);
        }
        RunFramesUntil(() => GameManager.loadState == LoadState.Loaded && GameManager.Instance.gameState == GameState.InGame);

        Building loadedBase = TheBase();
        // The loaded base is a new object; the old reference still holds the pre-load state.
        Assert.NotSame(townBase, loadedBase);
        Assert.Equal(basePos, loadedBase.block.Position);
        Assert.Equal(stone, loadedBase.inventory.Count(ItemType.Stone));
        Assert.Equal(workers, WorkerPlaces());
        // The old worker object still reports the node it stood on when saved, which finds its
        // loaded counterpart.
        ItemAgent loadedWorker = AgentManager.Instance.agents.Single(a => a.occupiedNode.position.Equals(worker.occupiedNode.position));
        Assert.Equal(dropAt.position, ((MoveToPosition)loadedWorker.commandBehaviors.Single()).CurrentTarget().TargetNavNode().position);
        Assert.Equal("My Town", GameManager.Instance.currentFileName);
        Assert.Empty(GameStart.errors);
    }

    static string[] WorkerPlaces()
    {
        // Sorted serialized nodes, so the comparison does not depend on the order of the agent
        // list.
        return AgentManager.Instance.agents.Where(a => a.type == ItemType.Worker)
            .Select(a => a.occupiedNode.SerializedValue()).OrderBy(s => s).ToArray();
    }

    static void SaveAs(string name)
    {
        Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.SaveAs);
        Menu.Instance.fileMenu.fileNameInputField.text = name;
        Menu.Instance.fileMenu.OnActionButtonPressed();
        PlayerLoopRunner.RunFrames(5);
    }

    static void LoadListed(string name)
    {
        Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.Load);
        PlayerLoopRunner.RunFrames(5);
        ListButton listed = ListedFile(name);
        Assert.NotNull(listed);
        listed.OnClick();
        Menu.Instance.fileMenu.OnActionButtonPressed();
        if (Menu.Instance.basicMenu.currentDisplayedMenu == MenuFunction.SavePrompt)
        {
            Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.CloseWithoutSaving);
        }
        RunFramesUntil(() => GameManager.loadState == LoadState.Loaded && GameManager.Instance.gameState == GameState.InGame);
    }

    [Fact]
    public void TheGameAutosavesBesideItsSaveAndTheAutosaveLoadsUnderTheSaveName()
    {
        StartDefaultGame();
        // The save name is set first, so the autosave is written beside it.
        SaveAs("My Town");
        // Saving returns to the game menu, which the player closes.
        Assert.Equal(MenuFunction.GameMenu, Menu.Instance.basicMenu.currentDisplayedMenu);
        Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.ReturnToGame);
        // The preference's default interval is ten minutes; the debug command puts the timer
        // three seconds before it.
        Assert.Equal(600f, TimeManager.autosaveIntervalSeconds);
        TheBase().inventory.AddItem(ItemType.Stone, 3);
        int stone = TheBase().inventory.Count(ItemType.Stone);
        DebugCommands.ExecuteCommand("astest");
        // 240 frames are four seconds at the sixty frames a second the other tests count by, past
        // the three left on the timer, so a fresh autosave leaves timeSinceAutosave under 2.
        PlayerLoopRunner.RunFrames(240);

        Assert.True(TimeManager.timeSinceAutosave < 2f);
        Assert.Equal("My Town", GameManager.Instance.currentFileName);
        // The autosave is listed under the save name with Data.AutosaveName appended; once loaded,
        // the current file name drops the suffix.
        LoadListed("My Town" + Data.AutosaveName);

        Assert.True(GameManager.Instance.isRestoredFromAutosave);
        Assert.Equal("My Town", GameManager.Instance.currentFileName);
        Assert.Equal(stone, TheBase().inventory.Count(ItemType.Stone));
        Assert.Empty(GameStart.errors);
    }

    [Fact]
    public void AnExportedGameImportsAsASave()
    {
        StartDefaultGame();
        TheBase().inventory.AddItem(ItemType.Stone, 4);
        int stone = TheBase().inventory.Count(ItemType.Stone);

        // The save menu's export (its button is shown on Steam only) opens the export menu with a
        // text file here; a title names the file.
        Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.SaveAs);
        Menu.Instance.fileMenu.OnExportPressed();
        ExportMenu export = Menu.Instance.exportMenu;
        Assert.True(export.IsVisible());
        export.titleInput.text = "Shared Town";
        export.OnExportPressed();
        // The exported file's path is the platform's export folder, the typed title and the save
        // file extension.
        string exported = Path.Combine(Platform.TextFileExportFolder(), "Shared Town" + FileManager.ExtensionForType(FileType.SaveFile));
        Assert.True(File.Exists(exported));

        // Imported into the saves folder, it is listed and loads.
        File.Copy(exported, Path.Combine(FileManager.GetPersistentLocalDirectory(FileType.SaveFile), Path.GetFileName(exported)));
        export.OnBackPressed();
        LoadListed("Shared Town");
        Assert.Equal(stone, TheBase().inventory.Count(ItemType.Stone));
        Assert.Empty(GameStart.errors);
    }

    [Fact]
    public void ASaveUnderTheAutosaveNameIsRefusedAndAMissingSaveLoadsNothing()
    {
        StartDefaultGame();
        SaveAs(Data.AutosaveName);
        // The refused save keeps the file menu open and writes no save file.
        Assert.True(Menu.Instance.fileMenu.IsVisible());
        Assert.Empty(Platform.PersistentLocalFiles(FileType.SaveFile));
        Menu.Instance.fileMenu.OnCancelButtonPressed();

        // Resume with a last saved game whose file is gone.
        PlayerPrefs.SetString("LastSavedGame", "Gone");
        Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.ResumeLastGame);
        // A missing save ends with the modal message shown and the load no longer in its
        // map-loading state.
        RunFramesUntil(() => Menu.Instance.modalMessagePanel.IsVisible() && GameManager.loadState != LoadState.LoadingMap);
        Assert.Empty(GameStart.errors);
    }

    [Fact]
    public void QuittingWithoutSavingAndResumingLoadsTheLastSave()
    {
        StartDefaultGame();
        TheBase().inventory.AddItem(ItemType.Stone, 2);
        int stone = TheBase().inventory.Count(ItemType.Stone);
        SaveAs("My Town");
        BasicMenu basicMenu = Menu.Instance.basicMenu;
        basicMenu.ExecuteFunction(MenuFunction.ReturnToGame);
        // Nine stone after the save; quitting without saving must lose them.
        TheBase().inventory.AddItem(ItemType.Stone, 9);
        PlayerLoopRunner.RunFrames(2);

        // Quit from the game menu asks to save the game played since; the player declines.
        basicMenu.ExecuteFunction(MenuFunction.GameMenu);
        basicMenu.ExecuteFunction(MenuFunction.Quit);
        // Quitting with changes since the save shows the save prompt rather than leaving at once.
        Assert.Equal(MenuFunction.SavePrompt, basicMenu.currentDisplayedMenu);
        basicMenu.ExecuteFunction(MenuFunction.CloseWithoutSaving);
        // Declining returns to the welcome menu, from which the last game is resumed.
        RunFramesUntil(() => basicMenu.currentDisplayedMenu == MenuFunction.Welcome && basicMenu.IsVisible());

        basicMenu.ExecuteFunction(MenuFunction.ResumeLastGame);
        RunFramesUntil(() => GameManager.loadState == LoadState.Loaded && GameManager.Instance.gameState == GameState.InGame);
        Assert.Equal("My Town", GameManager.Instance.currentFileName);
        // The resumed game has the stone count as saved, without the nine added afterwards.
        Assert.Equal(stone, TheBase().inventory.Count(ItemType.Stone));
        Assert.Empty(GameStart.errors);
    }
}
