/*
 * Lets the player pick a campaign from a list of buttons and start it. Show builds or refreshes
 * one button per campaign definition, preselects the first uncompleted campaign and sets whether
 * confirm is enabled. Selection changes arrive through OnSelectedItem, and selectedDef holds the
 * current choice. Confirm hides the panel and passes that campaign's file metadata to FileMenu;
 * back returns to the create-game menu.
 */
using UnityEngine;
using UnityEngine.UI;


public class CampaignSelectPanel : MenuListPanel
{
	CampaignDef selectedDef;
	public Button confirmButton;
	public Button backButton;

	public override void Show ()
	{
		// Clearing first means DrawCampaignIcons marks every existing button as unselected before
		// the default is picked below.
		selectedDef = null;
		confirmButton.interactable = false;
		DrawCampaignIcons();

		if ( selectedDef == null )
		{
			selectedDef = CampaignData.FirstUncompletedCampaign();
			// The default campaign is highlighted and confirmable only when it exists and is
			// available; otherwise confirm stays disabled.
			if ( selectedDef != null && selectedDef.isAvailable ) 
			{
				SelectItemWithObject( selectedDef );
				confirmButton.interactable = true;
			}
		}
		base.Show();
	}


	void AddCampaignIcon( CampaignDef def )
	{
		ListButton newButton = GetListButton();
		newButton.loadedObject = def;
		CampaignSelectButton buttonItem = newButton as CampaignSelectButton;
		if ( buttonItem != null )
		{
			newButton.onMoveDelegate = buttonItem.Navigate;
			buttonItem.UpdateDisplay();
		}
	}


	public void DrawCampaignIcons()
	{
		// A null list means this is the first draw, so buttons are created; later calls only
		// refresh each existing button's display and selection state.
		if ( listItems == null )
		{
			foreach ( CampaignDef def in CampaignData.campaignDefinitions.list )
			{
				AddCampaignIcon( def );
			}
		}
		else
		{
			foreach ( var element in listItems )
			{
				CampaignSelectButton campaignButton = (element as CampaignSelectButton);
				if ( campaignButton != null )
				{
					campaignButton.UpdateDisplay();
					campaignButton.SetSelectionState( campaignButton.loadedObject == selectedDef );
				}
			}
		}
	}


	protected override void OnSelectedItem ( InteractiveMenuElement selectedItem )
	{
		ListButton button = selectedItem as ListButton;
		if ( button != null )
		{
			var cd = button.loadedObject as CampaignDef;
			if ( cd != null )
			{
				// Confirm needs the campaign to be both available and unlocked, but the campaign
				// can still be selected and highlighted when it is neither.
				confirmButton.interactable = cd.isAvailable && cd.IsUnlocked();
				selectedDef = cd;
			}
		}
		// A selection that carries no campaign leaves selectedDef unchanged, so the previous
		// campaign is highlighted again.
		SelectItemWithObject( selectedDef );
		if ( c.userInput.menuNavigationMode == MenuNavigationMode.DirectionalNavigation ) 
		{
			c.SetSelectedMenuElement( confirmButton.gameObject );
		}
	}

	public override void NavigateBack()
	{
		OnBackPressed();
	}

	public void OnBackPressed ()
	{
		Hide();
		Menu.Instance.basicMenu.ShowCreateGameTopLevel();
	}

	public void OnConfirmPressed ()
	{
		Hide();
		if ( selectedDef != null )
		{
			FileMenu.OnSelectedFileToLoad( selectedDef.fileMetadata );
		}
	}

	public override MenuClassification IsModal ()
	{
		return MenuClassification.ModalExclusivePermanent;
	}

	public void SelectDefaultFooter()
	{
		if (confirmButton.interactable)
		{
			c.SetSelectedMenuElement (confirmButton.gameObject);
		} else
		{
			c.SetSelectedMenuElement (backButton.gameObject);
		}
	}
}
