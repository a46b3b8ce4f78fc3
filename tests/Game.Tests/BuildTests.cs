using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static GameStart;

// Place buildings and structures, paths, rails, conveyors and pipes; remove, move, copy and
// paste, quick build and hotbar. The input stand-in has no device, so the cursor is put where a
// controller would put it: block cursor mode (UserInput.worldCursorMode = BlockCursorSelect) with
// CustomCursor.controllerCursorGridPos on the terrain cell of a column. Each frame CustomCursor
// then finds the hovered target itself (WorldEntityAtControllerPos: the entity in that cell, else
// the terrain chunk under it), and the press handlers' calls (OnPrimaryActionDown, Hold, Release)
// confirm the primary action there.
public class BuildTests
{
    static CustomCursor Cursor => CustomCursor.Instance;

    static void StartGame()
    {
        StartDefaultGame();
        // The tests count wood from none, so the base's starting wood is taken away.
        foreach (Base b in BuildingManager.Instance.cachedBases)
        {
            b.inventory.RemoveItem(ItemType.Wood, b.inventory.Count(ItemType.Wood));
        }
        GameManager.Instance.isSharedInventoryStale = true;
        PlayerLoopRunner.RunFrames(1);
    }

    internal static void PickFromBuildMenu(BuildCategoryType category, EntityId id)
    {
        Menu.Instance.buildActionPanel.OnBuildPressed();
        Menu.Instance.buildMenu.SelectCategory(category);
        Menu.Instance.buildMenu.GetComponentsInChildren<BuildButton>().First(b => b.loadedEntityId.Equals(id)).OnClick();
    }

    static Block At(int x, int z) => BlockManager.Instance.GetBlock(BlockManager.GetTerrainPos(x, z));

    static int Stock(ItemType t) => GameManager.Instance.sharedInventory.Count(t);

    static int Lodges => BuildingManager.Instance.buildings.GetList(BuildingType.Lodge)?.Count ?? 0;

    static int NumberIn<T>(IEnumerable<T> options, T wanted) => options.ToList().IndexOf(wanted) + 1;

    static IEnumerable<BuildCategoryType> QuickBuildCategories =>
        Data.Instance.buildCategories.Where(c => Crafting.displayCategories.TryGetValue(c, out var l) && l.Count > 0);

    [Fact]
    public void PlaceRemoveMoveCopyPasteQuickBuildAndHotbar()
    {
        StartGame();
        GameManager.Instance.AddToShared(ItemType.Wood, 20);
        GameManager.Instance.AddToShared(ItemType.Plank, 20);
        DebugCommands.ExecuteCommand("nores on");
        PlayerLoopRunner.RunFrames(1);

        // A lodge from the build menu, placed and paid for.
        PickFromBuildMenu(BuildCategoryType.Building, EntityId.FromBuilding(BuildingType.Lodge));
        Click(-6, 0);
        Assert.Equal(BuildingType.Lodge, At(-6, 0).building.type);
        Assert.Equal(15, Stock(ItemType.Wood));

        // A footpath and a rail dragged along rows.
        PickFromBuildMenu(BuildCategoryType.Path, EntityId.FromStructure(StructureType.FootPath));
        Drag(-4, 5, 0, 5);
        Assert.All(Enumerable.Range(-4, 5), x => Assert.Equal(StructureType.FootPath, At(x, 5).pathStructure.type));
        PickFromBuildMenu(BuildCategoryType.Path, EntityId.FromStructure(StructureType.Rail));
        Drag(-4, 7, 0, 7);
        Assert.All(Enumerable.Range(-4, 5), x => Assert.Equal(StructureType.Rail, At(x, 7).pathStructure.type));

        // A wooden belt from the quick build panel: the number of its category, then its own.
        Menu.Instance.ShowQuickBuildMenu();
        Menu.Instance.quickBuildPanel.ActivateNumber(NumberIn(QuickBuildCategories, BuildCategoryType.BlockLogistic));
        Menu.Instance.quickBuildPanel.ActivateNumber(NumberIn(Crafting.displayCategories[BuildCategoryType.BlockLogistic], EntityId.FromStructure(StructureType.ConveyorBeltWooden)));
        Drag(-4, -4, -2, -4);
        Assert.All(Enumerable.Range(-4, 3), x => Assert.Equal(StructureType.ConveyorBeltWooden, At(x, -4).pathStructure.type));

        // A water pipe stored on hotbar slot 1 (as shift and the number do), taken from it again,
        // and dragged along the row as one planned line.
        Cursor.AssignPrimaryActionFromObject(EntityId.FromStructure(StructureType.WaterPipe));
        Menu.Instance.hotbarPanel.SetHotbarNum(1, Cursor.primaryAction.Value());
        Cursor.RevertToSelect();
        Menu.Instance.hotbarPanel.ActivateHotbarNum(1);
        Drag(-4, -6, -3, -6);
        Assert.Equal(StructureType.WaterPipe, At(-4, -6).pathStructure.type);
        Assert.Equal(StructureType.WaterPipe, At(-3, -6).pathStructure.type);
        Assert.Equal(20 - 5 - 3 - 2, Stock(ItemType.Plank));

        // Remove (the action bar's button) takes a rail piece back and refunds it.
        Menu.Instance.buildActionPanel.PerformAction(PlayerActionMode.Remove);
        Click(-2, 7);
        Assert.Null(At(-2, 7)?.pathStructure);
        Assert.Equal(11, Stock(ItemType.Plank));

        // Move picks the lodge up and puts it down elsewhere, free of charge.
        Menu.Instance.buildActionPanel.PerformAction(PlayerActionMode.Move);
        Click(-6, 0);
        Click(5, -6);
        Assert.Null(At(-6, 0)?.building);
        Assert.Equal(BuildingType.Lodge, At(5, -6).building.type);
        Assert.Equal(15, Stock(ItemType.Wood));

        // Select the lodge, copy it and paste a second one, which is paid for.
        Menu.Instance.buildActionPanel.PerformAction(PlayerActionMode.Select);
        Click(5, -6);
        Cursor.PerformCopySelection();
        Click(5, 3);
        Assert.Equal(BuildingType.Lodge, At(5, 3).building.type);
        Assert.Equal(2, Lodges);
        Assert.Equal(10, Stock(ItemType.Wood));
        Assert.Empty(GameStart.errors);
    }

    // The action bar's Tools button opens the build menu's Tools list; the raise tool picked there
    // lifts the ground under the cursor and is paid for.
    [Fact]
    public void TheToolsButtonListsTheCursorToolsAndAPickedToolWorks()
    {
        StartGame();
        GameManager.Instance.AddToShared(ItemType.Stone, 5);
        PlayerLoopRunner.RunFrames(1);
        int height = BlockManager.GetTerrainPos(-8, 4).y;

        Menu.Instance.buildActionPanel.PerformAction(PlayerActionMode.Tools);
        var listed = Menu.Instance.buildMenu.GetComponentsInChildren<BuildButton>().Select(b => b.loadedEntityId).ToList();
        Assert.Contains(EntityId.FromCursorTool(CursorTool.Move), listed);
        Assert.Contains(EntityId.FromCursorTool(CursorTool.RemoveResource), listed);
        Menu.Instance.buildMenu.GetComponentsInChildren<BuildButton>().First(b => b.loadedEntityId.Equals(EntityId.FromCursorTool(CursorTool.BlockUp))).OnClick();
        Click(-8, 4);

        Assert.Equal(height + 1, BlockManager.GetTerrainPos(-8, 4).y);
        Assert.True(Stock(ItemType.Stone) < 5);
        Assert.Empty(GameStart.errors);
    }

    // A water connector built from the cursor on top of a crate links to the crate under it.
    [Fact]
    public void AConnectorBuiltOnABuildingLinksToIt()
    {
        StartGame();
        GameManager.Instance.AddToShared(ItemType.Wood, 5);
        GameManager.Instance.AddToShared(ItemType.Plank, 5);
        PlayerLoopRunner.RunFrames(1);
        PickFromBuildMenu(BuildCategoryType.Building, EntityId.FromBuilding(BuildingType.Crate));
        Click(-6, -6);

        PickFromBuildMenu(BuildCategoryType.BlockLogistic, EntityId.FromStructure(StructureType.WaterConnector));
        Click(-6, -6, 1);
        var connector = (PipeTransmitterStructure)Assert.Single(BuildingManager.Instance.structures.GetList(StructureType.WaterConnector));
        Assert.Same(At(-6, -6).building, connector.linkedBuilding);
        Assert.Empty(GameStart.errors);
    }

    [Fact]
    public void APipeDraggedWithTheCursorRunsFromEachPieceIntoTheNext()
    {
        StartGame();
        GameManager.Instance.AddToShared(ItemType.Plank, 5);
        PlayerLoopRunner.RunFrames(1);
        Cursor.AssignPrimaryActionFromObject(EntityId.FromStructure(StructureType.WaterPipe));
        Drag(-4, -6, 0, -6);

        // Each piece has an outlet east into the next and an inlet from the west out of the one
        // before; the ends join only their one neighbour.
        var pipe = Enumerable.Range(-4, 5).Select(x => (PipePath)At(x, -6).pathStructure).ToList();
        Assert.Equal(new[] { 1, 2, 2, 2, 1 }, pipe.Select(p => p.numConnectedNeighbors));
        Assert.All(pipe.Take(4), p => Assert.True(p.HasPathOutletFacing(MoveDir.E)));
        Assert.All(pipe.Skip(1), p => Assert.True(p.HasPathInletFacing(MoveDir.W)));
        Assert.Equal(0, Stock(ItemType.Plank));
        Assert.Empty(GameStart.errors);
    }

    [Fact]
    public void PlacementIsRefusedOnOccupiedGroundOrWithoutTheCostAndNothingIsPaid()
    {
        StartGame();
        PickFromBuildMenu(BuildCategoryType.Building, EntityId.FromBuilding(BuildingType.Lodge));

        Hover(-6, 0);
        Assert.Equal(InvalidReason.CanNotAfford, Cursor.primaryAction.invalidReason);
        Click(-6, 0);
        Assert.Equal(0, Lodges);

        GameManager.Instance.AddToShared(ItemType.Wood, 5);
        PlayerLoopRunner.RunFrames(1);
        Click(0, 0);
        Assert.Equal(0, Lodges);
        Assert.Equal(5, Stock(ItemType.Wood));

        Click(-6, 0);
        Assert.Equal(1, Lodges);
        Assert.Equal(0, Stock(ItemType.Wood));
    }

    [Fact]
    public void QuickBuildPutsOnlyUnlockedEntitiesOnTheCursor()
    {
        StartGame();
        // A road, not a rail: a rail once owned stays unlocked for the rest of the session.
        Assert.Equal(BuildObjectAvailability.LockedByRequirements, UnlockManager.GetAvailability(EntityId.FromStructure(StructureType.Road)));

        Menu.Instance.ShowQuickBuildMenu();
        Menu.Instance.quickBuildPanel.ActivateNumber(NumberIn(QuickBuildCategories, BuildCategoryType.Path));
        Menu.Instance.quickBuildPanel.ActivateNumber(NumberIn(Crafting.displayCategories[BuildCategoryType.Path], EntityId.FromStructure(StructureType.Road)));

        Assert.Equal(EntityId.FromCursorTool(CursorTool.Select), Cursor.primaryAction.Value());
    }

    [Fact]
    public void RemoveRefundsABuildingButNeverTakesTheOnlyBase()
    {
        StartGame();
        GameManager.Instance.AddToShared(ItemType.Wood, 5);
        PlayerLoopRunner.RunFrames(1);
        PickFromBuildMenu(BuildCategoryType.Building, EntityId.FromBuilding(BuildingType.Lodge));
        Click(-6, 0);
        Assert.Equal(0, Stock(ItemType.Wood));

        // The cell just built on is ignored until the cursor has left it.
        Hover(-10, 0);
        Menu.Instance.buildActionPanel.PerformAction(PlayerActionMode.Remove);
        Click(-6, 0);
        Click(0, 0);

        Assert.Equal(0, Lodges);
        Assert.Equal(5, Stock(ItemType.Wood));
        Assert.Equal(BuildingType.Base, At(0, 0).building.type);
    }

    [Fact]
    public void AStockedBaseCannotBeMovedAndNoBaseCanBePasted()
    {
        StartGame();
        GameManager.Instance.AddToShared(ItemType.Wood, 30);
        PlayerLoopRunner.RunFrames(1);

        Menu.Instance.buildActionPanel.PerformAction(PlayerActionMode.Move);
        Hover(0, 0);
        Assert.Equal(InvalidReason.StorageBuildingNotEmpty, Cursor.primaryAction.invalidReason);
        Click(0, 0);
        Assert.False(Cursor.moveTool.isMovingEntities);

        Menu.Instance.buildActionPanel.PerformAction(PlayerActionMode.Select);
        Click(0, 0);
        Cursor.PerformCopySelection();
        Hover(-6, 0);
        Assert.Equal(InvalidReason.TargetNotCompatibleWithAction, Cursor.primaryAction.invalidReason);
        Click(-6, 0);
        Assert.Single(BuildingManager.Instance.buildings.GetList(BuildingType.Base));
    }

    // Typing in the build menu's search field lists what matches, from every category.
    [Fact]
    public void TheBuildMenusSearchFieldFiltersItsList()
    {
        StartGame();
        Menu.Instance.buildActionPanel.OnBuildPressed();
        SearchFilterInput search = Menu.Instance.buildMenu.searchFilterInput;

        search.searchInputField.text = TextDisplay.GetLabel(EntityId.FromBuilding(BuildingType.Lodge));
        PlayerLoopRunner.RunFrames(1);

        var listed = Menu.Instance.buildMenu.GetComponentsInChildren<BuildButton>().Select(b => b.loadedEntityId).ToList();
        Assert.Contains(EntityId.FromBuilding(BuildingType.Lodge), listed);
        Assert.All(listed, id => Assert.True(search.Matches(TextDisplay.GetLabel(id), out _)));
        Assert.Empty(GameStart.errors);
    }
}
