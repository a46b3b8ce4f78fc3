/*
 * Lists the inbound and outbound logic links of one logic structure in a modal overlay panel. Show
 * and Rebuild recreate the list: an input spacer with a source-mode group row for each parent
 * link, an output spacer with a target-mode group row for each linked structure, then an Add
 * button. Popup handlers build menus whose buttons carry either the link or a (link, value) tuple;
 * pressing one edits the displayed structure or the link and rebuilds the list. Hide clears the
 * displayed structure, so Rebuild and the handlers need ShowForLogicStructure to set it again
 * first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LogicConnectionsPanel : MenuListPanel {
    public GameObject logicConnectionListItemPrefab;
    public GameObject genericButtonPrefab;
    
    
    /// <summary>
    /// The structure whose links are listed. ShowForLogicStructure sets it, Hide clears it, and
    /// Rebuild and the popup handlers read it.
    /// </summary>
    public LogicStructure displayedLogicStructure;

    /// <summary>
    /// When a creation menu is shown, we don't want to hide this panel until the creation menu is completed. 
    /// </summary>
    public bool isTemporarilyHidden;

    /// <summary>
    /// The structure is set before Show because Show rebuilds the list from it.
    /// </summary>
    public void ShowForLogicStructure(LogicStructure s) {
        this.displayedLogicStructure = s;
        Show();
    }

    /// <summary>
    /// Clears the structure and the temporarily-hidden flag before the base panel hides.
    /// </summary>
    public override void Hide() {
        this.displayedLogicStructure = null;
        isTemporarilyHidden = false;
        base.Hide();
    }

    /// <summary>
    /// Summary-row overload for an inbound link: shows the source and message and hides the trigger
    /// and target. Assumes the link has a cached source.
    /// </summary>
    public void ConfigureInboundLink(LogicConnectionSummaryListItem i, LogicLink link) {
        EntityId sourceId = link.cachedSource.entity.AsEntityId();

        i.sourceButton.label.text = TextDisplay.LabelForEntity(sourceId);
        i.triggerButton.gameObject.SetActive(false);
        i.messageButton.label.text = TextDisplay.LabelForLogicMessage(link.messageType);
        i.targetButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Summary-row overload for an outbound link. It leaves the item untouched when there is no
    /// target; otherwise it hides the source and trigger and shows the message and target.
    /// </summary>
    public void ConfigureOutboundLink(LogicConnectionSummaryListItem i, LogicLink link) {
        if (!link.HasTargetEntity()) {
            return;
        }

        EntityId targetId = link.cachedTarget.entity.AsEntityId();

        i.sourceButton.gameObject.SetActive(false);
        i.triggerButton.gameObject.SetActive(false);
        i.messageButton.label.text = TextDisplay.LabelForLogicMessage(link.messageType);
        i.targetButton.label.text = TextDisplay.LabelForEntity(targetId);
    }

    /// <summary>
    /// Group-row overloads: inbound links use source mode and outbound links use target mode.
    /// Rebuild reaches these because it requests group items.
    /// </summary>
    public void ConfigureInboundLink(LogicConnectionGroupListItem i, LogicLink link) {
        i.ConfigureAsSource(link);
    }

    public void ConfigureOutboundLink(LogicConnectionGroupListItem i, LogicLink link) {
        i.ConfigureAsTarget(link);
    }

    /// <summary>
    /// Clears the list and refills it in a fixed order: input spacer, parentLinks, output spacer,
    /// linkedStructures, then the Add button. It requires displayedLogicStructure to be set.
    /// </summary>
    public void Rebuild() {
        ClearListItems();
        
        AddSpacer(TextDisplay.Text("SlotTypeInput"));
        foreach (LogicLink link in displayedLogicStructure.parentLinks) {
            LogicConnectionGroupListItem i = GetListItem<LogicConnectionGroupListItem>();
            ConfigureInboundLink(i, link);
        }

        AddSpacer(TextDisplay.Text("SlotTypeOutput"));
        foreach (LogicLink link in displayedLogicStructure.linkedStructures) {
            LogicConnectionGroupListItem i = GetListItem<LogicConnectionGroupListItem>();
            ConfigureOutboundLink(i, link);
        }
        
        // add button at the end
        GameObject buttonObj = Instantiate(genericButtonPrefab, listItemGrid.transform);
        // Resets the Add button's scale to one, matching the rows created by the group items.
        buttonObj.transform.localScale = Vector3.one;
        ListButton buttonScript = buttonObj.GetComponent<ListButton>();
        buttonScript.buttonText.text = TextDisplay.Text("Add");
        // Selecting Add calls OnAddLinkSelected.
        buttonScript.onSelectedDelegate = OnAddLinkSelected;
        
        // A minimum height of 34 lets the list's layout group give the Add button room.
        buttonObj.AddComponent<LayoutElement>().minHeight = 34;
    }

    /// <summary>
    /// Clears the flag and rebuilds before the base Show, so the panel opens with the current
    /// links.
    /// </summary>
    public override void Show() {
        isTemporarilyHidden = false;
        Rebuild();
        base.Show();
    }

    public void OnAddOutputFunctionClicked(LogicConnectionGroupListItem logicConnectionGroupListItem) {
        
    }

    /// <summary>
    /// Adds the hovered group's or child row's link to the highlight set and marks highlights stale
    /// so they redraw. LogicConnectionListItem.OnHoverOut clears the set again.
    /// </summary>
    public void OnHoverLinkItem(InteractiveMenuElement sender) {
        if (sender is LogicConnectionGroupListItem logicGroupItem) {
            TileHighlightManager.Instance.highlightedLogicLinks.Add(logicGroupItem.displayedLink);
            TileHighlightManager.Instance.isHighlightStale = true;
        } else if (sender is LogicConnectionListItem logicListItem) {
            TileHighlightManager.Instance.highlightedLogicLinks.Add(logicListItem.loadedLink);
            TileHighlightManager.Instance.isHighlightStale = true;
        }
    }

    /// <summary>
    /// Options popup for a group row: Delete, then reorder buttons unless the row is in source
    /// mode, then the source entity's output functions as (link, value) buttons with the current
    /// one selected.
    /// </summary>
    public void OnSourceOptionsClicked(LogicConnectionGroupListItem logicConnectionGroupListItem) {
        PopupMenu popupMenu = Menu.Instance.ShowPopupMenu();
        LogicLink link = logicConnectionGroupListItem.displayedLink;
        popupMenu.AddLabelButton(TextDisplay.Text("Delete"), link, this.OnDeleteLinkPressed);
        popupMenu.AddSpacer();
        if (!logicConnectionGroupListItem.isParentLink) {
            AddReorderButtons(popupMenu, link);
            popupMenu.AddSpacer();
        }
        
        
        // Assumes the link has a cached source, whose entity id selects the output functions.
        LogicStructure structure = link.cachedSource;
        if(Data.Instance.logicOutputFunctions.TryGetValue(structure.entity.AsEntityId(), out List<LogicOutputFunction> values)) {
            foreach(LogicOutputFunction value in values) {
                LabelButton labelButton = 
                    popupMenu.AddLabelButton(
                        TextDisplay.LabelForOutputFunction(value), (link, value), this.OnModifyOutputFunctionPressed);
                labelButton.SetSelectionState(link.outputFunction == value);
            }
        }
    }

    /// <summary>
    /// Options popup for a child row: Delete and the reorder buttons are always added, but message
    /// types only when the link has a target.
    /// </summary>
    public void OnTargetOptionsClicked(LogicConnectionListItem logicConnectionListItem) {
        PopupMenu popupMenu = Menu.Instance.ShowPopupMenu();

        LogicLink link = logicConnectionListItem.loadedLink;
        popupMenu.AddLabelButton(TextDisplay.Text("Delete"), link, this.OnDeleteLinkPressed);
        popupMenu.AddSpacer();
        AddReorderButtons(popupMenu, link);
        popupMenu.AddSpacer();
        
        if (!link.HasTargetEntity()) {
            return;
        }

        if(Data.Instance.logicMessageTypes.TryGetValue(link.cachedTarget.entity.AsEntityId(), out List<LogicMessageType> values)) {
            foreach(LogicMessageType value in values) {
                // RelatedStructureMissing is never offered, and the remaining types must be
                // allowed as output by the displayed structure.
                if(value != LogicMessageType.RelatedStructureMissing && displayedLogicStructure.IsMessageTypeAllowedOutput(value)) {
                    LabelButton labelButton = 
                        popupMenu.AddLabelButton(
                            TextDisplay.LabelForLogicMessage(value), (link, value), this.OnModifyLogicMessagePressed);
                    labelButton.SetSelectionState(link.messageType == value);
                }
            }
        }
    }

    /// <summary>
    /// Up is disabled for the first entry of the displayed structure's linkedStructures and Down
    /// for the last entry; with one entry both are disabled.
    /// </summary>
    public void AddReorderButtons(PopupMenu popupMenu, LogicLink link) {
        LabelButton up = popupMenu.AddLabelButton(TextDisplay.Text("MoveUp"), link, this.OnMoveUpLinkPressed);
        if (displayedLogicStructure.linkedStructures.IndexOf(link) == 0) {
            up.SetDisabledState(true);
        }
        LabelButton down = popupMenu.AddLabelButton(TextDisplay.Text("MoveDown"), link, this.OnMoveDownLinkPressed);
        if (displayedLogicStructure.linkedStructures.IndexOf(link) == displayedLogicStructure.linkedStructures.Count - 1) {
            down.SetDisabledState(true);
        }
    }

    /// <summary>
    /// Unpacks the (link, message) tuple and writes the message into the link before rebuilding.
    /// Any other payload only closes the popup.
    /// </summary>
    public void OnModifyLogicMessagePressed(InteractiveMenuElement sender) {
        Type highestExpectedType = typeof((LogicLink,LogicMessageType));
        if(sender is LabelButton labelButton && labelButton.loadedObject.GetType() == highestExpectedType) {
            (LogicLink, LogicMessageType) tuple = ((LogicLink, LogicMessageType)) labelButton.loadedObject;
            LogicLink link = tuple.Item1;
            LogicMessageType value = tuple.Item2;
            link.messageType = value;
            Rebuild();
        }

        Menu.Instance.HidePopupMenu();
    }
    
    /// <summary>
    /// Unpacks the (link, output function) tuple in the same way and writes the function into the
    /// link.
    /// </summary>
    public void OnModifyOutputFunctionPressed(InteractiveMenuElement sender) {
        Type highestExpectedType = typeof((LogicLink,LogicOutputFunction));
        if(sender is LabelButton labelButton && labelButton.loadedObject.GetType() == highestExpectedType) {
            (LogicLink, LogicOutputFunction) tuple = ((LogicLink, LogicOutputFunction)) labelButton.loadedObject;
            LogicLink link = tuple.Item1;
            LogicOutputFunction value = tuple.Item2;
            link.outputFunction = value;
            Rebuild();
        }

        Menu.Instance.HidePopupMenu();
    }

    /// <summary>
    /// Unlinks from whichever end is the displayed structure: as source through UnlinkChild, as
    /// target through UnlinkParent. It then rebuilds the list and asks the menu and the action
    /// button panel to refresh for the structure's entity.
    /// </summary>
    public void OnDeleteLinkPressed(InteractiveMenuElement sender) {
        LabelButton labelButton = sender as LabelButton;
        if (null != labelButton) {
            if (labelButton.loadedObject is LogicLink link) {
                if (link.cachedSource == displayedLogicStructure) {
                    displayedLogicStructure.UnlinkChild(link, true);
                } else if (link.cachedTarget == displayedLogicStructure) {
                    displayedLogicStructure.UnlinkParent(link, true);
                }
                
                Rebuild();
                Menu.Instance.TestForStateDisplayChange(displayedLogicStructure.entity, false);
                Menu.Instance.actionButtonPanel.TestForDisplayRebuild(displayedLogicStructure.entity);
            }
        }

        Menu.Instance.HidePopupMenu();
    }
    
    /// <summary>
    /// Moves a link one place earlier in the displayed structure's linkedStructures; for example
    /// [A,B,C] with C at index 2 becomes [A,C,B]. The first entry stays where it is.
    /// </summary>
    public void OnMoveUpLinkPressed(InteractiveMenuElement sender) {
        LabelButton labelButton = sender as LabelButton;
        if (null != labelButton) {
            if (labelButton.loadedObject is LogicLink link) {
                int currentIndex = displayedLogicStructure.linkedStructures.IndexOf(link);
                if (currentIndex > 0) {
                    displayedLogicStructure.linkedStructures.Remove(link);
                    displayedLogicStructure.linkedStructures.Insert(currentIndex - 1, link);
                    // * Don't need to activate, because we are only moving vertically and the triggers should be targetable regardless of order.
                    Rebuild();
                }
            }
        }

        Menu.Instance.HidePopupMenu();
    }

    /// <summary>
    /// Moves a link one place later; for example [A,B,C] with A at index 0 becomes [B,A,C]. The
    /// last entry stays where it is.
    /// </summary>
    public void OnMoveDownLinkPressed(InteractiveMenuElement sender) {
        LabelButton labelButton = sender as LabelButton;
        if (null != labelButton) {
            if (labelButton.loadedObject is LogicLink link) {
                int currentIndex = displayedLogicStructure.linkedStructures.IndexOf(link);
                if (currentIndex < displayedLogicStructure.linkedStructures.Count - 1) {
                    displayedLogicStructure.linkedStructures.Remove(link);
                    displayedLogicStructure.linkedStructures.Insert(currentIndex + 1, link);
                    // * Don't need to activate, because we are only moving vertically and the triggers should be targetable regardless of order.
                    Rebuild();
                }
            }
        }

        Menu.Instance.HidePopupMenu();
    }

    /// <summary>
    /// Classifies the panel as a modal overlay.
    /// </summary>
    public override MenuClassification IsModal() {
        return MenuClassification.ModalOverlay;
    }

    public void OnAddLinkSelected(InteractiveMenuElement sender) {
    }
}
