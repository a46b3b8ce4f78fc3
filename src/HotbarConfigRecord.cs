/*
 * Stores a hotbar layout as a map from slot number to the entity held there, plus an assigned
 * slot, and converts it to and from a HotbarConfigData property bag. GetData writes each filled
 * slot from 1 to 20 as a "slotN" property holding a one-letter kind prefix, a semicolon and the
 * entity's integer id. LoadFromData reads those properties back, choosing the EntityId factory by
 * the prefix, so the two methods must keep the same prefixes.
 */
using System.Collections.Generic;

public class HotbarConfigRecord {
    public int assignedSlot;

    /// <summary>
    /// Keys are slot numbers; only keys 1 to 20 are saved or loaded by GetData and LoadFromData.
    /// </summary>
    public readonly Dictionary<int, EntityId> items;

    ///////////////////////////////////////////////////////////

    public HotbarConfigRecord() {
        this.items = new Dictionary<int, EntityId>();
    }

    public HotbarConfigRecord(params object[] initialItems) {
        this.items = new Dictionary<int, EntityId>();
        if(initialItems!=null){
            // Slots are numbered from 1, so with two arguments initialItems[0] lands in slot 1 and
            // initialItems[1] in slot 2; a null array leaves the map empty.
            for(int i=0; i<initialItems.Length; ++i) {
                items[i+1] = EntityId.FromObject(initialItems[i]);
            }
        }
    }

    public HotbarConfigData GetData() {
        HotbarConfigData configData = new HotbarConfigData();
        configData.assignedSlot = this.assignedSlot;
        // Keys outside 1 to 20 are never written. Entities of any type not matched below leave
        // their slot out of the data.
        for(int i=1; i<=20; ++i) {
            if(this.items.TryGetValue(i, out EntityId id)) {
                _ = id.AsObject;
                
                // Example: a Building with intId 5 in slot 3 becomes property "slot3" = "b;5".
                if(id.type==EntityType.Building) {
                    configData.SetProperty("slot"+i, "b;"+id.intId);
                }
                else if(id.type==EntityType.Structure) {
                    configData.SetProperty("slot"+i, "s;"+id.intId);
                }
                else if(id.type==EntityType.CursorTool) {
                    configData.SetProperty("slot"+i, "c;"+id.intId);
                }
                else if(id.type==EntityType.Item || id.type==EntityType.ItemConveyor) {
                    configData.SetProperty("slot"+i, "i;"+id.intId);
                }
                else if(id.type==EntityType.FarmingAction) {
                    configData.SetProperty("slot"+i, "f;"+id.intId);
                }
                else if(id.type==EntityType.NaturalResource) {
                    configData.SetProperty("slot"+i, "r;"+id.intId);
                }
            }
        }
        return configData;
    }

    /// <summary>
    /// Existing entries are not cleared first: slots with no property keep their old entity, and
    /// loaded slots overwrite.
    /// </summary>
    public void LoadFromData(HotbarConfigData data) {
        this.assignedSlot = data.assignedSlot;
        for(int i=1; i<=20; ++i) {
            string key = "slot"+i;
            if(data.TryGetString(key, out string info)) {
                string[] s = info.Split(';');
                string slotData = s[1];
                if(s[0]=="b") {
                    // The numeric form written by GetData is tried first; if it does not parse as
                    // an int, the text is read as an enum name through Data.TryParse.
                    if(GameUtility.TryParse(slotData, out int intVal)) {
                        items[i] = EntityId.FromBuilding((BuildingType)intVal);
                    }
                    else if(Data.TryParse(slotData, out BuildingType enumVal)) {
                        items[i] = EntityId.FromBuilding(enumVal);
                    }
                }
                else if(s[0]=="s") {
                    if(GameUtility.TryParse(slotData, out int intVal)) {
                        items[i] = EntityId.FromStructure((StructureType)intVal);
                    }
                    else if(Data.TryParse(slotData, out StructureType enumVal)) {
                        items[i] = EntityId.FromStructure(enumVal);
                    }
                }
                else if(s[0]=="c") {
                    if(GameUtility.TryParse(slotData, out int intVal)) {
                        items[i] = EntityId.FromCursorTool((CursorTool)intVal);
                    }
                    else if(Data.TryParse(slotData, out CursorTool enumVal)) {
                        items[i] = EntityId.FromCursorTool(enumVal);
                    }
                }
                else if(s[0]=="i") {
                    // Example: "i;7" gives ItemType 7, stored as an ItemConveyor if IsItemAgent
                    // says so, otherwise as a plain Item.
                    if(GameUtility.TryParse(slotData, out int intVal)) {
                        if(Item.IsItemAgent((ItemType)intVal)) {
                            items[i] = EntityId.FromItemConveyor((ItemType)intVal);
                        }
                        else {
                            items[i] = EntityId.FromItem((ItemType)intVal);
                        }
                    }
                    else if(Data.TryParse(slotData, out ItemType enumVal)) {
                        if(Item.IsItemAgent(enumVal)) {
                            items[i] = EntityId.FromItemConveyor(enumVal);
                        }
                        else {
                            items[i] = EntityId.FromItem(enumVal);
                        }
                    }
                }
                else if(s[0]=="f") {
                    if(GameUtility.TryParse(slotData, out int intVal)) {
                        items[i] = EntityId.FromFarmingAction((FarmingAction)intVal);
                    }
                    else if(Data.TryParse(slotData, out FarmingAction enumVal)) {
                        items[i] = EntityId.FromFarmingAction(enumVal);
                    }
                }
                else if(s[0]=="r") {
                    if(GameUtility.TryParse(slotData, out int intVal)) {
                        items[i] = EntityId.FromNaturalResource((NaturalResource)intVal);
                    }
                    else if(Data.TryParse(slotData, out NaturalResource enumVal)) {
                        items[i] = EntityId.FromNaturalResource(enumVal);
                    }
                }
            }
        }
    }
}
