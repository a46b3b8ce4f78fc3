/*
 * Lists an ItemAgent's command behaviors as numbered rows and lets the player reorder or delete
 * them through a popup menu. Rows are placed in targetLayoutGroup, which only DisplayTasks sets,
 * so DisplayTasks must run before Show or Rebuild. Every edit changes
 * displayedAgent.commandBehaviors in place and then calls Rebuild, so the row numbers follow the
 * list order. Each popup action hides the popup once it finishes.
 */
using System.Collections.Generic;
using System;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine;
using UnityEngine.UI;

public class WorkerTasksPanel : MenuListPanel
{
    [System.NonSerialized]
    public ItemAgent displayedAgent;
	LayoutGroup targetLayoutGroup;

    public void ShowForAgent(ItemAgent agent)
    {
        displayedAgent = agent;
        Show();
    }

    public override void Hide()
    {
        displayedAgent = null;
        base.Hide();
    }

    public override void Show()
    {
        Rebuild();
        base.Show();
    }

    public void DisplayTasks(LayoutGroup t, ItemAgent agent)
    {
        targetLayoutGroup = t;
        displayedAgent = agent;
        AddRows();
    }

    public void Rebuild()
    {
        ClearListItems();
        Menu.ClearGrid(targetLayoutGroup);

        AddRows();
    }
    /// <summary>
    /// Row numbers are 1-based positions in the list, so the third behavior is shown as "3". The
    /// same handlers are attached to every row.
    /// </summary>
    void AddRows()
    {
        foreach(var behavior in displayedAgent.commandBehaviors)
        {
            int index = displayedAgent.commandBehaviors.IndexOf(behavior);
            WorkerTaskListItem listItem = GetMenuElement<WorkerTaskListItem>(listItemPrefab, targetLayoutGroup.transform);
            listItem.ConfigureBehavior(behavior);
            listItem.headerText.text = TextDisplay.LocalizedNumber(index + 1, true);
            listItem.optionsDelegate = OnTaskOptionsClicked;
            listItem.onHoverDelegate = OnHoverTaskItem;
        }
    }
    public void OnTaskOptionsClicked(WorkerTaskListItem taskListItem)
    {
        
        PopupMenu popupMenu = Menu.Instance.ShowPopupMenu();

        AddReorderButtons(popupMenu, taskListItem.displayedBehavior);

        popupMenu.AddSpacer();

        popupMenu.AddLabelButton(TextDisplay.Text("Delete"), taskListItem.displayedBehavior, OnDeleteLinkPressed);
        
    }
    /// <summary>
    /// Move up is disabled for the first task and move down for the last, so a list with a single
    /// task has both buttons disabled.
    /// </summary>
    public void AddReorderButtons(PopupMenu popupMenu, Behavior behavior)
    {
        LabelButton moveUpButton = popupMenu.AddLabelButton(TextDisplay.Text("MoveUp"), behavior, OnMoveUpLinkPressed);

        if (displayedAgent.commandBehaviors.IndexOf(behavior) == 0)
        {
            moveUpButton.SetDisabledState(true);
        }

        LabelButton moveDownButton = popupMenu.AddLabelButton(TextDisplay.Text("MoveDown"), behavior, OnMoveDownLinkPressed);

        if (displayedAgent.commandBehaviors.IndexOf(behavior) == displayedAgent.commandBehaviors.Count - 1)
        {
            moveDownButton.SetDisabledState(true);
        }
    }

    /// <summary>
    /// If the deleted behavior was the current one, the agent selects a new current behavior before
    /// the panel rebuilds and the state and action-button displays are refreshed.
    /// </summary>
    public void OnDeleteLinkPressed(InteractiveMenuElement sender)
    {
        LabelButton labelButton = (sender as LabelButton);
        if (labelButton != null)
        {
            Behavior behavior = labelButton.loadedObject as Behavior;
            if (behavior != null)
            {
                displayedAgent.commandBehaviors.Remove(behavior);
                if (behavior == displayedAgent.currentBehavior)
                {
                    displayedAgent.SelectCurrentBehavior();
                }

                Rebuild();
                Menu.Instance.TestForStateDisplayChange(displayedAgent, false);
                Menu.Instance.actionButtonPanel.TestForDisplayRebuild(displayedAgent);

            }
        }
        Menu.Instance.HidePopupMenu();
    }
    /// <summary>
    /// Moves the task by removing it and inserting it one index earlier. For example, moving C in
    /// [A,B,C] gives [A,C,B]. The first task is left where it is.
    /// </summary>
    public void OnMoveUpLinkPressed(InteractiveMenuElement sender)
    {
        LabelButton labelButton = (sender as LabelButton);
        if (labelButton != null)
        {
            Behavior behavior = labelButton.loadedObject as Behavior;
            if (behavior != null)
            {
                int oldIndex = displayedAgent.commandBehaviors.IndexOf(behavior);

                if (oldIndex > 0)
                {
                    
                    displayedAgent.commandBehaviors.Remove(behavior);
                    displayedAgent.commandBehaviors.Insert(oldIndex - 1, behavior);

                    Rebuild();
                }
            }
        }
        Menu.Instance.HidePopupMenu();
    }
    /// <summary>
    /// After the removal the list is one shorter, so inserting at oldIndex+1 places the task one
    /// step later. For example, moving A in [A,B,C] removes it to give [B,C] and then inserts it at
    /// 1 to give [B,A,C].
    /// </summary>
    public void OnMoveDownLinkPressed(InteractiveMenuElement sender)
    {
        LabelButton labelButton = (sender as LabelButton);
        if (labelButton != null)
        {
            Behavior behavior = labelButton.loadedObject as Behavior;
            if (behavior != null)
            {
                int oldIndex = displayedAgent.commandBehaviors.IndexOf(behavior);

                if (oldIndex < displayedAgent.commandBehaviors.Count - 1)
                {
                    displayedAgent.commandBehaviors.Remove(behavior);
                    displayedAgent.commandBehaviors.Insert(oldIndex + 1, behavior);
                    Rebuild();
                }
            }
        }
        Menu.Instance.HidePopupMenu();
    }
    public void OnHoverTaskItem(InteractiveMenuElement sender)
    {

    }
	/// <summary>
	/// Reacts only when loadedObject is exactly a (Behavior, BehaviorModifier) tuple. Any nonzero
	/// modifier sets holdUntilComplete, and zero clears it.
	/// </summary>
	public void OnTaskOptionSelected(InteractiveMenuElement sender)
	{
        Type t = typeof((Behavior, BehaviorModifier));

        LabelButton labelButton = (sender as LabelButton);

        if (labelButton != null && labelButton.loadedObject.GetType()  == t)
        {
           
            (Behavior behavior, BehaviorModifier selectedModifier) = ((Behavior, BehaviorModifier)) labelButton.loadedObject;

            behavior.holdUntilComplete = (uint)selectedModifier != 0;

            Rebuild();
        }

        Menu.Instance.HidePopupMenu();
    }
    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalOverlay;
    }
}
