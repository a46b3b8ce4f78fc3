using System.Linq;
using UnityEngine;
using Xunit;
using static GameStart;

// Carts: a rail laid with the cursor, a rail stop on it beside a crate, a cart placed on
// the rail with the cart tool (CursorActionPlaceWorker) and started with its Go button. The row
// z = -6 is flat from x = 2 to 8 on the default map.
public class RailTests
{
    static CustomCursor Cursor => CustomCursor.Instance;

    static void StartGame()
    {
        StartDefaultGame();
        GameManager.Instance.AddToShared(ItemType.Plank, 40);
        DebugCommands.ExecuteCommand("nores on");
        PlayerLoopRunner.RunFrames(1);
    }

    static void LayRail(int x0, int x1, int z)
    {
        Cursor.AssignPrimaryActionFromObject(EntityId.FromStructure(StructureType.RailWooden));
        Drag(x0, z, x1, z);
    }

    static void Build(EntityId id, int x, int z)
    {
        Cursor.AssignPrimaryActionFromObject(id);
        Click(x, z);
    }

    static RailCart PlaceCart(int x, int z)
    {
        Cursor.AssignPrimaryActionFromObject(EntityId.FromItemConveyor(ItemType.RailCartWooden));
        Cursor.derivedPlacementDir = 1;
        Click(x, z);
        RailCart cart = Assert.Single(AgentManager.Instance.railCarts);
        Assert.Equal(BlockManager.GetTerrainPos(x, z), cart.occupiedNode.position);
        return cart;
    }

    static RailCart PlaceCartAndGo(int x, int z)
    {
        RailCart cart = PlaceCart(x, z);
        cart.OnGoButtonPressed();
        return cart;
    }

    static Block At(int x, int z) => BlockManager.Instance.GetBlock(BlockManager.GetTerrainPos(x, z));

    [Fact]
    public void ACartRollsAlongALaidRailAndLoadsAtAStopBesideACrate()
    {
        StartGame();
        LayRail(2, 8, -6);
        Assert.All(Enumerable.Range(2, 7), x => Assert.Equal(StructureType.RailWooden, At(x, -6).pathStructure.type));
        Build(EntityId.FromBuilding(BuildingType.Crate), 7, -7);
        Building crate = At(7, -7).building;
        crate.inventory.AddItem(ItemType.Stone, 5);
        Build(EntityId.FromStructure(StructureType.RailStop), 7, -6);

        RailCart cart = PlaceCartAndGo(3, -6);
        PlayerLoopRunner.RunFrames(60 * 2);

        // The cart has rolled to the stop, waits there and has taken the crate's stone.
        Assert.Equal(BlockManager.GetTerrainPos(7, -6), cart.occupiedNode.position);
        Assert.Equal(MoveState.ReachedTarget, cart.moveState);
        Assert.Equal(5, cart.inventory.Count(ItemType.Stone));
        Assert.Equal(0, crate.inventory.Count(ItemType.Stone));
        Assert.Empty(GameStart.errors);
    }

    // A stop built from the cursor links to the building beside it and loads minecarts, as a
    // rail stop does; with no building beside it a cart rolls on through.
    [Fact]
    public void AStopLinksTheBuildingBesideItAndOneWithoutABuildingLetsCartsPass()
    {
        StartGame();
        LayRail(2, 8, -6);
        Build(EntityId.FromStructure(StructureType.RailStop), 5, -6);
        var lone = (RailStop)At(5, -6).overlayStructure;
        Assert.Null(lone.loadTargetBuilding);
        Assert.True(lone.transfersMinecartCargo.value);
        Assert.Equal(AccessType.Out, lone.accessType.value);

        RailCart cart = PlaceCartAndGo(3, -6);
        PlayerLoopRunner.RunFrames(60);
        Assert.True(cart.occupiedNode.position.x > 5);
        Assert.Null(cart.currentRailStop);

        Build(EntityId.FromBuilding(BuildingType.Crate), 4, -7);
        Build(EntityId.FromStructure(StructureType.RailStop), 4, -6);
        Assert.Same(At(4, -7).building, ((RailStop)At(4, -6).overlayStructure).loadTargetBuilding);
        Assert.Empty(GameStart.errors);
    }

    // A selected cart's panel has a Configuration tab whose rail controls set it going.
    [Fact]
    public void ASelectedCartsForwardButtonSetsItGoing()
    {
        StartGame();
        LayRail(2, 8, -6);
        RailCart cart = PlaceCart(3, -6);
        Cursor.SetSelection(cart);
        PlayerLoopRunner.RunFrames(1);
        ActionButtonPanel panel = Menu.Instance.actionButtonPanel;
        Assert.Same(cart, panel.target);

        Assert.True(panel.menuTabItem.TryGetTab(ActionTabType.Configuration, out MenuTabButton tab) && tab.gameObject.activeSelf);
        tab.OnClick();
        InteractiveMenuElement forward = panel.layoutGroup.GetComponentInChildren<RailControlsButton>().forwardButton;
        forward.OnCursorPress();
        forward.OnCursorRelease();
        PlayerLoopRunner.RunFrames(60);

        Assert.True(cart.occupiedNode.position.x > 3);
        Assert.Empty(GameStart.errors);
    }

    // A cart placed on a cart is coupled behind it. Deleting the selected middle car of three takes
    // the car behind it too, as both are refunded; the head stays.
    [Fact]
    public void DeletingTheMiddleCarOfATrainTakesTheCarsBehindIt()
    {
        StartGame();
        LayRail(2, 8, -6);
        RailCart head = PlaceCart(7, -6);
        Build(EntityId.FromItemConveyor(ItemType.RailCartWooden), 7, -6);
        ItemConveyor middle = head.childMover;
        Assert.NotNull(middle);
        Build(EntityId.FromItemConveyor(ItemType.RailCartWooden), 7, -6);
        Assert.NotNull(middle.childMover);
        Assert.Equal(3, AgentManager.Instance.railCarts.Count);
        int planks = GameManager.Instance.sharedInventory.Count(ItemType.Plank);

        Cursor.SetSelection(middle);
        Cursor.OnDeletePressed();
        PlayerLoopRunner.RunFrames(1);
        Assert.Same(head, Assert.Single(AgentManager.Instance.railCarts));
        Assert.Null(head.childMover);
        Assert.Equal(planks + 2 * Crafting.GetCachedItemConveyorCost(ItemType.RailCartWooden).Count(ItemType.Plank), GameManager.Instance.sharedInventory.Count(ItemType.Plank));
        Assert.Empty(GameStart.errors);
    }
}
