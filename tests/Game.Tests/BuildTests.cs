using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class BuildTests
{
    [Fact]
    public void Probe()
    {
        var log = new StringWriter();
        try {
        GameStart.Run(10);
        Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.CreateDefault);
        PlayerLoopRunner.RunFrames(60);
        var gm = GameManager.Instance;
        gm.AddToShared(ItemType.Wood, 20);
        PlayerLoopRunner.RunFrames(2);
        log.WriteLine("inv wood " + gm.sharedInventory.Count(ItemType.Wood));
        var bo = BlockManager.Instance.baseOrigin;
        log.WriteLine("base " + bo);
        BuildingManager.TryGetAnyBase(out Base bb);
        log.WriteLine("base slots " + bb.slotInventory.itemSlotList.itemSlots.Count + " shared " + bb.inventory.usesSharedInventory + " " + bb.inventory.GetType() + " cap " + string.Join(",", bb.slotInventory.itemSlotList.itemSlots.Select(s => s.filledItemType + ":" + s.itemCount + "/" + s.itemCapacity)));
        var c = CustomCursor.Instance;
        Menu.Instance.buildActionPanel.OnBuildPressed();
        Menu.Instance.buildMenu.SelectCategory(BuildCategoryType.BuildingTown);
        var buttons = Menu.Instance.buildMenu.GetComponentsInChildren<BuildButton>();
        log.WriteLine("buttons " + string.Join(",", buttons.Select(b => b.loadedEntityId + "/" + b.gameObject.activeSelf)));
        var lodge = buttons.First(b => b.loadedEntityId.Equals(EntityId.FromBuilding(BuildingType.Lodge)));
        lodge.OnClick();
        log.WriteLine("prim " + c.primaryAction + " tool " + c.cursorTool + " menu " + Menu.Instance.buildMenu.IsVisible());
        c.userInput.worldCursorMode = WorldCursorMode.BlockCursorSelect;
        var target = BlockManager.GetTerrainPos(bo.x + 6, bo.z);
        c.controllerCursorGridPos = target;
        PlayerLoopRunner.RunFrames(2);
        var a = c.primaryAction;
        log.WriteLine("target " + target + " hitobj " + c.cursorHitObject + " highlight " + c.highlightedTarget.isAssigned + " " + c.highlightedTarget.actionPosition + " actionPos " + a.hasActionPos + " " + a.actionPos + " result " + a.selectionResult + " " + a.invalidReason + " cost " + a.totalBuildCost);
        c.OnPrimaryActionDown();
        c.OnPrimaryActionRelease();
        PlayerLoopRunner.RunFrames(2);
        log.WriteLine("buildings " + string.Join(",", BuildingManager.Instance.buildings.dictionary.Select(kv => kv.Key + "=" + kv.Value.Count)));
        log.WriteLine("inv wood " + gm.sharedInventory.Count(ItemType.Wood));
        } catch (System.Exception e) { log.WriteLine(e.ToString()); }
        log.WriteLine("errors: " + string.Join("\n", GameStart.errors));
        File.WriteAllText("/tmp/probe.txt", log.ToString());
    }
}
