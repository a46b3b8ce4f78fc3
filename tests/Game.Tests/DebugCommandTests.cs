/*
 * Each test starts a fresh game through the main menu, types lines into the debug console, and
 * checks what changed in the game's shared state. Submit is the path every command takes: it shows
 * and focuses the console input, sets the text, submits it and runs one frame. Tests then read
 * singletons such as GameManager.Instance, CustomCursor.Instance and Research to see the effect.
 * Each test ends by asserting that GameStart.errors stayed empty, so a command that logs an error
 * fails the test even when its visible effect looks right.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// Debug commands typed into the menu's debug console, and the admin resource tool.
public class DebugCommandTests
{
    static GameManager StartGame()
    {
        // The tests read GameManager.Instance and the other singletons only after the default game
        // has been created and 60 frames have run.
        GameStart.Run(10);
        Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.CreateDefault);
        PlayerLoopRunner.RunFrames(60);
        return GameManager.Instance;
    }

    // What the admin console key opens, then the line typed and submitted.
    static void Submit(string line)
    {
        TMPro.TMP_InputField input = Menu.Instance.debugInput;
        input.gameObject.SetActive(true);
        Menu.SetFocusOnInputField(input, false);
        input.text = line;
        // OnSubmit is given no event data. The one frame that follows lets the command's effects
        // settle before the caller asserts. The gold test shows that afterwards the input is
        // hidden and its text is empty.
        input.OnSubmit(null);
        PlayerLoopRunner.RunFrames(1);
    }

    static int Gold()
    {
        // Counts only the gold in the shared inventory.
        return GameManager.Instance.sharedInventory.Count(ItemType.Gold);
    }

    // Launched with ADMIN, the game shows the admin panel, which lists the selected worker's tasks
    // as they describe themselves.
    [Fact]
    public void TheAdminLaunchArgumentShowsThePanelWithTheSelectedWorkersTasks()
    {
        // The preference is static and outlives the test, so the finally block turns it off again
        // whether or not the asserts pass.
        Preferences.shouldShowAdminPanel = true;
        try
        {
            StartGame();
            DebugPanel panel = Menu.Instance.debugPanel;
            Assert.True(panel.IsVisible());

            ItemAgent worker = AgentManager.Instance.agents.First();
            BuildingManager.TryGetAnyBase(out Base townCenter);
            CustomCursor.Instance.transferItemTypes.Clear();
            // With Wood as the only transfer type, the pickup task describes itself with Wood, and
            // that is the text the row assertion below looks for.
            CustomCursor.Instance.transferItemTypes.Add(ItemType.Wood);
            worker.AssignBehavior(PreviewType.ItemPickup, new TargetData(townCenter) { isSpecified = true });
            worker.FinalizeBehaviorAssignment();
            CustomCursor.Instance.SetSelection(worker);
            PlayerLoopRunner.RunFrames(1);
            // Collects the text of every Text component under the panel's layout group, one per
            // row.
            var rows = panel.layoutGroup.GetComponentsInChildren<UnityEngine.UI.Text>().Select(text => text.text);
            Assert.Contains(ItemType.Wood.ToString(), rows);
            Assert.Empty(GameStart.errors);
        }
        finally
        {
            Preferences.shouldShowAdminPanel = false;
        }
    }

    // A console answer and a refused tool stay on screen for their time (three seconds), though
    // the cursor's own refreshes and its return to select ask for no message meanwhile.
    [Fact]
    public void TimedMessagesStayForTheirTime()
    {
        StartGame();
        PlayerMessagePanel panel = Menu.Instance.playerMessagePanel;
        Submit("admin");
        Submit("admin off");
        // After 60 frames the answer to "admin off" is still showing. After 60 * 3 more frames it
        // is gone.
        PlayerLoopRunner.RunFrames(60);
        Assert.True(panel.IsVisible());
        Assert.Equal("Admin Mode Off", panel.messageLabel.text);
        PlayerLoopRunner.RunFrames(60 * 3);
        Assert.False(panel.IsVisible());

        // Takes the first building type that is locked by requirements. First throws if the
        // starting rules leave none locked.
        EntityId locked = System.Enum.GetValues<BuildingType>().Select(EntityId.FromBuilding)
            .First(id => UnlockManager.GetAvailability(id) == BuildObjectAvailability.LockedByRequirements);
        // The cursor refuses the locked building. The refusal message must then stay up through
        // the cursor's later refreshes, which is what the next asserts check.
        CustomCursor.Instance.TrySetCursor(locked);
        PlayerLoopRunner.RunFrames(60);
        Assert.Equal(TextDisplay.Text("MessageNotUnlockedYet"), panel.messageLabel.text);
        Assert.True(panel.IsVisible());
        Assert.Empty(GameStart.errors);
    }

    [Fact]
    public void ConsoleGivesGoldAndTurnsOnAdminModeInWhichTheAdminToolPlacesATreeForFree()
    {
        GameManager gm = StartGame();
        int gold = Gold();

        // "a Gold 50" adds 50 gold to the shared inventory.
        Submit("a Gold 50");
        Assert.Equal(gold + 50, Gold());
        Assert.False(Menu.Instance.debugInput.gameObject.activeSelf);
        Assert.Equal(string.Empty, Menu.Instance.debugInput.text);

        Submit("admin");
        Assert.True(gm.creativeMode);
        CustomCursor cursor = CustomCursor.Instance;
        cursor.TrySetCursor(EntityId.FromNaturalResource(NaturalResource.Tree));
        CursorAction tool = cursor.primaryAction;
        Assert.IsType<CursorActionPlaceAdminResources>(tool);
        GridPos tile = FreeTile(tool);
        tool.actionPos = tile;
        tool.hasActionPos = true;
        // The tool is driven by hand: the target tile is set, the state is loaded, then the cost
        // is computed. In admin mode a tree costs no wood.
        tool.LoadCurrentState();
        tool.CalcTotalBuildCost();
        Assert.Equal(0, tool.totalBuildCost.Count(ItemType.Wood));
        cursor.PerformCursorAction(tool);
        PlayerLoopRunner.RunFrames(2);

        // The tile's block now has a wood item source, so the tree was placed.
        Assert.Equal(ItemType.Wood, BlockManager.Instance.GetBlock(tile).itemSource.item);
        Assert.Empty(GameStart.errors);
    }

    /// <summary>
    /// Searches squares of growing radius r around the origin and returns the first tile the tool
    /// accepts. Each tile's y is the lowest block at that x and z. At r = 0 only (0, 0) is tried.
    /// At r = 1 nine tiles are tried, the inner one again. The search throws after r = 19 finds
    /// nothing.
    /// </summary>
    static GridPos FreeTile(CursorAction tool)
    {
        for (int r = 0; r < 20; r++)
        {
            for (int x = -r; x <= r; x++)
            {
                for (int z = -r; z <= r; z++)
                {
                    GridPos p = new GridPos(x, TerrainManager.MinBlockYForGlobalCoord(x, z), z);
                    if (tool.TileActionResult(p) == InvalidReason.None)
                    {
                        return p;
                    }
                }
            }
        }
        throw new System.Exception("no free tile");
    }

    [Fact]
    public void RemovingGoldTakesItAwayAndLinesThatDoNotParseChangeNothing()
    {
        StartGame();
        Submit("a Gold 50");
        int gold = Gold();

        Submit("r Gold 20");
        Assert.Equal(gold - 20, Gold());

        // None of these changes gold: a count that is not a number, a double space, an unknown
        // item, an empty line, and a null sent straight to ExecuteCommand.
        Submit("a Gold many");
        Submit("a Gold  5");
        Submit("a NoSuchItem 5");
        Submit("");
        DebugCommands.ExecuteCommand(null);
        Assert.Equal(gold - 20, Gold());
        Assert.Empty(GameStart.errors);
    }

    [Fact]
    public void SwitchesTurnOffAgainAndResearchIsCompletedByItsShortName()
    {
        GameManager gm = StartGame();
        Submit("admin");
        Submit("admin off");
        Assert.False(gm.creativeMode);
        Submit("nores on");
        Assert.True(gm.ignoreResearchRequirements);
        Submit("nores off");
        Assert.False(gm.ignoreResearchRequirements);

        // Farming research is counted done through the knowledge item that its research recipe
        // gives. The command names it only as "Farming".
        ItemType farming = Research.KnowledgeItemFromResearchRecipe(RecipeType.ResearchFarming);
        Assert.False(Research.IsCompleted(farming));
        Submit("complete Farming");
        Assert.True(Research.IsCompleted(farming));

        // "techLvl 2" sets the tech levels gained to 2 rather than adding 2.
        Submit("techLvl 2");
        Assert.Equal(2, gm.numTechLevelsGained);
        Assert.Empty(GameStart.errors);
    }

    [Fact]
    public void VictoryCommandDeclaresVictoryFiveSecondsLater()
    {
        GameManager gm = StartGame();
        Submit("victory");
        // Taking 60 frames as a second, as the message test's 60 * 3 does, 240 frames is still
        // short of the five-second delay and 320 frames is past it.
        PlayerLoopRunner.RunFrames(240);
        Assert.Equal(GameState.InGame, gm.gameState);
        PlayerLoopRunner.RunFrames(80);
        Assert.Equal(GameState.Victory, gm.gameState);
        Assert.Empty(GameStart.errors);
    }

    [Fact]
    public void UpgradeCommandRaisesTheSelectedBaseAndMiningCompletesDeepMining()
    {
        StartGame();
        // Single throws unless the new game has exactly one base.
        Base townBase = (Base)BuildingManager.Instance.buildings.GetList(BuildingType.Base).Single();
        CustomCursor.Instance.selectedWorldEntities.SetTarget(townBase);
        int level = townBase.primaryUpgradeCount;

        // "u" raises the selected base by one upgrade level. "mining" then completes deep mining
        // research.
        Submit("u");
        Submit("mining");

        Assert.Equal(level + 1, townBase.primaryUpgradeCount);
        Assert.True(Research.IsCompleted(ItemType.KnowledgeDeepMining));
        Assert.Empty(GameStart.errors);
    }
}
