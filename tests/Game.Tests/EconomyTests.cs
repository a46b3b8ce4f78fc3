using System.Collections.Generic;
using UnityEngine.UI;
using System.Linq;
using UnityEngine;
using Xunit;
using static GameStart;

// The economy, production charts, data overlays, worker overview and tasks, opened through
// the action panel's handler as its buttons call it.
public class EconomyTests
{

    static List<string> Rows(LayoutGroup grid)
    {
        var rows = new List<string>();
        for (int i = 0; i < grid.transform.childCount; i++)
        {
            GameObject child = grid.transform.GetChild(i).gameObject;
            KeyValueItem row = child.GetComponent<KeyValueItem>();
            if (child.activeSelf && row != null)
            {
                rows.Add(row.valueLabel.text);
            }
        }
        return rows;
    }

    [Fact]
    public void ThePanelsShowTheEconomyTheOverlaysAndTheWorkersTasks()
    {
        Base townCenter = StartDefaultGame();
        Menu menu = Menu.Instance;
        GameManager gm = GameManager.Instance;

        // Five seconds of game time close a snapshot; spending gold shows in the next one.
        PlayerLoopRunner.RunFrames(60 * 6);
        var cost = new ItemList();
        cost.AddItem(ItemType.Gold, 20);
        gm.SubtractFromShared(cost);
        PlayerLoopRunner.RunFrames(60 * 6);
        var gold = new List<int>();
        EconomyTracker.GetItemHistory(gold, ItemType.Gold, 1, 2);
        Assert.Equal(new List<int> { 30, 50 }, gold);

        menu.buildActionPanel.PerformAction(PlayerActionMode.Production);
        Assert.True(menu.productionChartPanel.IsVisible());
        Assert.Contains("30 (-20)", Rows(menu.productionChartPanel.layoutGroup));

        // The goods houses buy, cheapest first.
        menu.buildActionPanel.PerformAction(PlayerActionMode.Economy);
        Assert.True(menu.economyPanel.IsVisible());
        var goods = menu.economyPanel.listItems.Select(item => ((EconomyListItem)item).mainItemLabel.text).ToList();
        Assert.Equal(new[] { TextDisplay.GetLabel(ItemType.Water), TextDisplay.GetLabel(ItemType.Grain) }.OrderBy(l => l), goods.Take(2).OrderBy(l => l));
        Assert.Equal(TextDisplay.GetLabel(ItemType.Flour), goods[2]);
        Assert.Contains(TextDisplay.GetLabel(ItemType.Bread), goods);
        // The category header orders the rows by the satisfaction category each row shows.
        menu.economyPanel.OnSortCategoryPressed();
        var categories = menu.economyPanel.listItems.Select(item => menu.economyPanel.itemSaleData.First(d => TextDisplay.GetLabel(d.itemType) == ((EconomyListItem)item).mainItemLabel.text).satisfactionCategory).ToList();
        Assert.Equal(categories.OrderBy(c => c), categories);

        menu.buildActionPanel.PerformAction(PlayerActionMode.WorldData);
        Assert.True(menu.dataOverlayPanel.IsVisible());
        var workersRow = menu.dataOverlayPanel.listItems.Cast<DataOverlayListItem>()
            .First(item => item.attribute == DataOverlayAttribute.Workers);
        workersRow.OnClick();
        Assert.Equal(new[] { DataOverlayAttribute.Workers }, menu.displayedOverlayAttributes);

        // One worker gets a carry order; the overview lists it after the idle ones, and its task
        // list shows both steps.
        ItemAgent worker = AgentManager.Instance.agents.First();
        CustomCursor.Instance.transferItemTypes.Clear();
        CustomCursor.Instance.transferItemTypes.Add(ItemType.Wood);
        worker.AssignBehavior(PreviewType.ItemPickup, new TargetData(townCenter) { isSpecified = true });
        worker.AddDropoffBehavior(new TargetData(townCenter) { isSpecified = true }, null, CustomCursor.Instance.transferItemTypes);
        worker.FinalizeBehaviorAssignment();

        menu.buildActionPanel.PerformAction(PlayerActionMode.Workers);
        Assert.True(menu.workerOverviewPanel.IsVisible());
        var listed = menu.workerOverviewPanel.listItems.Select(item => item.GetComponent<WorkerOverviewItem>().loadedAgent).ToList();
        Assert.Equal(AgentManager.Instance.agents.Count, listed.Count);
        Assert.Same(worker, listed.Last());

        // Showing the worker in the action panel lists its tasks, numbered from one.
        menu.actionButtonPanel.ShowTarget(worker);
        Assert.Equal(ActionTabType.Tasks, menu.actionButtonPanel.menuTabItem.displayedTabType);
        var tasks = menu.actionButtonPanel.layoutGroup.GetComponentsInChildren<WorkerTaskListItem>().ToList();
        Assert.Equal(new[] { "1", "2" }, tasks.Select(task => task.headerText.text));
        Assert.Empty(GameStart.errors);
    }

    [Fact]
    public void TheDataOverlayLabelsBuildingsWithTheirDataAndFlagsOreTiles()
    {
        StartDefaultGame();
        Menu menu = Menu.Instance;
        Building mill = TownTests.Place(BuildingType.LumberMill, 6, 0);
        TownTests.Place(BuildingType.Lodge, -6, 0);
        mill.ModifyAssignedWorkers(2);

        // The workers overlay labels the mill with its worker count while the panel is open.
        menu.buildActionPanel.PerformAction(PlayerActionMode.WorldData);
        DataOverlayListItem Row(DataOverlayAttribute attribute) => menu.dataOverlayPanel.listItems.Cast<DataOverlayListItem>().First(item => item.attribute == attribute);
        Row(DataOverlayAttribute.Workers).OnClick();
        Assert.True(menu.entityHighlightPanels.TryGetValue(mill, out EntityHighlightPanel label) && label.isBeingShown);
        Assert.Contains("2", label.GetComponentsInChildren<ItemLabelButton>().Select(item => item.label.text));

        // The ore overlay flags the ore tiles in the next frame.
        Row(DataOverlayAttribute.Ore).OnClick();
        PlayerLoopRunner.RunFrames(1);
        Assert.NotEmpty(TileHighlightManager.Instance.GetComponentsInChildren<PreviewTile>());

        // Closing the panel (its key) takes the labels and tiles away.
        menu.dataOverlayPanel.Toggle();
        PlayerLoopRunner.RunFrames(1);
        Assert.False(label.isBeingShown);
        Assert.Empty(TileHighlightManager.Instance.GetComponentsInChildren<PreviewTile>());
        Assert.Empty(GameStart.errors);
    }

    [Fact]
    public void TheChartShowsNoChangeForGoodsTheSnapshotsDoNotTrack()
    {
        Base townCenter = StartDefaultGame();
        PlayerLoopRunner.RunFrames(60 * 12);
        Assert.Equal(20, GameManager.Instance.sharedInventory.Count(ItemType.Wood));

        Menu.Instance.buildActionPanel.PerformAction(PlayerActionMode.Production);
        List<string> rows = Rows(Menu.Instance.productionChartPanel.layoutGroup);
        Assert.Contains("50 (0)", rows);
        Assert.Contains("20 (0)", rows);
    }

    [Fact]
    public void WithABuildingSelectedTheOverviewListsOnlyTheWorkersServingIt()
    {
        Base townCenter = StartDefaultGame();
        ItemAgent worker = AgentManager.Instance.agents.First();
        CustomCursor.Instance.transferItemTypes.Clear();
        worker.AssignBehavior(PreviewType.ItemPickup, new TargetData(townCenter) { isSpecified = true });
        worker.FinalizeBehaviorAssignment();
        Menu.Instance.buildActionPanel.PerformAction(PlayerActionMode.Workers);
        Assert.Equal(AgentManager.Instance.agents.Count, Menu.Instance.workerOverviewPanel.listItems.Count);

        CustomCursor.Instance.SetSelection(townCenter);
        Menu.Instance.workerOverviewPanel.TestForDisplayStateChange();

        var listed = Menu.Instance.workerOverviewPanel.listItems.Select(item => item.GetComponent<WorkerOverviewItem>().loadedAgent);
        Assert.Equal(new[] { worker }, listed);
    }

    // The selection panel of a building, then of a worker: each draws its rows, the worker's with
    // the grid items of its settings, and nothing throws.
    [Fact]
    public void SelectingAWorkerAfterABuildingShowsItsPanel()
    {
        Base townCenter = StartDefaultGame();
        CustomCursor.Instance.SetSelection(townCenter);
        PlayerLoopRunner.RunFrames(2);

        CustomCursor.Instance.SetSelection(AgentManager.Instance.agents.First());
        PlayerLoopRunner.RunFrames(2);

        Assert.NotEmpty(Menu.Instance.actionButtonPanel.layoutGroup.GetComponentsInChildren<TriggerTypeGridItem>());
        Assert.Empty(GameStart.errors);
    }

    // The goals, economy and world data buttons close their panels on a second press, Escape
    // closes them too, and the next press opens them again.
    [Fact]
    public void TheGoalsEconomyAndWorldDataButtonsCloseTheirPanels()
    {
        StartDefaultGame();
        Menu menu = Menu.Instance;
        var panels = new (PlayerActionMode, MenuPanel)[]
        {
            (PlayerActionMode.VictoryConditions, menu.victoryConditionsPanel),
            (PlayerActionMode.Economy, menu.economyPanel),
            (PlayerActionMode.WorldData, menu.dataOverlayPanel),
        };
        foreach ((PlayerActionMode mode, MenuPanel panel) in panels)
        {
            menu.buildActionPanel.PerformAction(mode);
            Assert.True(panel.IsVisible());
            menu.buildActionPanel.PerformAction(mode);
            Assert.False(panel.IsVisible());
            menu.buildActionPanel.PerformAction(mode);
            Assert.True(panel.IsVisible());
            Assert.True(CustomCursor.Instance.Escape());
            Assert.False(panel.IsVisible());
        }
        Assert.Empty(GameStart.errors);
    }
}
