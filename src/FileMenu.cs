/*
 * A modal Unity panel that lists, saves, loads, deletes and exports game files and built-in
 * presets. ShowLoad or ShowSave sets the file type, source and mode, and ConfigureForMode sets up
 * the widgets; then Show rebuilds the list. Built-in presets are listed at once from
 * Data.Instance. Other sources are filled by FileManager.FileNames and finished in OnFilesLoaded.
 * A list selection is stored in selectedFile, which the delete, right-click and action handlers
 * read later. OnActionButtonPressed chooses the load or save path from currentMode,
 * isCreatingNewGame and the runtime type of the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FileMenu : MenuListPanel
{
	public Text titleText;

	public Text saveAsText;

	public TMP_InputField fileNameInputField;

	public InteractiveMenuElement inputFieldWrapper;

	public Button actionButton;

	public Button cancelButton;

	public Button sourceButton;

	public Button fileTypeButton;

	public Button sortButton;

	public Button deleteButton;

	public Button exportButton;

	public Text sortButtonText;

	public Text fileTypeButtonText;

	public Text sourceButtonText;

	public Text actionButtonText;

	public Text cancelButtonText;

	private FileType currentFileType;

	private FilePanelMode currentMode;

	private FileSortMethod sortMethod;

	private FileSource currentFileSource;

	private FileMetadata queuedFileMetadata;

	/// <summary>
	/// Holds either a FileMetadata for files on disk or the built-in RuleSet, StartConditions,
	/// Scenario, MapGenSettings or VictoryConditions object itself, so handlers test it with `as`
	/// or `is`; it is null after Show and after a deletion.
	/// </summary>
	private object selectedFile;

	/// <summary>
	/// Optional payload for ShowSave; OnActionButtonPressed only serialises it when it is a
	/// ResourceConfig and the file type is not a game file or RuleSet.
	/// </summary>
	private object objectToSave;

	/// <summary>
	/// When true, Load mode sends the choice to the create-game menu instead of loading it into the
	/// running game; ShowSave always resets it to false.
	/// </summary>
	private bool isCreatingNewGame;

	private Menu.OnSelected backButtonDelegate;

	public Menu.OnCompleted OnSaveCompleted;

	public Menu.OnCompleted OnSaveCancelled;

	private List<FileMetadata> files = new List<FileMetadata>();

	/// <summary>
	/// Built lazily by the first OnSourceButtonPressed; its order sets the order of the source
	/// popup entries.
	/// </summary>
	private List<FileSource> fileSources;

	public delegate void LoadFileDelegate (FileMetadata fileMetadata);

	protected override void Awake()
	{
		// Set before base.Awake so the base class sees the flag during its own setup.
		this.blocksWorldCursor = true;
		this.inputFieldWrapper.onSelectedDelegate = new InteractiveMenuElement.InteractiveMenuDelegate(this.OnSelectedInputFieldWrapper);
		InputFieldHelper component = this.fileNameInputField.GetComponent<InputFieldHelper>();
		if (null != component)
		{
			// Only wired when the input field carries an InputFieldHelper; gamepad text entry then
			// finishes through OnEndEdit.
			component.onGamepadTextEnteredDelegate = new OnChanged(this.OnEndEdit);
		}
		base.Awake();
	}

	public void OnEndEdit()
	{
		// With an external keyboard, finishing the name moves selection straight to the action
		// button so the player can confirm the save.
		if (Menu.Instance.userInput.IsUsingExternalKeyboardInput())
		{
			Menu.Instance.SetSelectedMenuElement(this.actionButton.gameObject);
		}
	}

	public override void Hide()
	{
		// Focus references are cleared before the base hide so a later Show does not restore focus
		// to a stale element.
		this.selectableWithFocus = null;
		this.transformWithFocus = null;
		base.Hide();
	}

	private void OnSelectedInputFieldWrapper(InteractiveMenuElement sender)
	{
		Menu.SetFocusOnInputField(this.fileNameInputField, false);
	}

	public void ShowLoad(FileType fileType, Menu.OnSelected backFunction, bool isCreateGamePreset)
	{
		this.currentFileType = fileType;
		// Preset types open on the bundled presets by default; save files and starting maps open
		// on local files.
		if (fileType == FileType.StartState || fileType == FileType.RuleSet || fileType == FileType.Scenario || fileType == FileType.MapGenSettings || fileType == FileType.VictoryConditions)
		{
			this.currentFileSource = FileSource.BuiltIn;
		}
		else
		{
			this.currentFileSource = FileSource.LocalFiles;
		}
		this.backButtonDelegate = backFunction;
		this.isCreatingNewGame = isCreateGamePreset;
		this.ConfigureForMode(FilePanelMode.Load);
		this.Show();
	}

	public void ShowSave(string defaultName, FileType fileType, Menu.OnSelected backFunction, object obj = null)
	{
		this.isCreatingNewGame = false;
		if (fileType == FileType.None)
		{
			Debug.LogWarning("Did not specify file type before showing save menu!");
			fileType = FileType.SaveFile;
		}
		this.currentFileType = fileType;
		this.currentFileSource = FileSource.LocalFiles;
		this.backButtonDelegate = backFunction;
		TMP_InputField inputField = this.fileNameInputField;
		// The validator is added with Delegate.Combine on each ShowSave call. It runs on each
		// typed character through MyValidated.
		inputField.onValidateInput = (TMP_InputField.OnValidateInput)Delegate.Combine(inputField.onValidateInput, (TMP_InputField.OnValidateInput)((string currentText, int charIndex, char addedChar) => MyValidated(addedChar)));
		this.ConfigureForMode(FilePanelMode.Save);
		this.objectToSave = obj;
		this.Show();
		// Runs after Show and matches only the buttons already in listItems at that moment.
		// Entries shown with a " [Legacy]" suffix never equal a plain name.
		this.SelectWithName(defaultName);
	}

	private char MyValidated(char charToValidate)
	{
		// These are characters that are not allowed in file names on common file systems.
		// Returning '\0' makes the TMP input field drop the character.
		if (charToValidate == '/' || charToValidate == '\\' || charToValidate == '?' || charToValidate == ':' || charToValidate == '*' || charToValidate == '<' || charToValidate == '>' || charToValidate == '|')
		{
			return '\0';
		}
		return charToValidate;
	}

	private void ConfigureForMode(FilePanelMode mode)
	{
		this.currentMode = mode;
		// This clears any object passed to an earlier ShowSave. ShowSave stores objectToSave
		// after calling this.
		this.objectToSave = null;
		if (mode == FilePanelMode.Load)
		{
			// Load mode hides the name field and leaves the action button disabled until
			// OnSelectedItem picks an entry.
			this.titleText.text = TextDisplay.Text("MenuFunctionLoad");
			this.actionButtonText.text = TextDisplay.Text("MenuFunctionLoad");
			this.exportButton.gameObject.SetActive(false);
			this.fileNameInputField.gameObject.SetActive(false);
			this.inputFieldWrapper.gameObject.SetActive(false);
			this.sourceButton.gameObject.SetActive(true);
			this.saveAsText.text = TextDisplay.Text("LoadFile") + ":";
			this.fileNameInputField.interactable = false;
			this.fileNameInputField.text = string.Empty;
			this.actionButton.interactable = false;
		}
		else if (mode == FilePanelMode.Save)
		{
			this.titleText.text = TextDisplay.Text("MenuFunctionSave");
			this.actionButtonText.text = TextDisplay.Text("MenuFunctionSave");
			this.fileNameInputField.gameObject.SetActive(true);
			this.inputFieldWrapper.gameObject.SetActive(true);
			this.sourceButton.gameObject.SetActive(false);
			this.saveAsText.text = TextDisplay.Text("SaveAs") + ":";
			this.fileNameInputField.interactable = true;
			// Save mode pre-fills the current game's file name, so the action button is usable
			// before anything is picked.
			this.fileNameInputField.text = GameManager.Instance.currentFileName;
			this.actionButton.interactable = true;
			// Export is offered only on the Steam platform.
			this.exportButton.gameObject.SetActive(Platform.Instance is PlatformSteam);
		}
	}

	private void SelectWithName(string fileName)
	{
		// Every button whose text equals the name is selected, so duplicate names all become
		// selected.
		if (this.listItems != null)
		{
			foreach (ListButton listButton in this.listItems)
			{
				if (listButton.buttonText.text == fileName)
				{
					listButton.SetSelectionState(true);
				}
			}
		}
	}

	public override void Show()
	{
		// The sort order is read from preferences on every Show, which is how SortRecent and
		// SortAlphabetical take effect after they store a new value.
		this.sortMethod = Preferences.GetEnumPreference<FileSortMethod>("FileSortMethod", FileSortMethod.ModifiedDescending);
		if (this.listItems != null)
		{
			Menu.ClearGrid(this.listItemGrid);
			this.listItems.Clear();
		}
		this.selectedFile = null;
		this.sortButtonText.text = TextDisplay.LabelForSortMode(this.sortMethod);
		this.sourceButtonText.text = TextDisplay.LabelForFileSource(this.currentFileSource);
		this.fileTypeButtonText.text = TextDisplay.LabelForFileType(this.currentFileType);
		this.deleteButton.interactable = false;
		this.files.Clear();
		// The built-in branch builds the list synchronously and returns. A built-in source with a
		// type not handled here, such as SaveFile, shows an empty list.
		if (this.currentFileSource == FileSource.BuiltIn)
		{
			if (this.currentFileType == FileType.Scenario)
			{
				foreach (Scenario scenario in Data.Instance.scenarios)
				{
					ListButton scenarioButton = this.GetListButton();
					scenarioButton.buttonText.text = TextDisplay.Text(scenario.localizationKey);
					// The preset object itself is stored on the button; OnSelectedItem copies it
					// into selectedFile and OnActionButtonPressed passes it to LoadPreset.
					scenarioButton.loadedObject = scenario;
				}
			}
			else if (this.currentFileType == FileType.RuleSet)
			{
				foreach (KeyValuePair<int, RuleSet> ruleSetEntry in Data.Instance.ruleSets)
				{
					ListButton ruleSetButton = this.GetListButton();
					ruleSetButton.buttonText.text = TextDisplay.Text(ruleSetEntry.Value.localizationKey);
					ruleSetButton.loadedObject = ruleSetEntry.Value;
				}
			}
			else if (this.currentFileType == FileType.StartState)
			{
				foreach (KeyValuePair<int, StartConditions> startConditionsEntry in Data.Instance.startConditions)
				{
					ListButton startConditionsButton = this.GetListButton();
					startConditionsButton.buttonText.text = TextDisplay.Text(startConditionsEntry.Value.localizationKey);
					startConditionsButton.loadedObject = startConditionsEntry.Value;
				}
			}
			else if (this.currentFileType == FileType.MapGenSettings)
			{
				foreach (KeyValuePair<int, MapGenSettings> mapGenSettingsEntry in Data.Instance.mapGenSettings)
				{
					ListButton mapGenSettingsButton = this.GetListButton();
					mapGenSettingsButton.buttonText.text = TextDisplay.Text(mapGenSettingsEntry.Value.localizationKey);
					mapGenSettingsButton.loadedObject = mapGenSettingsEntry.Value;
				}
			}
			else if (this.currentFileType == FileType.VictoryConditions)
			{
				foreach (KeyValuePair<int, VictoryConditions> victoryConditionsEntry in Data.Instance.victoryConditions)
				{
					ListButton victoryConditionsButton = this.GetListButton();
					victoryConditionsButton.buttonText.text = TextDisplay.Text(victoryConditionsEntry.Value.localizationKey);
					victoryConditionsButton.loadedObject = victoryConditionsEntry.Value;
				}
			}
			base.Show();
			return;
		}
		// Other sources load asynchronously. The modal stays up until FileNames fills this.files
		// and calls OnFilesLoaded, which calls base.Show.
		Menu.Instance.modalMessagePanel.ShowMessage("Loading...");
		FileManager.FileNames(this.currentFileSource, this.currentFileType, this.files, new FileManager.OnCompleted(this.OnFilesLoaded));
	}

	private void OnFilesLoaded()
	{
		Menu.Instance.modalMessagePanel.Hide();
		// Each sort builds a new list and replaces this.files. Any other sort method keeps the
		// order FileManager returned.
		if (this.sortMethod == FileSortMethod.AlphabeticalAscending)
		{
			this.files = (from x in this.files
			orderby x.displayName
			select x).ToList<FileMetadata>();
		}
		else if (this.sortMethod == FileSortMethod.ModifiedDescending)
		{
			// Newest first: for example, files written at 10:00 and 09:00 list the 10:00 one on
			// top.
			this.files = (from x in this.files
			orderby x.dateLastWritten descending
			select x).ToList<FileMetadata>();
		}
		foreach (FileMetadata file in this.files)
		{
			this.AddFile(file);
		}
		base.Show();
	}

	private void AddFile(FileMetadata file)
	{
		ListButton listButton = this.GetListButton();
		listButton.buttonText.text = file.displayName;
		listButton.loadedObject = file;
		// Files from the legacy folder keep their real name in loadedObject; only the label gets
		// the suffix.
		if (file.fileSource == FileSource.LegacyTowerFolder)
		{
			listButton.buttonText.text += " [Legacy]";
		}
		// A secondary click on any file row opens the context menu built in ShowRightClickMenu.
		listButton.secondaryClickDelegate = (InteractiveMenuElement.InteractiveMenuDelegate)Delegate.Combine(listButton.secondaryClickDelegate, new InteractiveMenuElement.InteractiveMenuDelegate(this.ShowRightClickMenu));
	}

	private void ShowRightClickMenu(InteractiveMenuElement element)
	{
		// The clicked row is selected first, so the Show and Delete handlers act on it through
		// selectedFile.
		this.OnSelectedItem(element);
		FileMetadata fileMetadata = this.selectedFile as FileMetadata;
		if (fileMetadata != null)
		{
			// Show applies only to files in persistent data, and Delete to anything but subscribed
			// workshop items. For example, a subscribed workshop file gets neither option and no
			// popup opens; a persistent-data file gets both.
			bool canShowFile = fileMetadata.fileSource == FileSource.ApplicationPersistentData;
			bool canDelete = fileMetadata.fileSource != FileSource.WorkshopSubscribed;
			if (canShowFile || canDelete)
			{
				PopupMenu popupMenu = Menu.Instance.ShowPopupMenu();
				if (canShowFile)
				{
					LabelButton showOptionButton = popupMenu.AddLabelButton(TextDisplay.Text("Show"));
					showOptionButton.onSelectedDelegate = (InteractiveMenuElement.InteractiveMenuDelegate)Delegate.Combine(showOptionButton.onSelectedDelegate, new InteractiveMenuElement.InteractiveMenuDelegate(this.OnShowItemPressed));
				}
				if (canDelete)
				{
					LabelButton deleteOptionButton = popupMenu.AddLabelButton(TextDisplay.Text("Delete") + "...");
					deleteOptionButton.onSelectedDelegate = (InteractiveMenuElement.InteractiveMenuDelegate)Delegate.Combine(deleteOptionButton.onSelectedDelegate, new InteractiveMenuElement.InteractiveMenuDelegate(this.OnDeleteButtonPressed));
				}
			}
		}
	}

	protected override void OnSelectedItem(InteractiveMenuElement selectedItem)
	{
		// Delete is enabled for any selection, including built-in presets; OnDeleteButtonPressed
		// then does nothing unless the selection is a FileMetadata.
		this.deleteButton.interactable = true;
		base.OnSelectedItem(selectedItem);
		ListButton listButton = selectedItem as ListButton;
		if (listButton != null)
		{
			this.selectedFile = listButton.loadedObject;
			// A button with a null loadedObject leaves the action button disabled.
			this.actionButton.interactable = (this.selectedFile != null);
			// The name field mirrors the selection: the display name for files, or the localized
			// name for RuleSet, StartConditions and VictoryConditions presets. Scenario and
			// MapGenSettings objects leave the field unchanged.
			FileMetadata fileMetadata = listButton.loadedObject as FileMetadata;
			if (fileMetadata != null)
			{
				this.fileNameInputField.text = fileMetadata.displayName;
			}
			else
			{
				RuleSet ruleSet = listButton.loadedObject as RuleSet;
				if (ruleSet != null)
				{
					this.fileNameInputField.text = TextDisplay.Text(ruleSet.localizationKey);
				}
				else
				{
					StartConditions startConditions = listButton.loadedObject as StartConditions;
					if (startConditions != null)
					{
						this.fileNameInputField.text = TextDisplay.Text(startConditions.localizationKey);
					}
					else
					{
						VictoryConditions victoryConditions = listButton.loadedObject as VictoryConditions;
						if (victoryConditions != null)
						{
							this.fileNameInputField.text = TextDisplay.Text(victoryConditions.localizationKey);
						}
					}
				}
			}
			// In directional (gamepad) navigation, choosing an entry moves selection to the action
			// button, so one more press loads or saves.
			if (Menu.Instance.userInput.menuNavigationMode == MenuNavigationMode.DirectionalNavigation)
			{
				Menu.Instance.SetSelectedMenuElement(this.actionButton.gameObject);
			}
		}
	}

	public void OnDeleteButtonPressed()
	{
		FileMetadata fileMetadata = this.selectedFile as FileMetadata;
		if (fileMetadata != null)
		{
			ButtonFunction cancelFunction = new ButtonFunction(TextDisplay.Text("Cancel"), new InteractiveMenuElement.InteractiveMenuDelegate(this.OnDeleteCancelButtonPresssed));
			ButtonFunction confirmFunction = new ButtonFunction(TextDisplay.Text("OK"), new InteractiveMenuElement.InteractiveMenuDelegate(this.OnDeleteConfirmButtonPresssed));
			// The confirmation text uses fileMetadata.name, not the displayName shown in the list.
			string message = TextDisplay.FormattedString("MessageConfirmDelete", new string[]
			{
				fileMetadata.name
			});
			// Only the OK button goes on to OnDeleteConfirmButtonPresssed; Cancel just closes the
			// modal.
			Menu.Instance.modalMessagePanel.ShowMessage(message, new ButtonFunction[]
			{
				cancelFunction,
				confirmFunction
			});
		}
	}

	public void OnExportPressed()
	{
		// The panel closes before the export menu opens. Non-Steam platforms export as a text file
		// of the current type.
		this.Hide();
		if (Platform.Instance is PlatformSteam)
		{
			this.TryWorkshopExport();
			return;
		}
		Menu.Instance.exportMenu.ShowExportMode(this.currentFileType, ExportMethod.TextFile, null);
	}

	public void TryWorkshopExport()
	{
		PlatformSteam platformSteam = Platform.Instance as PlatformSteam;
		if (platformSteam != null)
		{
			// There are three cases. With no associated id, export starts fresh with the panel's
			// own file type. If the platform already has the file's info, its stored type and id
			// are used. Otherwise the info is downloaded first and ShowPrimaryExport finishes the
			// job.
			string associatedFileId = GameManager.Instance.primaryAssociatedFileId;
			if (associatedFileId == null)
			{
				Menu.Instance.exportMenu.ShowExportMode(this.currentFileType, ExportMethod.Workshop, null);
				return;
			}
			if (platformSteam.HasLoadedExternalFile(associatedFileId))
			{
				FileType externalFileType = platformSteam.GetExternalFileType(associatedFileId);
				Menu.Instance.exportMenu.ShowExportMode(externalFileType, ExportMethod.Workshop, associatedFileId);
				return;
			}
			Menu.Instance.modalMessagePanel.ShowMessage(TextDisplay.Ellipsis("Loading"));
			platformSteam.DownloadFileInfo(associatedFileId, new FileManager.OnCompleted(this.ShowPrimaryExport));
		}
	}

	private void ShowPrimaryExport()
	{
		Menu.Instance.modalMessagePanel.Hide();
		PlatformSteam platformSteam = Platform.Instance as PlatformSteam;
		if (platformSteam != null)
		{
			// The id is read again from GameManager when the download completes, not captured when
			// the request started.
			string associatedFileId = GameManager.Instance.primaryAssociatedFileId;
			FileType externalFileType = platformSteam.GetExternalFileType(associatedFileId);
			Menu.Instance.exportMenu.ShowExportMode(externalFileType, ExportMethod.Workshop, associatedFileId);
		}
	}

	/// <summary>
	/// Popup entry point: it runs the same confirmation as the delete button and then closes the
	/// context menu.
	/// </summary>
	public void OnDeleteButtonPressed(InteractiveMenuElement element)
	{
		this.OnDeleteButtonPressed();
		Menu.Instance.HidePopupMenu();
	}

	private void OnShowItemPressed(InteractiveMenuElement element)
	{
		FileMetadata fileMetadata = this.selectedFile as FileMetadata;
		if (fileMetadata != null)
		{
			// Reveals the file by its full path; the context menu closes even when the selection
			// is not a file.
			GameUtility.ShowFile(fileMetadata.fullName);
		}
		Menu.Instance.HidePopupMenu();
	}

	public void OnDeleteCancelButtonPresssed(InteractiveMenuElement button)
	{
		Menu.Instance.modalMessagePanel.Hide();
	}

	public void OnDeleteConfirmButtonPresssed(InteractiveMenuElement button)
	{
		FileMetadata fileMetadata = this.selectedFile as FileMetadata;
		if (fileMetadata != null)
		{
			Platform.Instance.DeleteFile(fileMetadata);
			// The list and selection are only reset when a button holding the same object is
			// found. Otherwise the confirmation modal stays open after the file is deleted.
			InteractiveMenuElement interactiveMenuElement = this.ListButtonWithObject(this.selectedFile);
			if (null != interactiveMenuElement)
			{
				this.listItems.Remove(interactiveMenuElement);
				UnityEngine.Object.Destroy(interactiveMenuElement.gameObject);
				Menu.Instance.modalMessagePanel.Hide();
				this.deleteButton.interactable = false;
				// In Save mode the action button stays enabled, because the typed name can still
				// be saved.
				if (this.currentMode == FilePanelMode.Load)
				{
					this.actionButton.interactable = false;
				}
				this.fileNameInputField.text = string.Empty;
				this.selectedFile = null;
			}
		}
	}

	public void OnSortButtonPressed()
	{
		PopupMenu popupMenu = Menu.Instance.ShowPopupMenu();
		LabelButton recentButton = popupMenu.AddLabelButton(TextDisplay.LabelForSortMode(FileSortMethod.ModifiedDescending));
		// Both sort choices persist the new order and call Show, which rebuilds the list from
		// scratch.
		recentButton.onSelectedDelegate = (InteractiveMenuElement.InteractiveMenuDelegate)Delegate.Combine(recentButton.onSelectedDelegate, new InteractiveMenuElement.InteractiveMenuDelegate(this.SortRecent));
		LabelButton alphabeticalButton = popupMenu.AddLabelButton(TextDisplay.LabelForSortMode(FileSortMethod.AlphabeticalAscending));
		alphabeticalButton.onSelectedDelegate = (InteractiveMenuElement.InteractiveMenuDelegate)Delegate.Combine(alphabeticalButton.onSelectedDelegate, new InteractiveMenuElement.InteractiveMenuDelegate(this.SortAlphabetical));
	}

	public void SortRecent(InteractiveMenuElement sender)
	{
		this.sortMethod = FileSortMethod.ModifiedDescending;
		Preferences.SetEnumPreference<FileSortMethod>("FileSortMethod", this.sortMethod);
		this.Show();
	}

	private void SortAlphabetical(InteractiveMenuElement sender)
	{
		this.sortMethod = FileSortMethod.AlphabeticalAscending;
		Preferences.SetEnumPreference<FileSortMethod>("FileSortMethod", this.sortMethod);
		this.Show();
	}

	public void OnFileTypeButtonPressed()
	{
		PopupMenu popupMenu = Menu.Instance.ShowPopupMenu();
		LabelButton saveFileButton = popupMenu.AddLabelButton(TextDisplay.LabelForFileType(FileType.SaveFile));
		// The FileType is stored boxed in loadedObject; OnFileTypeChanged unboxes it.
		// VictoryConditions is not offered in this menu.
		saveFileButton.loadedObject = FileType.SaveFile;
		saveFileButton.onSelectedDelegate = (InteractiveMenuElement.InteractiveMenuDelegate)Delegate.Combine(saveFileButton.onSelectedDelegate, new InteractiveMenuElement.InteractiveMenuDelegate(this.OnFileTypeChanged));
		LabelButton startingMapButton = popupMenu.AddLabelButton(TextDisplay.LabelForFileType(FileType.StartingMap));
		startingMapButton.loadedObject = FileType.StartingMap;
		startingMapButton.onSelectedDelegate = (InteractiveMenuElement.InteractiveMenuDelegate)Delegate.Combine(startingMapButton.onSelectedDelegate, new InteractiveMenuElement.InteractiveMenuDelegate(this.OnFileTypeChanged));
		LabelButton scenarioButton = popupMenu.AddLabelButton(TextDisplay.LabelForFileType(FileType.Scenario));
		scenarioButton.loadedObject = FileType.Scenario;
		scenarioButton.onSelectedDelegate = (InteractiveMenuElement.InteractiveMenuDelegate)Delegate.Combine(scenarioButton.onSelectedDelegate, new InteractiveMenuElement.InteractiveMenuDelegate(this.OnFileTypeChanged));
		LabelButton ruleSetButton = popupMenu.AddLabelButton(TextDisplay.LabelForFileType(FileType.RuleSet));
		ruleSetButton.loadedObject = FileType.RuleSet;
		ruleSetButton.onSelectedDelegate = (InteractiveMenuElement.InteractiveMenuDelegate)Delegate.Combine(ruleSetButton.onSelectedDelegate, new InteractiveMenuElement.InteractiveMenuDelegate(this.OnFileTypeChanged));
		LabelButton startStateButton = popupMenu.AddLabelButton(TextDisplay.LabelForFileType(FileType.StartState));
		startStateButton.loadedObject = FileType.StartState;
		startStateButton.onSelectedDelegate = (InteractiveMenuElement.InteractiveMenuDelegate)Delegate.Combine(startStateButton.onSelectedDelegate, new InteractiveMenuElement.InteractiveMenuDelegate(this.OnFileTypeChanged));
		LabelButton mapGenSettingsButton = popupMenu.AddLabelButton(TextDisplay.LabelForFileType(FileType.MapGenSettings));
		mapGenSettingsButton.loadedObject = FileType.MapGenSettings;
		mapGenSettingsButton.onSelectedDelegate = (InteractiveMenuElement.InteractiveMenuDelegate)Delegate.Combine(mapGenSettingsButton.onSelectedDelegate, new InteractiveMenuElement.InteractiveMenuDelegate(this.OnFileTypeChanged));
	}

	private void OnFileTypeChanged(InteractiveMenuElement sender)
	{
		LabelButton labelButton = sender as LabelButton;
		if (labelButton != null)
		{
			object loadedValue = labelButton.loadedObject;
			// Senders without a boxed FileType are ignored. The file source is kept as it was when
			// the type changes.
			if (loadedValue is FileType)
			{
				FileType fileType = (FileType)loadedValue;
				this.currentFileType = fileType;
				this.Show();
				return;
			}
		}
	}

	private bool IsFileSourceAvailable(FileSource source)
	{
		switch (source)
		{
		case FileSource.LocalFiles:
			// Local files exist for every type except StartState, MapGenSettings and
			// VictoryConditions.
			return this.currentFileType != FileType.StartState && this.currentFileType != FileType.MapGenSettings && this.currentFileType != FileType.VictoryConditions;
		case FileSource.BuiltIn:
			// Built-in presets can only be loaded, never saved over. For example, Save mode with
			// RuleSet offers LocalFiles but not BuiltIn.
			return this.currentMode != FilePanelMode.Save && (this.currentFileType == FileType.RuleSet || this.currentFileType == FileType.StartState || this.currentFileType == FileType.MapGenSettings || this.currentFileType == FileType.VictoryConditions || this.currentFileType == FileType.Scenario);
		case FileSource.UserCreatedWorkshopFiles:
		case FileSource.WorkshopSubscribed:
			// Both workshop sources need Load mode and the Steam platform.
			return this.currentMode == FilePanelMode.Load && Platform.Instance is PlatformSteam;
		}
		// Any source not named above, such as the legacy folder, never appears in the popup.
		return false;
	}

	public void OnSourceButtonPressed()
	{
		PopupMenu popupMenu = Menu.Instance.ShowPopupMenu();
		if (this.fileSources == null)
		{
			this.fileSources = new List<FileSource>();
			this.fileSources.Add(FileSource.LocalFiles);
			this.fileSources.Add(FileSource.BuiltIn);
			this.fileSources.Add(FileSource.WorkshopSubscribed);
			this.fileSources.Add(FileSource.UserCreatedWorkshopFiles);
		}
		// Availability is checked on every press, because currentMode and currentFileType can
		// change between presses.
		foreach (FileSource fileSource in this.fileSources)
		{
			if (this.IsFileSourceAvailable(fileSource))
			{
				LabelButton labelButton = popupMenu.AddLabelButton(TextDisplay.LabelForFileSource(fileSource));
				labelButton.loadedObject = fileSource;
				labelButton.onSelectedDelegate = (InteractiveMenuElement.InteractiveMenuDelegate)Delegate.Combine(labelButton.onSelectedDelegate, new InteractiveMenuElement.InteractiveMenuDelegate(this.OnChangedFileSource));
			}
		}
	}

	private void OnChangedFileSource(InteractiveMenuElement sender)
	{
		// This popup is closed explicitly before Show rebuilds the list for the new source.
		Menu.Instance.HidePopupMenu();
		LabelButton labelButton = sender as LabelButton;
		if (labelButton != null)
		{
			object loadedValue = labelButton.loadedObject;
			if (loadedValue is FileSource)
			{
				FileSource fileSource = (FileSource)loadedValue;
				this.currentFileSource = fileSource;
				this.Show();
				return;
			}
		}
	}

	public void OnActionButtonPressed()
	{
		if (this.currentMode == FilePanelMode.Load)
		{
			// Load for a new game sends the choice to the create-game menu. Starting maps and
			// scenarios reset the display and show a loading modal; StartState and MapGenSettings
			// files do nothing; rule set files load with only the ruleSet flag set.
			if (this.isCreatingNewGame)
			{
				FileMetadata fileMetadata = this.selectedFile as FileMetadata;
				if (fileMetadata != null)
				{
					if (fileMetadata.fileType == FileType.StartingMap)
					{
						GameManager.loadState = LoadState.LoadingMap;
						Menu.Instance.ResetToDefaultDisplayState();
						Menu.Instance.modalMessagePanel.ShowMessage(TextDisplay.Ellipsis("Loading"));
						FileManager.ClearAndLoadCurrent(fileMetadata, new FileManager.OnResult(Menu.Instance.createGameMenu.OnLoadResult), LoadFlags.StartingMapInitial);
						return;
					}
					if (fileMetadata.fileType == FileType.Scenario)
					{
						GameManager.loadState = LoadState.LoadingMap;
						Menu.Instance.ResetToDefaultDisplayState();
						Menu.Instance.modalMessagePanel.ShowMessage(TextDisplay.Ellipsis("Loading"));
						LoadFlags loadFlags = new LoadFlags(LoadMethod.ScenarioInitial);
						FileManager.ClearAndLoadCurrent(fileMetadata, new FileManager.OnResult(Menu.Instance.createGameMenu.OnLoadResult), loadFlags);
						return;
					}
					if (fileMetadata.fileType == FileType.StartState || fileMetadata.fileType == FileType.MapGenSettings)
					{
						return;
					}
					if (fileMetadata.fileType == FileType.RuleSet)
					{
						LoadFlags ruleSetLoadFlags = new LoadFlags(LoadMethod.None);
						ruleSetLoadFlags.ruleSet = true;
						FileManager.ClearAndLoadCurrent(fileMetadata, new FileManager.OnResult(Menu.Instance.createGameMenu.OnLoadResult), ruleSetLoadFlags);
						return;
					}
				}
				else if (this.selectedFile is RuleSet || this.selectedFile is StartConditions || this.selectedFile is Scenario || this.selectedFile is MapGenSettings || this.selectedFile is VictoryConditions)
				{
					Menu.Instance.createGameMenu.LoadPreset(this.selectedFile);
					return;
				}
			}
			else
			{
				FileMetadata fileMetadata = this.selectedFile as FileMetadata;
				if (fileMetadata != null)
				{
					// Save files and scenarios are queued in queuedFileMetadata, and the load is
					// started through basicMenu's LoadQueuedFileDelegate function.
					if (fileMetadata.fileType == FileType.SaveFile || fileMetadata.fileType == FileType.Scenario)
					{
						this.queuedFileMetadata = fileMetadata;
						Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.LoadQueuedFileDelegate);
						return;
					}
				}
				else
				{
					RuleSet ruleSet = this.selectedFile as RuleSet;
					if (ruleSet != null)
					{
						// The built-in rule set is deep-copied so the running game never changes
						// the shared Data instance; the id is then set from the original.
						GameManager.Instance.ruleSet = FileManager.DeepCopy<RuleSet>(ruleSet);
						GameManager.Instance.ruleSet.id = ruleSet.id;
						this.Hide();
						GameManager.Instance.ApplyAllRuleSets();
						GameManager.Instance.OnLoadResultMiscFile(new LoadResult(LoadResultStatus.OK, null, FileSource.BuiltIn, FileType.RuleSet));
						return;
					}
				}
			}
		}
		else if (this.currentMode == FilePanelMode.Save)
		{
			// The name check comes before any save, so the autosave name is refused with a player
			// message.
			if (!this.IsFileNameValid(this.fileNameInputField.text))
			{
				Menu.ShowPlayerMessage(TextDisplay.Text("MessageInvalidFileName"));
				return;
			}
			if (this.currentFileType == FileType.SaveFile || this.currentFileType == FileType.StartingMap || this.currentFileType == FileType.Scenario)
			{
				// Game-state files go through SaveGameFileAs; other types are serialised here and
				// written with SaveFileContentsAs.
				if (FileManager.SaveGameFileAs(this.fileNameInputField.text, this.currentFileType, false))
				{
					this.PerformSaveResultActions();
				}
			}
			else
			{
				// If no branch below produces contents, content stays null and is still passed to
				// SaveFileContentsAs after the warning.
				string content = null;
				if (this.currentFileType == FileType.RuleSet)
				{
					content = FileManager.AsFileContents(MenuPanel.gm.ruleSet);
				}
				else
				{
					ResourceConfig resourceConfig = this.objectToSave as ResourceConfig;
					if (resourceConfig != null)
					{
						content = FileManager.AsFileContents(resourceConfig);
					}
					else
					{
						Debug.LogWarning("No behavior specified for saving file type " + this.currentFileType.ToString());
					}
				}
				// Non-game files are saved to whatever source the current platform reports, not to
				// currentFileSource.
				FileSource fileSource = Platform.Instance.GetFileSource();
				if (FileManager.SaveFileContentsAs(this.fileNameInputField.text, this.currentFileType, fileSource, content))
				{
					this.PerformSaveResultActions();
					return;
				}
			}
		}
	}

	public void PerformSaveResultActions()
	{
		// The panel closes before the queued save-prompt function runs, so the next step does not
		// open with this panel still on screen.
		this.Hide();
		Menu.Instance.basicMenu.ExecuteQueuedFunction(Menu.Instance.basicMenu.savePromptFunction);
	}

	public static void LoadCampaignWithNum(int campaignNum)
	{
		CampaignDef campaignDef;
		// An unknown campaign number does nothing.
		if (CampaignData.campaignDefinitions.TryGetValue(campaignNum, out campaignDef))
		{
			FileMenu.OnSelectedFileToLoad(campaignDef.fileMetadata);
		}
	}

	public static void OnSelectedFileToLoad(FileMetadata file)
	{
		// Game-state files go through a full clear-and-load, and the result goes to GameManager's
		// save-file handler.
		if (file.fileType == FileType.StartingMap || file.fileType == FileType.Scenario || file.fileType == FileType.SaveFile)
		{
			GameManager.loadState = LoadState.LoadingMap;
			Menu.Instance.ResetToDefaultDisplayState();
			Menu.Instance.modalMessagePanel.ShowMessage(TextDisplay.Ellipsis("Loading"));
			FileManager.ClearAndLoadCurrent(file, new FileManager.OnResult(GameManager.Instance.OnLoadResultSaveFile), LoadFlags.Full);
			return;
		}
		// StartState and MapGenSettings files are ignored on purpose. Any type not named here,
		// such as VictoryConditions, reaches the error log below.
		if (file.fileType == FileType.StartState || file.fileType == FileType.MapGenSettings)
		{
			return;
		}
		if (file.fileType == FileType.RuleSet)
		{
			// Rule sets close the file menu before loading; their result goes to the misc-file
			// handler.
			Menu.Instance.fileMenu.Hide();
			Menu.Instance.modalMessagePanel.ShowMessage(TextDisplay.Ellipsis("Loading"));
			FileManager.ClearAndLoadCurrent(file, new FileManager.OnResult(GameManager.Instance.OnLoadResultMiscFile), LoadFlags.Full);
			return;
		}
		Debug.LogError("No action specified for selecting file " + file.fileType.ToString());
	}

	public bool IsFileNameValid(string testFileName)
	{
		// Only the exact autosave name is refused; an empty name passes this check.
		return !(testFileName == Data.AutosaveName);
	}

	public void OnCancelButtonPressed()
	{
		if (this.backButtonDelegate != null)
		{
			this.backButtonDelegate();
		}
	}

	public override MenuClassification IsModal()
	{
		// The panel is always modal, exclusive and permanent.
		return MenuClassification.ModalExclusivePermanent;
	}

	public void TryLoadSelectedTutorial(FileMetadata f)
	{
		// The file is queued and the load starts through basicMenu; LoadQueuedTutorialFile then
		// loads it and clears the queue.
		this.queuedFileMetadata = f;
		Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.LoadQueuedTutorial);
	}

	public void LoadQueuedTutorialFile()
	{
		FileMenu.OnSelectedFileToLoad(this.queuedFileMetadata);
		// The queue is cleared after the load starts, so a later call without a new queue passes
		// null.
		this.queuedFileMetadata = null;
	}

	public void LoadQueuedSaveFile()
	{
		FileMenu.OnSelectedFileToLoad(this.queuedFileMetadata);
		this.queuedFileMetadata = null;
	}

	protected override bool TrySelectDefaultButtonOverride()
	{
		if (this.currentMode == FilePanelMode.Load)
		{
			// Load mode picks the first list item that accepts cursor navigation. If none does,
			// such as an empty list, it returns false.
			foreach (InteractiveMenuElement interactiveMenuElement in this.listItems)
			{
				if (NavigationUtility.AcceptsCursorNavigation(interactiveMenuElement))
				{
					Menu.Instance.SetSelectedMenuElement(interactiveMenuElement.gameObject);
					return true;
				}
			}
		}
		else if (this.currentMode == FilePanelMode.Save)
		{
			// Save mode always starts on the name field wrapper.
			Menu.Instance.SetSelectedMenuElement(this.inputFieldWrapper.gameObject);
			return true;
		}
		return false;
	}

	public override void NavigateBack()
	{
		if (Menu.Instance.selectedMenuElement == this.cancelButton.gameObject)
		{
			this.OnCancelButtonPressed();
			return;
		}
		// Back from inside the list first moves selection up to the scroll view; a second back
		// then cancels.
		if (GameUtility.IsChildOf(Menu.Instance.selectedMenuElement, this.listScrollRect.transform))
		{
			Menu.Instance.SetSelectedMenuElement(this.listScrollRect.gameObject);
			return;
		}
		this.OnCancelButtonPressed();
	}

	public override void Navigate(MoveDirection moveDirection)
	{
		if (Menu.Instance.selectedMenuElement == this.fileTypeButton.gameObject)
		{
			// Each special case tries to move to the first element, or to the second as a fallback
			// when one is given. When TryMove reports failure, the code falls through to the base
			// navigation.
			if (moveDirection == MoveDirection.Up && NavigationUtility.TryMove(this.inputFieldWrapper, null))
			{
				return;
			}
			if (moveDirection == MoveDirection.Right && NavigationUtility.TryMove(this.sourceButton, this.sortButton))
			{
				return;
			}
		}
		else if (Menu.Instance.selectedMenuElement == this.sourceButton.gameObject)
		{
			if (moveDirection == MoveDirection.Up && NavigationUtility.TryMove(this.inputFieldWrapper, null))
			{
				return;
			}
		}
		else if (Menu.Instance.selectedMenuElement == this.sortButton.gameObject)
		{
			if (moveDirection == MoveDirection.Up && NavigationUtility.TryMove(this.inputFieldWrapper, null))
			{
				return;
			}
			if (moveDirection == MoveDirection.Left && NavigationUtility.TryMove(this.sourceButton, this.fileTypeButton))
			{
				return;
			}
		}
		else if (Menu.Instance.selectedMenuElement == this.inputFieldWrapper.gameObject)
		{
			if (moveDirection == MoveDirection.Down && NavigationUtility.TryMove(this.fileTypeButton, null))
			{
				return;
			}
		}
		else if (Menu.Instance.selectedMenuElement == this.cancelButton.gameObject)
		{
			if (moveDirection == MoveDirection.Right)
			{
				// Moving right from Cancel returns whatever TryMove reports, so this case never
				// falls back to base navigation.
				NavigationUtility.TryMove(this.exportButton, this.actionButton);
				return;
			}
		}
		else if (Menu.Instance.selectedMenuElement == this.actionButton.gameObject && moveDirection == MoveDirection.Left && NavigationUtility.TryMove(this.exportButton, this.cancelButton))
		{
			return;
		}
		// Any element or direction not handled above uses the base panel's navigation.
		base.Navigate(moveDirection);
	}
}
