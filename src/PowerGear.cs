using System;
using System.Collections.Generic;

/// <summary>
/// Turns rotational power over to the building it faces. The link is kept by that building's
/// power gear set, which sets and clears targetBuilding.
/// </summary>
public class PowerGear : Building
{
    [NonSerialized]
    public Building targetBuilding;

    /// <summary>
    /// The position in front of the gear, where a powered building may stand.
    /// </summary>
    public static void LoadPotentialPowerGearLinkedPositions(HashSet<GridPos> targetList, GridPos origin, int facingDir)
    {
        targetList.Add(origin.Offset(facingDir));
    }

    public override void RemoveFromGame(bool updateMetadata)
    {
        if (targetBuilding != null)
        {
            targetBuilding.linkedPowerGearSources.RemoveChild(this, true);
            targetBuilding = null;
        }
        base.RemoveFromGame(updateMetadata);
    }
}
