using System.Collections.Generic;
using UnityEngine;

public class ItemConsumer : MonoBehaviour
{
   public delegate void ItemTypeDelegate(ProgressValueHappiness happinessProgressValue);

   public Dictionary<ItemType, ProgressValueHappiness> resourceValues;
   private     int                                  maxConsumptionIndex;

   // delegates
   public           ItemTypeDelegate    consumerStateChangeDelegate;
   private HashSet<ItemType> consumptionAttempts;

   void Awake()
   {
      // default init in case it's never actually migrated
      resourceValues = new Dictionary<ItemType, ProgressValueHappiness>(GameUtility.SharedEqualityComparer);
      consumptionAttempts = GameUtility.ItemHashSet();
   }

   /// <summary>
   /// Adds an empty happiness entry for every component item of every satisfaction category. Items
   /// already present keep their progress, so calling this again never resets them.
   /// </summary>
   public void ConfigureHouse()
   {
      // A consumer added to an inactive object has not had Awake yet.
      if (resourceValues == null)
         Awake();
      foreach (KeyValuePair<ItemType, SatisfactionCategory> satisfactionCategoryData in Crafting.satisfactionCategoryData)
      foreach (ItemType satisfactionComponent in satisfactionCategoryData.Value.componentItems)
         if (!resourceValues.ContainsKey(satisfactionComponent))
            AddHappinessProgress(satisfactionComponent);
   }

   // only provides goods that exist in the resourceValues list
   public ProgressValueHappiness GetSupplyValue(ItemType goodsType)
   {
      // An item type with no entry returns null rather than a new entry, so callers must check for
      // null.
      return resourceValues.TryGetValue(goodsType, out ProgressValueHappiness returnMe) ? returnMe : null;
   }

   // always create, even if no supplies (we want to create an empty entry)
   private void AddHappinessProgress(ItemType requestedItem)
   {
      ProgressValueHappiness newInventoryValue = new ProgressValueHappiness(requestedItem);
      resourceValues[requestedItem] = newInventoryValue;
   }

   /// <summary>
   /// Every entry depletes, and the delegate fires once for each entry whose Deplete returns true.
   /// With no listener, depletion still happens.
   /// </summary>
   public void DepleteSupply(float delta)
   {
      foreach (ProgressValueHappiness valueHappiness in resourceValues.Values)
      {
         bool depleted = valueHappiness.Deplete(delta);
         if (depleted)
            consumerStateChangeDelegate?.Invoke(valueHappiness);
      }
   }

   /// <summary>
   /// Keeps the same dictionary keys and objects, so anyone holding an entry from GetSupplyValue
   /// sees it reset to zero.
   /// </summary>
   public void ClearStateData()
   {
      // same as initializing, except we just reuse existing ProgressValueHappiness objects
      foreach (var kv in resourceValues)
         kv.Value.InitializeValue(0);
   }
}
