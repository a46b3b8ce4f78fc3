/*
 * Defines the XML save-file model and its round trip through text or disk. GameSaveFileXml carries
 * the world, research, inventory, hotbar and settings fields. LoadFromXMLString and GetXMLString
 * convert it to and from a string. Load reads a named file from the persistent save directory,
 * deserializes it and then calls PushToGameState, reporting the outcome as a LoadResultStatus and
 * storing exception text in GameManager.Instance.loadErrorMessage on either failure.
 * HotbarConfigData is the element type of the hotbarConfigurations list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

[Serializable]
public class HotbarConfigData : PropertyList
{
    /// <summary>
    /// Slot number this hotbar configuration is assigned to; the inherited property list holds the
    /// rest of its contents.
    /// </summary>
    public int assignedSlot;

    public const string globalHotbarDataFileName = "GlobalHotbars.dat";
}

/// <summary>
/// The root element is named SaveFile instead of the class name, so renaming the class does not
/// change the file format, but changing this string does.
/// </summary>
[XmlRoot("SaveFile")]
public class GameSaveFileXml : GameSaveFile
{
    /// <summary>
    /// Each XmlArray and XmlArrayItem pair fixes the wrapper and item element names; for example,
    /// revealedCoords is written as a RevealedChunks element containing Coord elements. Changing
    /// these strings makes older files load with empty or null lists.
    /// </summary>
    [XmlArray("RevealedChunks")]
    [XmlArrayItem("Coord")]
    public List<CoordData> revealedCoords;

    //Buildings
    [XmlArray("Blocks")]
    [XmlArrayItem("Block")]
    public List<BlockData> blocks;

    [XmlArray("Agents")]
    [XmlArrayItem("Agent")]
    public List<AgentData> agents;

    [XmlArray("PurchasedResearch")]
    [XmlArrayItem("Research")]
    public List<string> purchasedResearch;

    [XmlArray("CompletedResearch")]
    [XmlArrayItem("Research")]
    public List<string> completedResearch;

    [XmlArray("HiddenBuildings")]
    [XmlArrayItem("Building")]
    public List<HiddenBuildingData> hiddenBuildings;

    /// <summary>
    /// Fields without XML attributes are written under their own field names.
    /// </summary>
    public List<ItemSlot> playerInventory;
    public List<ItemCount> researchCountList;
    public ItemType activeResearch;

    public TerrainGenData terrainGenData;

    public int mapSize;
    public int chunkSize;
    public int chunksPurchased;
    public bool creativeMode;
    public int randomSeed;

    public int teleportations;

    public float mapCreateVersion;
    public float lastSavedVersion;

    //Tutorial Specific Parameters
    public TutorialManager tutorialManager;

    public bool isAutosave;
    public string baseFileName;

    public bool hotbarState;
    public int currentHotbarIndex;
    public List<HotbarConfigData> hotbarConfigurations;
    public List<ItemType> inventoryHotbarItems;

    public StartState startState;

    #region Deserialization

    public void PushToGameState()
    {
    }

    /// <summary>
    /// Never throws: any failure in parsing or casting logs a warning and returns null, so callers
    /// must check the result.
    /// </summary>
    public static GameSaveFileXml LoadFromXMLString(string xmlString)
    {
        GameSaveFileXml returnData = null;
        try
        {
            var serializer = new XmlSerializer(typeof(GameSaveFileXml));
            TextReader reader = new StringReader(xmlString);
            // Prohibiting DTDs and clearing the resolver makes the reader reject a document with a
            // DTD and fetch no external resources while parsing.
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            returnData = (serializer.Deserialize(XmlReader.Create(reader, settings))) as GameSaveFileXml;
        }
        catch
        {
            Debug.LogWarning("failed to read from xml text");
        }

        return returnData;
    }

    public string GetXMLString()
    {
        var serializer = new XmlSerializer(typeof(GameSaveFileXml));
        // StringWriter reports UTF-16 as its encoding, so the XML declaration in the returned text
        // names UTF-16.
        var sw = new StringWriter();
        serializer.Serialize(sw, this);
        return sw.ToString();
    }

    #endregion

    public static string Extension()
    {
        return ".xml";
    }

    /// <summary>
    /// The file name is joined to the persistent save directory. A missing file returns
    /// NoSaveFileFound without logging an error, while a parse failure or a failure inside
    /// PushToGameState returns Error.
    /// </summary>
    public static LoadResultStatus Load(string fileName)
    {
        string path = Path.Combine(FileManager.GetPersistentLocalDirectory(FileType.SaveFile), fileName);
        if (!File.Exists(path))
        {
            Debug.Log("No save file found:" + path + " filename:" + fileName);
            return LoadResultStatus.NoSaveFileFound;
        }

        var serializer = new XmlSerializer(typeof(GameSaveFileXml));
        // Opened before the try, so the catch below can close it when deserialization fails.
        FileStream stream = new FileStream(path, FileMode.Open);

        GameSaveFileXml resp;
        try
        {
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            resp = (serializer.Deserialize(XmlReader.Create(stream, settings))) as GameSaveFileXml;
        }
        catch (Exception e)
        {
            stream.Close();
            Debug.LogError("UNABLE TO DESERIALIZE! " + e);
            // Keeps the full exception text so code outside this method can inspect why the load
            // failed.
            GameManager.Instance.loadErrorMessage = e.ToString();
            return LoadResultStatus.Error;
        }

        // Closed before restoring state, so PushToGameState runs with the file already released.
        stream.Close();

        try
        {
            resp.PushToGameState();
        }
        catch (Exception e)
        {
            Debug.LogError("UNABLE TO RESTORE GAME STATE! " + e);
            GameManager.Instance.loadErrorMessage = e.ToString();
            return LoadResultStatus.Error;
        }

        return LoadResultStatus.OK;
    }
}
