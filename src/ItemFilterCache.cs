/*
 * Holds an item filter made of an accept set, an exclude set and an exclude-everything flag, and
 * answers whether a type passes it. Two filter lists can be combined into one cache through shared
 * scratch instances from GameUtility. The merged result is that shared object, so it stays valid
 * only until the next merge call clears and refills it.
 */
using System;
using System.Collections.Generic;

public class ItemFilterCache
{
   // ------------------------------------------------------------------------------------------------------------------------------------------------------
   #region Data Fields
   // ------------------------------------------------------------------------------------------------------------------------------------------------------

   public readonly HashSet<ItemType> acceptedItems;
   public readonly HashSet<ItemType> excludedItems;

   public bool excludeEverything;

   #endregion
   // ------------------------------------------------------------------------------------------------------------------------------------------------------
   #region Init
   // ------------------------------------------------------------------------------------------------------------------------------------------------------
   public ItemFilterCache()
   {
      acceptedItems = GameUtility.ItemHashSet();
      excludedItems = GameUtility.ItemHashSet();
   }

   public void Clear()
   {
      excludeEverything = false;
      acceptedItems.Clear();
      excludedItems.Clear();
   }

   public bool IsAccepted(ItemType t)
   {
      if (excludeEverything) return false;
      if (excludedItems.Contains(t)) return false;

      // Exclusion is checked first and wins. An empty accept set means no restriction, so with
      // nothing accepted and X excluded, every type except X passes.
      bool hasAccepted = acceptedItems.Count != 0;
      return  (!hasAccepted || (hasAccepted && acceptedItems.Contains(t)));
   }

   public void CopyFrom(ItemFilterCache other)
   {
      // Clearing first makes the copy replace the current sets and flag instead of adding to them.
      Clear();

      foreach (ItemType t in other.acceptedItems)
         this.acceptedItems.Add(t);

      foreach (ItemType t in other.excludedItems)
         this.excludedItems.Add(t);

      this.excludeEverything = other.excludeEverything;
   }

   #endregion

   // ------------------------------------------------------------------------------------------------------------------------------------------------------
   #region Display
   // ------------------------------------------------------------------------------------------------------------------------------------------------------
   public override string ToString()
   {
      if (excludeEverything)
         return "EXCLUDE EVERYTHING!";

      return "ACCEPTED " + Data.PrintedList(acceptedItems) + " EXCLUDED " + Data.PrintedList(excludedItems);
   }

   #endregion
   // ------------------------------------------------------------------------------------------------------------------------------------------------------
   #region Static Utility
   // ------------------------------------------------------------------------------------------------------------------------------------------------------

   // cache result of matching all items
   public static ItemFilterCache TempMergedCache(EntityFilterList a, EntityFilterList b)
   {
      // Both scratch caches are cleared before loading so items from an earlier merge do not carry
      // over.
      ItemFilterCache cacheA = GameUtility.reusableItemCacheA;
      cacheA.Clear();

      ItemFilterCache cacheB = GameUtility.reusableItemCacheB;
      cacheB.Clear();

      a.LoadAllMatchingItems(cacheA);
      b.LoadAllMatchingItems(cacheB);

      return TempMergedCache(cacheA, cacheB);
   }

   // do work of merging the caches
   public static ItemFilterCache TempMergedCache(ItemFilterCache a, ItemFilterCache b)
   {
      // do work of merging the caches
      ItemFilterCache merged = GameUtility.reusableItemCache;
      // The returned object is this shared instance, so a caller must not keep it across another
      // merge.
      merged.Clear();

      // merge selections
      foreach (ItemType t in a.acceptedItems)
      {
         // A type accepted by a is kept only if b accepts everything or also lists it; otherwise
         // it becomes excluded. With a accepting {X,Y} and b accepting {Y,Z}, the merge accepts
         // {Y} and excludes {X,Z}.
         if (b.acceptedItems.Count == 0 || b.acceptedItems.Contains(t))
            merged.acceptedItems.Add(t);
         else
            merged.excludedItems.Add(t);
      }

      foreach (ItemType t in b.acceptedItems)
      {
         if (a.acceptedItems.Count == 0 || a.acceptedItems.Contains(t))
            merged.acceptedItems.Add(t);
         else
            merged.excludedItems.Add(t);
      }

      // either cache excluding everything excludes everything in the merge
      if (a.excludeEverything || b.excludeEverything)
      {
         merged.excludeEverything = true;
      }
      // otherwise, check for empty intersection between cache selections
      else if (merged.acceptedItems.Count == 0 && b.acceptedItems.Count > 0 && a.acceptedItems.Count > 0)
      {
         merged.excludeEverything = true;
      }

      // merge exclusions
      foreach (ItemType t in a.excludedItems)
         merged.excludedItems.Add(t);

      // Exclusions from either side carry over unchanged, so an item excluded by only one list
      // stays excluded in the merge.
      foreach (ItemType t in b.excludedItems)
         merged.excludedItems.Add(t);

      return merged;
   }

   #endregion
}
