/*
 * Turns a biome into BiomeData, serializes it with FullSerializer and writes it as pretty JSON to
 * a file named after the generator's display name. It returns that path, or null and an error log
 * when serialization fails.
 */
using System.IO;
using FullSerializer;
using UnityEngine;

/// <summary>
/// Writes a biome to "Biomes/&lt;name&gt;.biome" under the persistent data path, as BiomeData JSON.
/// </summary>
public static class BiomeSaveFile
{
    public const string FolderName = "Biomes";

    public static string Save(Biome biome)
    {
        BiomeData data = BiomeData.LoadFromBiome(biome);
        fsSerializer serializer = new fsSerializer();
        fsResult result = serializer.TrySerialize(typeof(BiomeData), data, out fsData json);
        if (result.Failed)
        {
            Debug.LogError("Could not write biome " + biome);
            return null;
        }
        // Without a generator or display name the file is named Biome; every character invalid in
        // file names becomes '_', so "A/B" is written as A_B.biome.
        string name = biome.genFunction != null && !string.IsNullOrEmpty(biome.genFunction.displayName) ? biome.genFunction.displayName : "Biome";
        foreach (char c in Path.GetInvalidFileNameChars())
        {
            name = name.Replace(c, '_');
        }
        string folder = Path.Combine(Application.persistentDataPath, FolderName);
        Directory.CreateDirectory(folder);
        string path = Path.Combine(folder, name + ".biome");
        // WriteAllText replaces any existing biome file of the same name.
        File.WriteAllText(path, fsJsonPrinter.PrettyJson(json));
        Debug.Log("Saved biome to " + path);
        return path;
    }
}
