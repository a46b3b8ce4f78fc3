/*
 * Builds one grouped row for a logic link by filling a layout group with child rows instantiated
 * from a prefab. In source mode (isParentLink true) the rows are Source (disabled), Trigger and
 * Action; in target mode they are Trigger, Target and Action. Picking the Trigger or Action row
 * opens a popup whose buttons each carry a (link, value) tuple, and the press handler writes that
 * value into the link and rebuilds the rows. The options button's popup offers Delete and, in
 * target mode only, Move Up and Move Down, which reorder the link within its source's
 * linkedStructures list.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Represents a list item grouping for a source/target pair. 
/// </summary>
public class LogicConnectionGroupListItem : InteractiveMenuElement {
    /// <summary>
    /// Container for the child rows. Rebuild clears and refills it, and navigating into the group
    /// starts from its default element.
    /// </summary>
    public LayoutGroup targetObjectsGroup;
    /// <summary>
    /// The link shown. ConfigureAsSource or ConfigureAsTarget sets it before Rebuild, which reads
    /// its cached source and target.
    /// </summary>
    public LogicLink displayedLink;
    public InteractiveMenuElement optionsButton;
    public TextMeshProUGUI headerText;
    /// <summary>
    /// Prefab for a child row. It must carry a LogicConnectionListItem component, because
    /// GetListItem fetches one from each instance.
    /// </summary>
    public GameObject linkItemPrefab;
    
    /// <summary>
    /// If true, the source cannot be edited. 
    /// </summary>
    public bool isParentLink;
    
    public delegate void ConnectionGroupListItemDelegate(LogicConnectionGroupListItem sender);
    /// <summary>
    /// Invoked by OnOptionsPressed with this group row as the sender.
    /// </summary>
    public ConnectionGroupListItemDelegate optionsDelegate;

    /// <summary>
    /// Routes the options button's selection to the local options popup and its movement to
    /// NavigateHeaderButton. Both Configure methods call this before Rebuild.
    /// </summary>
    void ConfigureOptions() {
        optionsButton.onSelectedDelegate = OnSelectedOptions;
        optionsButton.onMoveDelegate = NavigateHeaderButton;
    }

    /// <summary>
    /// Clicking the group moves selection into its child rows.
    /// </summary>
    public override void OnClick() {
        base.OnClick();
        NavigationUtility.NavigateToDefaultInList(targetObjectsGroup.transform);
    }

    /// <summary>
    /// Adds the Trigger row, which shows the link's output function; picking it opens the output
    /// function popup. The icon is hidden because this row names no entity.
    /// </summary>
    void AddTrigger() {
        LogicConnectionListItem logicConnectionListItem = GetListItem();
        logicConnectionListItem.label.text = TextDisplay.Text("Trigger");
        logicConnectionListItem.valueLabel.text = TextDisplay.LabelForOutputFunction(displayedLink.outputFunction);
        logicConnectionListItem.embeddedButton.onSelectedDelegate = OnSelectedTriggerType;
        
        // remove the icon
        logicConnectionListItem.iconImage.gameObject.SetActive(false);
    }

    void OnSelectedTriggerType(InteractiveMenuElement sender) {
        // Assumes the link has a cached source, because output functions are looked up by the
        // source entity's id.
        WorldEntity entity = this.displayedLink.cachedSource.entity;

        PopupMenu popupMenu = Menu.Instance.ShowPopupMenu();
        // When the entity has no entry, the popup still opens but stays empty.
        if(Data.Instance.logicOutputFunctions.TryGetValue(entity.AsEntityId(), out List<LogicOutputFunction> values)) {
            foreach(LogicOutputFunction value in values) {
                // Each button carries a (link, value) tuple that OnModifyOutputFunctionPressed
                // unpacks. The link's current function is marked as selected.
                LabelButton labelButton = 
                    popupMenu.AddLabelButton(
                        TextDisplay.LabelForOutputFunction(value), (displayedLink, value), this.OnModifyOutputFunctionPressed);
                labelButton.SetSelectionState(this.displayedLink.outputFunction == value);
            }
        }
    }

    /// <summary>
    /// Hands the link to the selection tool as the one being modified and closes the action button
    /// panel.
    /// </summary>
    void OnSelectedTarget(InteractiveMenuElement sender) {
        // close out the menu
        CustomCursor.Instance.selectionTool.logicLinkBeingModified = displayedLink;
        Menu.Instance.actionButtonPanel.Hide();
    }

    void OnSelectedMessageType(InteractiveMenuElement sender) {
        // The offered messages depend on both ends, so without a target or a source no popup opens
        // at all.
        if (!displayedLink.HasTargetEntity() || !displayedLink.HasSourceEntity()) {
            return;
        }

        PopupMenu popupMenu = Menu.Instance.ShowPopupMenu();
        // Message types come from the target entity's list, and only those the source allows as
        // output are offered.
        if(Data.Instance.logicMessageTypes.TryGetValue(displayedLink.cachedTarget.entity.AsEntityId(), out List<LogicMessageType> values)) {
            foreach(LogicMessageType value in values) {
                if(displayedLink.cachedSource.IsMessageTypeAllowedOutput(value)) {
                    LabelButton labelButton = 
                        popupMenu.AddLabelButton(
                            TextDisplay.LabelForLogicMessage(value), (displayedLink, value), this.OnModifyLogicMessagePressed);
                    labelButton.SetSelectionState(this.displayedLink.messageType == value);
                }
            }
        }
    }

    public void OnModifyLogicMessagePressed(InteractiveMenuElement sender) {
        // The exact type check rejects buttons loaded with anything else, such as a bare
        // LogicLink. An unmatched press still closes the popup.
        Type highestExpectedType = typeof((LogicLink,LogicMessageType));
        if(sender is LabelButton labelButton && labelButton.loadedObject.GetType() == highestExpectedType) {
            (LogicLink, LogicMessageType) tuple = ((LogicLink, LogicMessageType)) labelButton.loadedObject;
            LogicLink link = tuple.Item1;
            LogicMessageType value = tuple.Item2;
            // Writes into the link object itself, so every view holding this link sees the new
            // value; Rebuild refreshes only this group's rows.
            link.messageType = value;
            Rebuild();
        }

        Menu.Instance.HidePopupMenu();
    }
    
    public void OnModifyOutputFunctionPressed(InteractiveMenuElement sender) {
        Type highestExpectedType = typeof((LogicLink,LogicOutputFunction));
        // Same pattern as the message handler, applied to the link's output function.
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
    /// Adds the Action row, which shows the link's message type; picking it opens the message type
    /// popup.
    /// </summary>
    void AddMessage() {
        LogicConnectionListItem item = GetListItem();
        item.label.text = TextDisplay.Text("Action");
        item.valueLabel.text = TextDisplay.LabelForLogicMessage(displayedLink.messageType);
        item.iconImage.gameObject.SetActive(false);

        item.embeddedButton.onSelectedDelegate = OnSelectedMessageType;
        // In target mode the row and its button are disabled while the link has no cached target.
        // In source mode the argument is always false, so they stay enabled.
        item.SetDisabledState(!isParentLink && displayedLink.cachedTarget == null);
        item.embeddedButton.SetDisabledState(!isParentLink && displayedLink.cachedTarget == null);
    }

    /// <summary>
    /// Source mode puts the link's source in a fixed first row that cannot be edited.
    /// </summary>
    public void ConfigureAsSource(LogicLink link) {
        this.displayedLink = link;
        this.isParentLink = true;
        ConfigureOptions();
        Rebuild();
    }

    /// <summary>
    /// Destroys the existing child rows and recreates them. Rows appear in the order GetListItem is
    /// called, which fixes the Source/Trigger/Action and Trigger/Target/Action order.
    /// </summary>
    void Rebuild() {
        Menu.ClearGrid(targetObjectsGroup);

        if (isParentLink) {
            LogicConnectionListItem logicConnectionListItem = GetListItem();
            logicConnectionListItem.label.text = TextDisplay.Text("Source");
            // A missing source shows None with no icon instead of an entity.
            if (null != displayedLink.cachedSource) {
                EntityId entityId = displayedLink.cachedSource.entity.AsEntityId();
                logicConnectionListItem.iconImage.gameObject.SetActive(true);
                logicConnectionListItem.iconImage.sprite = IconManager.SpriteForEntity(entityId);
                logicConnectionListItem.valueLabel.text = TextDisplay.LabelForEntity(entityId);
            } else {
                logicConnectionListItem.iconImage.gameObject.SetActive(false);
                logicConnectionListItem.valueLabel.text = TextDisplay.Text("None");
            }
            // Disabling the embedded button keeps the source row from being edited.
            logicConnectionListItem.embeddedButton.SetDisabledState(true);
            
            AddTrigger();
            AddMessage();
        } else {
            AddTrigger();
            
            LogicConnectionListItem logicConnectionListItem = GetListItem();
            logicConnectionListItem.label.text = TextDisplay.Text("Target");
            // HasTargetEntity guards the cachedTarget access below.
            if (displayedLink.HasTargetEntity()) {
                EntityId entityId = displayedLink.cachedTarget.entity.AsEntityId();
                logicConnectionListItem.iconImage.gameObject.SetActive(true);
                logicConnectionListItem.iconImage.sprite = IconManager.SpriteForEntity(entityId);
                logicConnectionListItem.valueLabel.text = TextDisplay.LabelForEntity(entityId);
            } else {
                logicConnectionListItem.iconImage.gameObject.SetActive(false);
                logicConnectionListItem.valueLabel.text = TextDisplay.Text("None");
            }
            // Picking the Target row hands the link to the selection tool through
            // OnSelectedTarget.
            logicConnectionListItem.embeddedButton.onSelectedDelegate = OnSelectedTarget;
            
            AddMessage();
        }
    }

    /// <summary>
    /// Configures for "As Target" mode, so the top panel shows the connected source.
    /// </summary>
    public void ConfigureAsTarget(LogicLink link) {
        this.isParentLink = false;
        this.displayedLink = link;
        ConfigureOptions();
        Rebuild();
    }

    /// <summary>
    /// Instantiates a child row under the group and resets its scale to one. Its movement goes
    /// through NavigateGroup.
    /// </summary>
    LogicConnectionListItem GetListItem() {
        var listItemObject = Instantiate(linkItemPrefab, targetObjectsGroup.transform);
        listItemObject.transform.localScale = Vector3.one;
        var listItemScript = listItemObject.GetComponent<LogicConnectionListItem>();
        listItemScript.onMoveDelegate = NavigateGroup;
        // Selecting the row triggers its embedded button, so callers set the embedded button's
        // delegate rather than the row's.
        listItemScript.onSelectedDelegate = listItemScript.embeddedButton.RemoteTrigger;

        return listItemScript;
    }

    /// <summary>
    /// Only Down does anything: it moves into the group's child rows.
    /// </summary>
    void NavigateHeaderButton(MoveDirection direction) {
        // We're already on the only item in the header, so Left, Right, Up all do nothing. 
        if (direction == MoveDirection.Down) {
            NavigationUtility.NavigateToDefaultInList(targetObjectsGroup.transform);
        }
    }
    
    /// <summary>
    /// Tries normal navigation first. Only when that finds nothing does Up jump to the options
    /// button, so the top child row can reach the header.
    /// </summary>
    void NavigateGroup(MoveDirection direction) {
        if (NavigationUtility.NavigateFromCurrent(direction, false)) {
            return;
        }

        // Up will try to navigate across the parent to the options button
        if (MoveDirection.Up == direction) {
            if (null != optionsButton) {
                CustomCursor.Instance.SetSelectedMenuElement(optionsButton.gameObject);
            }
        }
    }

    /// <summary>
    /// Passes the press on to whoever set optionsDelegate, with this group as the sender.
    /// </summary>
    public void OnOptionsPressed(InteractiveMenuElement sender) {
        optionsDelegate?.Invoke(this);
    }

    /// <summary>
    /// Reports a hover on a child row as a hover on this group, so listeners receive the group item
    /// and can read its displayedLink.
    /// </summary>
    public void OnHoverLinkItem(InteractiveMenuElement sender) {
        onHoverDelegate?.Invoke(this);
    }

    /// <summary>
    /// Builds the options popup: reorder buttons only in target mode, then Delete, loaded with the
    /// link as it stood when the popup opened.
    /// </summary>
    void OnSelectedOptions(InteractiveMenuElement sender) {
        PopupMenu popupMenu = Menu.Instance.ShowPopupMenu();

        LogicLink recordedLink = displayedLink;
        
        if (!isParentLink) {
            AddReorderButtons(popupMenu);
        }
        popupMenu.AddLabelButton(TextDisplay.Text("Delete"), recordedLink, this.OnDeleteLinkPressed);
    }

    /// <summary>
    /// In source mode the link is removed through its source's UnlinkChild, otherwise through its
    /// target's UnlinkParent. The null-conditional skips unlinking when that end is not cached, but
    /// the group row is still destroyed.
    /// </summary>
    public void OnDeleteLinkPressed(InteractiveMenuElement sender) {
        LabelButton labelButton = sender as LabelButton;
        if (null != labelButton) {
            if (labelButton.loadedObject is LogicLink link) {
                if (isParentLink) {
                    link.cachedSource?.UnlinkChild(link, true);
                } else {
                    link.cachedTarget?.UnlinkParent(link, true);    
                }
                Destroy(gameObject);
            }
        }

        Menu.Instance.HidePopupMenu();
    }

    /// <summary>
    /// Assumes the link has a cached source. Up is disabled when the link is first in the source's
    /// linkedStructures and Down when it is last, so a single link (index 0, Count 1) disables
    /// both.
    /// </summary>
    public void AddReorderButtons(PopupMenu popupMenu) {
        LogicLink link = displayedLink;
        LogicStructure structure = link.cachedSource;
        LabelButton up = popupMenu.AddLabelButton(TextDisplay.Text("MoveUp"), link, this.OnMoveUpLinkPressed);
        if (structure.linkedStructures.IndexOf(link) == 0) {
            up.SetDisabledState(true);
        }
        LabelButton down = popupMenu.AddLabelButton(TextDisplay.Text("MoveDown"), link, this.OnMoveDownLinkPressed);
        if (structure.linkedStructures.IndexOf(link) == structure.linkedStructures.Count - 1) {
            down.SetDisabledState(true);
        }
    }
    
    /// <summary>
    /// The list comes from the displayed link's source, while the link to move comes from the
    /// button. For [A,B,C] and B: index 1, removing gives [A,C], and inserting at 0 gives [B,A,C].
    /// </summary>
    public void OnMoveUpLinkPressed(InteractiveMenuElement sender) {
        LogicStructure structure = displayedLink.cachedSource;
        LabelButton labelButton = sender as LabelButton;
        if (null != labelButton) {
            if (labelButton.loadedObject is LogicLink link) {
                int currentIndex = structure.linkedStructures.IndexOf(link);
                // A link already first (index 0) leaves the list unchanged.
                if (currentIndex > 0) {
                    structure.linkedStructures.Remove(link);
                    structure.linkedStructures.Insert(currentIndex - 1, link);
                    // * Don't need to activate, because we are only moving vertically and the triggers should be targetable regardless of order.
                    Rebuild();
                }
            }
        }

        Menu.Instance.HidePopupMenu();
    }

    /// <summary>
    /// For [A,B,C] and B: index 1, removing gives [A,C], and inserting at 2 gives [A,C,B].
    /// Inserting at currentIndex + 1 after the removal places the link right after its former next
    /// neighbour.
    /// </summary>
    public void OnMoveDownLinkPressed(InteractiveMenuElement sender) {
        LogicStructure structure = displayedLink.cachedSource;
        LabelButton labelButton = sender as LabelButton;
        if (null != labelButton) {
            if (labelButton.loadedObject is LogicLink link) {
                int currentIndex = structure.linkedStructures.IndexOf(link);
                // The last link in the list stays where it is.
                if (currentIndex < structure.linkedStructures.Count - 1) {
                    structure.linkedStructures.Remove(link);
                    structure.linkedStructures.Insert(currentIndex + 1, link);
                    // * Don't need to activate, because we are only moving vertically and the triggers should be targetable regardless of order.
                    Rebuild();
                }
            }
        }

        Menu.Instance.HidePopupMenu();
        // Redraws the action button panel layout after the popup closes.
        Menu.Instance.actionButtonPanel.RedrawLayout();
    }
}
