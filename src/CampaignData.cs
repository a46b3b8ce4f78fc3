/*
 * Holds the fixed list of eight campaigns and the player's completion record for them. Init must
 * run before anything else: it builds the definitions, chained so each campaign requires the one
 * before and points to the one after, then loads saved progress or starts a fresh record.
 * Completion is written to both PlayerPrefs and the progress file, and a campaign counts as
 * complete if either holds a value above zero. CampaignDef asks back into this class for its
 * complete and unlocked states.
 */
using System.IO;
using UnityEngine;

public static class CampaignData
{
    // This is a list of campaign definitions, ordered by completion order.
    public static OrderedDictionary<int, CampaignDef> campaignDefinitions;

    //File path for info that describes current progress in campaign mode.
    const string playerProgressFileName = "PlayerProgress.dat";

    /// <summary>
    /// Stays null until LoadProgressData runs, so every completion method depends on Init having
    /// been called.
    /// </summary>
    static PlayerProgressData playerProgressData;

    public static void Init()
    {
        campaignDefinitions = new OrderedDictionary<int, CampaignDef>();

        IconManager icons = IconManager.Instance;
        AddCampaignDef(1, icons.plank, "Campaign_01.sav");
        AddCampaignDef(2, icons.cloth, "Campaign_02.sav");
        AddCampaignDef(3, icons.pickaxe, "Campaign_03.sav");
        AddCampaignDef(4, icons.steamTrainEngine, "Campaign_04.sav");
        AddCampaignDef(5, icons.healthPotion, "Campaign_05.sav");
        AddCampaignDef(6, icons.enchantedBook, "Campaign_06.sav");
        AddCampaignDef(7, icons.omnistone, "Campaign_07.sav");
        AddCampaignDef(8, icons.crown, "Campaign_08.sav");

        LoadProgressData();
    }

    static public string PrefKeyForCampaign(int campaignNum)
    {
        // Campaign 3 gives the key "Campaign3", shared by the setters and IsCampaignComplete.
        return "Campaign" + campaignNum;
    }

    static public void SetCampaignComplete(int campaignNum, int completionValue)
    {
        //Update Player Prefs
        PlayerPrefs.SetInt(PrefKeyForCampaign(campaignNum), completionValue);

        //Update PlayerProgressData
        playerProgressData.campaignCompletionStates[campaignNum] = completionValue;
        // The file is written on every call, and only after that is the game manager told to
        // re-check campaign states.
        SaveProgressData();

        GameManager.Instance.ConfirmCampaignStates();
    }

    static void CalculateCampaignStates()
    {
    }

    static public bool IsCampaignComplete(int campaignNum)
    {
        // PlayerPrefs.GetInt returns 0 for a missing key, so a campaign never set there falls
        // through to the progress file.
        if (PlayerPrefs.GetInt(PrefKeyForCampaign(campaignNum)) > 0)
        {
            return true;
        }
        return playerProgressData.CompletionStateForCampaignNum(campaignNum) > 0;
    }

    static public bool TryGetNextCampaign(int campaignNum, out CampaignDef nextDef)
    {
        CampaignDef def;
        if (campaignDefinitions.TryGetValue(campaignNum, out def))
        {
            // Campaign 8's next number is 0, which Init never adds as a key, so asking after
            // campaign 8 returns false.
            return campaignDefinitions.TryGetValue(def.nextCampaignNum, out nextDef);
        }

        nextDef = null;
        return false;
    }
    static void LoadProgressData()
    {
        var metadata = new FileMetadata(playerProgressFileName, FileSource.PlatformStorage, FileType.PlayerData);
        FileManager.FillOutMetadata(metadata);
        var data = FileManager.TryLoadObject<PlayerProgressData>(metadata) as PlayerProgressData;
        // When the load yields null, a fresh record is used instead.
        if (data != null)
        {
            playerProgressData = data;
        }
        else
        {
            playerProgressData = new PlayerProgressData();
        }
    }

    public static CampaignDef FirstUncompletedCampaign()
    {
        // Walks the list in the order Init added it, 1 to 8, returning the lowest-numbered
        // incomplete campaign, or null once all eight are complete.
        foreach (CampaignDef def in campaignDefinitions.list)
        {
            if (!IsCampaignComplete(def.campaignNum))
            {
                return def;
            }
        }

        return null;
    }

    static void SaveProgressData()
    {
        string filename = playerProgressFileName;
        string contents = FileManager.AsFileContents(playerProgressData);
        Platform.Instance.WriteToPlatformFiles(filename, FileType.PlayerData, contents);
    }

    static CampaignDef AddCampaignDef(int campaignNum, Sprite sprite, string fileName)
    {
        var def = new CampaignDef();
        def.iconSprite = sprite;
        def.campaignNum = campaignNum;
        // Campaign 5 requires 4 and leads to 6; campaign 1 requires 0, which IsUnlocked treats as
        // no requirement.
        if (campaignNum == 1)
        {
            def.requiredCampaignNum = 0; //Campaign 1 never requires another campaign
        }
        else
        {
            def.requiredCampaignNum = campaignNum - 1;
        }

        if (campaignNum == 8)
        {
            def.nextCampaignNum = 0;
        }
        else
        {
            def.nextCampaignNum = campaignNum + 1;
        }

        campaignDefinitions.Add(campaignNum, def);

        // Only a definition given a file name gets metadata, and isAvailable is true only then;
        // all eight calls in Init pass one.
        if (!string.IsNullOrEmpty(fileName))
        {
            var metadata = new FileMetadata(fileName, FileSource.StreamingCampaign, FileType.SaveFile);
            metadata.fullName = FileManager.PathForStreamingCampaign(fileName);
            metadata.initializedCampaignNum = campaignNum;
            def.fileMetadata = metadata;
        }

        return def;
    }

    static public void PreprocessCampaignRules(RuleSet r, int campaignNum)
    {
        //Disabling build terraform tool for all campaigns.
        r.GetOrCreateOverride(EntityId.FromCursorTool(CursorTool.ModifyTerrainHeight)).Disable();

        //Handle researchMode rules for campaign
        r.creativeMode = false;

        foreach (RecipeType rType in Data.Instance.researchRecipes)
        {
            if (Recipe.IsInfiniteResearch(rType))
            {
                // Of the campaigns Init builds, only campaign 8 keeps infinite research enabled.
                if (campaignNum < 8)
                {
                    //Disable INFINITE research until the last campaign. Infinite research creates too much noise
                    //and learning overhead for things like the tutorial.
                    r.GetOrCreateOverride(EntityId.FromRecipe(rType)).Disable();
                }
            }
        }
    }


    public static void UnlockAll()
    {
        // Sets all eight PlayerPrefs keys and records first, then saves the file once at the end.
        for (int i = 1; i <= 8; i++)
        {
            int completionValue = 1;

            //Update Player Prefs
            PlayerPrefs.SetInt(PrefKeyForCampaign(i), completionValue);

            //Update PlayerProgressData
            playerProgressData.campaignCompletionStates[i] = completionValue;
        }

        SaveProgressData();

        GameManager.Instance.ConfirmCampaignStates();
    }
}

public class CampaignDef
{
    public int campaignNum;
    public Sprite iconSprite;
    public FileMetadata fileMetadata;
    public int requiredCampaignNum;
    public int nextCampaignNum;

    public bool isAvailable => (fileMetadata != null);

    public int CompleteFlag()
    {
        return CampaignData.IsCampaignComplete(campaignNum) ? 1 : 0;
    }

    public bool IsUnlocked()
    {
        // Campaign 1 is always unlocked; campaign n unlocks once campaign n - 1 counts as
        // complete.
        return requiredCampaignNum == 0 || CampaignData.IsCampaignComplete(requiredCampaignNum);
    }
}
