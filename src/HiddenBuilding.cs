using System.Collections.Generic;

/// <summary>
/// A building generated with the map but not shown yet, kept by column in
/// BlockManager.hiddenBuildings until the terrain around it is revealed.
/// </summary>
public class HiddenBuilding
{
    public readonly BuildingType type;

    /// <summary>
    /// Recipes the building starts with once it is placed; null for its defaults.
    /// </summary>
    public List<RecipeType> initialRecipes;

    public HiddenBuilding(BuildingType type)
    {
        this.type = type;
    }
}
