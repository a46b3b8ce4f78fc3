using System.Collections.Generic;
using System.IO;
using UnityEngine;

[System.Serializable]
public class GameDefinitionFile
{
	public string test;

	public List<StructureDef> structureDefinitions;

	/// <summary>
	/// Writes the current state out to the given path on the file system.
	/// </summary>
	public void WriteToPath(string path)
	{
		// JsonUtility writes only serializable public fields, which here are test and
		// structureDefinitions.
		string text = JsonUtility.ToJson(this, prettyPrint: true);
		File.WriteAllText(path, text);
	}

	/// <summary>
	/// Returns null when the file does not exist. A file that exists but has bad contents still
	/// reaches JsonUtility.
	/// </summary>
	public static GameDefinitionFile ReadFromPath(string path)
	{
		if (File.Exists(path))
		{
			return JsonUtility.FromJson<GameDefinitionFile>(File.ReadAllText(path));
		}
		return null;
	}
}
