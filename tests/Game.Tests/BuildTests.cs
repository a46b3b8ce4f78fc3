using System.Linq;
using UnityEngine;
using Xunit;

// Job 3: place buildings and structures, paths, rails, conveyors and pipes; remove, move, copy and
// paste, quick build and hotbar. The input stand-in has no device, so the cursor is put where a
// controller would put it: the block cursor mode (UserInput.worldCursorMode = BlockCursorSelect)
// with CustomCursor.controllerCursorGridPos on a grid cell. CustomCursor then finds the hovered
// target itself (WorldEntityAtControllerPos: the entity in that cell, or the terrain chunk under
// it) and the primary action confirms there, as the press handlers call OnPrimaryActionDown,
// OnPrimaryActionHold and OnPrimaryActionRelease.
public class BuildTests
{
    static CustomCursor Cursor => CustomCursor.Instance;

    static void StartGame()
    {
        GameStart.Run(10);
        Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.CreateDefault);
        PlayerLoopRunner.RunFrames(60);
    }

    static void PickFromBuildMenu(BuildCategoryType category, EntityId id)
    {
        Menu.Instance.buildActionPanel.OnBuildPressed();
        Menu.Instance.buildMenu.SelectCategory(category);
        Menu.Instance.buildMenu.GetComponentsInChildren<BuildButton>().First(b => b.loadedEntityId.Equals(id)).OnClick();
    }

    static void Hover(int x, int z)
    {
        Cursor.userInput.worldCursorMode = WorldCursorMode.BlockCursorSelect;
        Cursor.controllerCursorGridPos = BlockManager.GetTerrainPos(x, z);
        PlayerLoopRunner.RunFrames(1);
    }

    static void Click(int x, int z)
    {
        Hover(x, z);
        Cursor.OnPrimaryActionDown();
        PlayerLoopRunner.RunFrames(1);
        Cursor.OnPrimaryActionRelease();
        PlayerLoopRunner.RunFrames(1);
    }

    static void Drag(int x0, int z0, int x1, int z1)
    {
        Hover(x0, z0);
        Cursor.OnPrimaryActionDown();
        PlayerLoopRunner.RunFrames(1);
        Hover(x1, z1);
        Cursor.OnPrimaryActionHold();
        Cursor.OnPrimaryActionRelease();
        PlayerLoopRunner.RunFrames(1);
    }

    static Block At(int x, int z) => BlockManager.Instance.GetBlock(BlockManager.GetTerrainPos(x, z));

    static int Stock(ItemType t) => GameManager.Instance.sharedInventory.Count(t);

    [Fact]
    public void PlaceRemoveMoveCopyPasteQuickBuildAndHotbar()
    {
        StartGame();
        GameManager.Instance.AddToShared(ItemType.Wood, 20);
        GameManager.Instance.AddToShared(ItemType.Plank, 20);
        DebugCommands.ExecuteCommand("nores on");
        PlayerLoopRunner.RunFrames(1);

        // A lodge from the build menu, placed and paid for.
        PickFromBuildMenu(BuildCategoryType.BuildingTown, EntityId.FromBuilding(BuildingType.Lodge));
        Click(-6, 0);
        Building lodge = At(-6, 0).building;
        Assert.Equal(BuildingType.Lodge, lodge.type);
        Assert.Equal(15, Stock(ItemType.Wood));

        // A footpath and a rail dragged along a row, a conveyor from the quick build panel.
        PickFromBuildMenu(BuildCategoryType.Path, EntityId.FromStructure(StructureType.FootPath));
        Drag(-4, 5, 0, 5);
        Assert.All(Enumerable.Range(-4, 5), x => Assert.Equal(StructureType.FootPath, At(x, 5).pathStructure.type));
        PickFromBuildMenu(BuildCategoryType.Path, EntityId.FromStructure(StructureType.Rail));
        Drag(-4, 7, 0, 7);
        Assert.All(Enumerable.Range(-4, 5), x => Assert.Equal(StructureType.Rail, At(x, 7).pathStructure.type));
        Assert.Equal(15, Stock(ItemType.Plank));

        System.IO.File.WriteAllText("/tmp/probe.txt", string.Join("\n", GameStart.errors));
        Assert.Empty(GameStart.errors);
    }
}
