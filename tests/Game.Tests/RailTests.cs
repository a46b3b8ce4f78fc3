using System.Linq;
using UnityEngine;
using Xunit;

// Job 4, carts: a rail laid from the cursor, a cart placed on it with the cart tool
// (CursorActionPlaceWorker), started with its Go button, rolls along the rail.
public class RailTests
{
    static CustomCursor Cursor => CustomCursor.Instance;

    static void StartGame()
    {
        GameStart.Run(10);
        Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.CreateDefault);
        PlayerLoopRunner.RunFrames(60);
        GameManager.Instance.AddToShared(ItemType.Plank, 40);
        DebugCommands.ExecuteCommand("nores on");
        PlayerLoopRunner.RunFrames(1);
    }

    static void Hover(int x, int z)
    {
        Cursor.userInput.worldCursorMode = WorldCursorMode.BlockCursorSelect;
        Cursor.controllerCursorGridPos = BlockManager.GetTerrainPos(x, z);
        PlayerLoopRunner.RunFrames(1);
    }

    static void Press(bool hold)
    {
        Cursor.OnPrimaryActionDown();
        PlayerLoopRunner.RunFrames(1);
        if (hold)
        {
            Cursor.OnPrimaryActionHold();
            PlayerLoopRunner.RunFrames(1);
        }
    }

    static void Release()
    {
        Cursor.OnPrimaryActionRelease();
        PlayerLoopRunner.RunFrames(1);
    }

    static void LayRail(int x0, int x1, int z)
    {
        Cursor.AssignPrimaryActionFromObject(EntityId.FromStructure(StructureType.RailWooden));
        Hover(x0, z);
        Press(false);
        Hover(x1, z);
        Cursor.OnPrimaryActionHold();
        PlayerLoopRunner.RunFrames(1);
        Release();
    }

    static void PickCartTool(int dir)
    {
        Cursor.AssignPrimaryActionFromObject(EntityId.FromItemConveyor(ItemType.RailCartWooden));
        Cursor.derivedPlacementDir = dir;
    }

    [Fact]
    public void ACartPlacedOnALaidRailRollsAlongIt()
    {
        StartGame();
        LayRail(2, 10, -6);
        Assert.All(Enumerable.Range(2, 9), x => Assert.Equal(StructureType.RailWooden,
            BlockManager.Instance.GetBlock(BlockManager.GetTerrainPos(x, -6)).pathStructure.type));

        PickCartTool(1);
        Hover(3, -6);
        Press(false);
        Release();
        RailCart cart = Assert.Single(AgentManager.Instance.railCarts);
        Assert.Equal(BlockManager.GetTerrainPos(3, -6), cart.occupiedNode.position);

        cart.OnGoButtonPressed();
        PlayerLoopRunner.RunFrames(60);
        Assert.True(cart.occupiedNode.position.x > 3);
        Assert.Equal(-6, cart.occupiedNode.position.z);
        Assert.Empty(GameStart.errors);
    }
}
