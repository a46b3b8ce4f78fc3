/*
 * Builds two static lookup tables for tutorials: an ordered list of pro tips and a list of
 * tutorial map definitions, each tied to a save file in the streaming tutorials location. Init
 * must run before either list is read or TutorialDefForMap is called, because both fields stay
 * null until then. Calling Init again replaces both lists with new ones. The definitions take
 * sprites from IconManager.Instance, so that instance must exist when Init runs.
 */
using System.Collections.Generic;
using UnityEngine;

public static class TutorialData
{
    public static List<ProTip>       proTipsList;
    public static List<TutorialDef>  tutorialDefs;

    /// <summary>
    /// Pro tips load first, then tutorial definitions, but the two steps share no data.
    /// </summary>
    public static void Init()
    {
        LoadProTips();
        LoadTutorialDefs();
    }
    
    private static void LoadProTips()
    {
        // The capacity of 20 is only a starting size; the list grows to hold all 25 tips and keeps
        // them in the order they are added.
        proTipsList = new List<ProTip>(20);
        proTipsList.Add(ProTip.Welcome);
        proTipsList.Add(ProTip.Chutes);
        proTipsList.Add(ProTip.Belts);
        proTipsList.Add(ProTip.ClearChutes);
        proTipsList.Add(ProTip.SharedInventory);
        proTipsList.Add(ProTip.MarketRoadNetwork);
        proTipsList.Add(ProTip.Scaffolds);
        proTipsList.Add(ProTip.WorkerAllocation);
        proTipsList.Add(ProTip.Farming);
        proTipsList.Add(ProTip.Rails);
        proTipsList.Add(ProTip.RailStops);
        proTipsList.Add(ProTip.Logistics);
        proTipsList.Add(ProTip.MineShafts);
        proTipsList.Add(ProTip.SteamPower);
        proTipsList.Add(ProTip.TerrainTools);
        proTipsList.Add(ProTip.MoveTool);
        proTipsList.Add(ProTip.RotateTool);
        proTipsList.Add(ProTip.CopyCursor);
        proTipsList.Add(ProTip.ItemFilter);
        proTipsList.Add(ProTip.HouseCapacity);
        proTipsList.Add(ProTip.AddItemToHotbar);
        proTipsList.Add(ProTip.SelectHotbarPresets);
        proTipsList.Add(ProTip.MultipleActiveRecipes);
        proTipsList.Add(ProTip.CostRefund);
        proTipsList.Add(ProTip.Omnistones);
    }

    private static void LoadTutorialDefs()
    {
        // The order of these calls sets the list order, which is the order TutorialDefForMap
        // searches.
        tutorialDefs = new List<TutorialDef>();

        AddTutorialDef(
            new TutorialDef{ map = TutorialMap.Markets, localizationKey = "ItemLabelKnowledgeMarket", sprite = IconManager.Instance.market },
            "Tutorial_Markets.sav");

        AddTutorialDef(
            new TutorialDef{ map = TutorialMap.Chutes, localizationKey = "StructureChute", sprite = IconManager.Instance.chute },
            "Tutorial_Chutes.sav");

        AddTutorialDef(
            new TutorialDef{ map = TutorialMap.Rails, localizationKey = "Trains", sprite = IconManager.Instance.rail },
            "Tutorial_Trains.sav");

        AddTutorialDef(
            new TutorialDef{ map = TutorialMap.Mana, localizationKey = "ItemLabelUtilityManaPower", sprite = IconManager.Instance.powerMana },
            "Tutorial_Mana.sav");

        AddTutorialDef(
            new TutorialDef{ map = TutorialMap.Enchanter, localizationKey = "BuildingLabelEnchanter", sprite = IconManager.Instance.ringFire },
            "Tutorial_Enchanting.sav");

        // The last three definitions get their text key from a build category instead of a literal
        // key.
        AddTutorialDef(
            new TutorialDef{ map = TutorialMap.Logistics, localizationKey = TextDisplay.GetLocalizationKey(BuildCategoryType.BlockLogistic), sprite = IconManager.Instance.categoryBlockLogistic },
            "Tutorial_Logistics.sav");

        AddTutorialDef(
            new TutorialDef{ map = TutorialMap.ComputationalBlocks, localizationKey = TextDisplay.GetLocalizationKey(BuildCategoryType.BlockComputational), sprite = IconManager.Instance.categoryBlockComputational },
            "Tutorial_Computation.sav");

        AddTutorialDef(
            new TutorialDef{ map = TutorialMap.Pipes, localizationKey = TextDisplay.GetLocalizationKey(BuildCategoryType.Power), sprite = IconManager.Instance.steamPipe },
            "Tutorial_Pipes.sav");
    }

    private static void AddTutorialDef(TutorialDef d, string fileName)
    {
        // Attaches file metadata to the passed definition before storing it. The full name is set
        // to the resolved streaming path, so "Tutorial_Pipes.sav" is located through FileManager
        // rather than by its bare name.
        string path = FileManager.PathForStreamingTutorials(fileName);
        FileMetadata fileMetadata = new FileMetadata(fileName, FileSource.StreamingTutorial, FileType.SaveFile);
        fileMetadata.fullName = path;
        d.fileMetadata = fileMetadata;
        tutorialDefs.Add(d);
    }

    /// <summary>
    /// Scans in list order and returns the first definition whose map matches. Each map appears
    /// only once here, so the first match is the only one. Returns null for a map with no entry, so
    /// callers must check for null.
    /// </summary>
    public static TutorialDef TutorialDefForMap(TutorialMap map)
    {
        foreach (TutorialDef tutorialDef in tutorialDefs)
        {
            if (tutorialDef.map == map)
            {
                return tutorialDef;
            }
        }
        return null;
    }
}

public class TutorialItem
{
    public TutorialState    state;
    public string           title;
    public string           instructions;
}
