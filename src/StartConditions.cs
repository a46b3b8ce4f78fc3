/*
 * Holds the setup a game starts from: preset id, localization key, base upgrade count, population
 * level, territory radius and two item lists. It loads these either from another instance or from
 * a preset found by id in Data.Instance.startConditions.
 */
using System;

public class StartConditions
{
    [NonSerialized]
    public int id;
    public string localizationKey;

    public int numBaseUpgrades = 0;
    public int populationLevel = 0;
    public ItemList startingResources;
    public ItemList startingResearch;
    public int startingTerritoryRadius = 0;
    public StartConditions (int id)
    {
        this.id = id;
        startingResearch = new ItemList();
        startingResources = new ItemList();
    }

    public void Reset() 
    {
        id = 0;
        localizationKey = null;
        numBaseUpgrades = 0;
        populationLevel = 0; 
        startingTerritoryRadius = 0;     
        startingResources.Clear();
        startingResearch.Clear();
    }

    public StartConditions GetData()
    {
        return FileManager.DeepCopy(this);
    }

    public void LoadFromData(StartConditions other)
    {
        // Reset runs first because AddList appends into this object's existing lists; without it,
        // items from a previous load would remain.
        Reset();
        id = other.id;
        localizationKey = other.localizationKey;
        numBaseUpgrades = other.numBaseUpgrades;
        populationLevel = other.populationLevel;
        startingResearch.AddList(other.startingResearch);
        startingResources.AddList(other.startingResources);
        startingTerritoryRadius = other.startingTerritoryRadius;
    }

    public void LoadPreset(StartState preset)
    {
        StartConditions data;
        // If the preset is missing, the error is logged and the current values stay unchanged.
        if (Data.Instance.startConditions.TryGetValue((int)preset, out data))
        {
            LoadFromData(data);
        } else
        {
            // shouldn't get here unless we're missing a startConditions definition
            UnityEngine.Debug.LogError("NO START CONDITIONS FOUND FOR PRESET " + preset.ToString());
        }     
    }

    /// <summary>
    /// Only the id and key change; the other values stay as they are.
    /// </summary>
    public void SetAsCustom()
    {
        id = (int)StartState.Custom;
        localizationKey = "Custom";   
    }

}
