/*
 * Holds one cell of a planned path and works out which connections the structure placed there
 * would have. The planner fills coord, proposedY and the neighbour directions, and
 * FinalizePosition turns them into position. CalcPathDirs encodes the connections into facingDir
 * or includedPaths, depending on placementType. TryReplaceEndCap decides how a first or last item
 * merges with a multi-path structure already at its cell, and Clear resets the item for reuse.
 */
using UnityEngine;

public class PathPlannerItem
{
    public StructureType type;
    public GridPos position;
    public StructureLayerResult layerResult;
    public PathPlacementType placementType;
    /// <summary>
    /// prevDir and dirToNext are global directions 0 to 3, for entering this cell and for leaving
    /// it toward the next one.
    /// </summary>
    public int prevDir;
    public int dirToNext;
    public bool isFirst;
    public bool isLast;
    public bool isStraight;
    public Coord coord;
    public int proposedY;
    public int entranceBlockY;
    public int exitBlockY;
    public bool isAtMinimum;

    public int includedPaths; // - multi-direction has 4 bits for cardinal and 6 bits for diag; pipe has 6+6 bits for channels
    public int facingDir; 
    
    public GroundFillData foundationData;

    public InvalidReason invalidReason;

    /// <summary>
    /// A straight cell may rise or fall by one level, while a turning cell must stay level.
    /// </summary>
    public int maxElevationChange
    {
        get
        {
            if (!isStraight)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }
    }

    /// <summary>
    /// Only the placement result fields are reset. coord, position, the directions and the
    /// first/last flags keep their old values.
    /// </summary>
    public void Clear()
    {
        type = StructureType.None;
        placementType = PathPlacementType.None;
        layerResult = StructureLayerResult.DefaultValid;
        invalidReason = InvalidReason.None;
        includedPaths = 0;
        facingDir = 0;
        foundationData = GroundFillData.Empty();
        isAtMinimum = false;
    }

    public void TryReplaceEndCap(MultiPathRoot multiPath)
    {
        var primaryMoveDir = GridPos.MoveDirForGlobalDir(dirToNext);
        // For the first item, this is the direction toward the rest of the path. For the last
        // item, it is the reverse of the move into the cell, which also points back along the
        // path.
        var localDirection = isFirst ? primaryMoveDir : primaryMoveDir.Inverse();

        // The existing structure already connects toward the path, so nothing needs to be placed
        // here.
        if(multiPath.HasPathFacing(localDirection))
        {
            this.layerResult = StructureLayerResult.Ignore;
            return;
        }
        
        if (multiPath.ShouldUpdateEndpoint())
        {
            this.layerResult = StructureLayerResult.Update;

            // important to include the WHOLE preview path, not just this item
            int appendingPathDir = multiPath.PathDirForAppendingNeighbor(localDirection.ToWorldDir());

            // A value of -1 means there is no matching path direction, and includedPaths keeps the
            // value CalcPathDirs gave it.
            if(appendingPathDir != -1)
            {
                if(placementType == PathPlacementType.MultiDirectionAutoPath)
                {
                    // An auto path stores a single path-segment bit, while a block stores the mask
                    // of cardinal directions for that segment.
                    includedPaths = (1 << appendingPathDir);
                }
                else if(placementType == PathPlacementType.MultiDirectionBlock)
                {
                    includedPaths = MultiPathRoot.IncludedCardinalDirsForPathDir(appendingPathDir);
                }
            }   
        }
        else if(placementType == PathPlacementType.MultiDirectionAutoPath)
        {
            if(multiPath.numConnectedNeighbors >= 2)
            {
                int appendingBlockDir = isFirst ? GridData.Inverse(dirToNext) : dirToNext;
                // Returning here leaves layerResult and includedPaths as they were.
                if(multiPath.HasPathOutletFacing(GridPos.MoveDirForGlobalDir(appendingBlockDir))) return;

                int mainBlockDir = isFirst ? prevDir : GridData.Inverse(prevDir);

                int flgBlock = 0;
                // Each cardinal direction other than the main one that already has a path facing
                // it adds the segment joining it to the main direction. The item becomes an Append
                // only if at least one segment was found.
                for(int i = 0; i < 4; ++i)
                {
                    if(i == mainBlockDir) continue;

                    if(multiPath.HasPathFacing((MoveDir)i))
                    {
                        int pathDir = MultiPathRoot.PathDirForNeighborDirs(i, mainBlockDir);
                        flgBlock.SetFlag(pathDir);
                    }
                }

                if(flgBlock > 0)
                {
                    layerResult = StructureLayerResult.Append;
                    this.includedPaths = flgBlock;
                }
            }
        }
        else if(placementType == PathPlacementType.MultiDirectionBlock)
        {
            // A block endpoint adds just the single bit that points toward the rest of the planned
            // path.
            layerResult = StructureLayerResult.Append;
            includedPaths = 0;
            if(isFirst)
            {
                includedPaths.SetFlag(dirToNext);
            }
            else
            {
                includedPaths.SetFlag(GridData.Inverse(prevDir));
            }
        }
    }

    public override string ToString()
    {
        return "[PathPlannerItem] " +
            $"type:{type} " +
            $"pos:{position} " +
            $"facing:{facingDir} " +
            $"incPaths:{includedPaths} " +
            $"layerResult:{layerResult}" +
            $"placementType:{placementType}";
    }

    public void CalcPathDirs()
    {
        if(placementType == PathPlacementType.Pipe)
        {
            MoveDir inlet = MoveDir.None;
            MoveDir outlet = MoveDir.None;
            
            if(!isLast)
            {
                outlet = GridPos.MoveDirForGlobalDir(dirToNext);
                // A pipe gets an outlet toward the next cell unless it is the last item, and an
                // inlet that reverses the incoming move unless it is the first. Both are written
                // into includedPaths through ref.
                PipePath.SetSummaryOutlet(ref includedPaths, outlet);
            }

            if(!isFirst)
            {
                var localEntrance = GridPos.MoveDirForGlobalDir(prevDir);
                inlet = GridData.InverseMove(localEntrance);
                PipePath.SetSummaryInlet(ref includedPaths, inlet);
            }
        }
        else if(placementType == PathPlacementType.SingleDirectionBlock || placementType == PathPlacementType.SingleDirectionAutoPath)
        {
            facingDir = dirToNext;
        }
        else if(placementType == PathPlacementType.MultiDirectionBlock)
        {
            // A fence leaves out the outward bit at the ends of the path, so the last fence item
            // only gets Inverse(prevDir). Other multi-roots keep both bits, even at the ends.
            bool isMultiRoot = !Structure.IsFence(type);

            includedPaths = 0;
            if(isMultiRoot || ! isLast)
            {
                includedPaths.SetFlag(dirToNext);
            }

            if(isMultiRoot || !isFirst)
            {
                includedPaths.SetFlag(GridData.Inverse(prevDir));
            }
        }
        else if(placementType == PathPlacementType.MultiDirectionAutoPath)
        {
            // Use relative straight to directly look up included path segment
            int pathDir = 0;
            // Maps the pair of directions to one of six segments. Straight runs along 0 or 2 give
            // segment 0, and runs along 1 or 3 give segment 1. For a turn, prevDir 1 into
            // dirToNext 0 gives 5, so includedPaths becomes 32.
            if (prevDir == dirToNext)
            {
                pathDir = dirToNext == 0 || dirToNext == 2 ? 0 : 1;
            }
            else if (dirToNext == 0)
            {
                pathDir = prevDir == 1 ? 5 : 2;
            }
            else if (dirToNext == 1)
            {
                pathDir = prevDir == 0 ? 3 : 2;
            }
            else if (dirToNext == 2)
            {
                pathDir = prevDir == 1 ? 4 : 3;
            }
            else if (dirToNext == 3)
            {
                pathDir = prevDir == 0 ? 4 : 5;
            }

            includedPaths = (1 << pathDir);
        }
    }

    public void FinalizePosition()
    {
        position = new GridPos(coord.x, proposedY, coord.z);
    }

    public void LoadPreliminaryWorldData()
    {
        foundationData = BlockManager.Instance.FoundationDataForPos(position);
    }

    public void LoadProposedWorldData()
    {
        foundationData = BlockValidator.ProposedFoundationDataForPos(position);
    }

    /// <summary>
    /// Checks directions in the order of GridData.moveDirections and returns the first outlet, or
    /// None if there is none.
    /// </summary>
    public MoveDir FirstOutletDir()
    {
        foreach(var dir in GridData.moveDirections)
        {
            if(PipePath.IsSummaryOutlet(includedPaths, dir))
            {
                return dir;
            }
        }
        return MoveDir.None;
    }

    public MoveDir FirstInletDir()
    {
        foreach (var dir in GridData.moveDirections)
        {
            if (PipePath.IsSummaryInlet(includedPaths, dir))
            {
                return dir;
            }
        }
        return MoveDir.None;
    }

    /// <summary>
    /// Only pipes and multi-direction blocks can be junctions, and every other placement type
    /// returns false.
    /// </summary>
    public bool IsJunction()
    {
        if(placementType == PathPlacementType.Pipe)
        {
            return PipePath.IsSummaryJunction(includedPaths);
        }
        else if(placementType == PathPlacementType.MultiDirectionBlock)
        {
            return MultiPathCardinal.IsSummaryJunction(includedPaths);
        }
        return false;
    }

    /// <summary>
    /// Gives the same value FinalizePosition stores, but works it out from coord and proposedY on
    /// each read.
    /// </summary>
    public GridPos ProposedPosition => new GridPos(coord.x, proposedY, coord.z);
}
