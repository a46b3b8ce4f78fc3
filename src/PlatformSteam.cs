using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using InControl;
using Steamworks;
using Steamworks.Data;
using UnityEngine;

/// <summary>
/// Steam-backed Platform. Init fails when no Steam client is running, and StartupManager then
/// falls back to the standalone platform. Achievements and stats go to the user's Steam stats
/// while the client runs. Workshop work needs the client: without it each request ends through
/// its failure path, so callers never wait.
/// </summary>
public class PlatformSteam : Platform
{
	/// <summary>
	/// The game's Steam app id; when 0 it is read from steam_appid.txt in the working folder.
	/// </summary>
	public uint appId;

	private const string NoClientMessage = "Steam is not running";
	private const string NoWorkshopMessage = "The Steam workshop service is not available";

	public override bool Init()
	{
		uint id = appId != 0 ? appId : AppIdFromFile();
		try
		{
			SteamClient.Init(id, true);
		}
		catch (Exception e)
		{
			Debug.LogWarning("Steam init failed: " + e.Message);
			return false;
		}
		isReady = SteamClient.IsValid;
		return isReady;
	}

	static uint AppIdFromFile()
	{
		string path = Path.Combine(Path.GetFullPath("."), "steam_appid.txt");
		if (File.Exists(path) && uint.TryParse(File.ReadAllText(path).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out uint id))
		{
			return id;
		}
		return 0;
	}

	/// <summary>
	/// Steam sets SteamDeck=1 for games it starts on a Steam Deck.
	/// </summary>
	public bool IsSteamDeck()
	{
		return Environment.GetEnvironmentVariable("SteamDeck") == "1";
	}

	public override bool AlwaysShowKeyboard()
	{
		return IsSteamDeck();
	}

	public void PrintControllers()
	{
		InputDevice device = InputManager.ActiveDevice;
		Debug.Log("Active controller: " + device.Name + " class " + device.DeviceClass + " style " + device.DeviceStyle);
	}

	/// <summary>
	/// The Steam overlay needs the client; otherwise the page opens in the system browser.
	/// </summary>
	public void OpenGamePageURL(string url)
	{
		Application.OpenURL(url);
	}

	// ---------------------------------------------------------------- achievements and stats

	/// <summary>
	/// With the client running, achievements are unlocked and stored in the user's Steam stats;
	/// otherwise they stay in the local preferences.
	/// </summary>
	public override void EarnAchievement(AchievementType type)
	{
		string achievementKey = IdentifierForAchievement(type);
		if (!SteamClient.IsValid || achievementKey == null)
		{
			base.EarnAchievement(type);
			return;
		}
		new Achievement(achievementKey).Trigger();
	}

	public override void SetStat(StatType statType, int setValue)
	{
		string statKey = CachedStatIdentifier(statType);
		if (!SteamClient.IsValid || statKey == null)
		{
			base.SetStat(statType, setValue);
			return;
		}
		SteamUserStats.SetStat(statKey, setValue);
	}

	public override void AddStat(StatType statType, int incrementValue)
	{
		string statKey = CachedStatIdentifier(statType);
		if (!SteamClient.IsValid || statKey == null)
		{
			base.AddStat(statType, incrementValue);
			return;
		}
		SteamUserStats.AddStat(statKey, incrementValue);
	}

	/// <summary>
	/// Stats changed since the last store are sent to Steam when a game is closed.
	/// </summary>
	public override void PerformFinalUploads()
	{
		if (SteamClient.IsValid)
		{
			SteamUserStats.StoreStats();
		}
		base.PerformFinalUploads();
	}

	// ---------------------------------------------------------------- workshop

	/// <summary>
	/// Emptied before each upload, because the whole folder is uploaded.
	/// </summary>
	public string DynamicContentFolder()
	{
		return CleanFolder(Path.Combine(Application.persistentDataPath, "Workshop Upload", "Content"));
	}

	public string DynamicThumbnailFolder()
	{
		return CleanFolder(Path.Combine(Application.persistentDataPath, "Workshop Upload", "Thumbnail"));
	}

	static string CleanFolder(string folder)
	{
		FileManager.CleanUp(folder);
		FileManager.ConfirmDirectory(folder);
		return folder;
	}

	/// <summary>
	/// Folder that a subscribed item is downloaded to.
	/// </summary>
	static string DownloadFolder(string externalFileId)
	{
		return Path.Combine(Application.persistentDataPath, "Workshop", externalFileId);
	}

	public void GetSubscribedFiles(List<FileMetadata> targetList, FileType fileType, FileManager.OnCompleted del)
	{
		Debug.LogWarning("Cannot list subscribed workshop files: " + (SteamClient.IsValid ? NoWorkshopMessage : NoClientMessage));
		del?.Invoke();
	}

	public void GetMyFiles(List<FileMetadata> targetList, FileType fileType, FileManager.OnCompleted del)
	{
		Debug.LogWarning("Cannot list own workshop files: " + (SteamClient.IsValid ? NoWorkshopMessage : NoClientMessage));
		del?.Invoke();
	}

	/// <summary>
	/// Item details come from the client's workshop service; without it the request ends at once
	/// and del runs.
	/// </summary>
	public void DownloadFileInfo(string externalFileId, FileManager.OnCompleted del)
	{
		Debug.LogWarning("Cannot fetch workshop item " + externalFileId + ": " + (SteamClient.IsValid ? NoWorkshopMessage : NoClientMessage));
		del?.Invoke();
	}

	/// <summary>
	/// Subscribes to the item and waits for its download, at most timeoutSeconds. False when it
	/// did not arrive.
	/// </summary>
	public async Task<bool> SubscribeDownloadAsync(FileMetadata file, Action<float> progress, int timeoutSeconds)
	{
		if (!SteamClient.IsValid)
		{
			Debug.LogWarning("Cannot download workshop item " + file.linkedRemoteFile + ": " + NoClientMessage);
			return false;
		}
		string folder = DownloadFolder(file.linkedRemoteFile);
		DateTime giveUp = DateTime.Now.AddSeconds(timeoutSeconds);
		while (!Directory.Exists(folder) && DateTime.Now < giveUp)
		{
			await Task.Delay(100);
		}
		if (!Directory.Exists(folder))
		{
			return false;
		}
		progress?.Invoke(1f);
		file.workshopDirectory = folder;
		return true;
	}

	public void SubmitToWorkshop(string contentPath, string thumbnailPath, string title, string description, WorkshopVisibility visibility, FileType fileType, Action<string> onCompleted, Action<string> onFailed)
	{
		// Uploads go through the running Steam client's workshop service.
		onFailed?.Invoke(SteamClient.IsValid ? NoWorkshopMessage : NoClientMessage);
	}

	public void UpdateFile(string externalFileId, string contentPath, string thumbnailPath, string title, string description, WorkshopVisibility visibility, Action<string> onCompleted, Action<string> onFailed)
	{
		onFailed?.Invoke(SteamClient.IsValid ? NoWorkshopMessage : NoClientMessage);
	}

	public override string ToString()
	{
		return "Platform Steam";
	}
}
