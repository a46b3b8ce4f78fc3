/*
 * Stores a target id and change mode and looks the id up only when run; if the id no longer
 * resolves to a BehaviorTarget, nothing is notified.
 */
using UnityEngine;

public struct ProcessTaskInventoryChange
{
    readonly int targetId;
    readonly InventoryChangeMode changeMode;

    public ProcessTaskInventoryChange(int targetId, InventoryChangeMode changeMode)
    {
        this.targetId = targetId;
        this.changeMode = changeMode;
    }

    public void Process()
    {
        if (TargetManager.Get(targetId) is BehaviorTarget t)
        {
            t.OnInventoryChanged(changeMode);
        }
    }
}
