using System;
using System.IO;

/// <summary>
/// Describes one game file wherever it lives: its name, where it comes from, its type and the
/// paths used to reach it.
/// </summary>
[Serializable]
public class FileMetadata
{
	/// <summary>
	/// The name as listed, which may carry an extension or a folder, e.g. "Saved Games/Town.sav".
	/// </summary>
	public string name;

	public FileSource fileSource;

	public FileType fileType;

	/// <summary>
	/// Absolute path of a local copy, when one is known.
	/// </summary>
	public string fullName;

	/// <summary>
	/// Path or key under which the platform keeps the file.
	/// </summary>
	public string localFilePath;

	/// <summary>
	/// Name or id of the file on a remote service (cloud storage or the workshop).
	/// </summary>
	public string linkedRemoteFile;

	/// <summary>
	/// Folder that a downloaded workshop item was placed in.
	/// </summary>
	public string workshopDirectory;

	public DateTime dateLastWritten;

	/// <summary>
	/// Campaign chapter this file starts, or 0 when it is not a campaign file.
	/// </summary>
	public int initializedCampaignNum;

	public FileMetadata(string name, FileSource fileSource, FileType fileType)
	{
		this.name = name;
		this.fileSource = fileSource;
		this.fileType = fileType;
	}

	/// <summary>
	/// The name without folder and extension, e.g. "Town" for "Saved Games/Town.sav".
	/// </summary>
	public string displayName
	{
		get
		{
			if (string.IsNullOrEmpty(name))
			{
				return string.Empty;
			}
			return Path.GetFileNameWithoutExtension(name);
		}
	}

	public override string ToString()
	{
		return name + " (" + fileSource + ", " + fileType + ")";
	}
}
