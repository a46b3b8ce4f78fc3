using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// Shared helpers. StartupManager makes the one instance. The reusable members are shared
/// buffers that the next user overwrites; each GetFresh call returns a new empty collection that
/// the caller may keep.
/// </summary>
public class GameUtility
{
    public static GameUtility Instance { get; private set; }

    public readonly List<RecipeType> reusableRecipeTypeList = new List<RecipeType>();

    public static readonly ItemEqualityComparer SharedEqualityComparer = new ItemEqualityComparer();
    public static readonly GridPosEqualityComparer posHashSetComparer = new GridPosEqualityComparer();

    public static readonly Dictionary<BuildingType, int> reusableBuildingCounter =
        new Dictionary<BuildingType, int>(new BuildingEqualityComparer());
    public static readonly float[] reusableHeightCorners = new float[4];
    /// <summary>
    /// All zero; read it, never write it.
    /// </summary>
    public static readonly float[] flatHeightCorners = new float[4];
    public static readonly ItemFilterCache reusableItemCache = new ItemFilterCache();
    public static readonly ItemFilterCache reusableItemCacheA = new ItemFilterCache();
    public static readonly ItemFilterCache reusableItemCacheB = new ItemFilterCache();
    public static readonly List<QueuedResourceRemoval> reusableResourceRemovalQueue = new List<QueuedResourceRemoval>();
    private static readonly HashSet<ItemType> reusableItemSet = new HashSet<ItemType>(SharedEqualityComparer);

    public GameUtility()
    {
        Instance = this;
    }

    public static HashSet<ItemType> ItemHashSet()
    {
        return new HashSet<ItemType>(SharedEqualityComparer);
    }

    /// <summary>
    /// One shared set holding only the item; the next call overwrites it.
    /// </summary>
    public static HashSet<ItemType> ReusableHashSetWithItem(ItemType itemType)
    {
        reusableItemSet.Clear();
        reusableItemSet.Add(itemType);
        return reusableItemSet;
    }

    public static HashSet<ItemType> GetFreshItemHashSet()
    {
        return new HashSet<ItemType>(SharedEqualityComparer);
    }

    public static HashSet<GridPos> GetFreshGridPosSet()
    {
        return new HashSet<GridPos>(posHashSetComparer);
    }

    public static List<GridPos> GetFreshGridPosList()
    {
        return new List<GridPos>();
    }

    public static List<EntityId> GetFreshEntityIdList()
    {
        return new List<EntityId>();
    }

    public static List<ItemCount> GetFreshItemCountList()
    {
        return new List<ItemCount>();
    }

    public static Dictionary<ItemType, int> GetFreshItemDictionary()
    {
        return new Dictionary<ItemType, int>(SharedEqualityComparer);
    }

    public static ItemList GetFreshItemList()
    {
        return new ItemList();
    }

    public static List<ItemType> GetFreshItemTypeList()
    {
        return new List<ItemType>();
    }

    public static List<TownSpecialty> GetFreshTownSpecialtyList()
    {
        return new List<TownSpecialty>();
    }

    /// <summary>
    /// Clears the list, or makes one when it is null.
    /// </summary>
    public static List<T> ClearOrConfirm<T>(List<T> list)
    {
        if (list == null)
        {
            return new List<T>();
        }
        list.Clear();
        return list;
    }

    public static void AddToListExclusive<T>(List<T> list, T item)
    {
        if (!list.Contains(item))
        {
            list.Add(item);
        }
    }

    /// <summary>
    /// The pool's entry at index, growing the pool with new entries up to it.
    /// </summary>
    public static T PooledItem<T>(List<T> pool, int index) where T : new()
    {
        while (pool.Count <= index)
        {
            pool.Add(new T());
        }

        return pool[index];
    }

    public static T[] ClonedArray<T>(T[] array)
    {
        return array == null ? null : (T[])array.Clone();
    }

    /// <summary>
    /// The entry at index, held to the first and last entries; 0 for a missing or empty array.
    /// </summary>
    public static int ClampedValue(int[] values, int index)
    {
        if (values == null || values.Length == 0)
        {
            return 0;
        }
        return values[Mathf.Clamp(index, 0, values.Length - 1)];
    }

    /// <summary>
    /// A new property with the same value and fixed flag, without the listeners.
    /// </summary>
    public static PropertyItem<T> DeepCopyProperty<T>(PropertyItem<T> source)
    {
        PropertyItem<T> copy = new PropertyItem<T>(source.value);
        copy.isFixed = source.isFixed;
        return copy;
    }

    /// <summary>
    /// Offsets from (0, 0) ring by ring, nearest ring first, from ring minRadius to ring maxRadius.
    /// A ring holds the coords whose larger axis distance is its radius.
    /// </summary>
    public static List<Coord> ExpandingCoordList(int minRadius, int maxRadius)
    {
        List<Coord> list = new List<Coord>();
        for (int r = minRadius; r <= maxRadius; r++)
        {
            for (int x = -r; x <= r; x++)
            {
                for (int z = -r; z <= r; z++)
                {
                    if (Math.Max(Math.Abs(x), Math.Abs(z)) == r)
                    {
                        list.Add(new Coord(x, z));
                    }
                }
            }
        }
        return list;
    }

    /// <summary>
    /// Chunk coords from the centre chunk outward to radius.
    /// </summary>
    public static List<Coord> ExpandingChunkList(int radius)
    {
        return ExpandingCoordList(0, radius);
    }

    /// <summary>
    /// numBits bits of value starting at bit shift: (0x1234, 8, 8) gives 0x12.
    /// </summary>
    public static int ExtractedBits(int value, int numBits, int shift)
    {
        return (value >> shift) & ((1 << numBits) - 1);
    }

    /// <summary>
    /// Tests bit number index.
    /// </summary>
    public static bool IsFlagSet(int flags, int index)
    {
        return (flags & (1 << index)) != 0;
    }

    public static void SetFlag(ref int flags, int index, bool state = true)
    {
        SetShiftedFlag(ref flags, 1 << index, state);
    }

    public static void SetFlag(ref byte flags, int index, bool state = true)
    {
        int wide = flags;
        SetFlag(ref wide, index, state);
        flags = (byte)wide;
    }

    /// <summary>
    /// Tests a flag given as its bit value, already shifted: 4 is bit 2.
    /// </summary>
    public static bool IsShiftedFlagSet(int flags, int flag)
    {
        return (flags & flag) != 0;
    }

    public static void SetShiftedFlag(ref int flags, int flag, bool state)
    {
        if (state)
        {
            flags |= flag;
        }
        else
        {
            flags &= ~flag;
        }
    }

    public static bool IsNotZero(float value)
    {
        return Math.Abs(value) > 1e-6f;
    }

    public static bool NearlyEquals(double a, double b)
    {
        return Math.Abs(a - b) < 1e-4;
    }

    public static float AsFloat(double value)
    {
        return (float)value;
    }

    /// <summary>
    /// Keeps the leading digits and drops the rest toward zero: (12345, 3) gives 12300 and
    /// (3.14159, 4) gives 3.141.
    /// </summary>
    public static double TruncateToSignificantDigits(double value, int digits)
    {
        if (value == 0 || double.IsNaN(value) || double.IsInfinity(value))
        {
            return value;
        }
        double scale = Math.Pow(10, Math.Floor(Math.Log10(Math.Abs(value))) + 1 - digits);
        double scaled = value / scale;
        // Division leaves 0.3 / 0.1 at 2.9999999999999996, which must still count as 3.
        double nearest = Math.Round(scaled);
        if (Math.Abs(scaled - nearest) < 1e-9)
        {
            scaled = nearest;
        }
        return Math.Truncate(scaled) * scale;
    }

    public static float UnboundedLerp(float a, float b, float t)
    {
        return a + (b - a) * t;
    }

    /// <summary>
    /// Moves progress by rate per second, held between 0 and 1, and returns true once it reaches
    /// the end the rate moves toward: 1 for a positive rate, 0 for a negative one.
    /// </summary>
    public static bool ModifyNormalizedProgress(ref float progress, float rate)
    {
        progress = Mathf.Clamp01(progress + rate * Time.deltaTime);
        return rate >= 0 ? progress >= 1f : progress <= 0f;
    }

    /// <summary>
    /// Reads a number written under the invariant culture; text that is no number gives 0.
    /// </summary>
    public static float ParsedFloat(string s)
    {
        return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : 0f;
    }

    public static int ParsedInt(string s)
    {
        return TryParse(s, out int i) ? i : 0;
    }

    public static bool TryParse(string s, out int value)
    {
        return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
    }

    /// <summary>
    /// True with the given chance, from 0 (never) to 1 (always).
    /// </summary>
    public static bool RandomBool(float chance)
    {
        return UnityEngine.Random.value < chance;
    }

    /// <summary>
    /// Index of the happiness reward range that holds the value; the range count when the value is
    /// past every range.
    /// </summary>
    public static int RewardIndexForHappiness(int happiness)
    {
        var rewards = Data.Instance.happinessRewards;
        for (int i = 0; i < rewards.Count; i++)
        {
            if (happiness < rewards[i].maxHappinessExclusive)
            {
                return i;
            }
        }
        return rewards.Count;
    }

    /// <summary>
    /// The production bonus of the reward range for the happiness; past every range, the last one's.
    /// </summary>
    public static float ProductionModifierForHappiness(int happiness)
    {
        var rewards = Data.Instance.happinessRewards;
        if (rewards.Count == 0)
        {
            return 0f;
        }
        return rewards[Math.Min(RewardIndexForHappiness(happiness), rewards.Count - 1)].productionBonus;
    }

    /// <summary>
    /// A fixed value from 0 to int.MaxValue for each column, the same on every run.
    /// </summary>
    public static int GetWhiteNoise(int x, int z)
    {
        unchecked
        {
            uint h = (uint)x * 374761393u + (uint)z * 668265263u;
            h = (h ^ (h >> 13)) * 1274126177u;
            h ^= h >> 16;
            return (int)(h & 0x7fffffff);
        }
    }

    /// <summary>
    /// GetWhiteNoise scaled to 0 to 1.
    /// </summary>
    public static float WhiteNoiseFloatNormalized(int x, int z)
    {
        return GetWhiteNoise(x, z) / (float)int.MaxValue;
    }

    /// <summary>
    /// The floats' bytes as base64; read back with Convert.FromBase64String and Buffer.BlockCopy.
    /// </summary>
    public static string ToBase64String(float[] values)
    {
        byte[] bytes = new byte[values.Length * sizeof(float)];
        Buffer.BlockCopy(values, 0, bytes, 0, bytes.Length);
        return Convert.ToBase64String(bytes);
    }

    /// <summary>
    /// True when the object is the parent itself or sits anywhere under it.
    /// </summary>
    public static bool IsChildOf(GameObject child, Transform parent)
    {
        if (child == null || parent == null)
        {
            return false;
        }
        for (Transform t = child.transform; t != null; t = t.parent)
        {
            if (t == parent)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Opens the folder that holds the file.
    /// </summary>
    public static void ShowFile(string path)
    {
        Application.OpenURL("file://" + Path.GetDirectoryName(path));
    }
}
