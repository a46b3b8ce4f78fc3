/*
 * Pairs an item type with an amount, and orders these pairs by amount alone.
 */
using System;

using UnityEngine;

[Serializable]

public struct ItemCount : IComparable
{
   public ItemType itemType;
   public int      count;

   public ItemCount(ItemType type,
                    int      amount)
   {
      itemType = type;
      count    = amount;
   }

   public static ItemCount zero =>
      new ItemCount(ItemType.None,
                    0);

   // used in the chamber BOM section
   public override string ToString()
   {
      return itemType + " " + count;
   }

   public int CompareTo(object other)
   {
      // A null object sorts before any ItemCount, and an object that is not an ItemCount throws.
      if (other == null) return 1;
      if (other is ItemCount itemCount) return this.CompareTo(itemCount);

      throw new ArgumentException("Object is not an ItemCount");
   }

   /// <summary>
   /// Only count is compared, so two entries with the same count but different types compare as
   /// equal.
   /// </summary>
   public int CompareTo(ItemCount other)
   {
      return count.CompareTo(other.count);
   }

}
