/*
 * Holds one value from any of several enums as a raw int plus an EnumType tag, so a single slot
 * can carry an item, natural resource, building, structure, farming action or cursor tool. The
 * setters and LoadObject always write both fields together. The GetAs methods cast the int without
 * checking the tag, so callers read type first. GetAsObject boxes the value back into its enum
 * type for pickers, and GetSprite uses the tag to choose the IconManager lookup.
 */
using UnityEngine;

public class EnumObject
{
    private int _enumValue = 0;
    private EnumType _type = EnumType.None;     // Required to distingush 1 for CursorTool.FBuild from 1 for ItemType.Cup for example

    public void SetItem(ItemType t)
    {
        _enumValue = (int)t;
        _type = EnumType.Item;
    }

    /// <summary>
    /// Stores the same ItemType as SetItem but with the NaturalResource tag. That tag changes only
    /// the sprite lookup in GetSprite, because GetAsObject returns an ItemType for both tags.
    /// </summary>
    public void SetNaturalResource(ItemType t)
    {
        _enumValue = (int)t;
        _type = EnumType.NaturalResource;
    }

    public void Set(BuildingType t)
    {
        _enumValue = (int)t;
        _type = EnumType.Building;
    }

    public void Set(StructureType t)
    {
        _enumValue = (int)t;
        _type = EnumType.Structure;
    }

    public void Set(FarmingAction t)
    {
        _enumValue = (int)t;
        _type = EnumType.FarmingTool;
    }

    public void Set(CursorTool t)
    {
        _enumValue = (int)t;
        _type = EnumType.CursorTool;
    }

    public EnumType type { get { return _type; } }

    /// <summary>
    /// No tag check: a Building-tagged value of 1 read here comes back as ItemType 1.
    /// </summary>
    public ItemType GetAsItem()
    {
        return (ItemType)_enumValue;
    }

    public BuildingType GetAsBuilding()
    {
        return (BuildingType)_enumValue;
    }

    public StructureType GetAsStructure()
    {
        return (StructureType)_enumValue;
    }

    public FarmingAction GetAsFarmingAction()
    {
        return (FarmingAction)_enumValue;
    }

    public CursorTool GetAsCursorTool()
    {
        return (CursorTool)_enumValue;
    }

    /// <summary>
    /// Leaves the same state as a new instance or LoadObject(null).
    /// </summary>
    public void Clear()
    {
        _enumValue = 0;
        _type = EnumType.None;
    }

    public bool IsAssigned()
    {
        return _type != EnumType.None;
    }

    /// <summary>
    /// Matches the exact runtime type of the boxed enum. A non-null object of any other type falls
    /// through every branch and keeps the previous value and tag. An ItemType always loads as Item,
    /// never NaturalResource, so a NaturalResource passed out through GetAsObject and back comes in
    /// as Item.
    /// </summary>
    public void LoadObject(System.Object obj)
    {
        if (obj == null)
        {
            _enumValue = 0;
            _type = EnumType.None;
            return;
        }

        if (obj.GetType() == typeof(ItemType))
        {
            var t = (ItemType)obj;
            _enumValue = (int)t;
            _type = EnumType.Item;
        }
        else if (obj.GetType() == typeof(BuildingType))
        {
            var t = (BuildingType)obj;
            _enumValue = (int)t;
            _type = EnumType.Building;
        }
        else if (obj.GetType() == typeof(StructureType))
        {
            var t = (StructureType)obj;
            _enumValue = (int)t;
            _type = EnumType.Structure;
        }
        else if (obj.GetType() == typeof(FarmingAction))
        {
            var t = (FarmingAction)obj;
            _enumValue = (int)t;
            _type = EnumType.FarmingTool;
        }
        else if (obj.GetType() == typeof(CursorTool))
        {
            var t = (CursorTool)obj;
            _enumValue = (int)t;
            _type = EnumType.CursorTool;
        }
    }

    // Used to pass a value to pickers and get a value back
    public System.Object GetAsObject()
    {
        switch (_type)
        {
            case EnumType.Item:
            case EnumType.NaturalResource:
                return (ItemType)_enumValue;
            case EnumType.Building:
                return (BuildingType)_enumValue;
            case EnumType.Structure:
                return (StructureType)_enumValue;
            case EnumType.FarmingTool:
                return (FarmingAction)_enumValue;
            case EnumType.CursorTool:
                return (CursorTool)_enumValue;
        }
        // Reached for the None tag, matching what LoadObject(null) stores for an empty slot.
        return null;
    }

    // Used in debugging
    override public string ToString()
    {
        // Shows only the raw int, not the tag, so equal numbers from different enums print the
        // same.
        return string.Format("[EnumObject: value={0}]", _enumValue);
    }

    public Sprite GetSprite()
    {
        switch (type)
        {
            case EnumType.Item:
                return IconManager.SpriteForItem(GetAsItem());
            case EnumType.NaturalResource:
                return IconManager.SpriteForNaturalResource(GetAsItem());
            case EnumType.Building:
                return IconManager.SpriteForBuilding(GetAsBuilding());
            case EnumType.Structure:
                return IconManager.SpriteForStructure(GetAsStructure());
            case EnumType.FarmingTool:
                return IconManager.SpriteForFarmAction(GetAsFarmingAction());
            case EnumType.CursorTool:
                return IconManager.SpriteForCursorTool(GetAsCursorTool());
        }
        // An unassigned slot has no sprite.
        return null;
    }

}
