/*
 * Holds a worker count and per-item-type ulong amounts, keyed through a custom comparer.
 */
using System.Collections.Generic;
using UnityEngine;

public class IdleManager : MonoBehaviour {
    public ulong numWorkers; //population
    public Dictionary<ItemType, ulong> inventory = new Dictionary<ItemType, ulong>(new ItemEqualityComparer());
}
