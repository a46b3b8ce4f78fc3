/*
 * Drives a panel where the user names, describes and exports the current game data as a Workshop
 * item, a local platform file or a plain text file. ShowExportMode picks the export method and
 * file, sets up the visible rows through ConfigureForExportMode, then runs Clear, Refresh and Show
 * in that order so platform data overwrite the reset fields. The popup handlers change
 * displayedMode, exportMethod, externalFileId or currentVisibility and redraw only the labels
 * affected. ExportCurrentFile serializes by displayedMode and writes or uploads by exportMethod.
 * Workshop uploads finish later in OnExportCompleted or OnExportFailed, and a completed upload
 * updates the file-id state held by GameManager.
 */
using System;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ExportMenu : MenuPanel
{
    public TMP_InputField titleInput;
    public TMP_InputField descriptionInput;

    public Text fileSourceValueLabel;

    public Text fileIdValueLabel;
    public Button fileIdButton;

    public GameObject fileIdContainer;
    public GameObject fileSourceContainer;
    public GameObject scrollViewContainer;
    public GameObject visibilityContainer;
    public GameObject thumbnailContainer;
    public GameObject fileTypeContainer;

    public Image thumbnailImage;

    public Text visibilityValueLabel;

    /// <summary>
    /// The kind of data being exported; it chooses both the serializer and the file extension in
    /// ExportCurrentFile.
    /// </summary>
    public FileType displayedMode;

    /// <summary>
    /// Id of the external file being edited; null means a new file, which makes a Workshop export
    /// submit rather than update and shows the new-file label.
    /// </summary>
    private string externalFileId;

    /// <summary>
    /// Reset to Public by Clear and overwritten from the platform when an existing Workshop file is
    /// loaded in Refresh.
    /// </summary>
    public WorkshopVisibility currentVisibility;

    private string thumbnailUrl;

    public Button viewButton;

    public Button fileTypeButton;

    public Text fileTypeValueLabel;

    /// <summary>
    /// Chooses the export branch and which rows are visible; set by the caller, by the file-source
    /// popup, or by the Configure methods themselves.
    /// </summary>
    private ExportMethod exportMethod;

    public void ShowExportMode(FileType mode, ExportMethod defaultExportMethod, string currentFileId)
    {
        exportMethod = defaultExportMethod;
        // The file-source row is shown only on Steam, matching OnFileSourcePressed, which offers
        // Workshop only there.
        if (Platform.Instance as PlatformSteam != null)
        {
            fileSourceContainer.SetActive(true);
        }
        else
        {
            fileSourceContainer.SetActive(false);
        }
        ConfigureForExportMode();

        // Clear runs before displayedMode and externalFileId are assigned, so the later Refresh,
        // not the reset, has the last word on the inputs.
        Clear();
        displayedMode = mode;
        externalFileId = currentFileId;
        Refresh();
        Show();

        // When the file's info has not been fetched yet, a loading modal is shown;
        // OnFileInfoDownloaded hides it and runs Refresh again so the downloaded title,
        // description and visibility appear. On non-Steam platforms nothing is fetched and no
        // modal appears.
        if (!String.IsNullOrEmpty(externalFileId) && !Platform.Instance.HasLoadedExternalFile(externalFileId))
        {
            var steamPlatform = Platform.Instance as PlatformSteam;
            if (steamPlatform != null)
            {
                Menu.Instance.modalMessagePanel.ShowMessage(TextDisplay.Ellipsis("Loading"));
                steamPlatform.DownloadFileInfo(externalFileId, OnFileInfoDownloaded);
            }
        }
    }

    private void RefreshVisibility()
    {
        visibilityValueLabel.text = TextDisplay.LabelForWorkshopVisibility(currentVisibility);
    }

    private void RefreshFileType()
    {
        fileTypeValueLabel.text = TextDisplay.LabelForFileType(displayedMode);
    }

    private void RefreshViewButton()
    {
        // Enabled only when a file id exists and the platform reports a non-empty URL for it;
        // right after an upload the URL may still be empty until OnUrlLoaded refreshes this.
        viewButton.interactable = externalFileId != null && !String.IsNullOrEmpty(Platform.Instance.GetExternalFileUrl(externalFileId));
    }

    private void RefreshFileId()
    {
        if (externalFileId == null)
        {
            fileIdValueLabel.text = TextDisplay.Text("NewFile");
        }
        else
        {
            fileIdValueLabel.text = externalFileId;
        }
    }

    private void OnFileInfoDownloaded()
    {
        Menu.Instance.modalMessagePanel.Hide();
        Refresh();
    }

    /// <summary>
    /// Hides the scroll view every time Refresh runs; the mode argument is simply stored back into
    /// displayedMode.
    /// </summary>
    void ConfigureForMode(FileType mode)
    {
        displayedMode = mode;
        scrollViewContainer.SetActive(false);

    }

    /// <summary>
    /// Local and text exports hide every Workshop-only row (file id, visibility, thumbnail, view
    /// button); ConfigureForWorkshop shows them again.
    /// </summary>
    void ConfigureForLocal()
    {
        exportMethod = ExportMethod.LocalFiles;
        viewButton.gameObject.SetActive(false);
        fileIdContainer.SetActive(false);
        visibilityContainer.SetActive(false);
        thumbnailContainer.SetActive(false);
        fileSourceValueLabel.text = TextDisplay.LabelForExportMethod(exportMethod);
    }

    void ConfigureForText()
    {
        exportMethod = ExportMethod.TextFile;
        viewButton.gameObject.SetActive(false);
        fileIdContainer.SetActive(false);
        visibilityContainer.SetActive(false);
        thumbnailContainer.SetActive(false);
        fileSourceValueLabel.text = TextDisplay.LabelForExportMethod(exportMethod);
    }

    void ConfigureForWorkshop()
    {
        exportMethod = ExportMethod.Workshop;
        viewButton.gameObject.SetActive(true);
        fileIdContainer.SetActive(true);
        visibilityContainer.SetActive(true);
        thumbnailContainer.SetActive(true);
        fileSourceValueLabel.text = TextDisplay.LabelForExportMethod(exportMethod);
    }

    /// <summary>
    /// An exportMethod outside these three cases leaves the rows and the source label as they were.
    /// </summary>
    void ConfigureForExportMode()
    {
        switch (exportMethod)
        {
            case ExportMethod.TextFile:
                ConfigureForText();
                break;
            case ExportMethod.LocalFiles:
                ConfigureForLocal();
                break;
            case ExportMethod.Workshop:
                ConfigureForWorkshop();
                break;
        }
    }

    /// <summary>
    /// Resets the form for a new file but leaves externalFileId alone, so callers set or null it
    /// themselves.
    /// </summary>
    void Clear()
    {
        fileIdValueLabel.text = TextDisplay.Text("NewFile");
        titleInput.text = string.Empty;
        descriptionInput.text = string.Empty;
        currentVisibility = WorkshopVisibility.Public;
        RefreshVisibility();
        RefreshViewButton();
    }

    /// <summary>
    /// Only Workshop mode loads platform data; LocalFiles just redraws the file-type label and
    /// TextFile gets nothing beyond ConfigureForMode. A new Workshop file gets a fresh camera
    /// capture as thumbnail; an existing one takes title, description and visibility from the
    /// platform and uses a camera capture only when the platform reports no thumbnail, otherwise
    /// the current sprite stays.
    /// </summary>
    void Refresh()
    {
        ConfigureForMode(displayedMode);

        if (exportMethod == ExportMethod.LocalFiles)
        {
            RefreshFileType();
        }
        else
        {
            if (exportMethod == ExportMethod.Workshop)
            {
                if (String.IsNullOrEmpty(externalFileId))
                {
                    var camera = CameraManager.Instance.TakeThumbnail();
                    // The sprite spans the whole captured texture with its pivot at the centre
                    // (0.5, 0.5).
                    var cameraSprite = Sprite.Create(camera, new Rect(0, 0, camera.width, camera.height), new Vector2(0.5f, 0.5f));
                    thumbnailImage.sprite = cameraSprite;
                }
                else
                {
                    fileIdValueLabel.text = externalFileId;
                    titleInput.text = Platform.Instance.GetExternalFileTitle(externalFileId);
                    descriptionInput.text = Platform.Instance.GetExternalFileDescription(externalFileId);
                    currentVisibility = Platform.Instance.GetExternalFileVisibility(externalFileId);
                    if (String.IsNullOrEmpty(Platform.Instance.GetThumbnail(externalFileId)))
                    {
                        var camera = CameraManager.Instance.TakeThumbnail();
                        var cameraSprite = Sprite.Create(camera, new Rect(0, 0, camera.width, camera.height), new Vector2(0.5f, 0.5f));
                        thumbnailImage.sprite = cameraSprite;
                    }
                }
                RefreshVisibility();
                RefreshViewButton();
                RefreshFileId();
                RefreshFileType();
            }
        }
    }

    public void OnViewFilePressed()
    {
        Application.OpenURL(Platform.Instance.GetExternalFileUrl(externalFileId));
    }

    public void OnExportPressed()
    {
        ExportCurrentFile();
    }

    /// <summary>
    /// Each option carries its FileType in loadedObject so the shared OnFileTypeChanged handler can
    /// read it back; MapGenSettings is not offered here even though ExportCurrentFile handles it.
    /// </summary>
    public void OnFileTypePressed()
    {
        var menu = Menu.Instance.ShowPopupMenu();
        var rulesLabelButton = menu.AddLabelButton(TextDisplay.LabelForFileType(FileType.SaveFile));
        rulesLabelButton.loadedObject = FileType.SaveFile;
        rulesLabelButton.onSelectedDelegate += OnFileTypeChanged;
        var statsLabelButton = menu.AddLabelButton(TextDisplay.LabelForFileType(FileType.StartingMap));
        statsLabelButton.loadedObject = FileType.StartingMap;
        statsLabelButton.onSelectedDelegate += OnFileTypeChanged;
        var techLabelButton = menu.AddLabelButton(TextDisplay.LabelForFileType(FileType.RuleSet));
        techLabelButton.loadedObject = FileType.RuleSet;
        techLabelButton.onSelectedDelegate += OnFileTypeChanged;
        var scenarioLabelButton = menu.AddLabelButton(TextDisplay.LabelForFileType(FileType.Scenario));
        scenarioLabelButton.loadedObject = FileType.Scenario;
        scenarioLabelButton.onSelectedDelegate += OnFileTypeChanged;
        var startingConditionsLabelButton = menu.AddLabelButton(TextDisplay.LabelForFileType(FileType.StartState));
        startingConditionsLabelButton.loadedObject = FileType.StartState;
        startingConditionsLabelButton.onSelectedDelegate += OnFileTypeChanged;

    }

    /// <summary>
    /// The popup is hidden in every case, but senders that are not LabelButtons or carry no
    /// FileType change nothing.
    /// </summary>
    private void OnFileTypeChanged(InteractiveMenuElement sender)
    {
        Menu.Instance.HidePopupMenu();
        var asOption = sender as LabelButton;
        if (asOption != null)
        {
            if (asOption.loadedObject is FileType)
            {
                var fileType = (FileType)asOption.loadedObject;
                displayedMode = fileType;
                RefreshFileType();
            }
        }
    }

    /// <summary>
    /// Workshop is listed only on Steam and TextFile always; LocalFiles is never listed here.
    /// </summary>
    public void OnFileSourcePressed()
    {
        var menu = Menu.Instance.ShowPopupMenu();
        if (Platform.Instance as PlatformSteam != null)
        {
            var workshopLabelButton = menu.AddLabelButton(TextDisplay.LabelForExportMethod(ExportMethod.Workshop));
            workshopLabelButton.loadedObject = ExportMethod.Workshop;
            workshopLabelButton.onSelectedDelegate += OnFileSourceChanged;
        }

        var localLabelButton = menu.AddLabelButton(TextDisplay.LabelForExportMethod(ExportMethod.TextFile));
        localLabelButton.loadedObject = ExportMethod.TextFile;
        localLabelButton.onSelectedDelegate += OnFileSourceChanged;
    }

    private void OnFileSourceChanged(InteractiveMenuElement sender)
    {
        Menu.Instance.HidePopupMenu();
        var asOption = sender as LabelButton;
        if (asOption != null)
        {
            if (asOption.loadedObject is ExportMethod)
            {
                var method = (ExportMethod)asOption.loadedObject;
                exportMethod = method;
                // Re-running ConfigureForExportMode switches the visible rows but does not call
                // Refresh, so Workshop fields are not reloaded by this choice.
                ConfigureForExportMode();
            }
        }
    }

    public void OnFileIdPressed()
    {
        var menu = Menu.Instance.ShowPopupMenu();
        // The literal "NewFile" marks the new-file option; OnFileIdChanged compares against it to
        // tell it apart from real ids.
        var newFileLabelButton = menu.AddLabelButton(TextDisplay.Text("NewFile"));
        newFileLabelButton.loadedObject = "NewFile";
        newFileLabelButton.onSelectedDelegate += OnFileIdChanged;

        foreach (var fileId in GameManager.Instance.associatedFileIds)
        {
            // Each label is id, colon, title, space and type name, for example 123:Island
            // StartingMap.
            var text = fileId + ":" + Platform.Instance.GetExternalFileTitle(fileId) + " " + Platform.Instance.GetExternalFileType(fileId).ToString();
            var labelButton = menu.AddLabelButton(text);
            labelButton.loadedObject = fileId;
            labelButton.onSelectedDelegate += OnFileIdChanged;
        }
    }

    private void OnFileIdChanged(InteractiveMenuElement sender)
    {
        Menu.Instance.HidePopupMenu();
        var asOption = sender as LabelButton;
        if (asOption != null)
        {
            var option = asOption.loadedObject as string;
            if (option != null)
            {
                // Choosing new file nulls the id and clears the form; choosing an existing id
                // adopts its platform file type unless that type is None, in which case
                // displayedMode stays unchanged.
                if (option == "NewFile")
                {
                    externalFileId = null;
                    Clear();
                }
                else
                {
                    externalFileId = option;
                    var fileType = Platform.Instance.GetExternalFileType(option);
                    if (fileType != FileType.None)
                    {
                        displayedMode = fileType;
                        RefreshFileType();
                    }
                }
            }
            // Refresh runs for any LabelButton sender, even when loadedObject is not a string.
            Refresh();
        }
    }

    public void OnVisibilityPressed()
    {
        var menu = Menu.Instance.ShowPopupMenu();
        var publicLabelButton = menu.AddLabelButton(TextDisplay.LabelForWorkshopVisibility(WorkshopVisibility.Public));
        publicLabelButton.loadedObject = WorkshopVisibility.Public;
        publicLabelButton.onSelectedDelegate += OnVisibilityChanged;
        var friendsLabelButton = menu.AddLabelButton(TextDisplay.LabelForWorkshopVisibility(WorkshopVisibility.FriendsOnly));
        friendsLabelButton.loadedObject = WorkshopVisibility.FriendsOnly;
        friendsLabelButton.onSelectedDelegate += OnVisibilityChanged;
        var privateLabelButton = menu.AddLabelButton(TextDisplay.LabelForWorkshopVisibility(WorkshopVisibility.Private));
        privateLabelButton.loadedObject = WorkshopVisibility.Private;
        privateLabelButton.onSelectedDelegate += OnVisibilityChanged;
    }

    private void OnVisibilityChanged(InteractiveMenuElement sender)
    {
        Menu.Instance.HidePopupMenu();
        var asOption = sender as LabelButton;
        if (asOption != null)
        {
            if (asOption.loadedObject is WorkshopVisibility)
            {
                var visibility = (WorkshopVisibility)asOption.loadedObject;
                currentVisibility = visibility;
                RefreshVisibility();
            }
        }
    }

    /// <summary>
    /// Three file types share the full game-state serialization; any unmatched type, such as None,
    /// leaves exportString null, logs an error and returns before anything is written.
    /// </summary>
    void ExportCurrentFile()
    {
        string exportString = null;
        if (displayedMode == FileType.SaveFile || displayedMode == FileType.Scenario || displayedMode == FileType.StartingMap)
        {
            exportString = GameSaveFileJson.GameStateAsString(false);

        }
        else if (displayedMode == FileType.RuleSet)
        {
            exportString = FileManager.AsFileContents(gm.ruleSet);
        }
        else if (displayedMode == FileType.StartState)
        {
            exportString = FileManager.AsFileContents(gm.startConditions);
        }
        else if (displayedMode == FileType.MapGenSettings)
        {
            exportString = FileManager.AsFileContents(gm.mapGenSettings);
        }


        if (exportString == null)
        {
            Debug.LogError("NO export string for file type " + displayedMode.ToString());
            return;
        }

        var extension = FileManager.ExtensionForType(displayedMode);
        // GetFileName keeps only the last path segment, so a title like maps/Island becomes Island
        // plus the extension and the file lands directly in the target folder.
        var fileNameWithoutPath = Path.GetFileName(titleInput.text + extension);
        if (exportMethod == ExportMethod.LocalFiles)
        {
            Platform.Instance.WriteToPlatformFiles(fileNameWithoutPath, displayedMode, exportString);
            string msg = TextDisplay.FormattedString("FormattedSaveMessage", fileNameWithoutPath);
            Menu.Instance.modalMessagePanel.ShowOKMessage(msg, null);
        }
        else if (exportMethod == ExportMethod.Workshop)
        {
            // On a non-Steam platform the Workshop branch writes nothing and shows no message.
            var steamPlatform = Platform.Instance as PlatformSteam;
            if (steamPlatform != null)
            {
                var contentPath = steamPlatform.DynamicContentFolder();
                var thumbnailFolderPath = steamPlatform.DynamicThumbnailFolder();
                var filePath = Path.Combine(contentPath, fileNameWithoutPath);
                // The false argument overwrites any existing file of the same name instead of
                // appending to it.
                var streamWriter = new StreamWriter(filePath, false);
                streamWriter.Write(exportString);
                streamWriter.Close();
                // The thumbnail shares the content file's base name with a .png extension, for
                // example Island.png beside Island plus its extension.
                var thumbnailFile = Path.GetFileNameWithoutExtension(filePath) + ".png";
                var thumbnailPath = Path.Combine(thumbnailFolderPath, thumbnailFile);
                CameraManager.Instance.SaveThumbnail(thumbnailPath);
                Debug.Log("Title: " + titleInput.text);
                Debug.Log("Folder path: " + contentPath);
                Debug.Log("Thumbnail path: " + thumbnailPath);

                // An existing id updates that Workshop item, while a null id submits a new one,
                // and only the submit call passes displayedMode. Both show an uploading modal that
                // the completion or failure callback replaces.
                if (externalFileId != null)
                {
                    Menu.Instance.modalMessagePanel.ShowMessage(TextDisplay.Ellipsis("Uploading"));
                    steamPlatform.UpdateFile(externalFileId, contentPath, thumbnailPath, titleInput.text, descriptionInput.text, currentVisibility, OnExportCompleted, OnExportFailed);
                }
                else
                {
                    Menu.Instance.modalMessagePanel.ShowMessage(TextDisplay.Ellipsis("Uploading"));
                    steamPlatform.SubmitToWorkshop(contentPath, thumbnailPath, titleInput.text, descriptionInput.text, currentVisibility, displayedMode, OnExportCompleted, OnExportFailed);
                }
            }
        }
        else if (exportMethod == ExportMethod.TextFile)
        {
            var folder = Platform.TextFileExportFolder();
            var filePath = Path.Combine(folder, fileNameWithoutPath);
            var streamWriter = new StreamWriter(filePath, false);
            streamWriter.Write(exportString);
            streamWriter.Close();
            // Passes the export folder to Application.OpenURL once the written file is closed.
            Application.OpenURL(folder);

        }


    }

    /// <summary>
    /// The full failure message goes only to the log; the modal shows a fixed notice.
    /// </summary>
    private void OnExportFailed(string message)
    {
        Debug.Log("OnExportFailed with message: " + message);
        Menu.Instance.modalMessagePanel.ShowOKMessage("Upload failed: see Player.log", null);
    }

    /// <summary>
    /// Makes the returned id the panel's current file and the game's primary associated id, adds it
    /// to associatedFileIds only when absent so repeated uploads of one item leave a single entry,
    /// and sets isSaveFileStale. If the platform has no URL for the id yet, file info is downloaded
    /// and OnUrlLoaded refreshes the view button afterwards.
    /// </summary>
    private void OnExportCompleted(string fileId)
    {
        Menu.Instance.modalMessagePanel.Hide();
        Menu.Instance.modalMessagePanel.ShowOKMessage(TextDisplay.Text("ResearchComplete"), null);
        Debug.Log("OnExportCompleted with id: " + fileId);
        fileIdValueLabel.text = fileId;
        externalFileId = fileId;
        GameManager.Instance.primaryAssociatedFileId = fileId;
        if (!GameManager.Instance.associatedFileIds.Contains(fileId))
        {
            GameManager.Instance.associatedFileIds.Add(fileId);
        }
        GameManager.Instance.isSaveFileStale = true;

        if (String.IsNullOrEmpty(Platform.Instance.GetExternalFileUrl(externalFileId)))
        {
            var steamPlatform = Platform.Instance as PlatformSteam;
            if (steamPlatform != null)
            {
                steamPlatform.DownloadFileInfo(externalFileId, OnUrlLoaded);
            }
        }
        else
        {
            RefreshViewButton();
        }
    }

    public void OnUrlLoaded()
    {
        RefreshViewButton();
    }

    public override void NavigateBack()
    {
        OnBackPressed();
    }

    /// <summary>
    /// Returns to the file menu only when the displayed mode is SaveFile; other modes just hide the
    /// panel.
    /// </summary>
    public void OnBackPressed()
    {
        Hide();
        if (displayedMode == FileType.SaveFile)
        {
            Menu.Instance.fileMenu.Show();
        }
    }
}
