/*
 * Builds and runs a button-list menu panel. ShowMenu clears the list and fills it with headers,
 * labels, spacers and buttons for the requested MenuFunction. Selecting a button sends its
 * linkedFunction to ExecuteFunction, whose default branch calls ShowMenu again, so a button can
 * open a submenu or run an action. currentDisplayedMenu and lastDisplayedMenu track where
 * navigation came from, and backFunction holds the target of the current Back button. Actions that
 * could discard unsaved work go through PromptForSave, which stores the pending action and the
 * cancel target in two fields; ExecuteQueuedFunction clears both before running one of them.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class BasicMenu : MenuListPanel
{
	public GameObject headerPrefab;
	public GameObject labelPrefab;
	public GameObject spacerPrefab;
	public RectTransform rectTransform;
	/// <summary>
	/// Target run when the save prompt is cancelled. PromptForSave sets it and
	/// ExecuteQueuedFunction resets it to None. While it is not None, backing out of the save
	/// dialog returns to the prompt instead of the root menu.
	/// </summary>
	public MenuFunction cancelSaveFunction;
	/// <summary>
	/// Action deferred by PromptForSave. CloseWithoutSaving runs it through ExecuteQueuedFunction,
	/// and None there means returning to the root menu.
	/// </summary>
	public MenuFunction savePromptFunction;

	/// <summary>
	/// Set by ShowMenu and by the ExecuteFunction branches that open other panels. IsModal,
	/// TryDismiss and the NextCampaign branch read it.
	/// </summary>
	public MenuFunction currentDisplayedMenu;
	/// <summary>
	/// The previous menu, used after a rebuild to reselect the button that links back to it.
	/// </summary>
	public MenuFunction lastDisplayedMenu;

	/// <summary>
	/// Reset to None on every ShowMenu and set only by AddBackButton. While it is None,
	/// NavigateBack falls back to the base behaviour.
	/// </summary>
	public MenuFunction backFunction;

	/// <summary>
	/// Shorthand for the Menu singleton, used interchangeably with Menu.Instance below.
	/// </summary>
	static Menu menu
	{
		get {return Menu.Instance;}
	}



	protected override void Awake()
	{
		// Sets the inherited flag before base initialization runs.
		blocksWorldCursor = true;
		base.Awake();
	}


	public override void Hide()	{
		base.Hide();
	}



	private void SetOffset(float yOffset)
	{
		rectTransform.localPosition = new Vector3(0, yOffset, 0);
		// Applies the new position at once instead of waiting for the next layout pass.
		rectTransform.ForceUpdateRectTransforms();
	}


	/// <summary>
	/// The order of the Add calls in each case is the order in which the items are created under
	/// the grid. Types with no case log a message and leave the list empty, because it was cleared
	/// first.
	/// </summary>
	public void ShowMenu(MenuFunction type)
	{
		Show();

		ClearListItems();

		// Shift the history before overwriting, so the reselection loop below can find the button
		// for the menu just left.
		lastDisplayedMenu = currentDisplayedMenu;
		currentDisplayedMenu = type;

		// Cleared so that a menu without a Back button does not keep the previous menu's back
		// target.
		backFunction = MenuFunction.None;

		switch (type)
		{
		    case MenuFunction.Welcome:
	    		AddBasicButton(MenuFunction.NewGame);
	    		AddBasicButton(MenuFunction.ResumeLastGame);
	    		AddBasicButton(MenuFunction.Load);
	    		AddBasicButton(MenuFunction.Options);
				AddBasicButton(MenuFunction.Misc);
	    		AddBasicButton(MenuFunction.Exit);

	    		// Must run after the button is added, because ButtonWithFunction searches the list
	    		// built so far. Resume is disabled when no "LastSavedGame" preference exists.
	    		ButtonWithFunction(MenuFunction.ResumeLastGame).SetDisabledState(!PlayerPrefs.HasKey("LastSavedGame"));
 	    		break;

	    	case MenuFunction.Misc:
	    		AddBasicButton(MenuFunction.Help);
	    		AddBasicButton(MenuFunction.Credits);

				// The MoreGames link is offered only when the active language is English.
				if (LocalizationManager.IsEnglish())
				{
		    		AddBasicButton(MenuFunction.MoreGames);
				}

	    		AddSpacer();
	    		AddBackButton(MenuFunction.Root);
	    		break;

    		case MenuFunction.ConfirmQuitCreateGame:
	    		AddHeader(MenuFunction.ConfirmQuitCreateGame);
	    		// These two buttons use override text keys. Cancel reopens the create-game screen,
	    		// and OK goes to the top-level create menu.
	    		AddBasicButton(MenuFunction.ReturnToCreateGame, "Cancel");
	    		AddBasicButton(MenuFunction.CreateGameTopLevel, "OK");
	    		break;

			case MenuFunction.CreateGameTopLevel:
				// A campaign entry replaces the default-game entry when campaigns are allowed.
				if (GameManager.allowCampaign)
				{
		    		AddBasicButton(MenuFunction.CreateCampaign);
				}
				else
				{
		    		AddBasicButton(MenuFunction.CreateDefault);	
				}

	    		AddBasicButton(MenuFunction.CreateAdvanced);
	    		AddBasicButton(MenuFunction.CreateSandbox);
	    		AddSpacer();
		    	AddBackButton(MenuFunction.Root);
		    	break;

		    case MenuFunction.MapEditorBase:
		    	AddBasicButton(MenuFunction.MapEditorBiomes);
		    	AddBasicButton(MenuFunction.MapEditorResources);
		    	AddBasicButton(MenuFunction.MapEditorRules);
	    		AddSpacer();
		    	AddBackButton(MenuFunction.CreateAdvanced);
		    	break;

		    case MenuFunction.GameMenu:
				// Save appears only when a quick save is possible, while SaveAs is always offered.
				if (gm.CanQuickSave())
				{
		    		AddBasicButton(MenuFunction.Save);
				}

	    		AddBasicButton(MenuFunction.SaveAs);
	    		AddBasicButton(MenuFunction.Load);
	    		AddBasicButton(MenuFunction.Help);
	    		AddBasicButton(MenuFunction.Options);
	    		AddBasicButton(MenuFunction.Editor);
	    		AddBasicButton(MenuFunction.Quit);

	    		// Needs a victory and a campaign number from 1 to Count-1. With 3 campaign
	    		// definitions, numbers 1 and 2 qualify, but 0 and 3 do not.
	    		if (gm.hasAchievedVictory && gm.campaignNum > 0 && gm.campaignNum < CampaignData.campaignDefinitions.list.Count)
				{
					AddSpacer();
		    		AddBasicButton(MenuFunction.NextCampaign);
	    		}

	    		AddSpacer();
    			AddBasicButton(MenuFunction.ReturnToGame);

	    		break;

		    case MenuFunction.Editor:
	    		AddBasicButton(MenuFunction.ResetMap);

				// The workshop button appears only when the platform object is the Steam
				// implementation.
				if (Platform.Instance is PlatformSteam)
				{
		    		AddBasicButton(MenuFunction.ViewWorkshop);
				}

	    		if (GameManager.Instance.IsWorldEditorAvailable())
				{
		    		AddBasicButton(MenuFunction.EditRules);
		    		AddBasicButton(MenuFunction.EditVictoryConditions);
		    	}
	    		AddSpacer();
		    	AddBackButton(MenuFunction.GameMenu);
		    	break;

		    case MenuFunction.Options:
		    	AddHeader(MenuFunction.Options);

	    		AddBasicButton(MenuFunction.Audio);
	    		AddBasicButton(MenuFunction.Video);
	    		AddBasicButton(MenuFunction.Interface);
	    		AddBasicButton(MenuFunction.Controls);
	    		AddSpacer();
		    	AddBackButton(MenuFunction.Root);
		    	break;

		    // The prompt offers Save or SaveAs, then close-without-saving. Its Cancel runs
		    // CancelFromSavePrompt, which replays cancelSaveFunction.
		    case MenuFunction.SavePrompt:
		    	AddLabel(TextDisplay.LabelForMenuFunction(MenuFunction.SavePrompt));
				if (gm.CanQuickSave())
				{
		    		AddBasicButton(MenuFunction.Save);
				}
				else
				{
		    		AddBasicButton(MenuFunction.SaveAs);
				}

		    	AddBasicButton(MenuFunction.CloseWithoutSaving);
		    	AddSpacer();
	    		AddBasicButton(MenuFunction.CancelFromSavePrompt, "Cancel");
		    	break;

		    case MenuFunction.CampaignVictoryOptions:
				// Uses the same campaign-number range check as the game menu, but without
				// requiring a victory.
				if (gm.campaignNum > 0 && gm.campaignNum < CampaignData.campaignDefinitions.list.Count)
				{
		    		AddBasicButton(MenuFunction.NextCampaign);
	    		}
	    		AddBasicButton(MenuFunction.KeepPlaying);
				AddBasicButton(MenuFunction.QuitFromVictory);
				break;

			default:
				Debug.Log("No menu layout specified for " + type.ToString());
				break;
		}

		// The two top-level screens move the list down 100 units and show the home panel; every
		// other menu hides it.
		if (type == MenuFunction.Welcome || type == MenuFunction.CreateGameTopLevel)
		{
			SetOffset(-100.0f);

			Menu.Instance.homePanel.Show();
		}
		else
		{
			SetOffset(0.0f);
			Menu.Instance.homePanel.Hide();
		}

		// Selects the first button whose function matches the menu just left, then stops. For
		// example, going from GameMenu into Editor and pressing Back gives lastDisplayedMenu =
		// Editor, so the Editor button is selected.
		foreach (InteractiveMenuElement item in listItems)
		{
			if (item is BasicMenuListItem && (item as BasicMenuListItem).linkedFunction == lastDisplayedMenu)
			{
				item.SetSelectionState(true);
				return;
			}
		}
	}
		


	void AddHeader(MenuFunction function)
	{
		GameObject newHeader = Instantiate(headerPrefab, listItemGrid.transform);
		newHeader.GetComponent<BasicHeader>().headerLabel.text = TextDisplay.LabelForMenuFunction(function);
	}



	void AddLabel(string labelText)
	{
		GameObject gObject = Instantiate(labelPrefab, listItemGrid.transform);
		// The label prefab must carry a legacy UI Text component.
		gObject.GetComponent<Text>().text = labelText;
	}



	void AddSpacer()
	{
		GameObject newSpacer = Instantiate(spacerPrefab, listItemGrid.transform);
	}



    /// <summary>
    /// Besides creating the button, records the target in backFunction so that NavigateBack
    /// performs the same action. Unlike AddBasicButton, it leaves the selection-state setting
    /// untouched.
    /// </summary>
    void AddBackButton(MenuFunction linkedMenuType)
    {
		BasicMenuListItem newMenuListItem = GetListItem<BasicMenuListItem>();

		newMenuListItem.label.text = TextDisplay.Text("Back");
		// Naming the object after the enum value makes each button identifiable in the hierarchy.
		newMenuListItem.name = linkedMenuType.ToString();
		newMenuListItem.linkedFunction = linkedMenuType;
		backFunction = linkedMenuType;
    }
	

	
    /// <summary>
    /// The label comes from the function's own localization entry, and the button is set to hide
    /// its selection state.
    /// </summary>
    void AddBasicButton(MenuFunction linkedMenuType)
    {
		BasicMenuListItem newMenuListItem = GetListItem<BasicMenuListItem>();

		newMenuListItem.label.text = TextDisplay.LabelForMenuFunction(linkedMenuType);
		newMenuListItem.name = linkedMenuType.ToString();
		newMenuListItem.linkedFunction = linkedMenuType;

		newMenuListItem.SetHideSelectionState(true);
    }



    /// <summary>
    /// Uses a custom text key for the label and, unlike the other overload, does not change the
    /// selection-state setting.
    /// </summary>
    void AddBasicButton(MenuFunction linkedMenuType, string overrideLocalizationKey)
    {
		BasicMenuListItem newMenuListItem = GetListItem<BasicMenuListItem>();

		newMenuListItem.label.text = TextDisplay.Text(overrideLocalizationKey);
		newMenuListItem.name = linkedMenuType.ToString();
		newMenuListItem.linkedFunction = linkedMenuType;
    }
	
	
	
	/// <summary>
	/// Returns the first button linked to the function, or null if none was added in the current
	/// layout.
	/// </summary>
	BasicMenuListItem ButtonWithFunction(MenuFunction function)
	{
		foreach (InteractiveMenuElement item in listItems)
		{
			if (item is BasicMenuListItem && (item as BasicMenuListItem).linkedFunction == function)
			{
				return (item as BasicMenuListItem);
			}
		}

		return null; // element not found
	}
	


	protected override void OnSelectedItem(InteractiveMenuElement selectedItem)
    {
    	base.OnSelectedItem(selectedItem);
    	// The direct cast requires every selectable item in this panel to be a BasicMenuListItem.
    	// Items linked to None do nothing beyond the base handling.
    	BasicMenuListItem item = (BasicMenuListItem) selectedItem;

		if (item.linkedFunction != MenuFunction.None)
		{
			ExecuteFunction(item.linkedFunction);
		}
    }
	
	
	
	/// <summary>
	/// Runs the action for a function. Any function without its own case is passed to ShowMenu, so
	/// every layout there can be reached as a submenu link.
	/// </summary>
	public void ExecuteFunction(MenuFunction function)
	{
		switch (function)
		{
			case MenuFunction.NewGame:
				menu.homePanel.Hide();
				// Hiding here is followed by ShowMenu calling Show again. For CreateGameTopLevel,
				// ShowMenu also shows the home panel that was just hidden.
				Hide();
				ShowMenu(MenuFunction.CreateGameTopLevel);
				break;

			case MenuFunction.CreateDefault:
				Hide();
		    	gm.CreateAndLoadDefaultStartingMap(false);
				// Records the action itself rather than a list layout, so IsModal and TryDismiss
				// see that the menu has moved on.
				currentDisplayedMenu = function;
				break;

			case MenuFunction.Credits:
				Hide();
				menu.homePanel.OnCreditsButtonPressed();
				break;

			case MenuFunction.MoreGames:
				Application.OpenURL("https://store.steampowered.com/developer/cyrinex");
				break;

			case MenuFunction.CreateSandbox:
				Hide();
	    		gm.CreateAndLoadDefaultStartingMap(true);
				currentDisplayedMenu = function;
				break;

			case MenuFunction.CreateAdvanced:
				menu.homePanel.Hide();
				Hide();
	    		gm.ShowCreateScreen();
				currentDisplayedMenu = function;
				break;

			case MenuFunction.CreateCampaign:
				Menu.Instance.homePanel.Hide();
				Hide();
	    		menu.ShowCampaignSelect();
				currentDisplayedMenu = function;
				break;
				
			case MenuFunction.BackToTutorialMapSelection:
				ShowTutorialMaps();
				currentDisplayedMenu = function;
				break;

			case MenuFunction.CancelFromSavePrompt:
				// Replays the stored cancel target, or returns to the root menu when none was
				// stored.
				ExecuteQueuedFunction(cancelSaveFunction);
				break;

			case MenuFunction.MapEditorBiomes:
				break;


			case MenuFunction.MapEditorResources:
				break;


			case MenuFunction.MapEditorRules:
				break;

			case MenuFunction.KeepPlaying:
		    	gm.ContinueCampaignMap();
				break;

		    case MenuFunction.ResumeLastGame:
				Debug.Log("Trying to load: '" + PlayerPrefs.GetString("LastSavedGame") + "'");
				Hide();
		    	gm.LoadDefault(GameManager.Instance.OnLoadResultSaveFile);
				break;

			// Checks the quick-save condition again when the button is run. If a quick save is not
			// possible, it falls through to SaveAs by recursion.
			case MenuFunction.Save:
				if (gm.CanQuickSave())
				{
					FileManager.QuickSave();
					Menu.Instance.fileMenu.PerformSaveResultActions();
				}
				else
				{
					ExecuteFunction(MenuFunction.SaveAs);
				}
				break;

			case MenuFunction.SaveAs:
				menu.HideDismissableModalMenus();
				// Passing OnBackFromSaveMenu means that leaving the save dialog returns to a
				// pending save prompt, if one exists.
				menu.fileMenu.ShowSave(GameManager.Instance.currentFileName, GameManager.Instance.currentFileType, OnBackFromSaveMenu);
				break;
				
		    case MenuFunction.Load:
				menu.homePanel.Hide();
				// Backing out of the load screen returns to the root menu.
				menu.fileMenu.ShowLoad(FileType.SaveFile, Menu.BackToRoot, false);
		    	currentDisplayedMenu = function;
				break;
				
			case MenuFunction.Controls:
				menu.controlsMenu.Show();
		    	currentDisplayedMenu = function;
				break;

			case MenuFunction.Video:
				menu.videoPreferencesMenu.ShowFunction(MenuFunction.Video);
		    	currentDisplayedMenu = function;
				break;

			case MenuFunction.Interface:
				menu.videoPreferencesMenu.ShowFunction(MenuFunction.Interface);
		    	currentDisplayedMenu = function;
				break;

			case MenuFunction.Audio:
				Menu.Instance.audioControlsPanel.Show();
		    	currentDisplayedMenu = function;
				break;

	    	case MenuFunction.Root:
				Menu.BackToRoot();
	    		break;

			case MenuFunction.Help:
				menu.homePanel.Hide();
				Hide();
				Menu.Instance.guideMenu.Show();
		    	currentDisplayedMenu = function;
				break;

			case MenuFunction.ReturnToGame:
				CustomCursor.Instance.RevertToSelect();
				SoundManager.PlayInterfaceSoundEffect(SoundEffectType.CloseMenu);
				break;

			// Clears the stale flag before replaying the deferred action. For Quit and similar
			// actions, that action calls ShouldPromptForSave again.
			case MenuFunction.CloseWithoutSaving:
				Hide();
				gm.isSaveFileStale = false;
				ExecuteQueuedFunction(savePromptFunction);
				break;

			case MenuFunction.QuitWithoutSaving:
				GameManager.Instance.isSaveFileStale = false;
				PerformQuitToMain();
				break;

			case MenuFunction.Quit:
			// When a save is needed, Quit itself is stored as the deferred action with Root as the
			// cancel target. Choosing close-without-saving then re-enters this case and quits.
			case MenuFunction.QuitToMain:
				if (gm.ShouldPromptForSave())
				{
					PromptForSave(MenuFunction.Quit, MenuFunction.Root);
				}
				else
				{
					PerformQuitToMain();
				}
				break;

			case MenuFunction.QuitFromVictory:
				if (gm.ShouldPromptForSave())
				{
					// The same deferral as Quit, except that cancelling returns to the victory
					// options.
					PromptForSave(MenuFunction.QuitFromVictory, MenuFunction.CampaignVictoryOptions);
				}
				else
				{
					PerformQuitToMain();
				}
				break;
			
			case MenuFunction.LoadQueuedTutorial:
				if (gm.ShouldPromptForSave())
				{
					PromptForSave(MenuFunction.LoadQueuedTutorial, MenuFunction.BackToTutorialMapSelection);
				}
				else
				{
					Menu.Instance.fileMenu.LoadQueuedTutorialFile();
				}
				break;
			
			case MenuFunction.LoadQueuedFileDelegate:
				if (gm.ShouldPromptForSave())
				{
					PromptForSave(MenuFunction.LoadQueuedFileDelegate, MenuFunction.Root);
				}
				else
				{
					Menu.Instance.fileMenu.LoadQueuedSaveFile();
				}
				break;
			
			case MenuFunction.NextCampaign:
				// Cancelling a save prompt returns to the game menu if NextCampaign was chosen
				// there, and to the victory options otherwise.
				MenuFunction backButton = MenuFunction.CampaignVictoryOptions;
				if (currentDisplayedMenu == MenuFunction.GameMenu)
				{
					backButton = MenuFunction.GameMenu;
				}

				CampaignDef campaign;
				// The next campaign must exist, be available and be unlocked. Otherwise a message
				// is shown whose OK leads back to the victory options.
				if (CampaignData.TryGetNextCampaign(gm.campaignNum, out campaign) && campaign.isAvailable && campaign.IsUnlocked())
				{
					if (gm.ShouldPromptForSave())
					{
						PromptForSave(MenuFunction.NextCampaign, backButton);
					}
					else
					{
						PerformLoadCampaign(campaign);
					}
				}
				else
				{
					Hide();
					Menu.Instance.modalMessagePanel.ShowOKMessage(TextDisplay.Text("MessageCampaignNotYetAvailable"), MenuFunction.CampaignVictoryOptions);
				}
				break;

			case MenuFunction.Exit:
				Application.Quit();
				break;

			case MenuFunction.ResetMap:
				GameManager.Instance.ResetToDefault();
				break;

			case MenuFunction.EditWorld:
				GameManager.Instance.SetWorldEditingMode(true);
				break;
			
			case MenuFunction.EditRules:
				Hide();
				// The rules editor returns through the Menu's editor-functions delegate.
				Menu.Instance.editRulesMenu.ShowRootWithDelegate(CreateGameProperty.RuleSet, Menu.Instance.ShowEditorFunctions);
				break;
			
			case MenuFunction.EditVictoryConditions:
				Hide();
				Menu.Instance.editVictoryConditionsMenu.ShowRootWithDelegate(CreateGameProperty.VictoryConditions, Menu.Instance.ShowEditorFunctions);
				break;

			case MenuFunction.ShowOutputLogLocation:
				Menu.Instance.HideAllModalPanels(false);
				Platform.OpenOutputLogFolder();
				break;

			case MenuFunction.ReturnToCreateGame:
				Hide();
				Menu.Instance.createGameMenu.ShowWithDelegates();
				break;

			case MenuFunction.ViewWorkshop:
				Application.OpenURL("https://steamcommunity.com/app/YOUR_STEAM_APP_ID/workshop/");
				break;

			default:
				// Any function without a case here is treated as a menu layout.
				ShowMenu(function);
				break;
		}
	}
	
	
	
	/// <summary>
	/// Stores both outcomes and then shows the prompt. The prompt's buttons later consume the
	/// stored values through ExecuteQueuedFunction.
	/// </summary>
	void PromptForSave(MenuFunction nextFunction, MenuFunction backFunction)
	{
		savePromptFunction = nextFunction;
		cancelSaveFunction = backFunction;
		ShowMenu(MenuFunction.SavePrompt);
	}
	
	
	
	void PerformLoadCampaign(CampaignDef def)
	{
		Hide();
    	// Hides this panel before handing the campaign's file metadata to the file loader.
    	FileMenu.OnSelectedFileToLoad(def.fileMetadata);
	}
	
	
	
	/// <summary>
	/// Shows a loading message, clears the terrain generator properties, jumps the screen to black,
	/// clears the map and then shows the welcome screen, in that order.
	/// </summary>
	public void PerformQuitToMain()
	{
		Menu.Instance.modalMessagePanel.ShowMessage(TextDisplay.Ellipsis("Loading"));
		BlockManager.Instance.ClearTerrainGeneratorProperties();
		Menu.Instance.blackout.JumpToBlack();
		GameManager.ClearMap();
		Menu.Instance.ShowWelcome();
	}
	
	public override MenuClassification IsModal()
    {
    	// The quit-confirmation layout is an overlay; every other layout is exclusive.
    	if (currentDisplayedMenu == MenuFunction.ConfirmQuitCreateGame)
 		{
			return MenuClassification.ModalOverlayPermanent;
    	}

    	return MenuClassification.ModalExclusivePermanent;
    }
    
    
    
    public void ShowCreateGameTopLevel()
    {
    	ShowMenu(MenuFunction.CreateGameTopLevel);
    }
    
    
    
    public void ShowTutorialMaps()
    {
    	menu.guideMenu.Show();
    }
    
    
    
    /// <summary>
    /// Called when the save dialog is left. If a save prompt is still pending, it is shown again;
    /// otherwise the menu returns to root.
    /// </summary>
    public void OnBackFromSaveMenu()
    {
		if (cancelSaveFunction != MenuFunction.None)
		{
			ShowMenu(MenuFunction.SavePrompt);
		}
		else
		{
			ExecuteFunction(MenuFunction.Root);
		}
    }



	/// <summary>
	/// Both stored functions are cleared first, so the action being run can call PromptForSave
	/// again and store fresh values. Passing None returns to the root menu.
	/// </summary>
	public void ExecuteQueuedFunction(MenuFunction functionToPerform)
	{
		savePromptFunction = MenuFunction.None;
		cancelSaveFunction = MenuFunction.None;
    
		if (functionToPerform != MenuFunction.None)
		{
			ExecuteFunction(functionToPerform);
		}
		else
		{
			Menu.BackToRoot();
		}
	}
	
	
	
	/// <summary>
	/// Runs the current layout's Back target if there is one; otherwise uses the base behaviour.
	/// </summary>
	public override void NavigateBack()
	{
		if (backFunction != MenuFunction.None)
		{
			ExecuteFunction(backFunction);
		}
		else
		{
			base.NavigateBack();
		}
	}
	
	
	
    public override bool TryDismiss()
    {
    	// The welcome screen cannot be dismissed.
    	if (currentDisplayedMenu == MenuFunction.Welcome)
    	{
    		return false;
    	}

    	return base.TryDismiss();
    }

	
	
	
    public override void Navigate(MoveDirection moveDirection)
	{
		// When an element is selected, moves to a neighbour by its sibling index in the transform
		// hierarchy; otherwise uses the base navigation.
		if (null != MenuPanel.c.selectedMenuElement)
		{
			NavigationUtility.NavigateUsingSiblingIndex(MenuPanel.c.selectedMenuElement.transform, moveDirection, true);
		}
		else
		{
			base.Navigate(moveDirection);
		}
	}
}
