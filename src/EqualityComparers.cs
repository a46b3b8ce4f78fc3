/*
 * Provides equality comparers for many enums and for Coord and GridPos, plus two helpers for
 * entity links. EntityLinkSet keeps a duplicate-free list of child entities for one parent and
 * reports adds and removals through an optional callback. EntityLinkTracker follows one entity
 * shown by a menu panel: it subscribes to the entity's removal delegate and closes the panel when
 * the entity is removed.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Each enum comparer here treats two values as equal when their int values match and uses that int
/// as the hash, so distinct members always get distinct hashes.
/// </summary>
public class ActionTabEqualityComparer : IEqualityComparer<ActionTabType>
{
    public bool Equals(ActionTabType a, ActionTabType b)
    {
        return (int)a == (int)b;
    }

    public int GetHashCode(ActionTabType obj)
    {
        return (int)obj;
    }
}

public class PlayerActionModeComparer : IEqualityComparer<PlayerActionMode>
{
    public bool Equals(PlayerActionMode a, PlayerActionMode b)
    {
        return (int)a == (int)b;
    }

    public int GetHashCode(PlayerActionMode obj)
    {
        return (int)obj;
    }
}

public class TownSpecialtyEqualityComparer : IEqualityComparer<TownSpecialty>
{
    public bool Equals(TownSpecialty a, TownSpecialty b)
    {
        return (int)a == (int)b;
    }

    public int GetHashCode(TownSpecialty obj)
    {
        return (int)obj;
    }
}


/// <summary>
/// Compares the enum values directly, which gives the same result as the int comparison the other
/// comparers use.
/// </summary>
public class ProductionModifierComparer : IEqualityComparer<ProductionModifierType>
{
    public bool Equals(ProductionModifierType a, ProductionModifierType b)
    {
        return a == b;
    }

    public int GetHashCode(ProductionModifierType obj)
    {
        return (int)obj;
    }
}


public class FarmingActionEqualityComparer : IEqualityComparer<FarmingAction>
{
    public bool Equals(FarmingAction a, FarmingAction b)
    {
        return (int)a == (int)b;
    }

    public int GetHashCode(FarmingAction obj)
    {
        return (int)obj;
    }
}
public class ParticleTypeEqualityComparer : IEqualityComparer<ParticleSystemType>
{
    public bool Equals(ParticleSystemType a, ParticleSystemType b)
    {
        return (int)a == (int)b;
    }

    public int GetHashCode(ParticleSystemType obj)
    {
        return (int)obj;
    }
}

public class CreateGamePropertyComparer : IEqualityComparer<CreateGameProperty>
{
    public bool Equals(CreateGameProperty a, CreateGameProperty b)
    {
        return (int)a == (int)b;
    }

    public int GetHashCode(CreateGameProperty obj)
    {
        return (int)obj;
    }
}

public class TerrainDetailEqualityComparer : IEqualityComparer<TerrainDetailType>
{
    public bool Equals(TerrainDetailType a, TerrainDetailType b)
    {
        return (int)a == (int)b;
    }

    public int GetHashCode(TerrainDetailType obj)
    {
        return (int)obj;
    }
}

public class TerrainTextureEqualityComparer : IEqualityComparer<TerrainType>
{
    public bool Equals(TerrainType a, TerrainType b)
    {
        return (int)a == (int)b;
    }

    public int GetHashCode(TerrainType obj)
    {
        return (int)obj;
    }
}

public class CursorToolEqualityComparer : IEqualityComparer<CursorTool>
{
    public bool Equals(CursorTool a, CursorTool b)
    {
        return (int)a == (int)b;
    }

    public int GetHashCode(CursorTool obj)
    {
        return (int)obj;
    }
}

public class PreviewTypeComparer : IEqualityComparer<PreviewMaterialType>
{
    public bool Equals(PreviewMaterialType a, PreviewMaterialType b)
    {
        return (int)a == (int)b;
    }

    public int GetHashCode(PreviewMaterialType obj)
    {
        return (int)obj;
    }
}

public class SlotTypeComparer : IEqualityComparer<SlotType>
{
    public bool Equals(SlotType a, SlotType b)
    {
        return (int)a == (int)b;
    }

    public int GetHashCode(SlotType obj)
    {
        return (int)obj;
    }
}

public class CoordEqualityComparer : IEqualityComparer<Coord>
{
    public bool Equals(Coord a, Coord b)
    {
        return a.x == b.x && a.z == b.z;
    }

    public int GetHashCode(Coord c)
    {
        // Example: (3, 7) hashes to 300007. Coordinates can collide when z falls outside 0 to
        // 99999, for example (1, 0) and (0, 100000) both give 100000. A collision only slows
        // lookups, because Equals makes the final decision.
        return c.x * 100000 + c.z;
    }
}

public class GridPosEqualityComparer : IEqualityComparer<GridPos>
{
    public bool Equals(GridPos a, GridPos b)
    {
        return a.x == b.x && a.z == b.z && a.y == b.y;
    }

    public int GetHashCode(GridPos p)
    {
        // Hashes a value tuple of the three ints, so all of x, y and z affect the hash.
        return (p.x, p.y, p.z).GetHashCode();
    }
}

public class NavEqualityComparer : IEqualityComparer<NavPathType>
{
    public bool Equals(NavPathType a, NavPathType b)
    {
        return (int)a == (int)b;
    }

    public int GetHashCode(NavPathType obj)
    {
        return (int)obj;
    }
}

/// <summary>
/// Stores links from one parent to children of type U, with an optional validator and an optional
/// change callback.
/// </summary>
public class EntityLinkSet<T, U> where T : WorldEntity where U : WorldEntity
{
    /// <summary>
    /// Validators take no arguments, so they judge the current state, not the candidate child. If
    /// several delegates are combined, only the last one's result is used.
    /// </summary>
    public delegate bool ChildValidators();
    public delegate void OnChildModified(U modifiedChild, bool nextState);

    private T parent;
    public readonly List<U> childEntities;
    public OnChildModified onChildModified;
    public ChildValidators childValidators;

    public EntityLinkSet(T parent)
    {
        this.parent = parent;
        this.childEntities = new List<U>(1);
    }
    // Validators will reject an attempt to link bad data. The player can still manually pick link targets that will break. Don't let them do this.
    public void TryAddChild(U linkToTry)
    {
        // A null validator lets every add through.
        if(childValidators != null && !childValidators())
        {
            return;
        }
        AddChild(linkToTry);
    }

    /// <summary>
    /// Contains is a linear search. A child that is already present is skipped silently and raises
    /// no callback.
    /// </summary>
    public void AddChild(U linkToAdd, bool notify = true)
    {
        if (!childEntities.Contains(linkToAdd))
        {
            childEntities.Add(linkToAdd);
            if(notify)
            {
                onChildModified?.Invoke(linkToAdd, true);
            }
        }
    }

    /// <summary>
    /// Does nothing for a child that is not in the list.
    /// </summary>
    public void RemoveChild(U linkToRemove, bool notifyChild)
    {
        if (childEntities.Contains(linkToRemove))
        {
            childEntities.Remove(linkToRemove);
            if(notifyChild)
            {
                onChildModified?.Invoke(linkToRemove, false);
            }
        }
    }

    public void Clear(bool notify)
    {
        //Walk the children being cleared and let them know.
        if (notify)
        {
            // Callbacks run before the list is emptied, so handlers still see each child in
            // childEntities. A handler that changes childEntities during this loop makes the
            // foreach throw InvalidOperationException.
            foreach (U child in childEntities)
            {
                onChildModified?.Invoke(child, false);
            }
        }
        childEntities.Clear();
    }
}

/// <summary>
/// Ties one menu panel to the entity it displays, so that the panel closes when the entity is
/// removed.
/// </summary>
public class EntityLinkTracker
{
    public WorldEntity trackedEntity;
    private readonly MenuPanel parentPanel;

    public EntityLinkTracker(MenuPanel panel)
    {
        trackedEntity = null;
        parentPanel = panel;
    }

    public void Clear()
    {
        // Unsubscribing stops a replaced or removed entity from calling back into this tracker.
        if (trackedEntity != null)
        {
            trackedEntity.removalDelegate -= OnDisplayedEntityRemoved;
            trackedEntity = null;
        }
    }

    public void SetTrackedEntity(WorldEntity nextEntity)
    {
        // Passing the same entity again returns early, so no duplicate subscription is added.
        if(ReferenceEquals(trackedEntity, nextEntity))
        {
            return;
        }

        Clear();
        trackedEntity = nextEntity;
        WorldEntity w = trackedEntity;
        // nextEntity must be non-null, because it is dereferenced here. Call Clear to stop
        // tracking.
        w.removalDelegate += OnDisplayedEntityRemoved;
    }

    public void OnDisplayedEntityRemoved()
    {
        // Drops the subscription before closing the panel.
        Clear();
        parentPanel.Close();
    }
}
