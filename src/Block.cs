/*
 * Represents one grid cell and the entities in its slots: building, obstructing building, item
 * source, default structure, path structure and overlay structure. Most queries check these slots
 * in a fixed order, so the order inside each method decides which entity wins or whether placement
 * is blocked. Fill metadata lives in a lazily created GridData that CalcLocalMetadata marks stale
 * and GetOrCreateCombinedFillData reloads. When a component is removed, OnComponentRemoved asks
 * BlockManager to destroy the block once every slot is empty, then queues metadata for its
 * position.
 */
using System;
using System.IO;
using UnityEngine;

using Random = UnityEngine.Random;

public class Block
{
    public GridPos Position;

    public Building building;

    public ItemSource itemSource;

    public Structure structure;

    public Structure overlayStructure;

    public AgentPath pathStructure;

    public GridData data;

    public Building obstructingBuilding;

    /// <summary>
    /// Set by CalcLocalMetadata when data exists; it tells GetOrCreateCombinedFillData to reload
    /// the fill metadata.
    /// </summary>
    bool isFillDataStale;

    public bool CanSupportBlocksAbove()
    {
        // A full-fill structure supports the block above by itself; otherwise support comes from
        // terrain whose minimum height in this column reaches at least y + 1.
        if (null != structure && GroundFillState.Full == structure.def.fillState)
        {
            return true;
        }
        Coord c = Position.AsCoord;
        // For example, a block at y 4 in a column whose terrain minimum is 5 returns true; with a
        // minimum of 4 it returns false.
        return TerrainManager.MinBlockYForGlobalCoord(c.x, c.z) >= Position.y + 1;
    }

    public bool HasScaffoldBlockingEntity()
    {
        return null != building
            || null != obstructingBuilding
            || null != itemSource
            || null != structure
            || null != pathStructure
            || null != overlayStructure;
    }

    public static bool ExistsAndIsNotIgnored(WorldEntity e)
    {
        return null != e && !e.isSelected;
    }

    public bool HasEntityRequiringSupport()
    {
        // Selected entities are ignored. Fish item sources and structures that need no foundation
        // never count, so false means nothing here depends on support below.
        if (!ExistsAndIsNotIgnored(building)
            && !ExistsAndIsNotIgnored(obstructingBuilding)
            && (!ExistsAndIsNotIgnored(itemSource) || itemSource.item == ItemType.Fish)
            && (!ExistsAndIsNotIgnored(structure) || !Structure.RequiresFoundation(structure.type))
            && (!ExistsAndIsNotIgnored(pathStructure) || !Structure.RequiresFoundation(pathStructure.type))
            && (!ExistsAndIsNotIgnored(overlayStructure) || !Structure.RequiresFoundation(overlayStructure.type)))
        {
            return false;
        }

        return true;
    }

    public bool HasSerializableGameEntity()
    {
        // Unlike HasAnyGameEntity this leaves out obstructingBuilding.
        return null != structure
            || null != building
            || null != itemSource
            || null != pathStructure
            || null != overlayStructure;
    }

    public WorldEntity AnyGameEntity()
    {
        // Priority order is structure, building, obstructing building, item source, path, then
        // overlay; the first non-null slot is returned.
        if (null != structure)
        {
            return structure;
        }
        if (null != building)
        {
            return building;
        }
        if (null != obstructingBuilding)
        {
            return obstructingBuilding;
        }
        if (null != itemSource)
        {
            return itemSource;
        }

        if (null != pathStructure)
        {
            return pathStructure;
        }

        if (null != overlayStructure)
        {
            return overlayStructure;
        }

        return null;
    }

    public bool HasAnyGameEntity()
    {
        return null != structure
            || null != building
            || null != obstructingBuilding
            || null != itemSource
            || null != pathStructure
            || null != overlayStructure;
    }

    public bool HasAnyGameEntityExcept(StructureType excludeStructure)
    {
        // Buildings, obstructing buildings and item sources always count; only the three structure
        // slots are filtered by the excluded type.
        return (null != structure && structure.type != excludeStructure)
            || null != building
            || null != obstructingBuilding
            || null != itemSource
            || (null != pathStructure && pathStructure.type != excludeStructure)
            || (null != overlayStructure && overlayStructure.type != excludeStructure);
    }

    public bool IsEmpty()
    {
        return !HasAnyGameEntity();
    }

    public Block NeighborBlock(MoveDir moveDir)
    {
        return BlockManager.Instance.GetBlock(Position.Offset(moveDir));
    }

    public Block NeighborBlock(int worldDir)
    {
        return BlockManager.Instance.GetBlock(Position.Offset(worldDir));
    }

    public StructureType AttachedPathStructureType()
    {
        return pathStructure == null ? StructureType.None : pathStructure.type;
    }

    public StructureType AttachedStructureType()
    {
        return structure == null ? StructureType.None : structure.type;
    }

    public void RemoveAttachedComponents()
    {
        // Each removal passes updateMetadata false, so removal delegates are skipped. The
        // obstructingBuilding slot is left untouched.
        if (null != structure)
        {
            structure.RemoveFromGame(updateMetadata: false);
        }

        if (null != building)
        {
            building.RemoveFromGame(updateMetadata: false);
        }

        if (null != itemSource)
        {
            itemSource.RemoveFromGame(updateMetadata: false);
        }

        if (null != overlayStructure)
        {
            overlayStructure.RemoveFromGame(updateMetadata: false);
        }

        if (null != pathStructure)
        {
            pathStructure.RemoveFromGame(updateMetadata: false);
        }
    }

    public void OnComponentRemoved()
    {
        // when we remove a component (structure, building, item source)
        // check the block's metadata, to see if it fits any 'else' criteria

        if (IsEmpty())
        {
            // does this block match the empty descriptor?  Destroy it, and all of that jazz
            BlockManager.Instance.DestroyBlock(this, false);
        }

        // Metadata is queued for this position even after the block has been destroyed, so
        // neighbors and derived data still refresh.
        BlockManager.Instance.TryQueueMetadata(Position);
    }

    public override string ToString()
    {
        return string.Format("[Block: Position={0}, structure={1}, path={2}, overlay={3}, item={4}", Position, structure, pathStructure, overlayStructure, itemSource);
    }

    public bool CanBeSmoothed()
    {
        return null == structure;
    }

    public NavData GetNode()
    {
        return NavManager.Instance.GetData(Position);
    }

    public Structure GetNavStructure()
    {
        // The path structure, when present, takes priority over the default structure for
        // navigation.
        if (null != pathStructure)
        {
            return pathStructure;
        }
        else
        {
            return structure;
        }
    }

    public void CalcPathConnectionsAndDisplay()
    {
        // Each of overlay, path and default structure recalculates its neighbor connections before
        // updating its path renders.
        if (null != overlayStructure)
        {
            overlayStructure.CalcNeighborPathConnections();
            overlayStructure.UpdatePathRenders();
        }

        if (null != pathStructure)
        {
            pathStructure.CalcNeighborPathConnections();
            pathStructure.UpdatePathRenders();
        }

        if (null != structure)
        {
            structure.CalcNeighborPathConnections();
            structure.UpdatePathRenders();
        }
    }

    public int CalcSpecifiedOneWayDirection()
    {
        // A OneWay overlay's facing wins over a belt's; -1 means no forced direction.
        if (null != overlayStructure && overlayStructure.type == StructureType.OneWay)
        {
            return overlayStructure.facingDir;
        }
        else if (null != pathStructure && pathStructure.type.IsBelt())
        {
            return pathStructure.facingDir;
        }

        return -1;
    }

    public static bool IsBaseFillState(GroundFillState fillState)
    {
        switch(fillState)
        {
            // These fill states count as a base; CliffSide, None and any other state do not.
            case GroundFillState.Full:
            case GroundFillState.PartialRamp:
            case GroundFillState.PartialUneven:
            case GroundFillState.SteepRamp:
            case GroundFillState.SteepUneven:
            case GroundFillState.CliffBase:
            case GroundFillState.EmptyButSupported:
                return true;

            case GroundFillState.CliffSide:
            case GroundFillState.None:
            default:
                return false;
        }
    }

    public NavPathType DerivedPathTypeFromStructures()
    {
        if (null != pathStructure)
        {
            // A path structure's center type is returned even when it is None. A default
            // structure's type is used only when it is not None, and only then does the overlay
            // get a chance.
            return pathStructure.navPathTypeCenter;
        }
        else if (null != structure)
        {
            NavPathType result = structure.navPathTypeCenter;

            if (NavPathType.None != result)
            {
                return result;
            }
        }

        if (null != overlayStructure)
        {
            return overlayStructure.navPathTypeCenter;
        }

        return NavPathType.None;
    }

    public int CurrentNavModifier()
    {
        // A non-None top path type on the default structure marks the block as a prioritized path,
        // except when a belt occupies the path slot.
        if (null != structure && (null == pathStructure || !pathStructure.type.IsBelt()) && NavPathType.None != Structure.PathTypeForStructureTop(structure.type))
        {
            return (int)NavModifier.PrioritizedPath;
        }
        else if (null != overlayStructure 
                && overlayStructure.type == StructureType.PathGate
                && !((PathGate)overlayStructure).logicStructure.currentBoolValue)
        {
            return (int)NavModifier.Blocked;
        }
        else if (null != itemSource && itemSource.IsGrown())
        {
            // A grown item source supplies its own modifier; an ungrown one falls through.
            return Item.NavModifierForItemSource(itemSource.item);
        }
        else if (null != obstructingBuilding
            && Position.x == obstructingBuilding.block.Position.x
            && Position.z == obstructingBuilding.block.Position.z
            && Position.y == obstructingBuilding.block.Position.y + obstructingBuilding.def.blockHeight - 1)
        {
            // in this case, we're at the bottom-most position of a multi-block structure
            return (int)NavModifier.DetrimentalTerrain;
        }

        return (int)NavModifier.None;
    }

    public LogicStructure GetLogicStructure()
    {
        if (null != overlayStructure && null != overlayStructure.logicStructure)
        {
            return overlayStructure.logicStructure;
        }
        else if (null != structure && null != structure.logicStructure)
        {
            return structure.logicStructure;
        }

        return null;
    }

    public bool IsPowerNodeAccepter(StructureType structureType)
    {
        // When a default structure exists, only it decides: it must match the requested type, or
        // be a WaterWheel when a DriveShaft is asked for. An obstructing building is considered
        // only when no default structure is present.
        if (null != structure)
        {
            if (structure.type == structureType)
            {
                return true;
            }
            else if (structureType == StructureType.DriveShaft && structure.type == StructureType.WaterWheel)
            {
                return true;
            }

            return false;
        }
        else if (null != obstructingBuilding)
        {
            return true;
        }

        return false;
    }

    public Building GetBuilding()
    {
        // The block's own building takes priority over one that merely obstructs it.
        if (null != building)
        {
            return building;
        }

        return obstructingBuilding;
    }

    public StructureLayerResult LayerResultForPotentialStructure(StructureType potentialStructureType)
    {
        // A building or obstructing building that does not ignore obstruction blocks every
        // structure type.
        if (null != building && !building.IgnoreObstruction())
        {
            return StructureLayerResult.Block;
        }

        if (null != obstructingBuilding && !obstructingBuilding.IgnoreObstruction())
        {
            return StructureLayerResult.Block;
        }

        // A resource blocks only when the structure-on-resource rule returns Block for this pair.
        if (null != itemSource && !itemSource.IgnoreObstruction() && Structure.LayerResultForStructureOnResource(potentialStructureType, itemSource.item) == StructureLayerResult.Block)
        {
            return StructureLayerResult.Block;
        }

        // Overlays are decided entirely in this branch: an existing overlay of the same type is
        // replaced and any other blocks. A path on a different non-None overlay layer also blocks.
        if (Structure.IsOverlay(potentialStructureType))
        {
            // Special case... the only time this necessarily appends (instead of updates) is on the original object
            if (null != overlayStructure && !overlayStructure.IgnoreObstruction())
            {
                if (overlayStructure.type == potentialStructureType)
                {
                    return StructureLayerResult.Replace;
                }
                else
                {
                    return StructureLayerResult.Block;
                }
            }

            // For example, a path on one overlay layer blocks an overlay assigned to another
            // layer, while a path or overlay with layer None never conflicts.
            if (null != pathStructure && !pathStructure.IgnoreObstruction())
            {
                StructureOverlayLayer existingOverlayLayer = Structure.OverlayLayerForStructure(pathStructure.type);
                StructureOverlayLayer placedOverlayLayer = Structure.OverlayLayerForStructure(potentialStructureType);
                if (StructureOverlayLayer.None != existingOverlayLayer && StructureOverlayLayer.None != placedOverlayLayer && existingOverlayLayer != placedOverlayLayer)
                {
                    return StructureLayerResult.Block;
                }
            }

            return StructureLayerResult.DefaultValid;
        }

        // search for any other existing structure of the same category
        if (TryGetStructureFromSameCategory(potentialStructureType, out Structure existingStructure)
            && !existingStructure.IgnoreObstruction()
            && existingStructure.type == potentialStructureType)
        {
            // Same type in the same category: belts update, pipes and path-direction-cursor types
            // append, and direction-agnostic types are ignored. Anything else updates.
            if (Structure.IsConveyorBelt(potentialStructureType))
            {
                return StructureLayerResult.Update;
            }
            else if (Structure.IsPipe(potentialStructureType))
            {
                return StructureLayerResult.Append;
            }
            else if (Structure.UsesSpecifiedPathDirCursor(existingStructure.type))
            {
                return StructureLayerResult.Append;
            }
            else if (Structure.IsDirectionAgnostic(existingStructure.type))
            {
                return StructureLayerResult.Ignore;
            }

            return StructureLayerResult.Update;
        }

        // Path placement replaces an existing worker-path structure, and replaces any other path
        // only when both share a non-None equivalence layer; otherwise it blocks.
        if (Structure.IsPath(potentialStructureType))
        {
            // I would presume this is for rerenders even if the mifa is false
            // but keep an eye on this, since it does generate an append request
            if (null != pathStructure && !pathStructure.IgnoreObstruction())
            {
                StructureEquivalenceLayer mifa = Data.GetStructureDefDefault(potentialStructureType).equivalenceLayer;
                StructureEquivalenceLayer mifb = Data.GetStructureDefDefault(pathStructure.type).equivalenceLayer;
                if (mifb == StructureEquivalenceLayer.WorkerPaths)
                {
                    return StructureLayerResult.Replace;
                }
                else if (mifa == mifb && StructureEquivalenceLayer.None != mifb)
                {
                    return StructureLayerResult.Replace;
                }
                else
                {
                    return StructureLayerResult.Block;
                }
            }

            // The same overlay-layer mismatch check as the overlay branch, applied from the path
            // side.
            if (null != overlayStructure && !overlayStructure.IgnoreObstruction())
            {
                StructureOverlayLayer existingOverlayLayer = Structure.OverlayLayerForStructure(overlayStructure.type);
                StructureOverlayLayer placedOverlayLayer = Structure.OverlayLayerForStructure(potentialStructureType);
                if (StructureOverlayLayer.None != existingOverlayLayer && StructureOverlayLayer.None != placedOverlayLayer && existingOverlayLayer != placedOverlayLayer)
                {
                    return StructureLayerResult.Block;
                }
            }
            
            // This is used to check against conflicting default structures
            if (null != structure && !structure.IgnoreObstruction() && !Structure.CanSupportPathsInSameBlock(structure.type))
            {
                return StructureLayerResult.Block;
            }

            return StructureLayerResult.DefaultValid;
        }

        // But this is the default structure layer only...
        // we return Block if potentialStructure == block.structure.type and return None otherwise;
        // specifically for rotations
        bool needsUpdate = false;
        // Same-type fences append. Other same-type structures need an update, but a path check
        // below can still block them first. A different default structure always blocks.
        if (null != structure && !structure.IgnoreObstruction())
        {
            if (structure.type == potentialStructureType)
            {
                if (Structure.IsFence(structure.type))
                {
                    return StructureLayerResult.Append;
                }

                needsUpdate = true;
            }
            else
            {
                return StructureLayerResult.Block;
            }
        }

        // this is a touch ambiguous... but 'pathStructure' at this point is a 'workerPath',
        // you can put a structure on a road, or a footpath
        if (null != pathStructure && !pathStructure.IgnoreObstruction())
        {
            bool returnDefaultIndicator = false;

            // A structure with no path type may sit on any remaining path. One with a path type
            // may replace only a FootPath or Road and is blocked by any other path.
            if (NavPathType.None == Structure.PathTypeForStructure(potentialStructureType))
            {
                returnDefaultIndicator = true;
            }
            else if (pathStructure.type == StructureType.FootPath || pathStructure.type == StructureType.Road)
            {
                // these things are allowed to be replaced by any structure that "should" live on a path
                return StructureLayerResult.Replace;
            }

            if (!returnDefaultIndicator)
            {
                return StructureLayerResult.Block;
            }
        }

        // Reached only when the same-type default structure survived the path check above.
        if (needsUpdate)
        {
            return StructureLayerResult.Update;
        }

        return StructureLayerResult.DefaultValid;
    }

    public bool QualifiesForTerrainEdgeConnection()
    {
        return null == structure && null == pathStructure;
    }

    public bool TryGetStructureFromSameCategory(StructureType t, out Structure result)
    {
        // The category picks the slot through GetStructure, so paths and pipes are both checked
        // against pathStructure.
        result = GetStructure(Structure.GetCategory(t));
        return null != result;
    }

    public StructureOverlayLayer CurrentGridLayer()
    {
        // This cannot be cached because it will recursively change it's caches
        foreach(OverlayLayerConfig overlayConfig in Data.Instance.visibleOverlayLayers)
        {
            // The first visible overlay layer whose gridY equals this block's y wins; with no
            // match the block is on the terrain layer.
            if (Position.y == overlayConfig.gridY)
            {
                return overlayConfig.layer;
            }
        }

        return StructureOverlayLayer.Terrain;
    }

    public GroundFillData GetOrCreateCombinedFillData()
    {
        // GridData is created on first request, so blocks that never need fill data never allocate
        // it.
        if (null == data)
        {
            // nothing for grid yet, so we couldn't have local data
            data = new GridData();
            data.LoadLocalFillMetadata(this);
        }
        else if (isFillDataStale)
        {
            data.LoadLocalFillMetadata(this);
        }

        return data.combinedFillData;
    }

    public void CalcLocalMetadata()
    {
        // Calc fill data
        if (null != data)
        {
            // Only existing data is marked stale; missing data is built fresh on the next request
            // anyway.
            isFillDataStale = true;
        }

        // Calc grass end
        ItemSourceUnderground underItemSource = itemSource as ItemSourceUnderground;
        // An underground source recalculates its linked production tiles before the general growth
        // state is computed.
        if (null != underItemSource)
        {
            underItemSource.CalcLinkedProductionTiles();
        }

        if (null != itemSource)
        {
            itemSource.CalcGrowthState();
        }

        if (null != pathStructure)
        {
            pathStructure.CalcLocalMetadata();
        }
    }

    public bool AllowsGrass()
    {
        // Grass is refused under an obstructing building, under any path or structure that
        // overwrites the terrain texture, and on farm tiles.
        if (null != obstructingBuilding)
        {
            return false;
        }

        if (null != pathStructure && Data.GetStructureDefDefault(pathStructure.type).terrainTextureOverwrite != TerrainType.None)
        {
            return false;
        }

        if (null != structure)
        {
            if (Data.GetStructureDefDefault(structure.type).terrainTextureOverwrite != TerrainType.None)
            {
                return false;
            }

            if (structure.type == StructureType.FarmTile)
            {
                return false;
            }
        }

        return true;
    }

    public TerrainType TerrainTextureOverride()
    {
        return TerrainType.Grass;
    }

    public bool isOverlay
    {
        // Positions with y at or above 1000 count as overlay blocks.
        get { return Position.y >= 1000; }
    }

    public void SetVisible(bool visibleState)
    {
        building?.SetVisible(visibleState);
        structure?.SetVisible(visibleState);
        // Path and overlay structures also toggle their cached nav node so its visuals match the
        // structure.
        if (null != pathStructure)
        {
            pathStructure.SetVisible(visibleState);
            pathStructure.cachedNavNode?.SetVisible(visibleState);
        }

        if (null != overlayStructure)
        {
            overlayStructure.SetVisible(visibleState);
            overlayStructure.cachedNavNode?.SetVisible(visibleState);
        }

        itemSource?.SetVisible(visibleState);
    }

    public Structure GetStructure(StructureCategory c)
    {
        // Any category other than overlay, path or pipe maps to the default structure.
        if (c == StructureCategory.Overlay)
        {
            return overlayStructure;
        }
        else if (c == StructureCategory.Path || c == StructureCategory.Pipe)
        {
            return pathStructure;
        }

        return structure;
    }

    public static bool AllowsGrassBorder(Block b)
    {
        if (null == b)
        {
            // we're on the edge, so we're allowing this grass edge, as it is nearby world
            return true;
        }

        // Footpaths and roads suppress the grass border, and so does any solid default structure.
        if (null != b.pathStructure && (b.pathStructure.type == StructureType.FootPath || b.pathStructure.type == StructureType.Road))
        {
            return false;
        }

        // if there is a structure that is 'solid', then don't use grass
        if (null != b.structure && b.structure.def.isSolid)
        {
            return false;
        }

        return true;
    }

    public bool HasDefaultStructureOfType(StructureType s)
    {
        return null != structure && structure.type == s;
    }
}
