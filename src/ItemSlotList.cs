/*
 * Manages the slots of one parent inventory: it totals counts, answers capacity and acceptance
 * queries, and spreads adds and removes across slots. AddItem and RemoveItem loop, asking
 * PrioritySlotToAddItem or HighestPriorityRemoveSlot for one slot per pass until the amount is
 * moved or no slot qualifies. The parent's forceSlotUniqueness, acceptsOnlySellable and
 * isExpandable flags change which slot is chosen and how capacity is reported. During adds, an
 * expandable parent gets new slots appended through its AddSlot.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ItemSlotList
{
   public List<ItemSlot> itemSlots;

   // -- References -- 
   private Inventory parentInventory;

   public ItemSlotList(Inventory parent)
   {
      itemSlots       = new List<ItemSlot>();
      parentInventory = parent;
   }

   public int Count()
   {
      int total = 0;
      for (int i = 0; i < itemSlots.Count; i++)
         total += itemSlots[i].itemCount;
      return total;
   }

   public int Count(ItemType itemType)
   {
      int total = 0;
      for (int i = 0; i < itemSlots.Count; i++)
      {
         // Matches on the type currently filled, not the designated type, so an empty slot
         // reserved for the type adds nothing.
         if (itemSlots[i].filledItemType == itemType)
         {
            total += itemSlots[i].itemCount;
         }
      }

      return total;
   }

   public List<ItemSlot> GetCopy()
   {
      List<ItemSlot> iSlots = new List<ItemSlot>();
      // Builds a new list from each slot's own GetCopy result, so the returned list is separate
      // from itemSlots.
      foreach (ItemSlot t in itemSlots)
         iSlots.Add(t.GetCopy());
      return iSlots;
   }

   public bool IsDefaultItemTarget(ItemType type)
   {
      for (int i = 0; i < itemSlots.Count; i++)
      {
         if (itemSlots[i].CanCurrentlyAccept(type, SlotFilter.Deposit))
            return true;
      }

      return false;
   }

   public bool ShowInHighlightPanel()
   {
      return true;
   }

   /// <summary>
   /// Given a filter, this method returns one ItemType in the list of slots. Either it returns the
   /// first slot with an non-zero ItemCount that matches the filter, or ItemType.None. This is useful for filling in
   /// defaults for partially `deferred` inventories like a farm or chamber.
   /// </summary>
   /// <param name="filter">cache of allowed items</param>
   /// <returns>Item in list, or ItemType.None</returns>
   public ItemType UnspecifiedItemInInventory(ItemType filter)
   {
      if (itemSlots == null) return ItemType.None;

      foreach (ItemSlot slot in itemSlots)
      {
         // Returns the first slot in list order that holds at least one matching item; empty slots
         // are skipped even if their type matches.
         if (slot.itemCount > 0 && Item.MatchesFilterCache(slot.filledItemType, filter))
            return slot.filledItemType;
      }

      return ItemType.None;
   }

   /// <summary>
   /// Uses the ItemType tied to the first slot validated by HasValidPath
   /// </summary>
   public ItemType UnspecifiedItemInInventory(NavPathType filter)
   {
      if (itemSlots == null) return ItemType.None;

      foreach (ItemSlot slot in itemSlots)
      {
         if (slot.itemCount > 0 && Item.MatchesPathFilter(slot.filledItemType, filter))
            return slot.filledItemType;
      }

      return ItemType.None;
   }

   public bool HasDesignatedSlot(ItemType type)
   {
      for (int i = 0; i < itemSlots.Count; i++)
      {
         if (itemSlots[i].designatedItemType == type)
            return true;
      }

      return false;
   }

   public int AddItem(ItemType type,
                      int count,
                      SlotFilter slotFilter)
   {
      int itemsAdded         = 0;
      int remainingItemCount = count;

      // Each pass fills one slot. Adding 30 when the first chosen slot takes 20 and the next takes
      // 10 returns 30; running out of slots returns the partial amount.
      while (remainingItemCount > 0)
      {
         ItemSlot slotToAdd = PrioritySlotToAddItem(type,
                                                    slotFilter);

         if (slotToAdd == null)
            break;

         int addedNow = slotToAdd.TryAddItem(type,
                                             remainingItemCount);
         remainingItemCount -= addedNow;
         // A slot that is offered but takes nothing would be picked again on every pass, so the
         // loop logs and stops.
         if (addedNow <= 0)
         {
            UnityEngine.Debug.LogError("Unexpected error transferring " + count + " " + type + " into " + slotToAdd + " force unique? " + parentInventory.forceSlotUniqueness);
            UnityEngine.Debug.LogError("   itemsToTransfer: " + remainingItemCount + " remainingCap " + slotToAdd.remainingCapacity);
            break;
         }

         itemsAdded += addedNow;
      }

      return itemsAdded;
   }

   public int RemoveItem(ItemType type, int count, SlotFilter slotFilter)
   {
      int totalRemoved = 0;
      int remainingItemCount = count;
      while (remainingItemCount > 0)
      {
         // Removal drains from the last valid slot first. Removing 15 when that slot holds 10
         // takes 10, then takes 5 from the next valid slot before it.
         ItemSlot slotToRemove = HighestPriorityRemoveSlot(type, slotFilter);
         if (slotToRemove == null)
            break;

         int removedNow = System.Math.Min(remainingItemCount, slotToRemove.itemCount);
         slotToRemove.RemoveItems(removedNow);
         remainingItemCount -= removedNow;
         // A valid slot holding zero items would yield zero on every pass, so this stops the loop
         // instead of spinning.
         if (removedNow <= 0)
         {
            UnityEngine.Debug.LogError("Unexpected error transferring item " + type);
            break;
         }
         totalRemoved += removedNow;
      }
      return totalRemoved;
   }

   /// <summary>
   /// Returns the last slot that is a valid removal target for the item type, or null.
   /// </summary>
   private ItemSlot HighestPriorityRemoveSlot(ItemType type, SlotFilter slotFilter)
   {
      // Overwrites on each match, so the last matching slot in list order wins.
      ItemSlot returnSlot = null;
      for (int i = 0; i < itemSlots.Count; i++)
      {
         ItemSlot testingSlot = itemSlots[i];

         if (testingSlot.IsValidRemovalTarget(type, slotFilter))
         returnSlot = testingSlot;
      }
      return returnSlot;
   }

   public void EmptySlots()
   {
      foreach (ItemSlot slot in itemSlots)
         slot.SetAsEmpty();
   }

   public bool CanSupplyItem(ItemType itemType)
   {
      for(int i = 0; i < itemSlots.Count; i++)
      {
         if (itemSlots[i].CanCurrentlyProvide(itemType))
            return true;
      }

      return false;
   }

   public bool HasAnyCapacity(ItemType type,
                              SlotFilter slotFilter)
   {
      // With unique slots, the first slot designated for or holding the type decides the answer
      // alone. If there is no such slot, the general checks below still run.
      if (parentInventory.forceSlotUniqueness)
      {
         foreach (ItemSlot slot in itemSlots)
         {
            if (slot.designatedItemType == type || slot.filledItemType == type)
               return slot.CanCurrentlyAccept(type, slotFilter) && slot.remainingCapacity > 0;
         }
      }

      // A sellable-only parent answers purely from the sellable filter match, without looking at
      // slot space.
      if (parentInventory.acceptsOnlySellable)
         return Item.MatchesFilterCache(type, ItemType.FilterSellable);

      // An expandable parent can always grow a new slot.
      if (parentInventory.isExpandable)
         return true;

      foreach (ItemSlot slot in itemSlots)
      {
         if (slot.HasAnyCapacity(type, slotFilter))
            return true;
      }

      return false;
   }

   public int RemainingItemCapacity(ItemType type,
                                    SlotFilter slotFilter)
   {
      // In unique mode only one slot holds the type, so this reports a single slot's room, not a
      // sum. It returns the space left in a filled matching slot, else a new expandable slot's
      // capacity, else the raw capacity of the first accepting slot, else 0.
      if (parentInventory.forceSlotUniqueness)
      {
         foreach (ItemSlot slot in itemSlots)
         {
            if (slot.filledItemType != ItemType.None && Item.MatchesFilterCache(slot.filledItemType, type))
               return slot.rawCapacity - slot.itemCount;
         }

         if (parentInventory.isExpandable)
            return parentInventory.expandableSlotCapacity;

         foreach (ItemSlot slot in itemSlots)
         {
            if (slot.CanCurrentlyAccept(type, slotFilter))
               return slot.rawCapacity;
         }

         return 0;
      }

      // Otherwise room is summed over all slots; two accepting slots with 4 and 6 left give 10.
      int sum = 0;

      foreach (ItemSlot slot in itemSlots)
         sum += slot.RemainingItemCapacity(type, slotFilter);

      return sum;
   }

   public ItemSlot PrioritySlotToAddItem(ItemType type,
                                         SlotFilter slotFilter,
                                         bool enforceLimits = true)
   {
      // highest priority slot already containing the item we want to put more of
      if (parentInventory.forceSlotUniqueness && Count(type) > 0)
      {
         foreach (ItemSlot slot in itemSlots)
         {
            if (slot.filledItemType != ItemType.None && Item.MatchesFilterCache(slot.filledItemType, type))
            {
               if (enforceLimits && slot.isFull)
                  return null;
               return slot;
            }
         }
      }

      ItemSlot designated = null;
      ItemSlot empty      = null;

      // Among accepting slots, the preference is the first one already holding items, then the
      // first designated one, then the first accepting slot not taken as the designated pick.
      foreach (ItemSlot slot in itemSlots)
      {
         if (slot.CanCurrentlyAccept(type, slotFilter))
         {
            if (slot.itemCount > 0)
               return slot;

            if (designated == null && slot.designatedItemType != ItemType.None)
               designated = slot;
            else if (empty == null)
               empty = slot;
         }
      }

      if (designated != null)
         return designated;

      // A new slot is made only when the parent is expandable and no plain accepting slot was
      // found. It is typed Sellable or Storage to match the parent and appended to the parent
      // before being returned.
      if (parentInventory.isExpandable && empty == null)
      {
         ItemSlot expansion = new ItemSlot(parentInventory.acceptsOnlySellable ? SlotType.Sellable : SlotType.Storage,
                                           ItemType.None,
                                           parentInventory.expandableSlotCapacity);
         parentInventory.AddSlot(expansion);
         return expansion;
      }

      // This is null when no slot accepts the type, which ends AddItem's loop.
      return empty;
   }
}
