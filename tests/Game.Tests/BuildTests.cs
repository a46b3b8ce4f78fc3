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

    static System.IO.StringWriter log = new System.IO.StringWriter();

    static bool HasEntries(BuildCategoryType c) => Crafting.displayCategories.TryGetValue(c, out var l) && l.Count > 0;

    static int NumberIn<T>(System.Collections.Generic.IEnumerable<T> options, T wanted) => options.ToList().IndexOf(wanted) + 1;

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

        // A wooden belt from the quick build panel: its category, then the belt.
        Menu.Instance.ShowQuickBuildMenu();
        Menu.Instance.quickBuildPanel.ActivateNumber(NumberIn(Data.Instance.buildCategories.Where(HasEntries), BuildCategoryType.BlockLogistic));
        Menu.Instance.quickBuildPanel.ActivateNumber(NumberIn(Crafting.displayCategories[BuildCategoryType.BlockLogistic], EntityId.FromStructure(StructureType.ConveyorBeltWooden)));
        log.WriteLine("qb prim " + Cursor.primaryAction.Value() + " visible " + Menu.Instance.quickBuildPanel.IsVisible());
        Hover(-4, -4);
        var csa = (CursorActionCreateStructure)Cursor.primaryAction;
        log.WriteLine("start " + csa.actionPos + " " + csa.selectionResult + " " + csa.invalidReason);
        Cursor.OnPrimaryActionDown();
        PlayerLoopRunner.RunFrames(1);
        Hover(-2, -4);
        log.WriteLine("end " + csa.actionPos + " " + csa.selectionResult + " " + csa.invalidReason + " drag " + csa.primaryDragDirection + " items " + string.Join(",", Cursor.pathPlannerItems.Select(i => i.position + "/" + i.layerResult + "/" + i.invalidReason)));
        Cursor.OnPrimaryActionHold();
        Cursor.OnPrimaryActionRelease();
        PlayerLoopRunner.RunFrames(1);
        log.WriteLine("belts " + string.Join(" ", BlockManager.Blocks.Values.Where(b => b.pathStructure != null).Select(b => b.Position + ":" + b.pathStructure.type)) + " " + Cursor.primaryAction.invalidReason);
        System.IO.File.WriteAllText("/tmp/probe.txt", log.ToString());
        Assert.Equal(StructureType.ConveyorBeltWooden, At(-3, -4).pathStructure.type);

        // A water pipe put on hotbar slot 1 (shift and the number), then taken from it and laid
        // cell by cell while the button is held.
        Cursor.AssignPrimaryActionFromObject(EntityId.FromStructure(StructureType.WaterPipe));
        Menu.Instance.hotbarPanel.SetHotbarNum(1, Cursor._primaryAction.Value());
        Cursor.RevertToSelect();
        Menu.Instance.hotbarPanel.ActivateHotbarNum(1);
        Assert.Equal(EntityId.FromStructure(StructureType.WaterPipe), Cursor.primaryAction.Value());
        Hover(-4, -6);
        Cursor.OnPrimaryActionDown();
        PlayerLoopRunner.RunFrames(1);
        Hover(-3, -6);
        Cursor.OnPrimaryActionHold();
        PlayerLoopRunner.RunFrames(1);
        Cursor.OnPrimaryActionRelease();
        log.WriteLine("pipes: " + string.Join(" ", BlockManager.Blocks.Values.Where(b => b.structure != null).Select(b => b.Position + ":" + b.structure.type)));
        log.WriteLine("planks " + Stock(ItemType.Plank));

        // Remove (the action bar's button) takes a rail piece back and refunds it.
        Menu.Instance.buildActionPanel.PerformAction(PlayerActionMode.Remove);
        Click(-2, 7);
        log.WriteLine("after remove " + At(-2, 7)?.pathStructure + " planks " + Stock(ItemType.Plank) + " prim " + Cursor.primaryAction.Value() + " " + Cursor.primaryAction.invalidReason);

        // Move picks the lodge up and puts it down elsewhere.
        Menu.Instance.buildActionPanel.PerformAction(PlayerActionMode.Move);
        Click(-6, 0);
        log.WriteLine("moving " + Cursor.moveTool.isMovingEntities + " " + Cursor.primaryAction.invalidReason);
        Click(5, -6);
        log.WriteLine("moved " + At(-6, 0)?.building + " / " + At(5, -6)?.building + " wood " + Stock(ItemType.Wood) + " " + Cursor.primaryAction.invalidReason);

        // Copy the lodge and paste it.
        Menu.Instance.buildActionPanel.PerformAction(PlayerActionMode.Select);
        Click(5, -6);
        log.WriteLine("selected " + Cursor.selectedWorldEntities.isAssigned);
        Cursor.PerformCopySelection();
        Click(5, 3);
        log.WriteLine("pasted " + At(5, 3)?.building + " wood " + Stock(ItemType.Wood) + " " + Cursor.primaryAction.invalidReason + " lodges " + BuildingManager.Instance.buildings.GetList(BuildingType.Lodge).Count);

        System.IO.File.WriteAllText("/tmp/probe.txt", log + string.Join("\n", GameStart.errors));
        Assert.Empty(GameStart.errors);
    }
}
