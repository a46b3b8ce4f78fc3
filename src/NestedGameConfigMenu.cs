/*
 * A game-creation settings menu that opens at a root property with one-shot back and close
 * callbacks, and that edits cost lists shown as text-and-icon rows. Each row holds its CostEntry
 * in loadedObject, and rows are built from visibleCostEntries. Adding, editing or removing an
 * entry leads to ApplyCostChanges, which subclasses override to use the result. Secondary-click
 * popups offer Remove for cost rows, and Reset, Enable or Disable for rule-set overrides. After a
 * popup action the popup is hidden and DisplayAllCurrent redraws the menu.
 */
using System.Collections.Generic;
using UnityEngine;

public class NestedGameConfigMenu : NestedMenu
{
    /// <summary>
    /// Each callback is cleared after it runs, so it fires at most once per ShowRootWithDelegate.
    /// </summary>
    protected Menu.OnSelected onBackDelegate;
    protected Menu.OnSelected onClosedDelegate;

    /// <summary>
    /// The callbacks, root property and root flag are set before Show builds the menu. Calling this
    /// again replaces callbacks that have not fired yet.
    /// </summary>
    public void ShowRootWithDelegate(CreateGameProperty primaryRoot, Menu.OnSelected onBack, Menu.OnSelected onClosed = null)
	{
        onBackDelegate = onBack;
        onClosedDelegate = onClosed;
        baseProperty = primaryRoot;
        displayRootState = true;
        Show();
    }

	/// <summary>
	/// Runs only the back callback; the close callback stays set.
	/// </summary>
	public override void BackFromRoot()
    {
        Hide();
        if (null != onBackDelegate) {
            onBackDelegate();
            onBackDelegate = null;
        }
    }

	public override void Close()
	{
        base.Close();
        if(null != onClosedDelegate) {
        	onClosedDelegate();
        	onClosedDelegate=null;
        }
	}

    /// <summary>
    /// Hides rather than closes, but still runs the close callback once, so a later Close will not
    /// run it again.
    /// </summary>
    public virtual void OnConfirmButtonPressed() {
    	Hide();
        if(null != onClosedDelegate) {
        	onClosedDelegate();
        	onClosedDelegate=null;
        }
    }

	/// <summary>
	/// The entries the cost rows show and edit. ShowCostEntries rebuilds this list, and the add and
	/// remove handlers change it.
	/// </summary>
	protected readonly List<CostEntry> visibleCostEntries = new List<CostEntry>();

	/// <summary>
	/// Replace the visible cost entries with the items from the list argument and show a cost item for each
	/// </summary>
    protected void ShowCostEntries( ItemList list, EntityType costType ) {
    	visibleCostEntries.Clear();
    	if(null != list) {
	        foreach(var i in list.items) {
	        	CostEntry entry;
	        	// For natural-resource costs, the item key is converted to a natural-resource
	        	// entity id. Other costs are built directly from the key and count pair.
	        	if(costType==EntityType.NaturalResource) {
	        		entry = new CostEntry(EntityId.FromNaturalResource(Item.NaturalResourceFromItem(i.Key)), i.Value);
	        	}
	        	else {
	        		entry = new CostEntry(i);
	        	}
	        	visibleCostEntries.Add(entry);
	        }
	    }
        foreach(var c in visibleCostEntries) {
        	AddCostItem(c);
        }
    }

    /// <summary>
    /// Adds a default entry: town specialty None with count 10 for base-level victory conditions,
    /// otherwise ItemType.None with count 1. The + button is then moved last so it stays below the
    /// new row. ApplyCostChanges is not called until the entry changes.
    /// </summary>
    protected void OnAddCostItemPressed (InteractiveMenuElement pressedElement)
    {
    	CostEntry entry=null;
    	if(selectedProperty==CreateGameProperty.VictoryConditionBaseLevel) {
    		entry = new CostEntry(EntityId.FromTownSpecialty(TownSpecialty.None), 10);
    	}
    	else {
    		entry = new CostEntry(ItemType.None, 1);
    	}
    	visibleCostEntries.Add(entry);
    	AddCostItem(entry);
    	pressedElement.transform.SetAsLastSibling();
	}

    protected void AppendAddCostItemButton() {
    	// The + button also goes into listItems. OnCostEntryChanged refreshes only TextElements
    	// that hold a CostEntry.
    	var addButton = GetMenuElement<LabelButton>(Menu.Instance.listButtonPrefab, listItemGrid.transform);
    	listItems.Add(addButton);
        addButton.onSelectedDelegate += OnAddCostItemPressed;
        addButton.label.text = "+";
    }

    protected TextElement AddCostItem(CostEntry entry) {
		var listButton = GetTextIconElement(true);
		listButton.isClickable = true;
		listButton.buttonText.text = GameManager.Instance.ruleSet.DerivedNameForEntity(entry.entityId);
	    // OnCostModified and the Remove popup reach the entry through this link.
	    listButton.loadedObject = entry;
	    listButton.SetIconFromEntity(entry.entityId);

		listButton.onEditedText += OnCostModified;
        listButton.inputField.text=TextDisplay.LocalizedNumber(entry.count, false);
        
		// only process secondary clicks on the name button
		listButton.secondaryClickDelegate += OnCostSecondaryClick;
		listButton.iconElement.onSelectedDelegate = listButton.OnIconElementSelected;
		listButton.onSelectedDelegate += OnSelectedCostItem;
		listButton.activateIconDelegate += OnActivatedCostEntryFromIcon;
		listButton.iconElement.onMoveDelegate = listButton.Navigate;
		// Each call subscribes once, so any later change to this entry applies costs and refreshes
		// every row.
		entry.onEntryChanged += OnCostEntryChanged;
		return listButton;
    }

    public virtual void OnActivatedCostEntryFromIcon(InteractiveMenuElement sender) {
    }

    private void OnSelectedCostItem(InteractiveMenuElement sender) {
		var listButton=sender as TextElement;
        if(null != listButton) {
			if (MenuPanel.c.userInput.menuNavigationMode == MenuNavigationMode.DirectionalNavigation) {
				MenuPanel.c.SetSelectedMenuBehaviour(listButton.iconElement);
			}
            // standard navigating
            else {
				listButton.OnIconElementSelected(null);
			}
		}
	}

    protected void OnCostModified(InteractiveMenuElement sender) {
        var t = sender as TextElement;
        if(null != t) {
            int rawInput;
            // On a failed parse the field is rewritten from rawInput, and rawInput is still
            // assigned to the entry below.
            if(!LocalizationManager.TryParseIntLocalized(t.inputField.text, out rawInput)) {
                t.inputField.text = TextDisplay.LocalizedNumber(rawInput, false);
            }
	        var newEntry = t.loadedObject as CostEntry;
	        if(null != newEntry) {
	            newEntry.AssignCount(rawInput);
	        }
	    }
	}

    private void OnCostSecondaryClick(InteractiveMenuElement sender) {
		var bc = sender as ListButton;
		if(null != bc) {
			var entry = bc.loadedObject as CostEntry;
	        if(null != entry) {
	        	var pop = Menu.Instance.ShowPopupMenu();
	            var b = pop.AddLabelButton(TextDisplay.Text("Remove"));
	            b.loadedObject = entry;
	            b.onSelectedDelegate += OnClickedRemoveCostEntry;
	        }
	    }
    }

    /// <summary>
    /// An entry's id may have changed, so after applying, each cost row's name and icon are rebuilt
    /// from its entry.
    /// </summary>
    private void OnCostEntryChanged() {
        ApplyCostChanges();
        foreach(var e in listItems) {
            var listElement = e as TextElement;
            if(null != listElement) {
                var entry = listElement.loadedObject as CostEntry;
                if(null != entry) {
		            listElement.buttonText.text = GameManager.Instance.ruleSet.DerivedNameForEntity(entry.entityId);
		            listElement.SetIconFromEntity(entry.entityId);
				}
			}
		}    	
    }

    protected virtual void ApplyCostChanges() {
        Debug.LogWarning("No behavior specified for changing cost");
    }

	/// <summary>
	/// Remove the cost entry listed with the button
	/// </summary>
	private void OnClickedRemoveCostEntry(InteractiveMenuElement sender) {
		var bc = sender as LabelButton;
		if(null != bc) {
			var entry = bc.loadedObject as CostEntry;
	        if(null != entry) {
	        	// Hides the popup, drops the entry from the list, applies the change, then redraws
	        	// everything so the row disappears.
	        	Menu.Instance.HidePopupMenu();
	        	visibleCostEntries.Remove(entry);
	            ApplyCostChanges();
				DisplayAllCurrent();
	        }
		}
	}
    
    /// <summary>
    /// Reset is always offered. For an EntityId that is not a natural resource, one toggle is
    /// added: Disable when there is no override or the override is enabled, and Enable when it is
    /// disabled. Every button carries the row's loadedObject.
    /// </summary>
    protected void OnObjectPropertySecondaryClick(InteractiveMenuElement sender) {
		var bc = sender as ListButton;
		if(null != bc) {
			var pop = Menu.Instance.ShowPopupMenu();
            {
				var b = pop.AddLabelButton(TextDisplay.Text("Reset"));
	            b.loadedObject = bc.loadedObject;
	            b.onSelectedDelegate += OnClickedResetProperty;
			}
            if(bc.loadedObject is EntityId) {
            	var entity=(EntityId)bc.loadedObject;
            	if(EntityType.NaturalResource!=entity.type) {
            		var existing=MenuPanel.gm.ruleSet.GetCurrentOverride(entity);
	            	if(existing == null || existing.isEnabled) {
		            	var labelText = TextDisplay.FormattedKeyValue(TextDisplay.GetLabelForCreateGameProperty(CreateGameProperty.ObjectPropertyEnabled), TextDisplay.LabelForBoolActiveState(false));
						var b = pop.AddLabelButton(labelText);
			            b.loadedObject = bc.loadedObject;
			            b.onSelectedDelegate += OnClickedDisableProperty;
			        }
			        else {
		            	var labelText = TextDisplay.FormattedKeyValue(TextDisplay.GetLabelForCreateGameProperty(CreateGameProperty.ObjectPropertyEnabled), TextDisplay.LabelForBoolActiveState(true));
						var b = pop.AddLabelButton(labelText);
			            b.loadedObject = bc.loadedObject;
			            b.onSelectedDelegate += OnClickedEnableProperty;
			        }
		        }
		    }
		}
    }

    void OnClickedDisableProperty(InteractiveMenuElement sender)
    {
        var bc = sender as LabelButton;
        if (null != bc) {
            if (bc.loadedObject is EntityId) {
                var entity = (EntityId)bc.loadedObject;
                MenuPanel.gm.ruleSet.Disable(entity);
                Menu.Instance.HidePopupMenu();
                DisplayAllCurrent();
            }
        }
    }


    void OnClickedEnableProperty(InteractiveMenuElement sender)
    {
        var bc = sender as LabelButton;
        if (null != bc) {
            if (bc.loadedObject is EntityId) {
                var entity = (EntityId)bc.loadedObject;
                MenuPanel.gm.ruleSet.Enable(entity);
                Menu.Instance.HidePopupMenu();
                DisplayAllCurrent();
            }
		}
	}

    /// <summary>
    /// An EntityId resets its rule-set override. For a CreateGameProperty, GlobalRules resets the
    /// global rules, the category properties reset their display category, and every other property
    /// goes to ResetSelected.
    /// </summary>
    protected void OnClickedResetProperty(InteractiveMenuElement sender)
    {
        var bc = sender as LabelButton;
        if (null != bc) {
			if(bc.loadedObject is EntityId) {
				var entity = (EntityId)bc.loadedObject;
				MenuPanel.gm.ruleSet.Reset(entity);
			}
			else if(bc.loadedObject is CreateGameProperty) {
				var property=(CreateGameProperty)bc.loadedObject;
				switch(property) {
				case CreateGameProperty.GlobalRules:
        			MenuPanel.gm.ruleSet.ResetGlobalRules();
        			break;
		        case CreateGameProperty.BuildingCategory:
		        case CreateGameProperty.BuildingSubCategory:
		        case CreateGameProperty.TownCategory:
		        case CreateGameProperty.TownSubCategory:
		        case CreateGameProperty.UnitCategory:
		        case CreateGameProperty.UnitSubCategory:
		        case CreateGameProperty.ItemCategory:
		        case CreateGameProperty.ItemSubCategory:
		        case CreateGameProperty.NaturalResourceCategory:
		        case CreateGameProperty.NaturalResourceSubCategory:
		        case CreateGameProperty.AutomatonCategory:
                    var displayCategory = DisplayCategoryForGameProperty(property);
		        	MenuPanel.gm.ruleSet.Reset( displayCategory );
		        	break;
		        default:
		        	ResetSelected(property);
		        	break;
				}
			}
        	// OnModified runs for any LabelButton sender, even when loadedObject is neither type.
        	// The popup is hidden and the menu redrawn for any sender.
        	OnModified();
	    }
    	Menu.Instance.HidePopupMenu();
		DisplayAllCurrent();
	}

	protected virtual void ResetSelected(CreateGameProperty property)
	{
	}

	protected virtual void OnModified()
	{
	}

	public override MenuClassification IsModal()
	{
	    return MenuClassification.ModalExclusivePermanent;
	}
}
