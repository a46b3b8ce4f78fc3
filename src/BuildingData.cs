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
}
