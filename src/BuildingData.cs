using System;
using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// The saved state of one building: its fixed fields plus the property list for everything else.
/// </summary>
[Serializable]
public class BuildingData : PropertyList
{
    [XmlAttribute("id")]
    public int targetID;

    [XmlAttribute("type")]
    public BuildingType type;

    [XmlAttribute("dir")]
    public int facingDir;

    public bool environmentalEffect;

    [XmlArray("i")]
    [XmlArrayItem("s")]
    public List<ItemSlot> inventory;

    public List<RecipeInstance> currentlyAssignedRecipes;

    public List<RecipeCount> upgradeList;
    // Older saves kept one upgrade level instead of the list.
    public int upgradeLevel;

    // Older saves kept a single recipe, first as names and later as an instance.
    public string legacyActiveRecipe;
    public string legacyProductionState;
    public RecipeInstance recipeInstance;

    /// <summary>
    /// The level the building's model shows: how often its primary upgrade has been applied.
    /// </summary>
    public int RenderLevel()
    {
        RecipeType primaryUpgrade = Building.PrimaryUpgradeType(type);
        if (primaryUpgrade == RecipeType.None || upgradeList == null)
        {
            return 0;
        }
        foreach (RecipeCount upgrade in upgradeList)
        {
            if (upgrade.recipeType == primaryUpgrade)
            {
                return upgrade.count;
            }
        }
        return 0;
    }

    /// <summary>
    /// Stores the values joined by the separator, e.g. 1,4,7.
    /// </summary>
    public void SetList<T>(string key, List<T> values, char separator)
    {
        if (values == null || values.Count == 0)
        {
            RemoveProperty(key);
            return;
        }
        SetProperty(key, string.Join(separator.ToString(), values));
    }

    /// <summary>
    /// Reads back a list stored by SetList; null when the key is missing. Entries that do not parse
    /// are skipped.
    /// </summary>
    public List<T> GetList<T>(string key, char separator)
    {
        string stored;
        if (!TryGetString(key, out stored) || string.IsNullOrEmpty(stored))
        {
            return null;
        }
        var result = new List<T>();
        foreach (string part in stored.Split(separator))
        {
            try
            {
                result.Add((T)Convert.ChangeType(part, typeof(T), System.Globalization.CultureInfo.InvariantCulture));
            }
            catch (FormatException)
            {
            }
        }
        return result;
    }
}
