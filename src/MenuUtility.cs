/*
 * Builds the selection-panel UI for game entities: section headers (StatusGroup) placed under a
 * caller's Transform and filled with grid items for inventory slots, item filters, toggles,
 * numeric settings, progress bars, market and house happiness figures, and tooltip rows. The class
 * keeps no state of its own. Every prefab and shared handler is read from the Menu.Instance
 * singleton, so the Menu must exist before any helper runs. The usual path is that a public
 * Draw/Show/Add method creates a header with an AddStatusGroup overload, then adds items through
 * Menu.InstantiatedGridItem and loads each one with a Configurable* wrapper around a property of
 * the entity. Many helpers also point the header's onSelectedDelegate at a child item's
 * RemoteTrigger, so clicking the header acts on that item. A header's source (key, slot type or
 * item type) is set before Init runs.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Static and stateless. Each call builds new GameObjects under the Transform it is given and never
/// removes or reuses earlier ones, so a caller redrawing a panel must clear the old children
/// itself.
/// </summary>
public static class MenuUtility
{
    /// <summary>
    /// Shorthand for Menu.Instance, read again on every access, so these helpers always use the
    /// current Menu object rather than a reference stored earlier.
    /// </summary>
    private static Menu m
    {
        get
        {
            return Menu.Instance;
        }
    }

    /// <summary>
    /// Slot-count threshold used only by DrawSlotGroup: more slots of one type than this switch the
    /// list layout to a grid.
    /// </summary>
    const int gridWidth = 5;

    /// <summary>
    /// These four prefab properties read through Menu.Instance.selectionPanel on each access.
    /// AddItemFilter instead takes the trigger prefab from the Menu object itself
    /// (m.triggerTypeGridItemPrefab), which is a different field from this one.
    /// </summary>
    private static GameObject triggerTypeGridItemPrefab { get { return Menu.Instance.selectionPanel.triggerTypeGridItemPrefab; } }
    private static GameObject configurableLabelGridItemPrefab { get { return Menu.Instance.selectionPanel.configurableLabelGridItemPrefab; } }
    private static GameObject labelGridItemPrefab { get { return Menu.Instance.selectionPanel.labelGridItemPrefab; } }
    private static GameObject chargeProgressItemPrefab { get { return Menu.Instance.selectionPanel.chargeProgressItemPrefab; } }

    /// <summary>
    /// Instantiates the status-group prefab under targetTransform and returns its StatusGroup
    /// component without calling Init. The three overloads below call this, set one header source,
    /// then call Init. Callers that use this bare form directly, such as the header-less toggle
    /// groups in ShowConfigGrid, get a group that never has Init called here.
    /// </summary>
    public static StatusGroup AddStatusGroup(Transform targetTransform)
    {
        GameObject go = GameObject.Instantiate(m.statusGroupPrefab, targetTransform);
        StatusGroup si = go.GetComponent<StatusGroup>();
        return si;
    }

    /// <summary>
    /// Header taken from a localization key. Init runs only after the key is assigned, so whatever
    /// Init builds already sees it.
    /// </summary>
    public static StatusGroup AddStatusGroup(Transform targetTransform, string localizationKey)
    {
        StatusGroup sg = AddStatusGroup(targetTransform);
        sg.localizationKey = localizationKey;
        sg.Init();
        return sg;
    }

    /// <summary>
    /// Header taken from a slot type. DrawSlotGroup passes SlotType.None here for resource slots.
    /// </summary>
    public static StatusGroup AddStatusGroup(Transform targetTransform, SlotType headerSlot)
    {
        StatusGroup sg = AddStatusGroup(targetTransform);
        sg.localizationSourceSlotType = headerSlot;
        sg.Init();
        return sg;
    }

    /// <summary>
    /// Header taken from an item type, for example ItemType.FilterFuel for rail-cart fuel or a
    /// satisfaction category in the market detail views.
    /// </summary>
    public static StatusGroup AddStatusGroup(Transform targetTransform, ItemType headerItem)
    {
        StatusGroup sg = AddStatusGroup(targetTransform);
        sg.localizedItem = headerItem;
        sg.Init();
        return sg;
    }

    /// <summary>
    /// Adds one list-style inventory slot row to targetGroup and loads it for entity e. When e is a
    /// BehaviorTarget whose SlotInventory holds exactly one slot, clicking the group header also
    /// triggers that row. With zero or two or more slots, or with any other inventory type, the
    /// header's delegate is left as it was.
    /// </summary>
    public static void DrawItemSlot(StatusGroup targetGroup, WorldEntity e, ItemSlot slot)
    {
        InventoryGridItem igi = Menu.InstantiatedGridItem(m.inventorySlotItemPrefab, targetGroup) as InventoryGridItem;
        igi.LoadItemSlot(e, slot);

        // The cast yields null for entities that are not BehaviorTargets, and in that case the
        // header wiring below is skipped entirely.
        BehaviorTarget bt = e as BehaviorTarget;
        if (null != bt)
        {
            SlotInventory si = bt.inventory as SlotInventory;
            if (null != si && si.itemSlotList.itemSlots.Count == 1)
            {
                // Assignment, not +=, so this replaces any header delegate set earlier on the same
                // group.
                targetGroup.onSelectedDelegate = igi.RemoteTrigger;
            }
        }
    }

    /// <summary>
    /// Draws an "Inventory" section holding a building's input and output slots. Buildings whose
    /// inventory is not a SlotInventory draw nothing. The first loop only checks whether any Input
    /// or Output slot exists, so a building with just storage slots gets no empty header. Inputs
    /// are drawn before outputs whatever the slot order: slots [Output A, Storage, Input B] appear
    /// as B then A, and the storage slot is skipped.
    /// </summary>
    public static void DrawProductionInventory(Transform targetTransform, Building b)
    {
        SlotInventory slotInv = b.inventory as SlotInventory;
        if (null != slotInv)
        {
            bool hasRelevantSlots = false;
            foreach (ItemSlot slot in slotInv.itemSlotList.itemSlots)
            {
                if (slot.baseSlotType == SlotType.Input || slot.baseSlotType == SlotType.Output)
                {
                    hasRelevantSlots = true;
                    break;
                }
            }
            if (hasRelevantSlots)
            {
                StatusGroup targetGroup = AddStatusGroup(targetTransform, "Inventory");
                DrawProductionInventory(targetGroup, slotInv, SlotType.Input); //Only adds if there's an item slot of that type
                DrawProductionInventory(targetGroup, slotInv, SlotType.Output);
            }
        }
    }

    /// <summary>
    /// Adds a full-tooltip PlayerInventoryItem for each slot whose base type matches, in list
    /// order. When nothing matches it adds nothing but leaves targetGroup in place, so callers that
    /// must avoid an empty header check for matches first, as the overload above does.
    /// </summary>
    public static void DrawProductionInventory(StatusGroup targetGroup, SlotInventory slotInventory, SlotType itemSlotType)
    {
        foreach (ItemSlot slot in slotInventory.itemSlotList.itemSlots)
        {
            if (slot.baseSlotType == itemSlotType)
            {
                PlayerInventoryItem pii = Menu.AddPlayerInventoryGridItem(targetGroup.gridGroup);
                pii.itemTooltipStyle = ItemTooltipStyle.Full;
                pii.LoadSlot(slot);
            }
        }
    }


    /// <summary>
    /// Like DrawProductionInventory, but it uses InventoryGridItem cells sized by a FlexibleGrid,
    /// and trading posts drop their input slots. A trading post with only Input slots finds no
    /// relevant slot, returns before creating a header, and draws nothing.
    /// </summary>
    public static void DrawProductionSlots(Transform targetTransform, Building b)
    {
        // Only the TradingPost building type excludes inputs. Every other building type shows both
        // Input and Output slots.
        bool includeInput = (b.type != BuildingType.TradingPost);
        bool hasRelevantSlots = false;
        SlotInventory si = b.inventory as SlotInventory;
        if (null != si)
        {
            foreach (ItemSlot slot in si.itemSlotList.itemSlots)
            {
                if ((slot.baseSlotType == SlotType.Input & includeInput) || slot.baseSlotType == SlotType.Output)
                {
                    hasRelevantSlots = true;
                    break;
                }
            }
        }

        // This return happens before any GameObject is made, which covers both a non-SlotInventory
        // building and one without matching slots.
        if (!hasRelevantSlots)
        {
            return;
        }
        StatusGroup sg = AddStatusGroup(targetTransform, "Inventory");
        // The FlexibleGrid is attached to the group's grid object at runtime, before any cell
        // exists. RecalcCellSize is called once, after every cell has been added below.
        FlexibleGrid fg = sg.gridGroup.gameObject.AddComponent<FlexibleGrid>();

        SlotInventory slotInv = b.inventory as SlotInventory;
        if (null != slotInv)
        {
            // This repeats the filter from the scan above, so the cells drawn are exactly the
            // slots that made hasRelevantSlots true.
            foreach (ItemSlot itemSlot in slotInv.itemSlotList.itemSlots)
            {
                if ((itemSlot.baseSlotType == SlotType.Input & includeInput) || itemSlot.baseSlotType == SlotType.Output)
                {
                    InventoryGridItem igi = sg.AddGridItem(m.inventorySlotItemPrefab) as InventoryGridItem;
                    igi.LoadItemSlot(b, itemSlot);
                }
            }
        }
        // Runs after the loop, so the grid is sized with the final number of cells in place.
        fg.RecalcCellSize();
    }

    /// <summary>
    /// Chooses a grid or a list for all slots of one type. A forced grid wins, item agents always
    /// get a list, and otherwise the inventory's own flag or more slots than the grid width of 5
    /// switches to a grid; 6 input slots become a grid, 5 stay a list. With showEmpty the group's
    /// header is drawn even when the inventory has no slot of the type.
    /// </summary>
    public static void DrawSlotGroup(Transform targetTransform, BehaviorTarget b, SlotType itemSlotType, bool forceGridLayout = false, bool showEmpty = false)
    {
        // Counted through the inventory's own SlotsOfType, so the grid decision works for any
        // inventory type, including the SingleItemInventory branch below.
        int listSlot = b.inventory.SlotsOfType(itemSlotType);
        bool isGridLayout;
        if (forceGridLayout)
        {
            isGridLayout = true;
        }
        else if (b is ItemAgent)
        {
            isGridLayout = false;
        }
        else
        {
            if (b.inventory.drawAsGrid)
            {
                isGridLayout = true;
            }
            else if (listSlot > gridWidth)
            {
                isGridLayout = true;
            }
            else
            {
                isGridLayout = false;
            }
        }

        // The group is created lazily when the first matching slot is found. A type with no slots
        // therefore produces no header, except when showEmpty asks for one.
        StatusGroup sg = null;

        SlotInventory si = b.inventory as SlotInventory;
        if (null != si)
        {
            foreach (ItemSlot slot in si.itemSlotList.itemSlots)
            {
                if (slot.baseSlotType == itemSlotType)
                {
                    if (null == sg)
                    {
                        // The header is keyed by the slot type itself, so each call makes at most
                        // one section.
                        sg = AddStatusGroup(targetTransform, itemSlotType);
                    }
                    if (isGridLayout)
                    {
                        // Grid cells are PlayerInventoryItems with the full tooltip, the same cell
                        // DrawProductionInventory uses.
                        PlayerInventoryItem pii = Menu.AddPlayerInventoryGridItem(sg.gridGroup);
                        pii.itemTooltipStyle = ItemTooltipStyle.Full;
                        pii.LoadSlot(slot);

                    }
                    else
                    {
                        // List rows go through DrawItemSlot. When the whole inventory has only one
                        // slot, that call also wires the header click to the row.
                        DrawItemSlot(sg, b, slot);
                    }
                }
            }
            // showEmpty applies only inside this SlotInventory branch. A SingleItemInventory whose
            // slot type does not match never gets an empty header.
            if (null == sg && showEmpty)
            {
                AddStatusGroup(targetTransform, itemSlotType);
            }
        }
        else
        {
            // An inventory that is neither a SlotInventory nor a SingleItemInventory draws nothing
            // at all, even with showEmpty set.
            SingleItemInventory itemInv = b.inventory as SingleItemInventory;
            if (null != itemInv)
            {
                if (itemInv.singleItemSlot.baseSlotType == itemSlotType)
                {
                    // Resource slots get a header built from SlotType.None. Every other type uses
                    // its own slot type for the header, for example an Input slot gives an Input
                    // header.
                    SlotType headerSlot = (itemSlotType == SlotType.Resource) ? SlotType.None : itemSlotType;
                    sg = AddStatusGroup(targetTransform, headerSlot);
                    // The single slot is always drawn with the inventory-slot prefab as a list
                    // row, whatever the earlier layout decision was.
                    InventoryGridItem igi = Menu.InstantiatedGridItem(m.inventorySlotItemPrefab, sg) as InventoryGridItem;
                    igi.LoadItemSlot(b, itemInv.singleItemSlot);
                    // The header is wired to the row only when the row reports itself clickable
                    // after loading. Otherwise clicking the header does nothing added here.
                    if (igi.isClickable)
                    {
                        sg.onSelectedDelegate = igi.RemoteTrigger;
                    }

                }
            }
        }
    }

    /// <summary>
    /// Shows a rail cart's signal tag as an editable label under a "SignalTag" header. When the
    /// cart's signalTag is null, nothing is drawn, not even the header. LogicBlockEntity signal
    /// tags are drawn the same way in ShowConfigGrid.
    /// </summary>
    public static void ShowRailCartSignalTag(Transform targetTransform, RailCart rc)
    {
        if (rc.signalTag != null)
        {
            StatusGroup filterGroup = AddStatusGroup(targetTransform, "SignalTag");
            TriggerTypeGridItem cli = Menu.InstantiatedGridItem(configurableLabelGridItemPrefab, filterGroup) as TriggerTypeGridItem;
            cli.Load(new ConfigurableString(rc.signalTag, "SignalTag", true));
        }
    }

    /// <summary>
    /// Draws one charge bar per entry in the cart's fuelProgressValues, all under a single
    /// FilterFuel header. For each entry it looks for the first Fuel slot whose designated item
    /// matches the entry's progressType and passes that slot, or null when none matches, to
    /// AddChargeProgress. With 2 fuel entries and 6 slots this makes at most 12 slot checks.
    /// </summary>
    public static void ShowRailCartFuelProgress(Transform targetTransform, RailCart displayedRailCart)
    {
        if (null != displayedRailCart.fuelProgressValues)
        {
            StatusGroup fuelGroup = AddStatusGroup(targetTransform, ItemType.FilterFuel);
            foreach (System.Collections.Generic.KeyValuePair<ItemType, ProgressValueFuel> fuelEntry in displayedRailCart.fuelProgressValues)
            {
                ItemSlot matchingFuelSlot = null;
                foreach (ItemSlot cs in displayedRailCart.slotInventory.itemSlotList.itemSlots)
                {
                    // Both conditions are required: a Fuel slot designated for another item, or a
                    // non-fuel slot holding this item, does not match.
                    if (cs.baseSlotType == SlotType.Fuel && cs.designatedItemType == fuelEntry.Value.progressType)
                    {
                        matchingFuelSlot = cs;
                        break;
                    }
                }
                AddChargeProgress(fuelEntry.Value, fuelGroup, matchingFuelSlot);
            }
        }
    }

    /// <summary>
    /// Show item filter conveyor(s) of the building/conveyor. For buildings, the building itself.
    /// For conveyors, it will include conveyors, parents, children and the filter of the parent (if different from the conveyor filter).
    /// </summary>
    /// <param name="targetTransform"></param>
    /// <param name="displayConveyor"></param>
    public static void ShowItemFilter(Transform targetTransform, ItemConveyor displayConveyor)
    {
        if (displayConveyor.itemFilter != null)
        {
            // The definition is looked up by the conveyor's type and supplies the fixed filter
            // item checked below.
            AgentDefinition cachedAgentDef = Crafting.GetCachedAgentDef(displayConveyor.type);
            // An empty filter on an agent type that has a fixed filter item is shown as a single
            // configurable cell with that item's icon. Every other case, including a non-empty
            // filter on such a type, gets the full filter group.
            if (displayConveyor.itemFilter.IsEmpty && cachedAgentDef.fixedInventoryFilter != ItemType.None)
            {
                StatusGroup filterGroup = AddStatusGroup(targetTransform, "ItemFilter");
                // The arguments false, true mean a list-style cell (not grid) that can be
                // configured. AddItemFilter then points the header click at that cell.
                AddItemFilter(displayConveyor, filterGroup, displayConveyor.itemFilter, cachedAgentDef.fixedInventoryFilter, false, true);
            }
            else
            {
                AddItemFilterGroup(targetTransform, displayConveyor, displayConveyor.itemFilter);
            }
        }

        //Conveyor Parent Filter
        if (displayConveyor.parentMover != null)
        {
            // The group and the toggle below appear only when a parent mover exists and also
            // returns an override filter.
            EntityFilterList parentConveyorFilter = displayConveyor.GetParentOverrideFilter();
            if (parentConveyorFilter != null)
            {
                // The parent's filter is drawn under a "TrainFilter" header and is not
                // configurable here.
                StatusGroup filterGroup = AddItemFilterGroup(targetTransform, displayConveyor, parentConveyorFilter, "TrainFilter", false);
                RailCart rc = displayConveyor as RailCart;
                if (null != rc)
                {
                    // Only rail carts get this extra toggle, bound to their includeParentFilter
                    // property. It has no label key of its own, so the "TrainFilter" header is its
                    // only label.
                    TriggerTypeGridItem triggerItem = Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, filterGroup) as TriggerTypeGridItem;
                    triggerItem.Load(new ConfigurableToggle(rc.includeParentFilter, null));
                }
            }
        }

    }

    /// <summary>
    /// Show item filter conveyor(s) of the building/conveyor. For buildings, the building itself.
    /// For conveyors, it will include conveyors, parents, children and the filter of the parent (if different from the conveyor filter).
    /// </summary>
    /// <param name="targetTransform"></param>
    /// <param name="b"></param>
    public static void ShowItemFilter(Transform targetTransform, Building b)
    {
        // Same choice as the conveyor overload, but the fixed filter item comes from the
        // building's def. A building with a null itemFilter draws nothing.
        if (b.itemFilter != null)
        {
            if (b.itemFilter.IsEmpty && b.def.fixedInventoryFilter != ItemType.None)
            {
                //If building doesn't generically accept this type of item, hide the filter
                StatusGroup filterGroup = AddStatusGroup(targetTransform, "ItemFilter");
                AddItemFilter(b, filterGroup, b.itemFilter, b.def.fixedInventoryFilter, false, true);
            }
            else
            {
                AddItemFilterGroup(targetTransform, b, b.itemFilter);
            }
        }
    }

    /// <summary>
    /// Displays filters on item conveyors and their parents. Give the itemFilterGroup a header if you would like
    /// </summary>
    /// <param name="itemFilterGroup"></param>
    /// <param name="itemFilter"></param>
    /// <param name="displayItem"></param>
    public static TriggerTypeGridItem AddItemFilter(WorldEntity target, StatusGroup itemFilterGroup, EntityFilterList itemFilter, ItemType displayItem, bool isGrid, bool isConfigurable)
    {
        // The isGrid flag is passed through to the instantiation. The sprite is set before
        // loading, and DisplayItem is called again below for both branches.
        TriggerTypeGridItem s = Menu.InstantiatedGridItem(m.triggerTypeGridItemPrefab, itemFilterGroup, isGrid) as TriggerTypeGridItem;
        s.SetSprite(IconManager.SpriteForItem(displayItem));

        if (isConfigurable)
        {
            // The ConfigurableItem wraps the target and the filter list itself, so edits made
            // through this cell act on that filter list.
            ConfigurableItem ci = new ConfigurableItem(target, itemFilter);
            s.Load(ci);
            s.DisplayItem(displayItem);

            Structure structure = target as Structure;
            if (null != structure)
            {
                // An alert flag on the structure only turns the alert state on. This method never
                // switches it off.
                if (structure.clickAlertFlag == true)
                {
                    s.SetAlertState(true);
                }
            }
            
            // Plain assignment, so when several configurable filters share one group, only the
            // last one added answers header clicks.
            itemFilterGroup.onSelectedDelegate = s.RemoteTrigger; //So StatusGroup can trigger the grid item too
        }
        else
        {
            // A non-configurable cell is shown disabled, with its state animation applied at once,
            // and gets no header delegate.
            s.SetDisabledState(true);
            s.ApplyStateAnimation();
            s.DisplayItem(displayItem);
        }
        return s;
    }
    /// <summary>
    /// Creates a header and a ConfigurableItemFilterGroup that owns the display of the filter's
    /// contents. isConfigurable is set before the object is stored on the group and before
    /// UpdateDisplay, so the first draw already reflects it. The defaults are the "ItemFilter" key
    /// and an editable filter.
    /// </summary>
    public static StatusGroup AddItemFilterGroup(Transform targetTransform, WorldEntity target, EntityFilterList itemFilter, string localizationKey = "ItemFilter", bool isConfigurable = true)
    {
        StatusGroup sg = AddStatusGroup(targetTransform, localizationKey);

        ConfigurableItemFilterGroup cifg = new ConfigurableItemFilterGroup(sg, target, itemFilter);
        cifg.isConfigurable = isConfigurable;
        sg.configurableItemFilterGroup = cifg;
        sg.configurableItemFilterGroup.UpdateDisplay();

        return sg;
    }

    /// <summary>
    /// A "Tasks" section with one cell loaded with ConfigurableTaskGroup for the agent. Clicking
    /// the header triggers the cell.
    /// </summary>
    public static void AddTaskGroup(Transform targetTransform, ItemAgent agent)
    {
        StatusGroup sg = AddStatusGroup(targetTransform, "Tasks");
        TriggerTypeGridItem triggerItem = Menu.InstantiatedGridItem(Menu.Instance.selectionPanel.triggerTypeGridItemPrefab, sg) as TriggerTypeGridItem;
        triggerItem.Load(new ConfigurableTaskGroup(agent));
        sg.onSelectedDelegate = triggerItem.RemoteTrigger; //So StatusGroup can trigger the grid item too
    }

    /// <summary>
    /// Add the configurable toggle grid element, will not be added if toggle state is null.
    /// </summary>
    /// <param name="propertyItem"></param>
    /// <param name="parentGroup"></param>
    public static void AddToggle(PropertyItem<bool> propertyItem, StatusGroup parentGroup, string localizationKey)
    {
        // This null check also means no grid item is instantiated, so a group given only null
        // toggles stays without items.
        if (propertyItem == null)
        {
            return;
        }
        // Unlike AddToggleSection, the toggle carries its own label key, so several toggles can
        // share one group, as the DepositsTo and Trains sections do. The group's header delegate
        // is not touched.
        TriggerTypeGridItem itemOption = Menu.InstantiatedGridItem(Menu.Instance.selectionPanel.triggerTypeGridItemPrefab, parentGroup) as TriggerTypeGridItem;
        ConfigurableToggle cit = new ConfigurableToggle(propertyItem, localizationKey);
        itemOption.Load(cit);
    }

    /// <summary>
    /// Adds configurable toggle that has its own status group
    /// </summary>
    /// <param name="propertyItem"></param>
    /// <param name="groupLocalizationKey"></param>
    public static void AddToggleSection(Transform targetTransform, PropertyItem<bool> propertyItem, string groupLocalizationKey)
    {
        // The check comes before the group is created, so a null property leaves no empty header
        // behind.
        if (propertyItem == null)
        {
            return;
        }
        //Logic gate toggle
        StatusGroup logicToggleGroup = AddStatusGroup(targetTransform, groupLocalizationKey);
        TriggerTypeGridItem triggerItem = Menu.InstantiatedGridItem(Menu.Instance.selectionPanel.triggerTypeGridItemPrefab, logicToggleGroup) as TriggerTypeGridItem;
        // A null label key is passed because the group header already names the setting.
        triggerItem.Load(new ConfigurableToggle(propertyItem, null));
    }

    /// <summary>
    /// Add configuration grid elements for a given structure.
    /// </summary>
    /// <param name="t"></param>
    /// <param name="s"></param>
    public static void ShowConfigGrid(Transform t, Structure s)
    {
        //Logic
        if (s.logicStructure != null)
        {
            // The active-state toggle goes in a group created with the bare AddStatusGroup, which
            // has no header source and no Init call here.
            if (s.logicStructure.activeState != null)
            {
                StatusGroup logicGroup = AddStatusGroup(t);
                AddToggle(s.logicStructure.activeState, logicGroup, "ActiveState");
            }

            if (s.logicStructure.boolValue != null)
            {
                // A structure with both activeState and boolValue gets two sections. The
                // LogicFunctionGate branch below can add a second "MenuSetValue" section of its
                // own.
                AddToggleSection(t, s.logicStructure.boolValue, "MenuSetValue");
            }
        }

        // The sections in this if/else-if chain are exclusive: a structure gets at most one of
        // them, and the first branch that matches wins. Moving a branch can change which section a
        // structure matching several branches receives. The logic toggles above and the signal tag
        // and powered-rail parts after the chain are drawn no matter which branch ran.
        if (s.type == StructureType.LogicGate && s is LogicGate)
        {
            LogicGate lg = s as LogicGate;
            // Both the type value and the class must match, and the processor cast must succeed. A
            // gate whose logic structure is another processor gets no "LogicType" section.
            LogicProcessorBooleanFunctions processor = lg.logicStructure as LogicProcessorBooleanFunctions;
            if (null != processor)
            {
                StatusGroup logicTypeStatusGroup = AddStatusGroup(t, "LogicType");
                TriggerTypeGridItem triggerItem = Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, logicTypeStatusGroup) as TriggerTypeGridItem;
                triggerItem.Load(new ConfigurableLogicType(processor.logicGateType));
            }

        }
        else if (s.type == StructureType.LogicFunctionCounter)
        {
            // This direct cast relies on the StructureType value matching the class; when they
            // disagree, C# throws InvalidCastException. The same holds for the If, Delta and Math
            // branches, while the branches that test with "as" cannot throw here.
            LogicFunctionCounter lfc = (LogicFunctionCounter)s;
            StatusGroup loopStatusGroup = AddStatusGroup(t, "Loop");
            TriggerTypeGridItem triggerItem = Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, loopStatusGroup) as TriggerTypeGridItem;
            // The loop value is shown as a float setting under the "Loop" header. The target
            // number follows in its own "MenuSetValue" section.
            triggerItem.Load(new ConfigurableFloat(lfc.counterLogicProcessor.loop, "RightValue"));

            //Add target number
            StatusGroup configStatusGroup = AddStatusGroup(t, "MenuSetValue");
            TriggerTypeGridItem triggerItem2 = Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, configStatusGroup) as TriggerTypeGridItem;
            triggerItem2.Load(new ConfigurableFloat(lfc.logicStructure.floatValue, "MenuSetValue"));
        }
        else if (s.type == StructureType.LogicFunctionIf)
        {
            // If and Delta blocks both show just one "MenuSetValue" float bound to
            // logicStructure.floatValue.
            LogicBlockEntity lbe = (LogicBlockEntity)s;

            //Add target number
            StatusGroup configStatusGroup = AddStatusGroup(t, "MenuSetValue");
            TriggerTypeGridItem triggerItem2 = Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, configStatusGroup) as TriggerTypeGridItem;
            triggerItem2.Load(new ConfigurableFloat(lbe.logicStructure.floatValue, "MenuSetValue"));
        }
        else if (s.type == StructureType.LogicFunctionDelta)
        {
            LogicBlockEntity lbe = (LogicBlockEntity)s;

            //Add target number
            StatusGroup configStatusGroup = AddStatusGroup(t, "MenuSetValue");
            TriggerTypeGridItem triggerItem2 = Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, configStatusGroup) as TriggerTypeGridItem;
            triggerItem2.Load(new ConfigurableFloat(lbe.logicStructure.floatValue, "MenuSetValue"));
        }
        else if (s as LogicFunctionNumber != null)
        {
            // The "as" test in the condition is repeated here, and both give the same non-null
            // result.
            LogicFunctionNumber lfn = s as LogicFunctionNumber;
            StatusGroup configStatusGroup = AddStatusGroup(t, "MenuSetValue");
            TriggerTypeGridItem triggerItem = Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, configStatusGroup) as TriggerTypeGridItem;
            triggerItem.Load(new ConfigurableFloat(lfn.logicStructure.floatValue, "MenuSetValue"));
        }
        else if (s as LogicFunctionGate != null)
        {
            LogicFunctionGate lfg = s as LogicFunctionGate;
            // The gate's open state is passed straight to AddToggleSection, which draws nothing
            // when the property is null.
            AddToggleSection(t, lfg.gateLogicProcessor.isGateOpen, "MenuSetValue");
        }
        else if (s.type == StructureType.LogicFunctionMath)
        {
            // Four sections in a fixed order: left operand, operator, right operand and result.
            // Each is a separate header with one cell, and the result is bound to the processor's
            // floatValue like any other float setting.
            LogicFunctionMath lfn = (LogicFunctionMath)s;

            //Left
            StatusGroup leftStatusGroup = AddStatusGroup(t, "LeftValue");
            TriggerTypeGridItem leftTrigger = Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, leftStatusGroup) as TriggerTypeGridItem;
            leftTrigger.Load(new ConfigurableFloat(lfn.mathProcessor.leftHandValue, "LeftValue"));

            //Function
            StatusGroup mathFunctionStatusGroup = AddStatusGroup(t, "MathFunction");
            TriggerTypeGridItem mathFunctionTrigger = Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, mathFunctionStatusGroup) as TriggerTypeGridItem;
            mathFunctionTrigger.Load(new ConfigurableMathFunction(lfn.mathProcessor.mathOperator));

            //Right
            StatusGroup rightStatusGroup = AddStatusGroup(t, "RightValue");
            TriggerTypeGridItem rightTrigger = Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, rightStatusGroup) as TriggerTypeGridItem;
            rightTrigger.Load(new ConfigurableFloat(lfn.mathProcessor.rightHandValue, "RightValue"));

            //Result
            StatusGroup resultStatusGroup = AddStatusGroup(t, "ResultValue");
            TriggerTypeGridItem resultTrigger = Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, resultStatusGroup) as TriggerTypeGridItem;
            resultTrigger.Load(new ConfigurableFloat(lfn.mathProcessor.floatValue, "ResultValue"));
            
        }
        else if (s as LogicFunctionTimer != null)
        {
            // Timer sections in order: running toggle, duration float, repeat toggle, then the
            // target value. The toggles have null label keys because each has its own header.
            LogicFunctionTimer lft = s as LogicFunctionTimer;

            //Is Running toggle
            StatusGroup toggleStatusGroup = AddStatusGroup(t, "IsRunning");
            TriggerTypeGridItem triggerItem = Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, toggleStatusGroup) as TriggerTypeGridItem;
            ConfigurableToggle ct = new ConfigurableToggle(lft.timerLogicProcessor.isRunning, null);
            triggerItem.Load(ct);

            //Time slider
            StatusGroup timerStatusGroup = AddStatusGroup(t, "MenuTimerDuration");
            TriggerTypeGridItem timerGridItem = Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, timerStatusGroup) as TriggerTypeGridItem;
            timerGridItem.Load(new ConfigurableFloat(lft.timerLogicProcessor.maxTime, "MenuTimerDuration"));

            //Repeat toggle
            StatusGroup repeatToggleGroup = AddStatusGroup(t, "Repeat");
            TriggerTypeGridItem triggerItem5 = Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, repeatToggleGroup) as TriggerTypeGridItem;
            ConfigurableToggle ct5 = new ConfigurableToggle(lft.timerLogicProcessor.repeat, null);
            triggerItem5.Load(ct5);

            //Add target number
            StatusGroup configStatusGroup = AddStatusGroup(t, "MenuSetValue");
            TriggerTypeGridItem triggerItem2 = Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, configStatusGroup) as TriggerTypeGridItem;
            triggerItem2.Load(new ConfigurableFloat(lft.timerLogicProcessor.floatValue, "MenuSetValue"));
        }
        else if (s as InventorySensor != null)
        {
            // A sensor gets its target value, its grid-position offset, then the item filter group
            // with the default key. The filter is passed without the null check used in the
            // PipeTransmitter and RailStop branches.
            InventorySensor iw = s as InventorySensor;

            //Add target number
            StatusGroup configStatusGroup = AddStatusGroup(t, "MenuSetValue");
            TriggerTypeGridItem triggerItem2 = Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, configStatusGroup) as TriggerTypeGridItem;
            triggerItem2.Load(new ConfigurableFloat(iw.logicStructure.floatValue, "MenuSetValue"));

            // Sensor offset
            StatusGroup relativePositionGrid = AddStatusGroup(t, "Offset");
            TriggerTypeGridItem relativePositionItem = Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, relativePositionGrid) as TriggerTypeGridItem;
            relativePositionItem.Load(new ConfigurableGridPos(iw.sensorOffset));

            AddItemFilterGroup(t, s, iw.itemFilter); //Item filter
        }
        else if (s as AgentTrigger != null)
        {
            // Agent triggers show an offset and two filter groups: items with the default
            // "ItemFilter" key, then agents with "AgentFilter".
            AgentTrigger iw = s as AgentTrigger;

            // Sensor offset
            StatusGroup relativePositionGrid = AddStatusGroup(t, "Offset");
            TriggerTypeGridItem relativePositionItem = Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, relativePositionGrid) as TriggerTypeGridItem;
            relativePositionItem.Load(new ConfigurableGridPos(iw.sensorOffset));

            AddItemFilterGroup(t, s, iw.itemFilter); //Item filter
            AddItemFilterGroup(t, s, iw.agentFilter, "AgentFilter"); //Agent filter

        }
        //Paths
        else if (s is PathLogicStructure)
        {
            // Every path logic structure shows its item filter first. The Splitter and Merger
            // parts below are checked independently, so both would be drawn for a structure that
            // casts to both.
            PathLogicStructure pb = s as PathLogicStructure;

            AddItemFilterGroup(t, s, pb.itemFilter); //Item filter

            Splitter splitter = s as Splitter;
            if (null != splitter)
            {
                // AddOverflow draws nothing when the splitter's overflow setting is null.
                AddOverflow(t, splitter.overflowBehavior);

                // One "OutputRatio" header holds three integer cells in left, straight, right
                // order, each marked with its own splitter ratio sprite set after Load.
                StatusGroup outputRatioGroup = AddStatusGroup(t, "OutputRatio");
                ConfigurableInt ixL = new ConfigurableInt(splitter.counterLeft, "OutputRatio");
                TriggerTypeGridItem ixLItem = Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, outputRatioGroup) as TriggerTypeGridItem;
                ixLItem.Load(ixL);
                ixLItem.SetSprite(IconManager.Instance.splitterRatioLeft);

                ConfigurableInt ixS = new ConfigurableInt(splitter.counterStraight, "OutputRatio");
                TriggerTypeGridItem ixSItem = Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, outputRatioGroup) as TriggerTypeGridItem;
                ixSItem.Load(ixS);
                ixSItem.SetSprite(IconManager.Instance.splitterRatioStraight);

                ConfigurableInt ixR = new ConfigurableInt(splitter.counterRight, "OutputRatio");
                TriggerTypeGridItem ixRItem = Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, outputRatioGroup) as TriggerTypeGridItem;
                ixRItem.Load(ixR);
                ixRItem.SetSprite(IconManager.Instance.splitterRatioRight);
            }

            Merger merger = s as Merger;
            if (null != merger)
            {
                // Merger mirrors the splitter layout under an "InputRatio" header with the merge
                // ratio sprites and no overflow section.
                StatusGroup inputRatioGroup = AddStatusGroup(t, "InputRatio");
                ConfigurableInt ixL = new ConfigurableInt(merger.counterLeft, "InputRatio");
                TriggerTypeGridItem ixLItem = Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, inputRatioGroup) as TriggerTypeGridItem;
                ixLItem.Load(ixL);
                ixLItem.SetSprite(IconManager.Instance.mergeRatioLeft);

                ConfigurableInt ixS = new ConfigurableInt(merger.counterStraight, "InputRatio");
                TriggerTypeGridItem ixSItem = Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, inputRatioGroup) as TriggerTypeGridItem;
                ixSItem.Load(ixS);
                ixSItem.SetSprite(IconManager.Instance.mergeRatioStraight);

                ConfigurableInt ixR = new ConfigurableInt(merger.counterRight, "InputRatio");
                TriggerTypeGridItem ixRItem = Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, inputRatioGroup) as TriggerTypeGridItem;
                ixRItem.Load(ixR);
                ixRItem.SetSprite(IconManager.Instance.mergeRatioRight);
            }

        }
        else if (s as Grabber != null)
        {
            Grabber g = s as Grabber;
            // Grabbers show only their item filter group.
            AddItemFilterGroup(t, s, g.itemFilter); //Item filter
        }
        else if (s as PipeTransmitterStructure != null)
        {
            // Connector sections in order: linked building, auto-config toggle, access type, then
            // (conditionally) deposit, withdraw and overflow, and last the item filter when there
            // is one.
            PipeTransmitterStructure pts = s as PipeTransmitterStructure;

            //Add Linked To section
            
            DrawLinkedBuilding(t, pts.linkedBuilding, pts.pairedConnector);

            //On Off switch Research   
            StatusGroup onOffToggleGroup = AddStatusGroup(t);
            // The auto-config toggle sits in a group without a header source, so the toggle's
            // "AutoConfig" key is its only label.
            AddToggle(pts.autoConfig, onOffToggleGroup, "AutoConfig");

            //Supply boost
            bool canSupplyBoost = Structure.CanConnectorSupplyBoost(s.type);

            StatusGroup primaryAccessTypeGroup = AddStatusGroup(t, "AccessType");
            TriggerTypeGridItem triggerItem0 = Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, primaryAccessTypeGroup) as TriggerTypeGridItem;
            // Only the options added here are offered. PowerIn is added only for structure types
            // that can supply boost, so other connectors choose among None, InOut and Custom.
            ConfigurableAccess ca = new ConfigurableAccess(pts.accessType);
            ca.AddAllowedOption(AccessType.None);
            ca.AddAllowedOption(AccessType.InOut);
            ca.AddAllowedOption(AccessType.Custom);
            if (canSupplyBoost)
            {
                ca.AddAllowedOption(AccessType.PowerIn);
            }
            triggerItem0.Load(ca);

            // The values are read once, when this method draws. Example: access InOut with
            // autoConfig true shows none of these sections, while autoConfig false shows them
            // whatever the access type is. Changing either value later does not add or remove
            // these sections by itself.
            if (pts.accessType.value == AccessType.Custom || pts.autoConfig.value == false)
            {
                //Add deposit into section
                StatusGroup depositsToGroup = AddStatusGroup(t, "DepositsTo");
                AddToggle(pts.transfersIntoInput, depositsToGroup, "SlotTypeInput");
                AddToggle(pts.transfersIntoStorage, depositsToGroup, "SlotTypeStorage");

                // Boost and fuel deposit toggles depend on the structure type. Withdraw has no
                // boost or fuel option, only input, storage and output.
                if (Structure.CanConnectorSupplyBoost(s.type))
                {
                    AddToggle(pts.transfersIntoBoost, depositsToGroup, "Boosters");
                }

                if (Structure.CanConnectorSupplyFuel(s.type))
                {
                    AddToggle(pts.transfersIntoFuel, depositsToGroup, "ItemLabelFilterFuel");
                }

                AddToggle(pts.transfersIntoOutput, depositsToGroup, "SlotTypeOutput");

                //Add withdraw from section
                StatusGroup withdrawFromGroup = AddStatusGroup(t, "WithdrawsFrom");
                AddToggle(pts.transfersOutFromInput, withdrawFromGroup, "SlotTypeInput");
                AddToggle(pts.transfersOutFromStorage, withdrawFromGroup, "SlotTypeStorage");
                AddToggle(pts.transfersOutFromOutput, withdrawFromGroup, "SlotTypeOutput");

                // The overflow section is drawn only inside this condition, after the withdraw
                // group.
                AddOverflow(t, pts.overflowBehavior);
            }


            if (pts.itemFilter != null)
            {
                AddItemFilterGroup(t, s, pts.itemFilter); //Item filter
            }
        }
        else if (s as RailStop != null)
        {
            RailStop rs = s as RailStop;

            //add primary filter if it exists
            StatusGroup primaryAccessTypeGroup = AddStatusGroup(t, "AccessType");
            TriggerTypeGridItem triggerItem0 = Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, primaryAccessTypeGroup) as TriggerTypeGridItem;
            // Rail stops pass true as the second ConfigurableAccess argument and add no allowed
            // options here, unlike the connector branch.
            ConfigurableAccess ca = new ConfigurableAccess(rs.accessType, true);
            triggerItem0.Load(ca);

            //add filters
            if (rs.agentFilter != null)
            {
                AddItemFilterGroup(t, s, rs.agentFilter, "AgentFilter");
            }

            if (rs.itemFilter != null)
            {
                AddItemFilterGroup(t, s, rs.itemFilter); //Item filter
            }

            //Add Minecart section
            StatusGroup submittingMinecarts = AddStatusGroup(t, "Minecarts");
            AddToggle(rs.transfersMinecartCargo, submittingMinecarts, "Cargo");

            //Add Train Section
            StatusGroup submittingRailCarts = AddStatusGroup(t, "Trains");
            // The label is chosen once at draw time: access In gives "HoldUntilEmpty", and every
            // other value, including Out and None, gives "HoldUntilFull".
            string locKey = rs.accessType.value == AccessType.In ? "HoldUntilEmpty" : "HoldUntilFull";

            // The fuel toggle appears only for Out access, and it is placed before the cargo and
            // hold toggles.
            if (rs.accessType.value == AccessType.Out)
            {
                AddToggle(rs.transfersTrainFuel, submittingRailCarts, "ItemLabelFilterFuel");
            }
            AddToggle(rs.transfersTrainCargo, submittingRailCarts, "Cargo");
            AddToggle(rs.holdUntilComplete, submittingRailCarts, locKey);

        }

        // Runs after the chain for any LogicBlockEntity, so its signal tag section is always
        // appended below the type-specific sections.
        LogicBlockEntity logicBlockEntity = s as LogicBlockEntity;
        if (logicBlockEntity != null)
        {
            if (logicBlockEntity.signalTagFilter != null)
            {
                StatusGroup filterGroup = AddStatusGroup(t, "SignalTag");
                TriggerTypeGridItem cli = Menu.InstantiatedGridItem(configurableLabelGridItemPrefab, filterGroup) as TriggerTypeGridItem;
                cli.Load(new ConfigurableString(logicBlockEntity.signalTagFilter, "SignalTag", true));
            }

        }

        //Powered Paths
        PoweredRail pr = s as PoweredRail;
        if (pr != null)
        {
            if (null != pr.progressValues)
            {
                StatusGroup ProgressGroup = AddStatusGroup(t, "");
                foreach (System.Collections.Generic.KeyValuePair<ItemType, ProgressValue> prE in pr.progressValues)
                {
                    AddChargeProgress(prE.Value, ProgressGroup);
                }
            }
            
        }

    }
    /// <summary>
    /// A null setting draws nothing. Otherwise an "OverflowBehavior" section with one enum picker
    /// bound to the property.
    /// </summary>
    public static void AddOverflow(Transform t, PropertyItem<ConnectorOverflowBehavior> overflowSetting)
    {
        if (overflowSetting != null)
        {
            StatusGroup overflowGroup = AddStatusGroup(t, "OverflowBehavior");
            TriggerTypeGridItem triggerItem = Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, overflowGroup) as TriggerTypeGridItem;
            ConfigurableEnum<ConnectorOverflowBehavior> configurableLocalizedText = new ConfigurableEnum<ConnectorOverflowBehavior>(overflowSetting);
            triggerItem.Load(configurableLocalizedText);
        }
    }

    /// <summary>
    /// Always creates a "LinkedTo" header. When neither a building nor a paired connector is given,
    /// one "None" label with a cleared sprite is shown. Otherwise there is one labeled row for each
    /// non-null link, building first, so a connector linked to both shows two rows.
    /// </summary>
    private static void DrawLinkedBuilding(Transform t, Building b, PipeTransmitterStructure linkedConnector)
    {
        StatusGroup linkedToGroup = AddStatusGroup(t, "LinkedTo");
        if (b == null && linkedConnector == null)
        {
            GridItem noneAssigned = Menu.InstantiatedGridItem(labelGridItemPrefab, linkedToGroup) as GridItem;
            noneAssigned.SetSprite(null);
            noneAssigned.buttonText.text = TextDisplay.Text("None");
            return;
        }

        if (b != null)
        {
            GridItem linkedBuilding = Menu.InstantiatedGridItem(labelGridItemPrefab, linkedToGroup) as GridItem;
            linkedBuilding.SetSprite(IconManager.SpriteForBuilding(b.type));
            linkedBuilding.buttonText.text = TextDisplay.LabelForBuilding(b.type);
        }

        if (linkedConnector != null)
        {
            GridItem linkedBuilding = Menu.InstantiatedGridItem(labelGridItemPrefab, linkedToGroup) as GridItem;
            linkedBuilding.SetSprite(IconManager.SpriteForStructure(linkedConnector.type));
            linkedBuilding.buttonText.text = TextDisplay.LabelForStructureType(linkedConnector.type);
        }
    }

    /// <summary>
    /// Loads the booster's work-unit progress. Hover is routed to the item's own OnHoverWorkUnits
    /// rather than a Menu handler.
    /// </summary>
    public static ChargeProgressItem AddWorkUnitsProgress(ProgressValueAdjustableBooster p, StatusGroup parentGroup)
    {
        ChargeProgressItem pi = Menu.InstantiatedGridItem(chargeProgressItemPrefab, parentGroup) as ChargeProgressItem;
        pi.LoadWorkUnitsProgress(p);
        pi.onHoverDelegate = pi.OnHoverWorkUnits;

        return pi;
    }

    /// <summary>
    /// The slot is optional and passed straight to LoadProgress. Rail-cart fuel bars pass the
    /// matched fuel slot, which may be null when no slot matched.
    /// </summary>
    public static ChargeProgressItem AddChargeProgress(ProgressValue p, StatusGroup parentGroup, ItemSlot slot = null)
    {
        ChargeProgressItem pi = Menu.InstantiatedGridItem(chargeProgressItemPrefab, parentGroup) as ChargeProgressItem;
        pi.LoadProgress(p, slot);
        return pi;
    }

    /// <summary>
    /// Displays town specialty options if any are available on a given base.
    /// </summary>
    /// <param name="t"></param>
    /// <param name="baseBuilding"></param>
    /// <param name="statusGroup"></param>
    public static void DrawTownSpecialtyGroup(Transform t, Base baseBuilding, StatusGroup statusGroup = null)
    {
        // Nothing at all is drawn when the base has no townSpecialty. A group is created only when
        // the caller did not pass one, so passing an existing group appends the picker there
        // instead.
        if (baseBuilding.townSpecialty != null)
        {
            if (statusGroup == null)
            {
                statusGroup = AddStatusGroup(t, "TownSpecialty");
            }
            TriggerTypeGridItem triggerItem = Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, statusGroup) as TriggerTypeGridItem;
            ConfigurableEnum<TownSpecialty> ce = new ConfigurableEnum<TownSpecialty>(baseBuilding.townSpecialty);
            // parentEntity is set before Load, so the picker is tied to this base from its first
            // display.
            ce.parentEntity = baseBuilding;
            triggerItem.Load(ce);
        }
    }

    /// <summary>
    /// Lists the buildings linked to a town base by type and count, then adds a progress bar for
    /// linked-house upgrades. Houses always get a Lodge cell, even with a count of 0. Market and
    /// production types appear only when their count is above 0. Example: 3 houses, 2 markets of
    /// one market type and none of another gives Lodge 3 and one market cell with 2.
    /// </summary>
    public static void DrawLinkedTownBuildingsGroup(Transform t, Base baseBuilding)
    {
        StatusGroup statusGroup = AddStatusGroup(t, "LinkedTo");

        //Draw houses
        AddLinkedBuildingToGrid(BuildingType.Lodge, baseBuilding.townNetwork.houses.Count, statusGroup);

        //Draw markets
        foreach (BuildingType marketType in Crafting.marketTypes)
        {
            int markets = 0;
            foreach (Market market in baseBuilding.townNetwork.markets)
            {
                if (market.type == marketType)
                {
                    markets += 1;
                }
            }
            if (markets > 0)
            {
                AddLinkedBuildingToGrid(marketType, markets, statusGroup);
            }
        }

        //Town production buildings
        foreach(System.Collections.Generic.KeyValuePair<BuildingType, System.Collections.Generic.HashSet<Building>> pair in BuildingManager.Instance.buildings.dictionary)
        {
            if (pair.Key.IsProductionTownBuilding()) //Only town production buildings
            {
                int buildingCount = 0;
                foreach (Building b in baseBuilding.townNetwork.townProductionBuildings)
                {
                    if (b.type == pair.Key)
                    {
                        buildingCount += 1;
                    }
                }
                if (buildingCount > 0)
                {
                    AddLinkedBuildingToGrid(pair.Key, buildingCount, statusGroup);
                }
            }
        }

        //Betterment progress
        StatusGroup linkedHouseProgressGroup = AddStatusGroup(t, "ItemLabelUtilityLinkedHouseUpgrades");
        ChargeProgressItem townBettermentProgress = Menu.InstantiatedGridItem(chargeProgressItemPrefab, linkedHouseProgressGroup) as ChargeProgressItem;
        // The bar takes its values from the base's UpdateLinkedHouseProgress. The secondary slider
        // and icon are hidden, and hover uses the Menu's generic grid-item tooltip.
        townBettermentProgress.updateDelegate = baseBuilding.UpdateLinkedHouseProgress;
        townBettermentProgress.SetSprite(IconManager.SpriteForItem(ItemType.UtilityLinkedHouseUpgrades));
        townBettermentProgress.secondarySliderParent.gameObject.SetActive(false);
        townBettermentProgress.secondaryIcon.enabled = false;
        townBettermentProgress.onHoverDelegate = Menu.Instance.ShowGridItemTooltip;
        townBettermentProgress.Refresh();
        // Clearing happens after Refresh, so any status text that first Refresh writes is replaced
        // with an empty string.
        townBettermentProgress.statusLabel.text = string.Empty;
    }


    /// <summary>
    /// Adds one full-tooltip inventory cell showing a building type's icon with a count, used by
    /// DrawLinkedTownBuildingsGroup.
    /// </summary>
    public static void AddLinkedBuildingToGrid(BuildingType t, int count, StatusGroup statusGroup)
    {
        PlayerInventoryItem gi = Menu.AddPlayerInventoryGridItem(statusGroup.gridGroup);
        gi.LoadEntityCount(EntityId.FromBuilding(t), count);
        gi.itemTooltipStyle = ItemTooltipStyle.Full;
    }

    /// <summary>
    /// Instantiates a key/value row in the group and returns it unfilled; the caller sets its
    /// contents.
    /// </summary>
    public static KeyValueItem AddKeyValueItem(StatusGroup statusGroup)
    {
        KeyValueItem kvi = Menu.InstantiatedGridItem(Menu.Instance.keyValueItemPrefab, statusGroup) as KeyValueItem;
        return kvi;
    }

    /// <summary>
    /// A single happiness summary for the whole base. Click and hover-out recompute the Menu's
    /// happiness display state, and hover calls OnHoverHappiness. The handlers are added with +=,
    /// so they run alongside any delegates already on the item.
    /// </summary>
    public static void DrawHappinessSummaryGroup(Transform t, Base baseBuilding)
    {
        StatusGroup statusGroup = AddStatusGroup(t, ItemType.UtilityLinkedHouseHappiness);
        HappinessSummaryItem hsi = Menu.InstantiatedGridItem(Menu.Instance.selectionPanel.happinessSummaryItemPrefab, statusGroup) as HappinessSummaryItem;
        hsi.iconImage.sprite = IconManager.Instance.happinessGeneral;
        hsi.LoadBase(baseBuilding);

        hsi.isClickable = true;
        hsi.onSelectedDelegate += Menu.Instance.CalcHappinessDisplayState;
        hsi.onHoverDelegate += Menu.Instance.OnHoverHappiness;
        hsi.onHoverOutDelegate += Menu.Instance.CalcHappinessDisplayState;
    }

    /// <summary>
    /// A "GrowthProgress" section with one charge bar for the fish source's regeneration progress.
    /// </summary>
    public static void DrawFishGrowth(Transform t, ItemSourceFish itemSourceFish)
    {
        StatusGroup growthGroup = AddStatusGroup(t, "GrowthProgress");
        AddChargeProgress(itemSourceFish.regenerationProgress, growthGroup); //Growth progress bar
    }

    /// <summary>
    /// One summary cell per satisfaction category this market type supplies, loaded with
    /// LoadMarket(market, true). The header is created on the first supplied category, so a market
    /// supplying none draws nothing. A click on the header goes to the market's
    /// OnClickMarketHappiness.
    /// </summary>
    public static void ShowMarketConsumptionSummary(Transform targetTransform, Market market)
    {

        StatusGroup statusGroup = null;
        foreach (ItemType t in Crafting.satisfactionCategories)
        {
            
            if (Data.IsCategorySuppliedByMarketType(t, market.type))
            {
                if (null == statusGroup)
                {
                    statusGroup = AddStatusGroup(targetTransform, "PlayerActionModeGoodsSupply");
                    statusGroup.onSelectedDelegate = market.OnClickMarketHappiness;
                }
                
                HappinessSummaryItem hsi = AddHappinessForCategory(t, statusGroup);
                hsi.LoadMarket(market, true);
            }
        }
    }

    /// <summary>
    /// For each category this market supplies, one section with a row per physical item in the
    /// category's recursive filter. Each row's slider shows the share of linked houses whose
    /// consumer holds a value for that item with currentValue above 0. Example: 4 linked houses, 3
    /// consuming gives a slider of 0.75 and the label "3/4". This costs one pass over the houses
    /// per item.
    /// </summary>
    public static void ShowMarketConsumptionDetails(Transform targetTransform, Market market)
    {
        int linkedHouseCount = market.linkedHouses.Count;

        foreach (ItemType t in Crafting.satisfactionCategories)
        {
            if (Data.IsCategorySuppliedByMarketType(t, market.type))
            {
                StatusGroup statusGroup = AddStatusGroup(targetTransform, t);

                //Going through each additional goods used by houses using this market
                foreach (ItemType it in Crafting.PhysicalItemsInRecursiveFilter(t))
                {

                    // Rows are placed directly under the status group's own transform, not its
                    // gridGroup, and GetMenuItem resets their scale to 1.
                    GoodsSupplyItem gsi = GetMenuItem<GoodsSupplyItem>(Menu.Instance.goodsSupplyListItemConsumption, statusGroup.transform);
                    gsi.LoadSingleItem(it);
                    gsi.happinessSliderElement.defaultHoverText = TextDisplay.Text("TooltipPctConsumingHouses");

                    int houseCount = 0;
                    foreach (House h in market.linkedHouses)
                    {
                        ProgressValueHappiness pvh;
                        if (h.itemConsumer.resourceValues.TryGetValue(it, out pvh))
                        {
                            if (pvh.currentValue > 0)
                            {
                                houseCount += 1;
                            }
                        }
                    }

                    // This guard keeps 0/0 from producing NaN: a market with no linked houses
                    // shows an empty slider and "0/0".
                    if (linkedHouseCount == 0)
                    {
                        gsi.happinessSlider.value = 0f;
                    }
                    else
                    {
                        gsi.happinessSlider.value = (float)houseCount / (float)linkedHouseCount;
                    }
                    gsi.happinessLabel.text = TextDisplay.Text(houseCount.ToString() + "/" + linkedHouseCount.ToString());

                    //Sell data?
                    HouseSellData houseSellData;
                    // Items with house sell data show the coin type and its gold value. For items
                    // without it, only the value label is cleared, and the coin sprite and hover
                    // text keep whatever the prefab had.
                    if (Crafting.houseSellData.TryGetValue(it, out houseSellData))
                    {
                        gsi.coinTypeImage.sprite = IconManager.SpriteForItem(houseSellData.coinType);
                        TextDisplay.SetLocalizedNumber(gsi.coinValueLabel, houseSellData.goldValue);
                        gsi.coinValueElement.defaultHoverText = TextDisplay.LabelForItem(houseSellData.coinType);
                    }
                    else
                    {
                        gsi.coinValueLabel.text = string.Empty;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same layout as ShowMarketConsumptionDetails, but a house counts when its happinessValue for
    /// the item is above 0. The right-hand column shows the item's happiness value with the general
    /// happiness icon instead of coin value.
    /// </summary>
    public static void ShowMarketHappinessDetails(Transform targetTransform, Market market)
    {
        int linkedHouseCount = market.linkedHouses.Count;

        foreach (ItemType t in Crafting.satisfactionCategories)
        {
            
            if (Data.IsCategorySuppliedByMarketType(t, market.type))
            {
                StatusGroup statusGroup = AddStatusGroup(targetTransform, t);

                //Going through each additional goods used by houses using this market
                foreach (ItemType it in Crafting.PhysicalItemsInRecursiveFilter(t))
                {
                    GoodsSupplyItem gsi = GetMenuItem<GoodsSupplyItem>(Menu.Instance.goodsSupplyListItemConsumption, statusGroup.transform);
                    gsi.LoadSingleItem(it);
                    gsi.happinessSliderElement.defaultHoverText = TextDisplay.Text("TooltipPctHappyHouses");

                    int houseCount = 0;
                    foreach (House h in market.linkedHouses)
                    {
                        ProgressValueHappiness pvh;
                        if (h.itemConsumer.resourceValues.TryGetValue(it, out pvh))
                        {
                            if (pvh.happinessValue > 0)
                            {
                                houseCount += 1;
                            }
                        }
                    }

                    if (linkedHouseCount == 0)
                    {
                        gsi.happinessSlider.value = 0f;
                    }
                    else
                    {
                        gsi.happinessSlider.value = (float)houseCount / (float)linkedHouseCount;
                    }
                    gsi.happinessLabel.text = TextDisplay.Text(houseCount.ToString() + "/" + linkedHouseCount.ToString());
                    //Sell data?
                    HouseSellData houseSellData;
                    if (Crafting.houseSellData.TryGetValue(it, out houseSellData))
                    {
                        gsi.coinTypeImage.sprite = IconManager.Instance.happinessGeneral;
                        TextDisplay.SetLocalizedNumber(gsi.coinValueLabel, houseSellData.happinessValue);
                        gsi.coinValueElement.defaultHoverText = TextDisplay.LabelForItem(ItemType.UtilityHappiness);
                    }
                    else
                    {
                        gsi.coinValueLabel.text = string.Empty;
                    }
                }
            }
        }
    }


    /// <summary>
    /// The happiness counterpart of ShowMarketConsumptionSummary. It uses the linked-house
    /// happiness header and LoadMarket(market, false), with the same lazy header and click handler.
    /// </summary>
    public static void ShowMarketHappinessSummary(Transform targetTransform, Market market)
    {
        StatusGroup statusGroup = null;
        foreach (ItemType t in Crafting.satisfactionCategories)
        {
            
            if (Data.IsCategorySuppliedByMarketType(t, market.type))
            {
                if (null == statusGroup)
                {
                    statusGroup = AddStatusGroup(targetTransform, ItemType.UtilityLinkedHouseHappiness);
                    statusGroup.onSelectedDelegate = market.OnClickMarketHappiness;
                }
                HappinessSummaryItem hsi = AddHappinessForCategory(t, statusGroup);
                hsi.LoadMarket(market, false);
            }
        }
    }

    /// <summary>
    /// A "LinkedTo" section with a single house-icon cell showing how many houses are linked to the
    /// market.
    /// </summary>
    public static void ShowMarketLinkedHouses(Transform targetTransform, Market market)
    {
        StatusGroup linkedHouseGroup = AddStatusGroup(targetTransform, "LinkedTo");
        GridItem gi = Menu.InstantiatedGridItem(labelGridItemPrefab, linkedHouseGroup) as GridItem;
        gi.iconImage.sprite = IconManager.Instance.house;
        int houseCount = market.linkedHouses.Count;        
        TextDisplay.SetLabelText(gi.buttonText, TextDisplay.LocalizedNumber(houseCount, true));
    }

    /// <summary>
    /// Summary cell for one satisfaction category: the category's sell icon, clickable, with
    /// satisfactionCategoryType set so the cell knows its category. Select, hover and hover-out all
    /// call CalcHappinessDisplayState, unlike DrawHappinessSummaryGroup, whose hover calls
    /// OnHoverHappiness.
    /// </summary>
    private static HappinessSummaryItem AddHappinessForCategory(ItemType t, StatusGroup parentGroup)
    {
        HappinessSummaryItem hsi = Menu.InstantiatedGridItem(Menu.Instance.selectionPanel.happinessSummaryItemPrefab, parentGroup) as HappinessSummaryItem;
        hsi.iconImage.sprite = IconManager.SpriteForSellCategory(t);
        hsi.isClickable = true;
        hsi.satisfactionCategoryType = t;
        hsi.onSelectedDelegate += Menu.Instance.CalcHappinessDisplayState;
        hsi.onHoverDelegate += Menu.Instance.CalcHappinessDisplayState;
        hsi.onHoverOutDelegate += Menu.Instance.CalcHappinessDisplayState;
        return hsi;
    }

    /// <summary>
    /// Adds a level bar driven by the house's UpdateLevelProgress. The house is marked stale before
    /// the bar exists, and Refresh runs last, after the delegate, sprite and hidden secondary parts
    /// are set.
    /// </summary>
    public static void ShowHouseLevelInfo(StatusGroup statusGroup, House displayedHouse)
    {
        //In case Marketing isn't known, and we open this tooltip really fast, make sure we check for updates
        displayedHouse.isLevelDisplayStale = true;

        ChargeProgressItem levelProgressItem = Menu.InstantiatedGridItem(chargeProgressItemPrefab, statusGroup) as ChargeProgressItem;
        levelProgressItem.updateDelegate = displayedHouse.UpdateLevelProgress;
        levelProgressItem.SetSprite(IconManager.SpriteForItem(ItemType.UtilityLinkedHouseUpgrades));
        levelProgressItem.secondarySliderParent.gameObject.SetActive(false);
        levelProgressItem.secondaryIcon.enabled = false;
        levelProgressItem.Refresh();
    }

    /// <summary>
    /// Population is shown as a worker icon and a text label only: the slider and progress frame
    /// are hidden, and values come from UpdatePopulationProgress when Refresh runs.
    /// </summary>
    public static void ShowHousePopulationInfo(StatusGroup statusGroup, House displayedHouse)
    {
        //In case Marketing isn't known, and we open this tooltip really fast, make sure we check for updates
        displayedHouse.isPopulationDisplayStale = true;

        ChargeProgressItem levelProgressItem = Menu.InstantiatedGridItem(chargeProgressItemPrefab, statusGroup) as ChargeProgressItem;
        levelProgressItem.sliderParent.gameObject.SetActive(false); //Hide the slider, just showing a number
        levelProgressItem.updateDelegate = displayedHouse.UpdatePopulationProgress;
        levelProgressItem.SetSprite(IconManager.Instance.worker);
        levelProgressItem.statusLabel.text = TextDisplay.Text("ItemLabelUtilityPopulationSize");
        levelProgressItem.progressFrame.SetActive(false);

        levelProgressItem.secondaryIcon.enabled = false;

        levelProgressItem.Refresh();
    }

    /// <summary>
    /// Experience bar with the experience-point icon and a short "ExperiencePointsShort" label, fed
    /// by UpdateXpProgress. The house's xp display is marked stale first so the figures are
    /// recomputed.
    /// </summary>
    public static void ShowHouseXpInfo(StatusGroup statusGroup, House displayedHouse)
    {
        //In case Marketing isn't known, and we open this tooltip really fast, make sure we check for updates
        displayedHouse.isXpDisplayStale = true;

        ChargeProgressItem levelProgress = Menu.InstantiatedGridItem(chargeProgressItemPrefab, statusGroup) as ChargeProgressItem;
        levelProgress.updateDelegate = displayedHouse.UpdateXpProgress;
        levelProgress.SetSprite(IconManager.SpriteForItem(ItemType.UtilityExperiencePoint));
        levelProgress.statusLabel.text = TextDisplay.Text("ExperiencePointsShort");
        levelProgress.secondarySliderParent.gameObject.SetActive(false);
        levelProgress.secondaryIcon.enabled = false;

        levelProgress.Refresh();
    }

    /// <summary>
    /// One bar per satisfaction category. Bars for different categories can share the house's
    /// UpdateSatisfactionCategory delegate, and each carries its own category in displayedItem,
    /// which is set before the delegate. The status label is widened to the right edge and offset
    /// by 60 with SetRight.
    /// </summary>
    public static void AddSatisfactionCategory(StatusGroup statusGroup, House displayedHouse, ItemType displayCategory)
    {
        ChargeProgressItem levelProgress = Menu.InstantiatedGridItem(chargeProgressItemPrefab, statusGroup) as ChargeProgressItem;
        levelProgress.displayedItem = displayCategory;
        levelProgress.updateDelegate = displayedHouse.UpdateSatisfactionCategory;
        levelProgress.SetSprite(IconManager.SpriteForSellCategory(displayCategory));
        levelProgress.secondarySliderParent.gameObject.SetActive(false);
        levelProgress.secondaryIcon.enabled = false;
        levelProgress.statusLabel.rectTransform.anchorMax = new Vector2(1, 1);
        levelProgress.statusLabel.rectTransform.SetRight(60);

        //double check we are still Marketing. Because this can easily trigger while the house has stopped marketing and we are waiting for mouse to exit
        //Treat it as if the house has stopped marketing only
        levelProgress.onSelectedDelegate = displayedHouse.OnSelectedHouseStatusItem;
        levelProgress.Refresh();
    }

    /// <summary>
    /// A "Happiness" section with one bar fed by UpdateHappinessProgress. The status label and the
    /// secondary parts are hidden, so only the icon and bar show. The header click is forwarded to
    /// the bar once it has been refreshed.
    /// </summary>
    public static void ShowHouseHappinessInfo(Transform targetTransform, House displayedHouse)
    {
        StatusGroup happinessGroup = AddStatusGroup(targetTransform, "Happiness");

        //In case Marketing isn't known, and we open this tooltip really fast, make sure we check for updates
        displayedHouse.isHappinessDisplayStale = true;
        ChargeProgressItem happinessProgress = Menu.InstantiatedGridItem(chargeProgressItemPrefab, happinessGroup) as ChargeProgressItem;
        happinessProgress.updateDelegate = displayedHouse.UpdateHappinessProgress;
        happinessProgress.SetSprite(IconManager.SpriteForItem(ItemType.UtilityHappiness));
        happinessProgress.statusLabel.gameObject.SetActive(false);
        happinessProgress.secondarySliderParent.gameObject.SetActive(false);
        happinessProgress.secondaryIcon.enabled = false;
        happinessProgress.Refresh();

        //double check we are still Marketing. Because this can easily trigger while the house has stopped marketing and we are waiting for mouse to exit            
        happinessGroup.onSelectedDelegate = happinessProgress.RemoteTrigger;
    }

    /// <summary>
    /// Instantiates a ProgressDisplay from the action-button panel's prefab, loads the temple's
    /// offering counter with a star icon and draws it at once with UpdateDisplay.
    /// </summary>
    public static void AddOfferingProgress(Transform targetTransform, OmniTemple omniTemple)
    {
        ProgressDisplay pd = GameObject.Instantiate(Menu.Instance.actionButtonPanel.progressDisplayPrefab, targetTransform).GetComponent<ProgressDisplay>();
        pd.LoadProgress(omniTemple.requestCompletionCounter, "OmniTempleOfferingsMade", IconManager.SpriteForItem(ItemType.Star));
        pd.UpdateDisplay();
    }

    /// <summary>
    /// Same as AddOfferingProgress, but bound to the temple's build progress with the
    /// build-progress icon.
    /// </summary>
    public static void AddConstructionProgress(Transform targetTransform, OmniTemple omniTemple)
    {
        ProgressDisplay pd = GameObject.Instantiate(Menu.Instance.actionButtonPanel.progressDisplayPrefab, targetTransform).GetComponent<ProgressDisplay>();
        pd.LoadProgress(omniTemple.buildProgress, "ConstructionProgress", IconManager.SpriteForItem(ItemType.UtilityBuildProgress));
        pd.UpdateDisplay();
    }

    /// <summary>
    /// Adds a "GuideCategoryRecipes" section with one craft button per assigned recipe, placed
    /// under the group's own transform. Buildings with no assigned recipes get no header. Every
    /// button receives the same optionalDelegate, which is null when the caller passes none.
    /// </summary>
    public static void AddActiveRecipes(Transform targetTransform, Building b, InteractiveMenuElement.InteractiveMenuDelegate optionalDelegate = null)
    {
        if (b.currentlyAssignedRecipes.Count > 0)
        {
            StatusGroup recipeGroup = AddStatusGroup(targetTransform, "GuideCategoryRecipes");

            foreach (RecipeInstance r in b.currentlyAssignedRecipes)
            {
                CraftButton cb = GameObject.Instantiate(Menu.Instance.actionButtonPanel.craftButtonPrefab, recipeGroup.transform).GetComponent<CraftButton>();
                cb.LoadBuildingItem(b, r);
                cb.onSelectedDelegate = optionalDelegate;
            }
        }
    }

    /// <summary>
    /// A factory for tooltip rows. GetTooltipListItem matches it, and ShowYieldCalculations calls
    /// it once for each row it adds, so the caller decides how rows are made.
    /// </summary>
    public delegate CursorTooltipListItem CursorTooltipSource(Transform t);

    /// <summary>
    /// Instantiates the prefab under targetTransform and returns its component of type T. T is
    /// unconstrained, and when the prefab lacks that component, Unity's GetComponent returns null.
    /// </summary>
    public static T GetMenuItem<T>(GameObject prefab, Transform targetTransform)
    {
        GameObject g = GameObject.Instantiate(prefab, targetTransform);
        g.transform.localScale = Vector3.one; //Fix the scaling which has been set to 1.5,1.5,1
        return g.GetComponent<T>();
    }

    /// <summary>
    /// Scrolls parent vertically so item t sits inside a band that leaves 20% of the view height
    /// clear at top and bottom. Example: view height 500 gives extent 250, padding 100 and band
    /// [-150, 150]. An item at y -200 with content at y 300 gives distance 500, and the content is
    /// set to y 500-400 = 100. An item at y 200 would set it to distance-100. An item inside the
    /// band leaves the scroll unchanged.
    /// </summary>
    public static void SnapToItem(Transform t, ScrollRect parent)
    {
        if (null == parent)
        {
            return;
        }
        
        RectTransform contentTransform = parent.content;
        RectTransform rt = t as RectTransform;
        if (null != rt)
        {
            // Forces a canvas layout pass first, so the positions read below reflect any items
            // added this frame.
            Canvas.ForceUpdateCanvases();

            float scrollRectHeight = parent.GetComponent<RectTransform>().rect.height;
            float scrollRectExtent = scrollRectHeight * 0.5f;
            float itemWorldY = parent.transform.InverseTransformPoint(rt.position).y;
            float distance = parent.transform.InverseTransformPoint(contentTransform.position).y - itemWorldY;

            float padding = scrollRectHeight * 0.2f;
            float minY = -scrollRectExtent + padding;
            float maxY = scrollRectExtent - padding;
            if (itemWorldY < minY)
            {
                float maxStep = scrollRectHeight - padding;
                // Only the y position is computed. x is always set to 0 in both branches.
                contentTransform.anchoredPosition = new Vector2(0, distance - maxStep);
            }
            else if (itemWorldY > maxY)
            {
                float minStep = padding;
                contentTransform.anchoredPosition = new Vector2(0, distance - minStep); //If it's not quite maxed out, push it up a bit so it's not quite at the bottom. This is psychologically more comfortably for the viewer.
            }
        }
    }

    public static ExpandButton AddExpandButton(Transform targetTransform)
    {
        ExpandButton eb = GameObject.Instantiate(Menu.Instance.expandButtonPrefab, targetTransform).GetComponent<ExpandButton>();
        return eb;
    }

    public static void ShowAffinity(Transform targetTransform, Coord coord)
    {
        // Shows the terrain affinity at a global coordinate: a label cell with the affinity item,
        // plus a percentage cell when there is an affinity.
        StatusGroup affinityGroup = AddStatusGroup(targetTransform, "Affinity");

        (ItemType, int) affinityProgress = TerrainManager.AffinityProgressForGlobalCoord(coord.x, coord.z);
        ItemType affinityType = affinityProgress.Item1;
        GridItem gi = Menu.InstantiatedGridItem(labelGridItemPrefab, affinityGroup) as GridItem;
        // With no affinity, the icon is hidden, the label still shows the text for ItemType.None,
        // and no second cell is added.
        if (affinityType != ItemType.None)
        {
            gi.iconImage.enabled = true;
            gi.iconImage.sprite = IconManager.SpriteForItem(affinityType);
        }
        else
        {
            gi.iconImage.enabled = false;
        }
        gi.buttonText.text = TextDisplay.LabelForItem(affinityType);

        if (affinityType != ItemType.None)
        {
            GridItem affinityGridItem = Menu.InstantiatedGridItem(labelGridItemPrefab, affinityGroup) as GridItem;
            affinityGridItem.iconImage.enabled = true;
            affinityGridItem.iconImage.sprite = IconManager.Instance.affinity;
            // The raw progress is divided by 1000 and passed to TextDisplay.Percent, so a progress
            // of 750 is shown from 0.75.
            float affinity = (float)affinityProgress.Item2 / 1000f;
            affinityGridItem.buttonText.text = TextDisplay.Percent(affinity);
        }
    }

    /// <summary>
    /// A "Yield" section with one cell showing the source item's yield icon and the localized
    /// result of s.Yield().
    /// </summary>
    public static void ShowYield(Transform targetTransform, ItemSource s)
    {
        StatusGroup yieldGroup = AddStatusGroup(targetTransform, "Yield");
        GridItem yieldGridItem = Menu.InstantiatedGridItem(labelGridItemPrefab, yieldGroup) as GridItem;
        yieldGridItem.iconImage.sprite = IconManager.SpriteForItemYield(s.item);
        yieldGridItem.buttonText.text = TextDisplay.LocalizedNumber(s.Yield());
    }

    /// <summary>
    /// Creates a tooltip row and resets its display before returning it, so every row starts from
    /// the same default state. It matches CursorTooltipSource.
    /// </summary>
    public static CursorTooltipListItem GetTooltipListItem(Transform targetTransform)
    {
        CursorTooltipListItem tooltipListItem = GetMenuItem<CursorTooltipListItem>(Menu.Instance.cursorTooltipListItemPrefab, targetTransform);
        tooltipListItem.ResetDisplay();
        return tooltipListItem;
    }

    /// <summary>
    /// Adds rows explaining a farming yield in a fixed order: baseline, terrain (above ground
    /// only), tree planter, farmland, water, fertilizer and pickaxe bonuses, affinity, then
    /// crop-yield knowledge. Each bonus row appears only when its bonus is above 0, and its
    /// checkmark state comes from the matching flag on the assessment.
    /// </summary>
    public static void ShowYieldCalculations(Transform targetTransform, FarmingAssessment a, CursorTooltipSource tooltipItemSource)
    {

        //Base Yield
        CursorTooltipListItem defaultListItem = tooltipItemSource(targetTransform);
        defaultListItem.FormatWithValueLabel();
        defaultListItem.primaryLabel.text = TextDisplay.Text("Default");
        defaultListItem.iconImage.sprite = IconManager.SpriteForItem(a.itemType);
        defaultListItem.SetIconLabel(TextDisplay.LocalizedNumber(a.baseline));


        if (!a.isUnderground)
        {
            //Biome modifier
            CursorTooltipListItem terrainListItem = tooltipItemSource(targetTransform);
            terrainListItem.FormatWithValueLabel();
            terrainListItem.primaryLabel.text = TextDisplay.FormattedKeyValue("Terrain", TextDisplay.LabelForTerrainType(a.terrainType));
            terrainListItem.iconImage.sprite = IconManager.SpriteForTerrainType(a.terrainType);
            // Compatible and incompatible terrain get the same label, and incompatible terrain
            // also gets ShowSubCheckmark(false).
            if (a.terrainCompatibility)
            {
                terrainListItem.SetIconLabel("-");
            }
            else
            {
                terrainListItem.SetIconLabel("-");
                terrainListItem.ShowSubCheckmark(false);
            }
        }

        //Tree planting
        if (a.treePlanterBonus > 0f)
        {
            CursorTooltipListItem treeListItem = tooltipItemSource(targetTransform);
            treeListItem.FormatWithValueLabel();
            treeListItem.primaryLabel.text = TextDisplay.LabelForStructureType(StructureType.TreePlanter);
            treeListItem.iconImage.sprite = IconManager.Instance.treePlanter;
            treeListItem.SetState(a.treePlanter);
            treeListItem.SetIconLabel(TextDisplay.Trimmed(TextDisplay.SignedPercent(a.treePlanterBonus)));
        }

        if (a.farmlandBonus > 0f)
        {
            CursorTooltipListItem farmTileListItem = tooltipItemSource(targetTransform);
            farmTileListItem.FormatWithValueLabel();
            farmTileListItem.primaryLabel.text = TextDisplay.LabelForStructureType(StructureType.FarmTile);
            farmTileListItem.iconImage.sprite = IconManager.Instance.terrainFarmland;
            farmTileListItem.SetState(a.farmTile);
            farmTileListItem.SetIconLabel(TextDisplay.Trimmed(TextDisplay.SignedPercent(a.farmlandBonus)));
        }

        //Water
        if (a.waterBonus > 0f)
        {
            CursorTooltipListItem waterListItem = tooltipItemSource(targetTransform);
            waterListItem.FormatWithValueLabel();
            waterListItem.primaryLabel.text = TextDisplay.LabelForItem(ItemType.Water);
            waterListItem.iconImage.sprite = IconManager.SpriteForItem(ItemType.Water);
            waterListItem.SetState(a.water);
            waterListItem.SetIconLabel(TextDisplay.Trimmed(TextDisplay.SignedPercent(a.waterBonus)));
            
        }

        if (a.fertilizerBonus > 0f)
        {
            CursorTooltipListItem fertilizerListItem = tooltipItemSource(targetTransform);
            fertilizerListItem.FormatWithValueLabel();
            fertilizerListItem.primaryLabel.text = TextDisplay.LabelForItem(ItemType.Fertilizer);
            fertilizerListItem.iconImage.sprite = IconManager.SpriteForItem(ItemType.Fertilizer);
            fertilizerListItem.SetState(a.fertilizer);
            fertilizerListItem.SetIconLabel(TextDisplay.Trimmed(TextDisplay.SignedPercent(a.fertilizerBonus)));
        }

        if (a.pickaxeBonus > 0f)
        {
            CursorTooltipListItem ToolListItem = tooltipItemSource(targetTransform);
            ToolListItem.FormatWithValueLabel();
            ToolListItem.primaryLabel.text = TextDisplay.LabelForItem(ItemType.Pickaxe);
            ToolListItem.iconImage.sprite = IconManager.SpriteForItem(ItemType.Pickaxe);
            ToolListItem.SetState(a.pickaxe);
            ToolListItem.SetIconLabel(TextDisplay.Trimmed(TextDisplay.SignedPercent(a.pickaxeBonus)));
        }

        //Affinity
        if (a.potentialAffinityMultiplier > 0f)
        {
            CursorTooltipListItem affinityListItem = tooltipItemSource(targetTransform);
            affinityListItem.FormatWithValueLabel();
            affinityListItem.primaryLabel.text = TextDisplay.Text("Affinity");
            affinityListItem.iconImage.sprite = IconManager.Instance.affinity;
            // The row is marked matched only when the actual multiplier is above 1. Then it shows
            // the actual multiplier; otherwise it shows the potential one, for example 1.0 actual
            // and 1.5 potential shows 1.5 unmatched.
            bool isMatched = a.actualAffinityMultiplier > 1f;
            affinityListItem.SetState(isMatched);
            if (isMatched)
            {
                affinityListItem.SetIconLabel(TextDisplay.FormattedMultiplier(a.actualAffinityMultiplier));
            }
            else
            {
                affinityListItem.SetIconLabel(TextDisplay.FormattedMultiplier(a.potentialAffinityMultiplier));
            }
        }

        int cropYieldLevel = Research.LevelOfKnowledge(ItemType.KnowledgeCropYield);
        if (cropYieldLevel > 0)
        {
            CursorTooltipListItem cropListItem = tooltipItemSource(targetTransform);
            cropListItem.FormatWithValueLabel();
            cropListItem.primaryLabel.text = TextDisplay.LabelForItem(ItemType.KnowledgeCropYield);
            cropListItem.SetSecondaryLabel(TextDisplay.FormattedString("FormattedLevelAbbreviation", TextDisplay.LocalizedNumber(cropYieldLevel)));

            // Each knowledge level adds 0.5 to a base of 1: level 1 gives 1.5, and level 2 gives
            // 2.0.
            float bonusCropMultiplier = 1 + (cropYieldLevel * 0.5f);
            cropListItem.iconImage.sprite = IconManager.SpriteForItem(ItemType.KnowledgeCropYield);
            cropListItem.SetIconLabel(TextDisplay.FormattedMultiplier(bonusCropMultiplier));
        }
    }

    public static void DrawItemSourceGrowth(Transform targetTransform, ItemSource s)
    {
        // The header reads "MiningProgress" when the source's item matches the mine-output filter,
        // and "GrowthProgress" otherwise.
        string header = Item.MatchesFilterCache(s.item, ItemType.FilterMineOutput) ? "MiningProgress" : "GrowthProgress";
        StatusGroup growthGroup = AddStatusGroup(targetTransform, header);
        InventoryGridItem igi = Menu.InstantiatedGridItem(Menu.Instance.inventorySlotItemPrefab, growthGroup) as InventoryGridItem;
        igi.LoadGrowthProgress(s);
    }

    /// <summary>
    /// Same as GetMenuItem, but T must be an InteractiveMenuElement, which the spacer helpers below
    /// rely on.
    /// </summary>
    public static T GetGenericItem<T>(GameObject prefab, Transform targetTransform) where T : InteractiveMenuElement
    {
        GameObject g = GameObject.Instantiate(prefab, targetTransform);
        g.transform.localScale = Vector3.one; //Fix the scaling which has been set to 1.5,1.5,1
        return g.GetComponent<T>();
    }

    /// <summary>
    /// Adds a spacer row with the text assigned exactly as given; no localization lookup happens
    /// here, so callers pass text that is already localized.
    /// </summary>
    public static SpacerLabel AddSpacer(string localizedLabel, Transform targetTransform)
    {
        SpacerLabel sl = GetGenericItem<SpacerLabel>(Menu.Instance.listSpacerPrefab, targetTransform);
        sl.textLabel.text = localizedLabel;
        return sl;
    }

    /// <summary>
    /// Button variant of AddSpacer: the text goes to the button's spacerLabel, again without
    /// localization.
    /// </summary>
    public static SpacerButton AddSpacerButton(string localizedLabel, Transform targetTransform)
    {
        SpacerButton sb = GetGenericItem<SpacerButton>(Menu.Instance.listSpacerButtonPrefab, targetTransform);
        sb.spacerLabel.text = localizedLabel;
        return sb;
    }
}
