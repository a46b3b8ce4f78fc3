using System.Linq;
using UnityEngine;
using Xunit;
using static GameStart;

// World editing (terrain shaping, painting, placing resources), as the world editor mode
// (creative mode, here switched on by the admin command) allows it. Tools are taken through the
// build menu's Resources category, the action bar's handler (BuildActionPanel.PerformAction), the
// pipette key's call (TryPipetteOverride) and the press handlers. The cursor is put as in
// BuildTests: block cursor mode with CustomCursor.controllerCursorGridPos on the terrain cell of a
// column, from which CustomCursor finds the terrain chunk or the entity there itself.
public class WorldEditTests
{
    static CustomCursor Cursor => CustomCursor.Instance;

    static BuildActionPanel ActionBar => Menu.Instance.buildActionPanel;

    static void StartGame(bool worldEditor)
    {
        StartDefaultGame();
        if (worldEditor)
        {
            DebugCommands.ExecuteCommand("admin");
            PlayerLoopRunner.RunFrames(1);
        }
    }

    static void Paint(TerrainType texture, int x, int z)
    {
        ActionBar.PerformAction(EntityId.FromCursorTool(CursorTool.PaintTerrain));
        ActionBar.PerformAction(EntityId.FromTerrain(texture));
        Click(x, z);
    }

    static ItemSource ResourceAt(int x, int z) => BlockManager.Instance.GetBlock(BlockManager.GetTerrainPos(x, z))?.itemSource;

    [Fact]
    public void ShapePaintAndPlaceResourcesInTheWorldEditor()
    {
        StartGame(true);
        Assert.True(GameManager.isEditingWorld);

        // Raise the ground one step.
        Assert.Equal(2, TerrainManager.MinBlockYForGlobalCoord(-5, -2));
        ActionBar.PerformAction(EntityId.FromCursorTool(CursorTool.BlockUp));
        Click(-5, -2);
        Assert.Equal(3, TerrainManager.MinBlockYForGlobalCoord(-5, -2));

        // Smoothing down from the lower ground beside it flattens it again.
        ActionBar.PerformAction(EntityId.FromCursorTool(CursorTool.SmoothDown));
        Click(-5, 0);
        Assert.Equal(2, TerrainManager.MinBlockYForGlobalCoord(-5, -2));

        // Paint sand, and grass where a tree is then placed.
        Paint(TerrainType.Sand, -5, 4);
        Assert.Equal(TerrainType.Sand, TerrainManager.DerivedTerrainTypeForGlobalCoord(-5, 4));
        Paint(TerrainType.Grass, 6, -6);
        ActionBar.OnBuildPressed();
        Menu.Instance.buildMenu.SelectCategory(BuildCategoryType.Resources);
        System.Linq.Enumerable.First(Menu.Instance.buildMenu.GetComponentsInChildren<BuildButton>(), b => b.loadedEntityId.Equals(EntityId.FromNaturalResource(NaturalResource.Tree))).OnClick();
        Click(6, -6);
        Assert.Equal(ItemType.Wood, ResourceAt(6, -6).item);

        // Paint the tree's affinity, taken from it with the pipette, onto another cell.
        ActionBar.PerformAction(EntityId.FromCursorTool(CursorTool.PaintAffinity));
        Hover(6, -6);
        Assert.True(Cursor.primaryAction.TryPipetteOverride());
        Click(-5, 8);
        Assert.Equal(ItemType.Wood, TerrainManager.AffinityForGlobalCoord(-5, 8));

        // Remove the tree again.
        ActionBar.PerformAction(PlayerActionMode.RemoveResource);
        Click(6, -6);
        Assert.Null(ResourceAt(6, -6));
        Assert.Empty(GameStart.errors);
    }

    [Fact]
    public void TheActionBarOffersThePaintTexturesAndTheBrushSizeButtons()
    {
        StartGame(true);
        ActionBar.PerformAction(EntityId.FromCursorTool(CursorTool.PaintTerrain));
        PlayerLoopRunner.RunFrames(1);

        // The alternate buttons are the four textures; pressing one puts it on the cursor.
        Assert.True(ActionBar.altButtonGrid.gameObject.activeSelf);
        Assert.Equal(new[] { TerrainType.Grass, TerrainType.Sand, TerrainType.DarkGrass, TerrainType.Rock }.Select(EntityId.FromTerrain), ActionBar.altActionButtons.Select(b => b.loadedEntity));
        ActionBar.altActionButtons[1].OnClick();
        Assert.True(Cursor.IsActiveOnCursor(EntityId.FromTerrain(TerrainType.Sand)));

        // The raise tool's size buttons grow its brush.
        Assert.False(ActionBar.additionalButtonGrid.gameObject.activeSelf);
        ActionBar.PerformAction(EntityId.FromCursorTool(CursorTool.BlockUp));
        PlayerLoopRunner.RunFrames(1);
        Assert.True(ActionBar.additionalButtonGrid.gameObject.activeSelf);
        int radius = Cursor.cursorToolRadius;
        ActionBar.additionalButtonGrid.GetComponentsInChildren<ActionCategoryButton>()[0].OnClick();
        Assert.Equal(radius + 1, Cursor.cursorToolRadius);
        Assert.Empty(GameStart.errors);
    }

    [Fact]
    public void RaisingGroundIsPaidOutsideTheEditorAndRefusedUnderABuilding()
    {
        StartGame(false);
        GameManager.Instance.AddToShared(ItemType.Stone, 10);
        PlayerLoopRunner.RunFrames(1);
        ActionBar.PerformAction(EntityId.FromCursorTool(CursorTool.BlockUp));

        // All four corners of the cell go up one step, at one stone a step.
        Click(-5, -2);
        Assert.Equal(3, TerrainManager.MinBlockYForGlobalCoord(-5, -2));
        Assert.Equal(6, GameManager.Instance.sharedInventory.Count(ItemType.Stone));

        Click(0, 0);
        Assert.Equal(2, TerrainManager.MinBlockYForGlobalCoord(0, 0));
        Assert.Equal(6, GameManager.Instance.sharedInventory.Count(ItemType.Stone));

        // Smoothing up with a brush of radius one pays for every corner step the brush's square
        // is raised, its diagonal cells as well.
        GameManager.Instance.AddToShared(ItemType.Stone, 94);
        PlayerLoopRunner.RunFrames(1);
        ActionBar.PerformAction(EntityId.FromCursorTool(CursorTool.SmoothUp));
        for (int i = 0; i < 4; i++)
        {
            ActionBar.PerformAction(PlayerActionMode.DecreaseCursorToolSize);
        }
        Assert.Equal(1, Cursor.cursorToolRadius);
        int[] before = SquareCorners(-6, 6);
        Click(-6, 6);
        int raised = SquareCorners(-6, 6).Zip(before, (after, was) => after - was).Sum();
        Assert.Equal(4 * 9, raised);
        Assert.Equal(100 - raised, GameManager.Instance.sharedInventory.Count(ItemType.Stone));
    }

    // The corner heights of the nine cells around a cell.
    static int[] SquareCorners(int x, int z)
    {
        return Enumerable.Range(-1, 3).SelectMany(i => Enumerable.Range(-1, 3).SelectMany(j => Enumerable.Range(0, 4)
            .Select(k => TerrainManager.GridHeightForCorner(new Coord(x + i, z + j), k)))).ToArray();
    }

    [Fact]
    public void AResourceIsPlacedOnlyOnTerrainItGrowsOn()
    {
        StartGame(true);
        Paint(TerrainType.Sand, 6, -6);
        ActionBar.PerformAction(EntityId.FromNaturalResource(NaturalResource.Tree));

        Hover(6, -6);
        Assert.Equal(InvalidReason.InvalidTerrain, Cursor.primaryAction.invalidReason);
        Click(6, -6);
        Assert.Null(ResourceAt(6, -6));
    }

    [Fact]
    public void AWorkerInASmoothedAreaKeepsItsNode()
    {
        StartGame(true);
        ItemAgent besideBase = AgentManager.Instance.agents.First();
        GridPos at = besideBase.occupiedNode.position;
        Cursor.AssignPrimaryActionFromObject(EntityId.FromItemConveyor(ItemType.Worker));
        Click(at.x, at.z + 4);
        ItemAgent worker = AgentManager.Instance.agents.First(a => a.occupiedNode.position.z == at.z + 4);

        // Smoothing up between the two workers raises the free cell a step, corner by corner, and
        // its worker is moved up onto the new surface; the cell beside the base stays as it was.
        ActionBar.PerformAction(EntityId.FromCursorTool(CursorTool.SmoothUp));
        Click(at.x, at.z + 2);
        Assert.Equal(TerrainManager.MinBlockYForGlobalCoord(at.x, at.z + 4), worker.occupiedNode.position.y);
        Assert.True(worker.occupiedNode.position.y > at.y);
        Assert.Equal(at, besideBase.occupiedNode.position);
        Assert.Equal(at.y, TerrainManager.MinBlockYForGlobalCoord(at.x, at.z));

        Assert.Empty(GameStart.errors);
    }

    [Fact]
    public void TerrainPaintingIsOnlyForTheWorldEditor()
    {
        StartGame(false);
        Assert.Equal(BuildObjectAvailability.Disabled, UnlockManager.GetAvailability(EntityId.FromCursorTool(CursorTool.PaintTerrain)));

        // A hotbar slot holding the tool does not hand it out.
        Menu.Instance.hotbarPanel.SetHotbarNum(1, EntityId.FromCursorTool(CursorTool.PaintTerrain));
        Menu.Instance.hotbarPanel.ActivateHotbarNum(1);
        Assert.Equal(EntityId.FromCursorTool(CursorTool.Select), Cursor.primaryAction.Value());
    }
}
