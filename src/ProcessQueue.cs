/*
 * Collects inventory-change tasks and runs them in batches when Process is called. Tasks queued
 * while a batch runs go into a second list. When the batch ends, that list moves into the main one
 * and a recursive call processes it. Building targets are deduplicated by one flag bit per change
 * mode.
 */
using System.Collections.Generic;
using UnityEngine;

public static class ProcessQueue
{
    public static bool isProcessing;
    static List<ProcessTaskInventoryChange> queuedTasks;
    static List<ProcessTaskInventoryChange> secondaryQueue;

    /// <summary>
    /// Recreates both lists at subsystem registration, so each run starts with empty queues.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void StaticInit()
    {
        queuedTasks = new List<ProcessTaskInventoryChange>();
        secondaryQueue = new List<ProcessTaskInventoryChange>();
    }

    private static bool hasPendingTasks;

    public static void Process()
    {
        if (!hasPendingTasks)
        {
            return;
        }

        // Blocks reentry: a task that calls Process during a batch returns here instead of
        // touching the list being iterated.
        if (isProcessing)
        {
            return;
        }

        isProcessing = true;
        if (queuedTasks != null)
        {
            foreach (ProcessTaskInventoryChange task in queuedTasks)
            {
                task.Process();
            }

            queuedTasks.Clear();
        }

        // Cleared before the second list is handled so the recursive call below can run. Each wave
        // of tasks queued by earlier tasks adds one level of recursion.
        isProcessing = false;
        if (secondaryQueue is { Count: > 0 })
        {
            foreach (ProcessTaskInventoryChange task in secondaryQueue)
            {
                queuedTasks.Add(task);
            }

            secondaryQueue.Clear();
            Process();
        }
        else
        {
            hasPendingTasks = false;
        }
    }

    public static void Clear()
    {
        queuedTasks.Clear();
        secondaryQueue.Clear();
        isProcessing = false;
    }

    static void TryQueueTask(ProcessTaskInventoryChange task)
    {
        if (isProcessing)
        {
            secondaryQueue.Add(task);
        }
        else
        {
            queuedTasks.Add(task);
        }

        hasPendingTasks = true;
    }

    public static void QueueInventoryChange(ITargetable t, InventoryChangeMode changeMode)
    {
        if (t is Building b)
        {
            // A Building is skipped when its flag for this mode is already set. Other targets are
            // queued on every call, and a null target queues nothing.
            if (GameUtility.IsFlagSet(b.queuedInventoryChange, (int)changeMode))
            {
                return;
            }

            GameUtility.SetFlag(ref b.queuedInventoryChange, (int)changeMode);
        }

        if (t != null)
        {
            TryQueueTask(new ProcessTaskInventoryChange(t.targetID, changeMode));
        }
    }
}

/// <summary>
/// Base task type whose Process does nothing unless a subclass overrides it.
/// </summary>
public class ProcessTask 
{
    public virtual void Process()
    {
    }
}
