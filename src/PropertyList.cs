/*
 * Stores an entity's saved settings as a string-keyed dictionary of FlexData that is created on
 * the first write. Typed setters encode each value: enums as ints, positions as strings, and lists
 * and recipes as nested FlexData lists or dictionaries. All of them write through SetData. Typed
 * getters read through TryGetProperty and accept several encodings, including older string forms.
 * They fall back to a default when a key is missing or unreadable. Before FullSerializer
 * deserializes a PropertyList, PropertyListProcessor rewrites a saved list of BehaviorProperty
 * entries into the dictionary shape that the properties field expects.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using FullSerializer;
using UnityEngine;

// Static state data structure for associating properties with an entity
// When an entity with a PropertyList is deserialized, each saved property is
// converted from FlexData into a concrete type
[Serializable]
[fsObject(Processor = typeof(PropertyListProcessor))]
public class PropertyList {

    /// <summary>
    /// Stays null until the first SetData call, and every accessor in this class checks for null
    /// first, so an entity with no saved settings never allocates a dictionary.
    /// </summary>
    public Dictionary<String, FlexData> properties;

    /// <summary>
    /// Only values greater than zero are written; zero or a negative value leaves any existing
    /// entry under the key as it was, so an earlier saved value is not cleared.
    /// </summary>
    public void SetIntIfNonzero(string key, int value) {
	if (value > 0) {
	    SetData(key, new FlexData(value));
	}
    }

    public void SetInt(string key, int value) {
	SetData(key, new FlexData(value));
    }

    /// <summary>
    /// The direction is stored as its int value, which GetMoveDir and TryGetMoveDir cast back.
    /// </summary>
    public void SetMoveDir(string key, MoveDir value) {
	SetInt(key, (int)value);
    }
    
    public void RemoveProperty(string keyToRemove) {
	properties?.Remove(keyToRemove);
    }

    /// <summary>
    /// Has the same effect as SetInt: it adds the entry or overwrites the one already under the
    /// key.
    /// </summary>
    public void UpdateInt(string key, int value) {
	SetData(key, new FlexData(value));
    }

    public void SetFloat(string key, float value) {
	SetData(key, new FlexData(value));
    }

    public void SetBool(string key, bool value) {
	SetData(key, new FlexData(value));
    }

    /// <summary>
    /// A null item writes nothing, so the key keeps whatever it held before.
    /// </summary>
    public void SetBool(string key, PropertyItem<bool> propertyItem) {
	if (propertyItem != null) {
	    SetData(key, new FlexData(propertyItem.value));
	}
    }

    // If the bool is currently true, set the setting to true in this data set
    // Otherwise ignore this data (can you set something from enabled to disabled
    // by removing it, which isn't always desired
    public void SetBoolIf(string key, PropertyItem<bool> propertyItem) {
	if (propertyItem != null && propertyItem.value) {
	    SetData(key, new FlexData(true));
	}
    }

    /// <summary>
    /// Only a conveyor that also implements ITargetable is stored, by its targetID; any other
    /// conveyor, or null, writes nothing.
    /// </summary>
    public void SetTarget(string key, ItemConveyor target) {
	if (target is ITargetable targetable) {
	    SetTarget(key, targetable);
	}
    }

    public void SetTarget(string key, ITargetable target) {
	if (target == null) {
	    return;
	}

	SetTargetId(key, target.targetID);
    }

    /// <summary>
    /// Target ids are written as ints; TryGetTargetId and BehaviorTargetForProperty also accept an
    /// id written as a string.
    /// </summary>
    public void SetTargetId(string key, int targetId) {
        var flexData = new FlexData(targetId);
	SetData(key, flexData);
    }

    public void SetProperty(string key, string value) {
	SetData(key, new FlexData(value));
    }

    /// <summary>
    /// Joins each position's GridPos.Write text with ';', so two positions become "first;second",
    /// which PosListForProperty splits back apart; value must not be null.
    /// </summary>
    public void SetPosList(string key, List<GridPos> value) {
	var builder = new StringBuilder();
	for (int i = 0; i < value.Count; i++) {
	    if (i > 0) {
		builder.Append(";");
	    }
	    builder.Append(GridPos.Write(value[i]));
	}
	SetData(key, new FlexData(builder.ToString()));
    }

    public void SetItem(string key, ItemType item) {
	SetData(key, new FlexData((int)item));
    }


    /// <summary>
    /// Each item is written as its int value inside a FlexData list, which ItemListForProperty
    /// reads back; a null list writes nothing.
    /// </summary>
    public void SetItemList(string key, List<ItemType> value) {
	if (value == null) {
	    return;
	}
	var dataList = new List<FlexData>(value.Count);
	foreach (var t in value) {
	    dataList.Add(new FlexData((int)t));
	}
	SetData(key, new FlexData(dataList));
    }

    public void SetPosition(string key, GridPos value) {
	SetData(key, new FlexData(GridPos.Write(value)));
    }

    /// <summary>
    /// Every typed setter funnels through here; the dictionary indexer replaces any earlier value
    /// under the same key instead of throwing on a duplicate key.
    /// </summary>
    protected void SetData(string key, FlexData data) {
	// Don't remove the key if the value is the default
	// This way a value can be set to the default, and it is kept
	// with the table
	if (properties == null) {
	    properties = new Dictionary<string, FlexData>();
	}
	properties[key] = data;
    }

    public bool HasProperty(string key) {
	return properties != null && properties.ContainsKey(key);
    }

    /// <summary>
    /// A key that is present but holds null counts as missing here, so every reader built on this
    /// method treats it like an absent key, while HasProperty still reports it as present.
    /// </summary>
    public bool TryGetProperty(string key, out FlexData property) {
	if (properties == null) {
	    property = null;
	    return false;
	}
	return properties.TryGetValue(key, out property) && property != null;
	
    }

    /// <summary>
    /// A null node removes the key instead of storing an empty value.
    /// </summary>
    public void SetNodeProperty(string key, NavData node) {
	if (node == null) {
	    RemoveProperty(key);
	    return;
	}
	SetData(key, new FlexData(node.SerializedValue()));
    }

    /// <summary>
    /// Accepts exactly three elements, read in order as x, y and z floats; any other count gives
    /// false and a zero vector.
    /// </summary>
    bool TryGetVector(List<FlexData> dataList, out Vector3 result) {
        if (dataList.Count != 3) {
            result = Vector3.zero;
            return false;
        }
        result = new Vector3(dataList[0].AsFloat(), dataList[1].AsFloat(), dataList[2].AsFloat());
        return true;
    }
    
    /// <summary>
    /// Reads two encodings: a string goes through NavData.DeserializedNode, and a three-float list
    /// fills the worldVector of a node taken from NavManager's node pool. Anything else, or a
    /// missing key, gives null.
    /// </summary>
    public NavData GetNode(string key) {
	if (properties != null && properties.TryGetValue(key, out var data)) {
	    if (data.TryAsString(out var str)) {
		// backwards compatibility
		return NavData.DeserializedNode(str);
	    }
            if (data.TryAsList(out var dataList) && TryGetVector(dataList, out var vector)) {
                var result = NavManager.Instance.navNodePool.Get();
                result.navMetadata.worldVector = vector;
                return result;
            }
	}
	return null;
    }

    /// <summary>
    /// Reads only the string encoding, so a node stored as a three-float list gives false here,
    /// although GetNode would decode it.
    /// </summary>
    public bool TryGetNode(string key, out NavData result) {
	if (TryGetString(key, out var str)) {
	    result = NavData.DeserializedNode(str);
	    return result != null;
	}
	result = null;
	return false;
    }

    /// <summary>
    /// A missing or unparsable value gives GridPos.Zero, which a caller cannot tell apart from a
    /// stored zero position.
    /// </summary>
    public GridPos PosForProperty(string key) {
	string stringValue;
	if (TryGetString(key, out stringValue)) {
	    GridPos result;
	    if (GridPos.TryReadPosition(stringValue, out result)) {
		return result;
	    }
	}
	return GridPos.Zero;
    }

    /// <summary>
    /// Returns true whenever the key holds a string, whatever PositionData.ReadVector makes of that
    /// string.
    /// </summary>
    public bool TryGetVectorForProperty(string key, out Vector3 result) {
        if (TryGetString(key, out var stringValue)) {
            result = PositionData.ReadVector(stringValue);
            return true;
        }
        result = Vector3.zero;
        return false;
    }

    /// <summary>
    /// A string is parsed with NumberStyles.Any in the invariant culture, so " 1,000 " gives 1000.
    /// An int is taken as it is. A bool, a float or a failed parse gives false with result 0.
    /// </summary>
    public bool TryGetInt(string key, out int result) {
	result = 0;
	if (TryGetProperty(key, out var prop)) {
	    if (prop.TryAsString(out var str)) {
		return Int32.TryParse(str, NumberStyles.Any, CultureInfo.InvariantCulture, out result);
	    }
	    else if (prop.TryAsInt(out var intVal)) {
		result = intVal;
		return true;
	    }
	} 
	return false;
    }

    /// <summary>
    /// A string is parsed with default int parsing. On a missing key, a failed parse or any other
    /// type, targetId is set to int.MaxValue and the method returns false.
    /// </summary>
    public bool TryGetTargetId(string key, out int targetId) {
	if (TryGetProperty(key, out var prop)) {
	    if (prop.TryAsString(out var targetString)) {
		if (Int32.TryParse(targetString, out var potentialTargetId)) {
		    targetId = potentialTargetId;
		    return true;
		}
	    }
	    else if (prop.TryAsInt(out var intVal)) {
		targetId = intVal;
		return true;
	    }
	}
	targetId = int.MaxValue;
	return false;
    }

    /// <summary>
    /// Resolves the stored id, whether an int or a numeric string, through TargetManager.Get. It
    /// gives null when the key is missing, the id can't be parsed, or the target found is not a
    /// BehaviorTarget.
    /// </summary>
    public BehaviorTarget BehaviorTargetForProperty(string key) {
	if (TryGetProperty(key, out var data)) {
	    if (data.TryAsString(out var str)) {
		// legacy format
		if (int.TryParse(str, out var targetID)) {
		    if (TargetManager.Get(targetID) is BehaviorTarget behaviorTarget) {
			return behaviorTarget;
		    }
		}
	    } else if (data.TryAsInt(out var intVal)) {
		if (TargetManager.Get(intVal) is BehaviorTarget behaviorTarget) {
		    return behaviorTarget;
		}
	    }
	}
	return null;
    }
    
    public string StringProperty(string key) {
	if (TryGetString(key, out var result)) {
	    return result;
	}
	return null;
    }

    /// <summary>
    /// A missing or unreadable value gives 0, just like a stored 0.
    /// </summary>
    public int GetInt(string key) {
	if (TryGetInt(key, out int result)) {
	    return result;
	}
	return 0;
    }

    /// <summary>
    /// The stored int is cast without checking that it names a defined ItemType; a missing key
    /// gives ItemType.None.
    /// </summary>
    public ItemType GetItem(string key) {
	int val;
	if (TryGetInt(key, out val)) {
	    return (ItemType) val;
	}
	return ItemType.None;
    }
    
    public MoveDir GetMoveDir(string key) {
	int val;
	if (TryGetInt(key, out val)) {
	    return (MoveDir)val;
	}
	return MoveDir.None;
    }

    /// <summary>
    /// The bool result reports only whether an int was read, not whether it is a defined MoveDir
    /// value.
    /// </summary>
    public bool TryGetMoveDir(string key, out MoveDir d) {
	int val;
	if (TryGetInt(key, out val)) {
	    d = (MoveDir)val;
	    return true;
	}
	d = MoveDir.None;
	return false;
    }

    public float GetFloat(string key) {
	if (TryGetFloat(key, out float result)) {
	    return result;
	}
	return 0;
    }

    /// <summary>
    /// A missing or unreadable value gives false.
    /// </summary>
    public bool GetBool(string key) {
	if (TryGetBool(key, out bool result)) {
	    return result;
	}
	return false;
    }

    // Load the value if it was stored in the PropertyList, otherwise false
    public void InitBool(string key, PropertyItem<bool> propertyItem) {
	if (propertyItem == null) {
	    return;
	}
	
	if (TryGetBool(key, out bool result)) {
	    propertyItem.InitializeValue(result);
	    return;
	}

	// Value isn't in property list, set default
	propertyItem.InitializeValue(false);
    }
    
    // Load the value if it was stored in the PropertyList, otherwise leave as default
    public void InitBoolIf(string key, PropertyItem<bool> propertyItem) {
	// Unlike InitBool, a missing key leaves the item's current value untouched; a null item is
	// tolerated.
	if (TryGetBool(key, out bool result)) {
	    propertyItem?.InitializeValue(result);
	}
    }

    /// <summary>
    /// The checks run in order: bool, then int (non-zero is true), then string (anything but "0" is
    /// true, so "false" and "" both read as true), then float (greater than zero is true, so -1.0
    /// reads as false).
    /// </summary>
    public bool TryGetBool(string key, out bool result) {
	if (TryGetProperty(key, out var prop)) {
	    if (prop.TryAsBool(out result)) {
		return true;
	    } else if (prop.TryAsInt(out var intValue)) {
		result = intValue != 0;
		return true;
	    } else if (prop.TryAsString(out var stringValue)) {
		result = stringValue != "0";
		return true;
	    }
	    else if (prop.TryAsFloat(out var floatValue)) {
		result = floatValue > 0;
		return true;
	    }
	}
	result = false;
	return false;
    }
    
    /// <summary>
    /// A string is handed to GameUtility.ParsedFloat and always counts as success, whatever that
    /// call returns.
    /// </summary>
    public bool TryGetFloat(string key, out float result) {
	if (TryGetProperty(key, out var prop)) {
	    if (prop.TryAsFloat(out result)) {
		return true;
	    }
	    else if (prop.TryAsString(out var stringValue)) {
		result = GameUtility.ParsedFloat(stringValue);
		return true;
	    }
	}
	result = 0;
	return false;
    }

    /// <summary>
    /// Succeeds only for entries stored as strings; ints and other types are not converted.
    /// </summary>
    public bool TryGetString(string key, out string result) {
	if (TryGetProperty(key, out var prop) && prop.TryAsString(out result)) {
	    return true;
	}
	result = null;
	return false;
    }
    
    /// <summary>
    /// The value is split on ';', and pieces that GridPos.TryReadPosition rejects are logged and
    /// skipped. A missing key gives an empty list, never null.
    /// </summary>
    public List<GridPos> PosListForProperty(string key) {
	var posList = new List<GridPos>();
	if (TryGetString(key, out var posString)) {
	    foreach (var pos in posString.Split(";"[0])) {
		GridPos gridPos;
		if (GridPos.TryReadPosition(pos, out gridPos)) {
		    posList.Add(gridPos);
		} else {
		    Debug.LogError("Can't read pos " + pos);
		}
	    }
	}
	return posList;
    }

    /// <summary>
    /// Encodes a recipe as a dictionary with the keys recipeType, inputs, outputs and category;
    /// RecipeFromData reads back the same keys.
    /// </summary>
    FlexData DataFromRecipe(Recipe r) {
	var dict = new Dictionary<String, FlexData>();
	dict.Add("recipeType", new FlexData((int)r.type));
	dict.Add("inputs", DataFromItemList(r.inputs));
	dict.Add("outputs", DataFromItemList(r.outputs));
	dict.Add("category", new FlexData((int)r.category));
	return new FlexData(dict);
    }

    /// <summary>
    /// Any key that is missing or of the wrong type falls back: type None, no inputs or outputs
    /// added, and category left as the Recipe constructor set it. Data that is not a dictionary
    /// gives null.
    /// </summary>
    Recipe RecipeFromData(FlexData d) {
	if (d.TryAsDictionary(out var dictionary)) {
	    var type = RecipeType.None;
	    if (dictionary.TryGetValue("recipeType", out var fdType) && fdType.TryAsInt(out var typeInt)) {
		type = (RecipeType)typeInt;
	    }
	    var r = new Recipe(type);
	    if (dictionary.TryGetValue("inputs", out var inputsList)) { 
		r.inputs.AddList(ItemListFromData(inputsList));
	    }
	    if (dictionary.TryGetValue("outputs", out var outputsList)) {
		r.outputs.AddList(ItemListFromData(outputsList));
	    }
            if (dictionary.TryGetValue("category", out var category) && category.TryAsInt(out var intCat)) {
                r.category = (RecipeCategory) intCat;
            }

	    return r;
	}
	return null;
    }

    /// <summary>
    /// Each dictionary entry becomes a two-element [itemType, count] list through
    /// DataFromItemCount.
    /// </summary>
    FlexData DataFromItemList(ItemList list) {
	
	var dataList = new List<FlexData>();
	foreach (var keyValuePair in list.items) {
	    dataList.Add(DataFromItemCount(keyValuePair.Key, keyValuePair.Value));
	}
	
	return new FlexData(dataList);
    }

    ItemList ItemListFromData(FlexData data) {
	var itemList = new ItemList();
	if (data.TryAsList(out var dataList)) {
	    foreach (var itemCountData in dataList) {
		var itemCount = ItemCountFromData(itemCountData);
		itemList.AddItem(itemCount.itemType, itemCount.count);
	    }
	}
	return itemList;
    }

    FlexData DataFromItemCount(ItemType t, int count) {
	var countDataList = new List<FlexData>{new FlexData((int)t), new FlexData(count)};
	return new FlexData(countDataList);
    }

    /// <summary>
    /// An entry with fewer than two elements, or with parts that aren't ints, becomes ItemType.None
    /// and count 0, and ItemListFromData still passes it to AddItem.
    /// </summary>
    ItemCount ItemCountFromData(FlexData data) {
	var itemType = ItemType.None;
	var count = 0;
	if (data.TryAsList(out var dataList)
	    && dataList.Count >= 2) {
	    if (dataList[0].TryAsInt(out var itemTypeVal)) {
		itemType = (ItemType)itemTypeVal;
	    }
	    if (dataList[1].TryAsInt(out var itemCount)) {
		count = itemCount;
	    }
	}
	return new ItemCount(itemType, count);
    }

    /// <summary>
    /// A filter without flags is written as a bare int, and one with flags as [itemType, flags];
    /// ItemFilterFromData reads both shapes.
    /// </summary>
    public FlexData DataFromItemFilter(ItemFilter f) {
	var itemData = new FlexData((int)f.itemType);
	var filterFlags = f.GetDataFlags();
	if (filterFlags == 0) {
	    return itemData;
	}
	var dataList = new List<FlexData> {itemData, new FlexData(filterFlags)};
	return new FlexData(dataList);
    }

    /// <summary>
    /// Written as [intId, type], with flags appended as a third element only when they are greater
    /// than zero.
    /// </summary>
    public FlexData DataFromEntityFilter(EntityFilter f) {
	var flexData = new List<FlexData> {new FlexData(f.entityId.intId), new FlexData((int)f.entityId.type)};
	if (f.flags > 0) {
	    flexData.Add(new FlexData(f.flags));
	}
	
	return new FlexData(flexData);
    }
    
    /// <summary>
    /// For a bare int, a package type is converted to its unpacked item and marked OnlyAllowPacked.
    /// For the list form, the first int is the item type and an optional second int is loaded as
    /// flags, with no package conversion. Anything else gives null.
    /// </summary>
    public ItemFilter ItemFilterFromData(FlexData data) {
	if (data.TryAsInt(out int intVal)) {
	    var itemType = (ItemType)intVal;
	    if (Item.IsPackage(itemType)) {
		return new ItemFilter(Item.UnpackedItem(itemType)) {filterPackageSetting = FilterPackageSetting.OnlyAllowPacked};
	    }
	    return new ItemFilter(itemType);
	} else if (data.TryAsList(out var dataList)) {
	    var count = dataList.Count;
            if (count >= 1 && dataList[0].TryAsInt(out intVal)) {
                var itemFilter = new ItemFilter((ItemType) intVal);
                if (count >= 2 && dataList[1].TryAsInt(out var flagsVal)) {
                    itemFilter.LoadFlags(flagsVal);
                }

                return itemFilter;
            }
        }

        return null;
    }
    
    /// <summary>
    /// Needs at least two leading ints (id and type); a third int, if present, becomes the flags.
    /// Otherwise the result is null.
    /// </summary>
    public EntityFilter EntityFilterFromData(FlexData data) {
	if (data.TryAsList(out var dataList)) {
	    var count = dataList.Count;
	    if (count >= 2 && dataList[0].TryAsInt(out var entityId) && dataList[1].TryAsInt(out var entityType)) {
		var entityFilter = new EntityFilter(new EntityId(entityId, (EntityType)entityType));
		if (count >= 3 && dataList[2].TryAsInt(out var flags)) {
		    entityFilter.flags = flags;
		}

		return entityFilter;
	    }
	}
	return null;
    }
    
    /// <summary>
    /// Each filter goes through DataFromItemFilter, so GetEntityFilterList reads the entries back
    /// as ItemFilters.
    /// </summary>
    public void SetEntityFilterList(string key, EntityFilterList entityList) {
	if (entityList == null) {
	    return;
	}
	var filtersData = new List<FlexData>();
	foreach (var itemFilter in entityList.filters) {
	    filtersData.Add(DataFromItemFilter(itemFilter));
	}

	SetData(key, new FlexData(filtersData));
    }

    /// <summary>
    /// Reads a list of filters and skips null or None entries, or a single item stored as a string
    /// or an int. CalcProcessingFlags runs whenever entityList is non-null, even when the key is
    /// missing.
    /// </summary>
    public void GetEntityFilterList(string key, EntityFilterList entityList) {
	if (entityList == null) {
	    return;
	}

	if (TryGetProperty(key, out var data)) {
	    if (data.TryAsList(out var filtersData)) {
		foreach (var itemFilterData in filtersData) {
		    var itemFilter = ItemFilterFromData(itemFilterData);
		    if (itemFilter != null && itemFilter.itemType != ItemType.None) {
			entityList.AddInitialEntry(itemFilter);
		    }
		}
	    } else {
		if (data.TryAsString(out var stringValue)) {
		    // Legacy format
		    var legacyItem = Item.Deserialized(stringValue);
		    entityList.InitializeValue(legacyItem);
		}
		else if (data.TryAsInt(out var intValue)) {
		    // Another legacy format
		    var legacyItem = (ItemType) intValue;
		    entityList.InitializeValue(legacyItem);
		}
	    }
	}
	entityList.CalcProcessingFlags();
    }

    public void SetRecipeTypeList(string key, List<RecipeType> list) {
	if (list == null) {
	    return;
	}

	var recipesData = new List<FlexData>();
	foreach (var recipeType in list) {
	    recipesData.Add(new FlexData((int)recipeType));
	}
	
	SetData(key, new FlexData(recipesData));
    }

    /// <summary>
    /// Entries that aren't ints are skipped; whenever the key holds a list the result is true, even
    /// if the returned list is empty.
    /// </summary>
    public bool TryGetRecipeTypeList(string key, out List<RecipeType> result) {
	result = null;
	if (TryGetProperty(key, out var data)
	    && data.TryAsList(out var recipesData)) {
	    result = new List<RecipeType>();
	    foreach (var recipeData in recipesData) {
		if (recipeData.TryAsInt(out var typeInt)) {
		    result.Add((RecipeType)typeInt);
		}
		
	    }
	    return true;
	}
	return false;
    }
    public void SetRecipeList(string key, List<Recipe> list) {
	if (list == null) {
	    return;
	}

	var recipesData = new List<FlexData>();
	foreach (var recipe in list) {
	    recipesData.Add(DataFromRecipe(recipe));
	}
	
	SetData(key, new FlexData(recipesData));
    }

    /// <summary>
    /// Entries that aren't dictionaries are dropped; each decoded recipe gets FinalizeMetadata
    /// before it is added.
    /// </summary>
    public bool TryGetRecipeList(string key, out List<Recipe> result) {
	result = null;
	if (TryGetProperty(key, out var data)
	    && data.TryAsList(out var recipesData)) {
	    result = new List<Recipe>();
	    foreach (var recipeData in recipesData) {
		var recipe = RecipeFromData(recipeData);
		if (recipe != null) {
		    recipe.FinalizeMetadata();
		    result.Add(recipe);
		}
	    }
	    return true;
	}
	return false;
    }

    /// <summary>
    /// Returns null rather than an empty list when the key is missing or is not a list.
    /// </summary>
    public List<Recipe> GetRecipeList(string key) {
	if (TryGetRecipeList(key, out var list)) {
	    return list;
	}
	return null;
    }

    /// <summary>
    /// Accepts an int item type or a string passed to Item.Deserialized; any other type gives
    /// ItemType.None.
    /// </summary>
    public ItemType ItemForData(FlexData d) {
        if (d.TryAsInt(out var intVal)) {
            return (ItemType)intVal;
        }

        if (d.TryAsString(out var stringVal)) {
            return Item.Deserialized(stringVal);
        }
        return ItemType.None;
    }
    
    /// <summary>
    /// Reads either a ';'-joined string of serialized items or the int list written by SetItemList;
    /// a missing key gives an empty list.
    /// </summary>
    public List<ItemType> ItemListForProperty(string key) {
	var itemList = new List<ItemType>();
	if (TryGetProperty(key, out var data)) {
	    if (data.TryAsString(out var str)) {
		foreach (var itemString in str.Split(";"[0])) {
		    itemList.Add(Item.Deserialized(itemString));
		}
	    }
	    else if (data.TryAsList(out var dataList)) {
		foreach (var d in dataList) {
		    itemList.Add(ItemForData(d));
		}
	    }
	}

	return itemList;
    }

    /// <summary>
    /// Only a string value is used, and it must exactly match the name of a member of T; a numeric
    /// string such as "2" matches no name, and the target is then left unchanged.
    /// </summary>
    public void TryLoadEnumProperty<T>(string key, PropertyItem<T> targetProperty) {
	if (TryGetString(key, out var propertyString) 
	    && Enum.IsDefined(typeof(T), propertyString)) {
	    var parsed = (T)Enum.Parse(typeof(T), propertyString);
	    targetProperty.InitializeValue(parsed);
	}
    }
    
    public void TryGetEnumProperty<T>(string key, ref T parsedEnum) {
	if (TryGetString(key, out var propertyString)) {
	    TryLoadEnumFromString(propertyString, ref parsedEnum);
	}
    }
    
    /// <summary>
    /// T must be an enum type, or Enum.IsDefined throws; a null or unmatched string leaves
    /// parsedEnum as it was.
    /// </summary>
    public static void TryLoadEnumFromString<T>(string propertyString, ref T parsedEnum) {
	if (propertyString == null) {
	    return;
	}
	if (Enum.IsDefined(typeof(T), propertyString)) {
	    parsedEnum = (T)Enum.Parse(typeof(T), propertyString);
	}
    }
    
    /// <summary>
    /// Each link is written as a triple [targetId, outputFunction, messageType], the order that
    /// GetLogicLinkArray reads back.
    /// </summary>
    public void SetLogicLinkArray(String key, List<LogicLink> list) {
	if (list == null) {
	    return;
	}

	var fdList = new List<FlexData>();
	foreach (var link in list) {
	    var linkData = new List<FlexData>();
	    linkData.Add(new FlexData(link.targetId));
	    linkData.Add(new FlexData((int)link.outputFunction));
	    linkData.Add(new FlexData((int)link.messageType));
	    fdList.Add(new FlexData(linkData));
	}
	SetData(key, new FlexData(fdList));
    }

    /// <summary>
    /// Appends to targetList without clearing it; links whose first three parts aren't ints are
    /// skipped.
    /// </summary>
    public void GetLogicLinkArray(String key, List<LogicLink> targetList) {
	if (TryGetProperty(key, out var listProp) 
	    && listProp.TryAsList(out var linksListData)) {
	    foreach (var linkData in linksListData) {
		if (linkData.TryAsList(out var linkList)
		    && linkList[0].TryAsInt(out var targetID) 
		    && linkList[1].TryAsInt(out var fnInt)
		    && linkList[2].TryAsInt(out var msgTypeInt)) {
		    var logicLink = new LogicLink(targetID, (LogicOutputFunction)fnInt, (LogicMessageType)msgTypeInt);
		    targetList.Add(logicLink);  
		}
	    }
	}
    }

    /// <summary>
    /// Each element's text form is joined with the separator, so the list [1, 2, 3] with ',' is
    /// stored as "1,2,3".
    /// </summary>
    public void SetList<T>(String key, List<T> list, char separatorChar) {
	if (list == null) {
	    return;
	}

	var values = new StringBuilder();
	bool firstIter = true;
	foreach (T t in list) {
	    if (!firstIter) {
		values.Append(separatorChar);
	    }
	    values.Append(t);
	    firstIter = false;
	}
	SetData(key, new FlexData(values.ToString()));
    }

    /// <summary>
    /// Converts each piece with Convert.ChangeType, so "1,2,3" with ',' and T as int gives [1, 2,
    /// 3]. An empty string or a missing key gives null, and a piece that can't be converted throws.
    /// </summary>
    public List<T> GetList<T>(String key, char separatorChar) {
	if (TryGetString(key, out var propertyString)) {
	    if (propertyString.Length == 0) {
		return null;
	    }
	    return propertyString?.Split(separatorChar).Select(x => (T) Convert.ChangeType(x, typeof(T))).ToList();
	}
	return null;
    }

    /// <summary>
    /// Empties the existing dictionary but keeps the same instance.
    /// </summary>
    public virtual void Clear() {
	properties?.Clear();
    }

    /// <summary>
    /// Does nothing here; subclasses may override it.
    /// </summary>
    public virtual void RotateData(bool reverse) {}

}

/// <summary>
/// PropertyList's fsObject attribute names this processor, so it runs for every PropertyList that
/// FullSerializer deserializes.
/// </summary>
public class PropertyListProcessor : fsObjectProcessor {

    public override void OnBeforeDeserialize(Type storageType, ref fsData data) {
	// If it's not a dictionary, do nothing. FS will throw an error value eventually
	if (data.IsDictionary) {
	    var baseDict = data.AsDictionary;
	    
	    // The short key "p" is tried only when "properties" was not converted, for example when it
	    // is already a dictionary or is absent.
	    if (!TryConvertPropertyData(baseDict, "properties")) {
		// backwards compatibility
		TryConvertPropertyData(baseDict, "p");
	    }
	}
    }

    /// <summary>
    /// Acts only when the value under key is a list. Each element is deserialized as a
    /// BehaviorProperty and stored by its key, with a later duplicate key overwriting an earlier
    /// one. The list is replaced in place with the resulting dictionary so that normal
    /// deserialization of properties can read it.
    /// </summary>
    static bool TryConvertPropertyData(Dictionary<string, fsData> dictionary, string key) {
	if (dictionary.TryGetValue(key, out var propertyList) 
	    && propertyList.IsList) {
	    var list = propertyList.AsList;
	    var outputDictionary = new Dictionary<string, fsData>();
	    foreach (var property in list) {
		object o = null;
		FileManager.serializer.TryDeserialize(property, typeof(BehaviorProperty), null, ref o);
		var behaviorProperty = (BehaviorProperty)o;
		outputDictionary[behaviorProperty.key] = new fsData(behaviorProperty.value);
	    }
	    dictionary[key] = new fsData(outputDictionary);
	    return true;
	}
	return false;
    }
}
