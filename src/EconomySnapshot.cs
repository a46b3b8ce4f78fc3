/*
 * Holds one interval's data: the player's counts of tracked items and, for each coin type, the net
 * coin amount logged against each target ID. EconomyTracker fills it through Log and
 * LoadPlayerItem and reads it through CountItem, GetCoinSpend and AppendRecentTransactions. Clear
 * empties it for reuse and keeps the per-type dictionaries.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps item counts in a single snapshot. This can be used to estimate how much of an economy is involved in each 'window' of economy.
/// </summary>
public class EconomySnapshot
{
    readonly ItemList inventoryTotals;
    readonly Dictionary<ItemType, Dictionary<int, int>> coinTransactions;
    const int PreallocatedPrimeNumber = 499;

    public EconomySnapshot(List<ItemType> trackedItems)
    {
        inventoryTotals = new ItemList(trackedItems.Count);

        // Inner dictionaries are created up front for each tracked type; Log adds any other coin
        // type on demand.
        coinTransactions = new Dictionary<ItemType, Dictionary<int, int>>(PreallocatedPrimeNumber, new ItemEqualityComparer());
        foreach (ItemType itemType in trackedItems)
        {
            coinTransactions[itemType] = new Dictionary<int, int>();
        }
    }

    public void Clear()
    {
        inventoryTotals.Clear();
        foreach (var value in coinTransactions.Values)
        {
            value.Clear();
        }
    }

    public void LoadPlayerItem(ItemType t)
    {
        // Records the player's current inventory count of this item into the snapshot.
        inventoryTotals.AddItem(t, GameManager.Instance._playerInventory.Count(t));
    }

    public void Log(int targetID, ItemType coinType, int coinAmount)
    {
        if (!coinTransactions.TryGetValue(coinType, out Dictionary<int, int> dict))
        {
            dict = new Dictionary<int, int>();
            coinTransactions[coinType] = dict;
        }
        int currentValue = 0;
        if (dict.TryGetValue(targetID, out int value))
        {
            currentValue = value;
        }
        // Amounts accumulate per target; logging 5 and then -3 for target 7 stores 2.
        dict[targetID] = currentValue + coinAmount;
    }

    public int CountItem(ItemType t)
    {
        if (null == inventoryTotals)
        {
            return 0;
        }
        return inventoryTotals.Count(t);
    }

    public int GetCoinSpend(ItemType t)
    {
        // Sums across all targets; a coin type with no dictionary yields 0.
        int spends = 0;
        if (coinTransactions.TryGetValue(t, out Dictionary<int, int> dict))
        {
            foreach (int spend in dict.Values)
            {
                spends += spend;
            }
        }
        return spends;
    }

    public void AppendRecentTransactions(Dictionary<int, int> target, ItemType coinType)
    {
        if (coinTransactions.TryGetValue(coinType, out Dictionary<int, int> dict))
        {
            foreach (KeyValuePair<int, int> kvp in dict)
            {
                // Merges by adding, so if target holds 4 for ID 7 and this snapshot holds 2, the
                // result is 6.
                int target_current = kvp.Value;
                if (target.TryGetValue(kvp.Key, out int value))
                {
                    target_current += value;
                }
                target[kvp.Key] = target_current;
            }
        }
    }
}
