/*
 * EntityId is a value type that pairs an integer with an EntityType tag, so values from many
 * different enums (buildings, items, recipes, worker looks and others) can be stored, compared and
 * hashed as one kind of key. The From... factories cast an enum to int and attach the matching
 * tag. The As... properties cast the int back to whichever enum is asked for without looking at
 * the tag. The TryAs... methods check the tag first and hand back a fallback value when it
 * differs. AsObject and FromObject convert to and from boxed enum values by tag and by runtime
 * type.
 */
using System;
using UnityEngine;

public readonly struct EntityId : IEquatable<EntityId> {

    /// <summary>
    /// Holds the source enum value cast to int; which enum it belongs to is known only through
    /// type.
    /// </summary>
    public readonly int intId;
    public readonly EntityType type;


    public EntityId(int id, EntityType type) {
        intId = id;
        this.type = type;
    }
    
    /// <summary>
    /// Builds a new struct from the same two fields, so the result is always equal to this one.
    /// </summary>
    public EntityId GetCopy() {
        return new EntityId(intId, type);
    }
    /// <summary>
    /// Returns false for null and for any boxed value that is not an EntityId; a boxed BuildingType
    /// with the same number never matches.
    /// </summary>
    public override bool Equals(object other) {
        if (other is EntityId) {
            EntityId a = (EntityId)other;
            return Equals(a);
        }
        else
            return false;
    }
    /// <summary>
    /// Both the number and the tag must match, so Building 3 and Item 3 are different ids.
    /// </summary>
    public bool Equals(EntityId other) {
        return intId == other.intId && type == other.type;
    }


    /// <summary>
    /// Example: intId 5 with a type whose numeric value is 2 hashes to 2005. Different ids can
    /// share a hash (intId 1005 with type value 1 also gives 2005); Equals still tells them apart.
    /// </summary>
    public override int GetHashCode() {
        return intId + (int)type * 1000;
    }




    /// <summary>
    /// Boxes the typed enum value chosen by the tag; EntityType.None and any tag not listed give
    /// null. Item and ItemConveyor both yield a boxed ItemType, so passing the result back through
    /// FromObject picks Item or ItemConveyor by Item.IsItemAgent, not by the original tag.
    /// </summary>
    public object AsObject {
        get {
            switch(type) {                                       
                case EntityType.Building:
                    return AsBuilding;
                case EntityType.Item:
                    return AsItem;
                case EntityType.Recipe:
                    return AsRecipe;
                case EntityType.Structure:
                    return AsStructure;
                case EntityType.CursorTool:
                    return AsCursorTool;
                case EntityType.FarmingAction:
                    return AsFarmingAction;
                case EntityType.ItemConveyor:
                    return AsItemConveyor;
                case EntityType.NaturalResource:
                    return AsNaturalResource;
                case EntityType.Terrain:
                    return AsTerrain;
                case EntityType.PlayerAction:
                    return AsPlayerAction;
                case EntityType.TownSpecialty:
                    return AsTownSpecialty;
                case EntityType.AccessType:
                    return AsAccessType;
                case EntityType.WorkerShirt:
                    return AsWorkerShirt;
                case EntityType.WorkerSkin:
                    return AsWorkerSkin;
                case EntityType.WorkerHairColor:
                    return AsWorkerHairColor;
                case EntityType.WorkerHairStyle:
                    return AsWorkerHairStyle;
            }
            return null;
        }
    }

    /// <summary>
    /// Checks the runtime type in order and uses the first match. Null or any unlisted type falls
    /// through to the default struct, with intId 0 and type at EntityType's zero value.
    /// </summary>
    public static EntityId FromObject(object obj) {
        if (obj is EntityId e) return e.GetCopy();
        if (obj is ItemType i) {
            // An ItemType alone does not say which of the two item tags it needs, so
            // Item.IsItemAgent decides between ItemConveyor and Item.
            if (Item.IsItemAgent(i)) return FromItemConveyor(i);
            return FromItem(i);
        }

        if (obj is BuildingType b) return FromBuilding(b);
        if (obj is RecipeType r) return FromRecipe(r);
        if (obj is StructureType s) return FromStructure(s);
        if (obj is CursorTool c) return FromCursorTool(c);
        if (obj is FarmingAction f) return FromFarmingAction(f);
        if (obj is NaturalResource n) return FromNaturalResource(n);
        if (obj is TerrainType t) return FromTerrain(t);
        if (obj is PlayerActionMode p) return FromPlayerAction(p);
        if (obj is TownSpecialty ts) return FromTownSpecialty(ts);
        if (obj is AccessType a) return FromAccessType(a);
        if (obj is WorkerShirt ws) return FromWorkerShirt(ws);
        if (obj is WorkerSkin wsk) return FromWorkerSkin(wsk);
        if (obj is WorkerHairColor whc) return FromWorkerHairColor(whc);
        if (obj is WorkerHairStyle whs) return FromWorkerHairStyle(whs);
        // Error
        return new EntityId();

    }

    

    /// <summary>
    /// A new value on each read; it equals any EntityId whose number is 0 and whose tag is None.
    /// </summary>
    public static EntityId None { get { return new EntityId(0, EntityType.None); } }



    /// <summary>
    /// These casts never check the tag: reading AsBuilding on an Item id gives a BuildingType with
    /// the item's number. Use the TryAs... methods when the tag is not known.
    /// </summary>
    public BuildingType AsBuilding { get { return (BuildingType)intId; } }
    public StructureType AsStructure { get { return (StructureType)intId; } }
    public RecipeType AsRecipe { get { return (RecipeType)intId; } }
    /// <summary>
    /// Same cast as AsItem; the two differ only in which tag the caller expects.
    /// </summary>
    public ItemType AsItemConveyor { get { return (ItemType)intId; } }
    public ItemType AsItem { get { return (ItemType)intId; } }
    public CursorTool AsCursorTool { get { return (CursorTool)intId; } }
    public FarmingAction AsFarmingAction { get { return (FarmingAction)intId; } }
    public NaturalResource AsNaturalResource { get { return (NaturalResource)intId; } }
    public TerrainType AsTerrain { get { return (TerrainType)intId; } }
    public TownSpecialty AsTownSpecialty { get { return (TownSpecialty)intId; } }
    public PlayerActionMode AsPlayerAction { get { return (PlayerActionMode)intId; } }
    public AccessType AsAccessType { get { return (AccessType)intId; } }

    public WorkerShirt AsWorkerShirt { get { return (WorkerShirt)intId; } }
    public WorkerSkin AsWorkerSkin { get { return (WorkerSkin)intId; } }
    public WorkerHairColor AsWorkerHairColor { get { return (WorkerHairColor)intId; } }
    public WorkerHairStyle AsWorkerHairStyle { get { return (WorkerHairStyle)intId; } }




    public static EntityId FromItem(ItemType t) { return new EntityId((int)t, EntityType.Item); }
    public static EntityId FromBuilding(BuildingType b) { return new EntityId((int)b, EntityType.Building); }
    public static EntityId FromRecipe(RecipeType t) { return new EntityId((int)t, EntityType.Recipe); }
    public static EntityId FromCursorTool(CursorTool t) { return new EntityId((int)t, EntityType.CursorTool); }
    public static EntityId FromStructure(StructureType s) { return new EntityId((int)s, EntityType.Structure); }
    public static EntityId FromFarmingAction(FarmingAction f) { return new EntityId((int)f, EntityType.FarmingAction); }
    public static EntityId FromItemConveyor(ItemType t) { return new EntityId((int)t, EntityType.ItemConveyor); }
    /// <summary>
    /// Stores the NaturalResource that Item.NaturalResourceFromItem returns for the item, not the
    /// item's own number, so the result matches FromNaturalResource on that resource.
    /// </summary>
    public static EntityId FromNaturalResource(ItemType t) { return new EntityId((int)Item.NaturalResourceFromItem(t), EntityType.NaturalResource); }
    public static EntityId FromNaturalResource(NaturalResource t) { return new EntityId((int)t, EntityType.NaturalResource); }
    public static EntityId FromTerrain(TerrainType t) { return new EntityId((int)t, EntityType.Terrain); }
    public static EntityId FromPlayerAction(PlayerActionMode a) { return new EntityId((int)a, EntityType.PlayerAction); }
    public static EntityId FromTownSpecialty(TownSpecialty s) { return new EntityId((int)s, EntityType.TownSpecialty); }
    public static EntityId FromAccessType(AccessType a) { return new EntityId((int)a, EntityType.AccessType); }

    public static EntityId FromWorkerShirt(WorkerShirt t) { return new EntityId((int)t, EntityType.WorkerShirt); }
    public static EntityId FromWorkerSkin(WorkerSkin t) { return new EntityId((int)t, EntityType.WorkerSkin); }
    public static EntityId FromWorkerHairColor(WorkerHairColor t) { return new EntityId((int)t, EntityType.WorkerHairColor); }
    public static EntityId FromWorkerHairStyle(WorkerHairStyle t) { return new EntityId((int)t, EntityType.WorkerHairStyle); }


    /// <summary>
    /// Threshold for custom entries; isCustom compares against it for every tag.
    /// </summary>
    public const int customItemOffset = 1000000;
    /// <summary>
    /// Example: intId 1000000 gives true and 999999 gives false, whatever the tag.
    /// </summary>
    public bool isCustom { get { return intId >= customItemOffset; } }
    
    /// <summary>
    /// Each TryAs... method returns true with the cast value only when the tag matches. Otherwise
    /// it returns false and writes a fallback, which is None for most enums.
    /// </summary>
    public bool TryAsBuilding(out BuildingType b) {
        if (type == EntityType.Building) {
            b = (BuildingType)intId;
            return true;
        }
        b = BuildingType.None;
        return false;
    }
    public bool TryAsStructure(out StructureType s) {
        if (type == EntityType.Structure) {
            s = (StructureType)intId;
            return true;
        }
        s = StructureType.None;
        return false;
    }
    public bool TryAsRecipe(out RecipeType r) {
        if (type == EntityType.Recipe) {
            r = (RecipeType)intId;
            return true;
        }
        r = RecipeType.None;
        return false;
    }
    public bool TryAsItem(out ItemType i) {
        if (type == EntityType.Item) {
            i = (ItemType)intId;
            return true;
        }
        i = ItemType.None;
        return false;
    }
    /// <summary>
    /// Accepts only the ItemConveyor tag; a plain Item id returns false here, while AsGenericItem
    /// accepts both.
    /// </summary>
    public bool TryAsConveyor(out ItemType i) {
        if (type == EntityType.ItemConveyor) {
            i = (ItemType)intId;
            return true;
        }
        i = ItemType.None;
        return false;
    }
    public bool TryAsCursorTool(out CursorTool i) {
        if (type == EntityType.CursorTool) {
            i = (CursorTool)intId;
            return true;
        }
        i = CursorTool.None;
        return false;
    }
    public bool TryAsFarmingAction(out FarmingAction i) {
        if (type == EntityType.FarmingAction) {
            i = (FarmingAction)intId;
            return true;
        }
        i = FarmingAction.None;
        return false;
    }
    public bool TryAsNaturalResource(out NaturalResource i) {
        if (type == EntityType.NaturalResource) {
            i = (NaturalResource)intId;
            return true;
        }
        i = NaturalResource.None;
        return false;
    }
    public bool TryAsTerrain(out TerrainType i) {
        if (type == EntityType.Terrain) {
            i = (TerrainType)intId;
            return true;
        }
        // The fallback here is Grass, not None, so callers must check the return value instead of
        // comparing the out value to a "none" value.
        i = TerrainType.Grass;
        return false;
    }
    public bool TryAsPlayerAction(out PlayerActionMode a) {
        if (type == EntityType.PlayerAction) {
            a = (PlayerActionMode)intId;
            return true;
        }
        a = PlayerActionMode.None;
        return false;
    }
    public bool TryAsTownSpecialty(out TownSpecialty s) {
        if (type == EntityType.TownSpecialty) {
            s = (TownSpecialty)intId;
            return true;
        }
        s = TownSpecialty.None;
        return false;
    }
    public bool TryAsAccessType(out AccessType t) {
        if (type == EntityType.AccessType) {
            t = (AccessType)intId;
            return true;
        }
        // The fallback is InOut, an ordinary value, so a false return cannot be detected from the
        // out value.
        t = AccessType.InOut;
        return false;
    }
    public bool TryAsWorkerShirt(out WorkerShirt t) {
        if (type == EntityType.WorkerShirt) {
            t = (WorkerShirt)intId;
            return true;
        }
        t = WorkerShirt.None;
        return false;
    }
    public bool TryAsWorkerSkin(out WorkerSkin t) {
        if (type == EntityType.WorkerSkin) {
            t = (WorkerSkin)intId;
            return true;
        }
        t = WorkerSkin.None;
        return false;
    }
    public bool TryAsWorkerHairColor(out WorkerHairColor t) {
        if (type == EntityType.WorkerHairColor) {
            t = (WorkerHairColor)intId;
            return true;
        }
        t = WorkerHairColor.None;
        return false;
    }
    public bool TryAsWorkerHairStyle(out WorkerHairStyle t) {
        if (type == EntityType.WorkerHairStyle) {
            t = (WorkerHairStyle)intId;
            return true;
        }
        t = WorkerHairStyle.None;
        return false;
    }

    /// <summary>
    /// Buildings print in a short form. Other ids print the number, the tag and the AsObject value.
    /// With the None tag, AsObject is null and the concatenation leaves the part after "= " empty.
    /// </summary>
    public override string ToString() {
        if (TryAsBuilding(out var building)) return "EntityID " + building;
        return "Id:" + intId + "/" + type + " = " + AsObject; 
    }

    /// <summary>
    /// True only for the Item tag; an ItemConveyor id with the same number returns false.
    /// </summary>
    public bool IsItem(ItemType testItem) {
        return TryAsItem(out var item) && item == testItem;

    }
    

    /// <summary>
    /// Accepts both item tags. Example: an ItemConveyor id with intId 7 returns ItemType 7, while a
    /// Building id returns ItemType.None.
    /// </summary>
    public ItemType AsGenericItem() {
        if (type == EntityType.Item || type == EntityType.ItemConveyor) return (ItemType)intId;
        return ItemType.None;
    }

    

    
}
