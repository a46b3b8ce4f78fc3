/*
 * Works out where a conveyor agent's attach data places it, either trailing a parent mover or at a
 * point in the world, and then applies that placement. DerivePlacementDataFromParent links the two
 * ids. It then puts the target behind the parent, using grid offsets or the nav node derived from
 * the parent's rear coupling. DerivePlacementDataFromWorld tries the given position first, then
 * scans heights alternately upward and downward. Each try goes through TryPlaceAtPosition, which
 * fills the node fields in a fixed order (move dirs, then DerivePreviousNode, then
 * DeriveSecondaryNodes, which reads previousNode) and asks BlockValidator for a verdict.
 * LoadPreviewPosition turns the same data into a preview transform, and ApplyPlacementData moves a
 * real conveyor and links it to its parent.
 */
using UnityEngine;


public static class AttachTool
{
    /// <summary>
    /// Builds an AttachData from the parent itself and defers to the three-argument overload.
    /// </summary>
    public static void DerivePlacementDataFromParent(ItemConveyor parent, AttachData target)
    {
        AttachData parentAttachData = new AttachData(parent);
        DerivePlacementDataFromParent(parent, parentAttachData, target);
    }

    public static void DerivePlacementDataFromParent(ItemConveyor parent, AttachData parentAttachData, AttachData target)
    {
       
        // The link is recorded on both sides: the target stores the parent's id and the parent's
        // data stores the target's id.
        target.parentMoverId = parent.GetTargetId();
        parentAttachData.childMoverId = target.targetId;

        // The child inherits the parent's progress, so both sit at the same point between nodes.
        target.progressToNextNode = parentAttachData.progressToNextNode;
        NavData derivedNode = AttachData.DerivedAttachNode(parentAttachData, target.agentType);
        // With no derivable nav node, the placement falls back to pure grid arithmetic behind the
        // parent, with no node fields set.
        if (derivedNode == null)
        {
            target.moveDir = parentAttachData.moveDir;
            MoveDir inverse = parentAttachData.moveDir.Inverse();
            // A parent that occupies a secondary cell spans two cells, so the child is stepped
            // back twice along the inverse direction; a one-cell parent needs only one step.
            if (ItemConveyor.UseSecondaryOccupied(parentAttachData.agentType))
            {
                target.occupiedGridPos = parentAttachData.occupiedGridPos.Offset(inverse).Offset(inverse);
            }
            else
            {
                target.occupiedGridPos = parentAttachData.occupiedGridPos.Offset(inverse);
            }
        }
        else
        {

            NavData previousNode = parentAttachData.rearCouplingNode;
            // Here we source from the parent because it is possible to have parentMoverId != int.MaxValue
            // while still being disconnected, if the player has just placed it. There might be a better
            // way to handle this, not sure yet.
            MoveDir agentMoveDir = GridPos.MoveDirForGlobalDir(derivedNode.DirTo(previousNode));

            target.occupiedNode = derivedNode;
            target.occupiedGridPos = derivedNode.position;

            // The child heads toward the parent's rear coupling, and its facing is the direction
            // from its own node to that coupling.
            target.nextPathNode = previousNode;
            target.moveDir = agentMoveDir;

            // The order matters: extra dirs need the final moveDir, and DeriveSecondaryNodes reads
            // the previousNode that DerivePreviousNode has just set.
            target.DeriveExtraMoveDirs();

            DerivePreviousNode(target);
            DeriveSecondaryNodes(target);
        }
    }

    /// <summary>
    /// The method always writes into target, even when no position validates, and leaves it holding
    /// the last state it tried.
    /// </summary>
    public static void DerivePlacementDataFromWorld(AttachData target, GridPos actionPos)
    {
        // The below sacrificial attempt is needed to set the dir correctly. The input occpuied node
        // may be overwritten in TryAtPosition, but calculating allows us to fix the direction.
        MoveDir initialTestDir = target.moveDir;

        if (TryPlaceAtPosition(target, actionPos))
        {
            return;
        }

        // Overlay positions get no height search, so target keeps the state of the failed first
        // try.
        if (actionPos.isOverlay) { return; }
        // minY is the terrain floor of the column. staticY starts the search at or above that
        // floor. dynamicMinY moves the upward limit to one above the column's highest block when a
        // block column exists.
        int minY = TerrainManager.MinBlockYForGlobalCoord(actionPos.x, actionPos.z);
        int staticY = Mathf.Max(minY, actionPos.y);
        int dynamicMinY = minY;
        BlockColumn blockColumn = BlockManager.Instance.GetBlockColumn(actionPos.x, actionPos.z);
        if (blockColumn != null)
        {
            dynamicMinY = blockColumn.blockMaxY + 1;
        }
        // Example: with actionPos.y=3, minY=2 and dynamicMinY=5, delta 0 tests 3 twice, delta 1
        // tests 4 and 2, and delta 2 tests only 5. At delta 3, 6 is above 5 and 0 is below 2, so
        // the loop ends.
        int tries = 0;
        int delta = 0;
        while (true)
        {
            // The cap of 1000 rounds bounds the scan even if the height limits never stop it.
            tries++; if (tries > 1000) { break; }
            bool isValidTry = false;
            int heightUp = staticY + delta;
            int heightDown = staticY - delta;
            if (heightUp <= dynamicMinY)
            {
                isValidTry = true;
                GridPos testPosUp = actionPos.WithGridHeight(heightUp);
                // The direction is reset before each try because TryPlaceAtPosition runs
                // ValidateMoveDir, which may have changed moveDir on the previous failed try.
                target.moveDir = initialTestDir;
                if (TryPlaceAtPosition(target, testPosUp)) { return; }
            }
            if (heightDown >= minY)
            {
                isValidTry = true;
                GridPos testPosDown = actionPos.WithGridHeight(heightDown);
                target.moveDir = initialTestDir;
                if (TryPlaceAtPosition(target, testPosDown)) { return; }
            }
            // The search ends as soon as neither direction remains inside its height range.
            if (!isValidTry) { break; }
            delta++;
        }

        // Assigned user input probably irrelevant unless we fix this system to use bridges / orthogonal
        // node selection, so our derived attach data is less influential.
        target.occupiedNode = NavManager.Instance.GetData(actionPos);
        // Fallback when no height validates: the target sits on actionPos with its starting
        // direction. The previous and secondary fields are not recomputed here, so they keep what
        // the last try set.
        target.nextPathNode = target.occupiedNode;
        target.occupiedGridPos = actionPos;
        target.moveDir = initialTestDir;

        if (ItemConveyor.UseSecondaryOccupied(target.agentType))
        {
            // All of these structures explicitly report the correct dirs, but none of our logic depends
            // on these.
        }
    }

    /// <summary>
    /// Writes the test position into target before validating, so the caller sees these values
    /// whether or not the placement passes. The method returns true only when CalcValidityWorker
    /// reports InvalidReason.None.
    /// </summary>
    private static bool TryPlaceAtPosition(AttachData target, GridPos testPos)
    {
        target.occupiedNode = NavManager.Instance.GetData(testPos);
        target.nextPathNode = target.occupiedNode;
        target.occupiedGridPos = testPos;

        target.ValidateMoveDir();

        target.DeriveExtraMoveDirs();
        DerivePreviousNode(target);
        DeriveSecondaryNodes(target);

        if (BlockValidator.CalcValidityWorker(target) == InvalidReason.None)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// A positive progress means the agent is partway between nodes, so its previous node is one
    /// ReverseNode step back along moveDir. At zero progress, or with no occupied node, previous is
    /// the occupied node itself, which may be null.
    /// </summary>
    public static void DerivePreviousNode(AttachData data)
    {
        if (data.occupiedNode != null && data.progressToNextNode > 0)
        {
            data.previousNode = data.occupiedNode.ReverseNode(data.moveDir, data.agentType);
        }
        else
        {
            data.previousNode = data.occupiedNode;
        }
    }

    public static void DeriveSecondaryNodes(AttachData data)
    {
        NavData occupiedNode = data.occupiedNode;
        // With no occupied node, none of the secondary or coupling fields change and they keep
        // earlier values.
        if (occupiedNode != null)
        {
            if (ItemConveyor.UseSecondaryOccupied(data.agentType))
            {
                // Dynamic secondaries
                ItemType ty = data.agentType;
                float progress = data.progressToNextNode;
                MoveDir dir = data.moveDir;
                
                // A two-cell agent partway along a move has its rear cell on previousNode. That
                // cell's own direction points from previousNode to the occupied node, and its
                // previous node lies one step further back in that direction.
                if (progress > 0 && data.previousNode != null)
                {
                    NavData previousNode = data.previousNode;

                    data.secondaryOccupied = previousNode;
                    MoveDir secondaryMoveDir = GridPos.MoveDirForGlobalDir(previousNode.DirTo(occupiedNode));
                    NavData externalPrevious = previousNode.ReverseNode(secondaryMoveDir,ty);
                    data.secondaryPreviousNode = externalPrevious;
                    data.rearCouplingNode = previousNode;
                }
                else
                {
                    // At rest, the rear cell is the node directly behind along moveDir, and it
                    // serves as the rear cell, its previous node and the coupling point at once.
                    NavData externalPrevious = occupiedNode.ReverseNode(dir,ty);
                    data.secondaryOccupied = externalPrevious;
                    data.secondaryPreviousNode = externalPrevious;
                    data.rearCouplingNode = externalPrevious;
                }
            }
            else
            {
                // Static secondaries
                data.secondaryOccupied = null;
                data.secondaryPreviousNode = null;
                // A one-cell agent has no rear cell, so a child couples directly at the occupied
                // node.
                data.rearCouplingNode = occupiedNode;
            }
        }
    }

    /// <summary>
    /// With an occupied node, position and rotation are interpolated from the nodes. The agent's
    /// moveDir is passed for all three direction arguments of RotationForProgress. Without a
    /// previous node, the position is computed at progress 0. Without an occupied node, the plain
    /// grid position and a direction-based rotation are used.
    /// </summary>
    public static void LoadPreviewPosition(AttachData data,
        out Vector3 specifiedPosition, out Quaternion specifiedRotation)
    {
        NavData occupiedNode = data.occupiedNode;
        NavData occupiedPreviousNode = data.previousNode;
        if (occupiedNode != null)
        {
            MoveDir derivedMoveDir = data.moveDir;
            float progress = data.progressToNextNode;
            if (occupiedPreviousNode != null)
            {
                specifiedPosition = NavData.PositionForProgress(occupiedNode, occupiedNode, occupiedPreviousNode, derivedMoveDir, progress, 0f);
            }
            else
            {
                specifiedPosition = NavData.PositionForProgress(occupiedNode, null, null, derivedMoveDir, 0, 0f);
            }
            specifiedRotation = ItemConveyor.RotationForProgress(
                occupiedNode, data.secondaryOccupied, data.previousNode, data.secondaryPreviousNode,
                derivedMoveDir, derivedMoveDir, derivedMoveDir, progress);
        }
        else
        {
            specifiedPosition = data.occupiedGridPos.WorldVector;
            specifiedRotation = GridData.RotationForDir(data.moveDir);
        }
    }

    public static ItemConveyor PotentialParentLink(AttachData data)
    {
        // int.MaxValue marks "no parent". An id that resolves to something other than an
        // ItemConveyor also yields null.
        if (data.parentMoverId != int.MaxValue)
        {
            ItemConveyor potentialParent = TargetManager.Get(data.parentMoverId) as ItemConveyor;
            if (potentialParent != null)
            {
                return potentialParent;
            }
        }
        return null;
    }
    public static void ApplyPlacementData(ItemConveyor c, AttachData data)
    {
        // The conveyor is repositioned before linking, and its transform is moved last so it
        // reflects both the new nodes and the link.
        c.RepositionToNodeProgress(data.occupiedNode, data.previousNode, data.secondaryOccupied, data.secondaryPreviousNode,
            data.moveDir, data.progressToNextNode);
        ItemConveyor parent = PotentialParentLink(data);
        if (parent != null)
        {
            ItemConveyor.SetLinkState(parent, c);
        }

        c.MoveToCurrentPositionAndRotation();
    }
}
