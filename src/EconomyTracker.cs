/*
 * Keeps a rolling history of EconomySnapshot objects, newest at index 0, bounded by
 * SnapshotMaxCount. Coin transactions go into the current snapshot through Log.
 * TakeSnapshotAndAdvance stamps player balances onto it, pushes it to the front, and takes a fresh
 * current snapshot from the oldest history entry, the spare list or a new allocation. The static
 * queries reach the history through the instance the constructor registers, so one must already
 * exist. Clear returns every snapshot to the spare list.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Uses EconomySnapshot objects to track
/// </summary>
public class EconomyTracker
{
    /// <summary>
    /// Not read in this class; callers decide how often TakeSnapshotAndAdvance runs.
    /// </summary>
    public static int SnapshotInterval = 5;
    static int SnapshotMaxCount = 60; //5x60 = 5 mins alotted
    static EconomyTracker _instance;
    public static EconomyTracker Instance => _instance;

    EconomySnapshot currentSnapshot;
    readonly List<EconomySnapshot> economySnapshotHistory;
    readonly List<ItemType> trackedItemTypes;
    readonly List<EconomySnapshot> unusedSnapshots;

    public EconomyTracker()
    {
        _instance = this;
        trackedItemTypes = new List<ItemType>() { ItemType.Gold, ItemType.RedCoin, ItemType.BlueCoin, ItemType.PurpleCoin };
        economySnapshotHistory = new List<EconomySnapshot>(SnapshotMaxCount);
        unusedSnapshots = new List<EconomySnapshot>(SnapshotMaxCount);
        int trackedItemTypesCount = trackedItemTypes.Count;

        // Preallocates a full history's worth of spare snapshots, so advancing usually reuses
        // rather than allocates.
        for (int i = 0; i < SnapshotMaxCount; i++)
        {
            unusedSnapshots.Add(new EconomySnapshot(trackedItemTypes));
        }
    }

    public static void GetItemHistory(List<int> targetList, ItemType t, int numSnapshotsInInterval, int maxValues)
    {
        // A stride below 1 becomes 1.
        if (numSnapshotsInInterval <= 0)
        {
            numSnapshotsInInterval = 1;
        }
        // Samples every Nth snapshot from the newest; stride 3 over 10 snapshots reads indices 0,
        // 3, 6 and 9, stopping once targetList, counting any entries it already held, reaches
        // maxValues.
        for (int i = 0; i < _instance.economySnapshotHistory.Count; i += numSnapshotsInInterval)
        {
            EconomySnapshot snapshot = _instance.economySnapshotHistory[i];
            targetList.Add(snapshot.CountItem(t));
            if (targetList.Count >= maxValues)
            {
                return;
            }
        }
    }

    public static int RecentProfitLossFromTransactions(int numIntervals, ItemType coinType)
    {
        int value = 0;
        int numIntervalsCount = 0;
        // Sums the newest numIntervals snapshots; the check runs after adding, so numIntervals of
        // 0 or less still counts the newest one.
        foreach (EconomySnapshot snapshot in _instance.economySnapshotHistory)
        {
            value += snapshot.GetCoinSpend(coinType);
            numIntervalsCount++;
            if (numIntervalsCount >= numIntervals)
            {
                break;
            }
        }
        return value;
    }
    
    /// <summary>
    /// Places the last few transactions into the target dictionary
    /// </summary>
    public static void LoadRecentTransactions(Dictionary<int,int> target, int numIntervals, ItemType coinType)
    {
        int numIntervalsCount = 0;
        // The in-progress current snapshot is not in the history, so its transactions are merged
        // only after the next advance.
        foreach(var snapshot in _instance.economySnapshotHistory)
        {
            snapshot.AppendRecentTransactions(target, coinType);
            numIntervalsCount++;
            if (numIntervalsCount >= numIntervals)
            {
                return;
            }
        }
    }

    /// <summary>
    /// Clears out the snapshot history, adding all snapshots currently in-use to the unused list
    /// </summary>
    public void Clear()
    {
        foreach (var snapshot in economySnapshotHistory)
        {
            unusedSnapshots.Add(snapshot);
        }
        economySnapshotHistory.Clear();
        // The in-progress snapshot goes back to the spares too, so the next Log or advance takes a
        // cleared spare.
        if (null != currentSnapshot)
        {
            unusedSnapshots.Add(currentSnapshot);
            currentSnapshot = null;
        }
    }

    /// <summary>
    /// Takes our currently active snapshot, pushes it to the front of our snapshot history and then spawns a new active snapshot.
    /// </summary>
    public void TakeSnapshotAndAdvance()
    {
        // Ensures a current snapshot exists even if nothing was logged during this interval.
        ConfirmCurrentSnapshot();
        foreach (ItemType itemType in trackedItemTypes)
        {
            currentSnapshot.LoadPlayerItem(itemType);
        }

        // Newest first, which the query methods rely on when they walk from index 0.
        economySnapshotHistory.Insert(0, currentSnapshot);
        int snapshotCount = economySnapshotHistory.Count;
        int unusedSnapshotCount = unusedSnapshots.Count;
        // At the cap the oldest entry is recycled as the new current snapshot; going from 59 to 60
        // entries drops back to 59, so the history holds at most SnapshotMaxCount - 1 after each
        // advance.
        if (snapshotCount >= SnapshotMaxCount)
        {
            //reuse an old snapshot
            currentSnapshot = economySnapshotHistory[snapshotCount - 1];
            economySnapshotHistory.RemoveAt(snapshotCount - 1);
            currentSnapshot.Clear();
        }
        else if (unusedSnapshotCount > 0)
        {
            //reuse an unused snapshot
            currentSnapshot = unusedSnapshots[unusedSnapshotCount - 1];
            unusedSnapshots.RemoveAt(unusedSnapshotCount - 1);
            currentSnapshot.Clear();
        }
        else
        {
            //spawn a new snapshot
            currentSnapshot = new EconomySnapshot(trackedItemTypes);
        }
    }

    /// <summary>
    /// If we don't have a current snapshot, creates one and places it into the array in a safe way.
    /// </summary>
    void ConfirmCurrentSnapshot()
    {
        // Does nothing when a snapshot is already active.
        if (null == currentSnapshot)
        {
            int unusedSnapshotCount = unusedSnapshots.Count;
            if (unusedSnapshotCount > 0)
            {
                currentSnapshot = unusedSnapshots[unusedSnapshotCount - 1];
                unusedSnapshots.RemoveAt(unusedSnapshotCount - 1);
                currentSnapshot.Clear();
            }
            else
            {
                currentSnapshot = new EconomySnapshot(trackedItemTypes);
            }
        }
    }

    public void Log(int target, ItemType coinType, int coinAmount)
    {
        // Supplies a current snapshot on the first Log after construction or Clear.
        ConfirmCurrentSnapshot();
        currentSnapshot.Log(target, coinType, coinAmount);
    }
}
