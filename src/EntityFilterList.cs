/*
 * Keeps an ordered list of item filters, each pairing an item type with a logic setting (include,
 * exclude, require) and a package setting, and decides whether a conveyor or another filter passes
 * it. Edits go through ProcessChange, which rebuilds three cached flags from the list and then
 * fires the optional change delegate. MeetsAgentRequirement reads those flags to skip whole
 * passes, so they must be current. The first entry doubles as the single displayed item.
 * LoadAllMatchingItems expands the entries into concrete packed and unpacked item types for an
 * ItemFilterCache.
 */
using System.Collections.Generic;
using UnityEngine;

public class EntityFilterList {

        public delegate void OnChanged();

        /// <summary>
        /// Entries are matched by itemType. Add appends without checking, so a type can appear
        /// twice, and every lookup here then finds only the first of them.
        /// </summary>
        public readonly List<ItemFilter> filters;
        /// <summary>
        /// Called at the end of ProcessChange. When it is null, edits happen without any
        /// notification.
        /// </summary>
        public OnChanged onChangedDelegate;
        public bool isFixed;
        /// <summary>
        /// Cached summaries of the logic settings in filters, rebuilt only by CalcProcessingFlags.
        /// They keep old values after any edit that does not run it.
        /// </summary>
        bool hasExclusion;
        bool hasRequirement;
        bool hasIncludeFilter;
        /// <summary>
        /// Set only by the two-argument constructor, and false for the parameterless one.
        /// </summary>
        public readonly bool allowRequirements;

        /// <summary>
        /// GetCopy uses this form, so copies have no change delegate.
        /// </summary>
        public EntityFilterList() {
                filters = new List<ItemFilter>();
        }

        public EntityFilterList(OnChanged changeDelegate, bool allowRequirements = false) {
                this.allowRequirements = allowRequirements;
                filters = new List<ItemFilter>();
                onChangedDelegate = changeDelegate;
        }
        public bool IsEmpty {
                get {
                        return filters.Count == 0;
                }
        }

        /// <summary>
        /// Empties the list without rebuilding the cached flags or calling the delegate.
        /// InitializeValue follows it with CalcProcessingFlags.
        /// </summary>
        public void Clear() {
                filters.Clear();
        }
        /// <summary>
        /// Appends a new entry with default settings even when the type is already present, then
        /// rebuilds the flags and notifies.
        /// </summary>
        public void Add(ItemType itemType) {
                filters.Add(new ItemFilter(itemType));
                ProcessChange();
        }
        /// <summary>
        /// Removes only the first entry of that type. Returning right after Remove means the
        /// foreach never continues over the changed list. Nothing is notified when no entry
        /// matched.
        /// </summary>
        public void Remove(ItemType itemType) {
                foreach (ItemFilter f in filters) {
                        if (f.itemType == itemType) {
                                filters.Remove(f);
                                ProcessChange();
                                return;
                        }
                }
        }
        public bool Contains(ItemType t) {
                foreach (ItemFilter f in filters) {
                        if (f.itemType == t) {
                                return true;
                        }
                }
                return false;
        }
        /**
         * Not particularly efficient, but ensures good handling.
         */
        public void AddInitialEntry(ItemFilter f) {
                if (f.itemType == ItemType.None) {
                        //We don't even consider type None. It's not real.
                        return;
                }
                // Merges into an existing entry of the same type instead of adding a duplicate,
                // and stores the passed object itself when there is none. No flags are rebuilt and
                // no delegate fires, so the cached flags stay as they were until
                // CalcProcessingFlags runs.
                ItemFilter existing;
                if (TryGetFilter(f.itemType, out existing)) {
                        existing.CopyFrom(f);
                } else {
                        filters.Add(f);
                }
        }

        /// <summary>
        /// Leaves exactly one Include entry for itemType and reuses the first ItemFilter object
        /// instead of allocating a new one. For example, entries [Exclude A, B, C] followed by
        /// InitializeValue(D) give [Include D, package None]. None empties the list. The flags are
        /// rebuilt, but the delegate does not fire.
        /// </summary>
        public void InitializeValue(ItemType itemType) {
                if (itemType == ItemType.None) {
                        Clear();
                        CalcProcessingFlags();
                        return;
                }
                int originalCount = filters.Count;
                if (originalCount == 0) {
                        filters.Add(new ItemFilter(itemType));
                } else {
                        var modifyExisting = filters[0];
                        modifyExisting.itemType = itemType;
                        modifyExisting.filterLogicSetting = FilterLogicSetting.Include;
                        modifyExisting.filterPackageSetting = FilterPackageSetting.None;
                        if (originalCount > 1) {
                                filters.RemoveRange(1, originalCount - 1);
                        }
                }
                CalcProcessingFlags();
        }

        /// <summary>
        /// Works like InitializeValue but also fires the delegate. The None branch clears the list
        /// directly, and ProcessChange then resets the flags.
        /// </summary>
        public void ChangeValue(ItemType itemType) {
                if (itemType == ItemType.None) {
                        filters.Clear();
                } else {
                        InitializeValue(itemType);
                }
                ProcessChange();
        }
        /// <summary>
        /// Adds or removes one entry of the type, and both paths notify through Add or Remove. None
        /// is ignored.
        /// </summary>
        public void Toggle(ItemType itemType) {
                if (itemType == ItemType.None) {
                        return;
                }
                bool hasType = Contains(itemType);
                if (hasType) {
                        Remove(itemType);
                } else {
                        Add(itemType);
                }
        }

        /// <summary>
        /// Replaces all entries with each source entry's GetCopy result. A null source leaves this
        /// list empty, and the change is still notified.
        /// </summary>
        public void ChangeValue(EntityFilterList filterToCopy) {
                filters.Clear();
                if (filterToCopy != null) {
                        foreach (ItemFilter filter in filterToCopy.filters) {
                                filters.Add(filter.GetCopy());
                        }
                }
                ProcessChange();
        }

        /**
         * For now, at least, the display item only returns one type at a time.
         * It probably could display multiple.
         * For convenience (and simple support for preexisting code) it shows ItemType.None for a default, empty EntityFilterList
         **/
        public ItemType DisplayItem() {
                ItemFilter displayFilter = DisplayFilter();
                if (displayFilter != null) {
                        return displayFilter.itemType;
                }
                return ItemType.None;
        }

        public ItemFilter DisplayFilter() {
                // Only the first entry is shown, whatever its logic setting. An empty list gives
                // null, which DisplayItem turns into None.
                if (filters.Count >= 1) {
                        return filters[0];
                }
                return null;
        }

        public EntityFilterList GetCopy() {
                // The copy takes each entry's type and data flags into a fresh ItemFilter. It has
                // no delegate and allowRequirements is false, but its cached flags are computed
                // before it is returned.
                EntityFilterList copy = new EntityFilterList();
                foreach (ItemFilter f in filters) {
                        ItemFilter copyFilter = new ItemFilter(f.itemType);
                        copyFilter.LoadFlags(f.GetDataFlags());
                        copy.filters.Add(copyFilter);
                }
                copy.CalcProcessingFlags();
                return copy;
        }
        public override string ToString() {
                return Data.PrintedList(filters);
        }

        /// <summary>
        /// Toggling the same logic setting twice returns the entry to Include, and a type that is
        /// not present gets a new entry with that setting. For example, A Exclude toggled with
        /// Exclude becomes Include, and then toggling with Require makes it Require.
        /// </summary>
        public void ToggleLogicFlag(ItemType t, FilterLogicSetting setting) {
                foreach (ItemFilter f in filters) {
                        if (f.itemType == t) {
                                if (f.filterLogicSetting == setting) {
                                        f.filterLogicSetting = FilterLogicSetting.Include;
                                } else {
                                        f.filterLogicSetting = setting;
                                }
                                ProcessChange();
                                return;
                        }
                }
                ItemFilter newFilter = new ItemFilter(t);
                newFilter.filterLogicSetting = setting;
                filters.Add(newFilter);
                ProcessChange();
        }

        /// <summary>
        /// The flags are refreshed before listeners run, so a delegate that tests this list sees
        /// them already current.
        /// </summary>
        public void ProcessChange() {
                CalcProcessingFlags();
                if (null != onChangedDelegate) onChangedDelegate();
        }
        /// <summary>
        /// The same toggle as ToggleLogicFlag, with None as the off state for the package setting.
        /// </summary>
        public void TogglePackageFlag(ItemType t, FilterPackageSetting setting) {
                foreach (ItemFilter f in filters) {
                        if (f.itemType == t) {
                                if (f.filterPackageSetting == setting) {
                                        f.filterPackageSetting = FilterPackageSetting.None;
                                } else {
                                        f.filterPackageSetting = setting;
                                }
                                ProcessChange();
                                return;
                        }
                }
                ItemFilter newFilter = new ItemFilter(t);
                newFilter.filterPackageSetting = setting;
                filters.Add(newFilter);
                ProcessChange();
                if (null != onChangedDelegate) onChangedDelegate();
        }

        /// <summary>
        /// Each entry sets at most one flag. Entries with any other logic setting, such as None,
        /// set none.
        /// </summary>
        public void CalcProcessingFlags() {
                hasExclusion = false;
                hasRequirement = false;
                hasIncludeFilter = false;
                foreach (ItemFilter f in filters) {
                        if (f.filterLogicSetting == FilterLogicSetting.Exclude) {
                                hasExclusion = true;
                        } else if (f.filterLogicSetting == FilterLogicSetting.Require) {
                                hasRequirement = true;
                        } else if (f.filterLogicSetting == FilterLogicSetting.Include) {
                                hasIncludeFilter = true;
                        }
                }
        }

        /// <summary>
        /// Passes when any Include entry matches testFilter under package rules. Exclude and
        /// Require entries are ignored here, and an empty list fails.
        /// </summary>
        public bool MeetsFilterRequirement(ItemFilter testFilter) {
                foreach (ItemFilter f in filters) {
                        if (f.filterLogicSetting != FilterLogicSetting.Include) {
                                continue;
                        }
                        if (Item.MatchesPackageFilter(f.itemType, testFilter)) return true;
                }
                return false;
        }
        public bool MeetsAgentRequirement(ItemConveyor c) {
                // An empty list accepts every conveyor.
                if (filters.Count == 0) {
                        return true;
                }

                //these conditions are all preparsed before this step,
                //so we can optimize by checking them
                if (hasExclusion) {
                        // Any matching Exclude entry rejects, even when an Include entry would
                        // also match. For example, Exclude X together with Include Y rejects a
                        // conveyor that both of them match.
                        foreach (ItemFilter f in filters) {
                                if (f.filterLogicSetting == FilterLogicSetting.Exclude) {
                                        if (f.MeetsAgentRequirement(c)) return false;
                                }
                        }
                }
                // Every Require entry must match, and a single miss rejects.
                if (hasRequirement) {
                        foreach (ItemFilter f in filters) {
                                if (f.filterLogicSetting == FilterLogicSetting.Require) {
                                        if (!f.MeetsAgentRequirement(c)) return false;
                                }
                        }
                }
                // Include entries are alternatives, so one match is enough. With no Include
                // entries, passing the exclusion and requirement checks is enough, so a list
                // holding only Exclude entries accepts everything it does not exclude.
                if (hasIncludeFilter) {
                        foreach (ItemFilter f in filters) {
                                if (f.filterLogicSetting == FilterLogicSetting.Include) {
                                        if (f.MeetsAgentRequirement(c)) return true;
                                }
                        }
                        return false;
                } else {
                        return true;
                }
        }

        /// <summary>
        /// Only adds to targetList and never clears it. The HashSet absorbs types that are reached
        /// more than once.
        /// </summary>
        public static void LoadRelevantPackedAndUnpackedVersions(HashSet<ItemType> targetList, ItemType itemType, FilterPackageSetting filterPackageSetting) {
                // This gathers the concrete item types one entry accepts, with the package setting
                // choosing between the unpacked set, the packed set, or both. FilterPackable and
                // FilterPackage stand for every physical item and every package of one.
                if (itemType == ItemType.FilterPackable || itemType == ItemType.FilterPackage) {
                        // The two catch-all types ignore filterPackageSetting entirely.
                        foreach (ItemType physicalType in Crafting.physicalItemTypes) {
                                targetList.Add(itemType == ItemType.FilterPackable ? physicalType : Item.PackedItem(physicalType));
                        }
                        return;
                }
                // A filter type expands recursively into its physical items, while a plain type
                // stands for itself.
                bool isFilter = Item.IsFilter(itemType);
                // The unpacked half runs unless only packed items are allowed. A package type adds
                // nothing here.
                if (filterPackageSetting != FilterPackageSetting.OnlyAllowPacked) {
                        if (isFilter) {
                                foreach (ItemType rT in Crafting.PhysicalItemsInRecursiveFilter(itemType)) {
                                        targetList.Add(rT);
                                }
                        } else if (!Item.IsPackage(itemType)) {
                                targetList.Add(itemType);
                        }
                }
                // In the packed half, packages are added as they are, packable types through their
                // packed form, and types that are neither add nothing. For example, a packable
                // type with setting None adds both itself and its packed item.
                if (filterPackageSetting != FilterPackageSetting.OnlyAllowUnpacked) {
                        if (isFilter) {
                                foreach (ItemType rT in Crafting.PhysicalItemsInRecursiveFilter(itemType)) {
                                        if (Item.IsPackage(rT)) {
                                                targetList.Add(rT);
                                        } else if (Item.IsPackable(rT)) {
                                                targetList.Add(Item.PackedItem(rT));
                                        }
                                }
                        } else {
                                if (Item.IsPackage(itemType)) {
                                        targetList.Add(itemType);
                                        return;
                                } else if (Item.IsPackable(itemType)) {
                                        targetList.Add(Item.PackedItem(itemType));
                                }
                        }
                }
        }

        /// <summary>
        /// Include entries fill the accepted set and Exclude entries fill the excluded set. Require
        /// entries add to neither.
        /// </summary>
        public void LoadAllMatchingItems(ItemFilterCache targetCache) {
                LoadAllMatchingItems(targetCache.acceptedItems, FilterLogicSetting.Include);
                LoadAllMatchingItems(targetCache.excludedItems, FilterLogicSetting.Exclude);
        }
        public void LoadAllMatchingItems(HashSet<ItemType> targetList, FilterLogicSetting logicSetting) {
                foreach (ItemFilter itemFilter in filters) {
                        if (itemFilter.filterLogicSetting == logicSetting) {
                                // The catch-all types are expanded here directly. Every other type
                                // goes through the packed/unpacked expansion with its own package
                                // setting.
                                if (itemFilter.itemType == ItemType.FilterPackable) {
                                        foreach (ItemType physicalType in Crafting.physicalItemTypes) {
                                                targetList.Add(physicalType);
                                        }
                                } else if (itemFilter.itemType == ItemType.FilterPackage) {
                                        foreach (ItemType physicalType in Crafting.physicalItemTypes) {
                                                targetList.Add(Item.PackedItem(physicalType));
                                        }
                                } else {
                                        LoadRelevantPackedAndUnpackedVersions(targetList, itemFilter.itemType, itemFilter.filterPackageSetting);
                                }
                        }
                }
        }
        /// <summary>
        /// Returns the first entry of type t, so later duplicates are never found here.
        /// </summary>
        public bool TryGetFilter(ItemType t, out ItemFilter filterResult) {
                foreach (ItemFilter f in filters) {
                        if (f.itemType == t) {
                                filterResult = f;
                                return true;
                        }
                }
                filterResult = null;
                return false;
        }
        public void AssignFilterSetting(ItemType t, FilterLogicSetting setting) {
                // None removes the entry instead of storing None, and it notifies only when an
                // entry existed. Any other setting updates or creates the entry and then notifies.
                if (setting == FilterLogicSetting.None) {
                        Remove(t);
                        return;
                }
                ItemFilter existing;
                if (TryGetFilter(t, out existing)) {
                        existing.filterLogicSetting = setting;
                } else {
                        ItemFilter filter = new ItemFilter(t);
                        filter.filterLogicSetting = setting;
                        filters.Add(filter);
                }
                ProcessChange();
        }
        /// <summary>
        /// Unlike AssignFilterSetting, this stores None rather than removing the entry. A new entry
        /// keeps whatever logic setting the ItemFilter constructor gives it.
        /// </summary>
        public void AssignPackageSetting(ItemType t, FilterPackageSetting setting) {
                ItemFilter existing;
                if (TryGetFilter(t, out existing)) {
                        existing.filterPackageSetting = setting;
                } else {
                        ItemFilter filter = new ItemFilter(t);
                        filter.filterPackageSetting = setting;
                        filters.Add(filter);
                }
                ProcessChange();
        }
        /// <summary>
        /// Both lookups report None for an absent type, so an absent type and an entry set to None
        /// look the same.
        /// </summary>
        public FilterLogicSetting LogicSettingForItem(ItemType t) {
                foreach (ItemFilter f in filters) {
                        if (f.itemType == t) {
                                return f.filterLogicSetting;
                        }
                }
                return FilterLogicSetting.None;
        }
        public FilterPackageSetting PackageSettingForItem(ItemType t) {
                foreach (ItemFilter f in filters) {
                        if (f.itemType == t) {
                                return f.filterPackageSetting;
                        }
                }
                return FilterPackageSetting.None;
        }
}
