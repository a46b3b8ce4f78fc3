/*
 * Lists agents as WorkerOverviewItem rows, filtered by the selected building when exactly one
 * building is selected. Show rebuilds the list from scratch: idle agents first, and only when
 * there is no filter, then agents with commands that match the filter. TestForDisplayStateChange
 * reruns Show whenever the visible panel's filter no longer matches the selection.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

/// <summary>
/// Menu panel listing workers and their current tasks.
/// </summary>
public class WorkerOverviewPanel : MenuListPanel
{
	public TextMeshProUGUI filterLabel;
	public Image filterImage;

	BehaviorTarget targetFilter;
	public override void Show()
	{
		if(null != listItems)
		{
			// Existing rows are cleared before base.Show, so showing the panel again does not
			// duplicate them.
			ClearListItems();
		}
		base.Show();

		targetFilter = CustomCursor.Instance.selectedWorldEntities.SingleBuilding();
		if(null != targetFilter)
		{
			filterImage.enabled = true;
			filterImage.sprite = IconManager.SpriteForEntity(targetFilter.AsEntityId());
			filterLabel.text = targetFilter.Title();
		}
		else
		{
			filterImage.enabled = false;
			filterLabel.text = TextDisplay.FormattedKeyValue("StructureFilter", TextDisplay.Text("None"));
		}

		

		// Idle agents target nothing, so they are listed only without a filter, ahead of the
		// working agents.
		if(null==targetFilter)
		{
			foreach(ItemAgent a in AgentManager.Instance.agents)
			{
				if(a.commandBehaviors.Count == 0)
				{
					WorkerOverviewItem b = GetListButton().GetComponent<WorkerOverviewItem>();
					b.LoadAgent(a);
				}
			}
		}

		foreach(ItemAgent a in AgentManager.Instance.agents)
		{
			if(a.commandBehaviors.Count > 0)
			{
				if(null==targetFilter || a.IsTargeting(targetFilter))
				{
					WorkerOverviewItem b = GetListButton().GetComponent<WorkerOverviewItem>();
					b.LoadAgent(a);
				}
			}
		}
	}

	public void TestForDisplayStateChange()
	{
		if(IsVisible())
		{
			// The comparison is by reference, so switching to another building, or to no single
			// building, rebuilds the list.
			if(CustomCursor.Instance.selectedWorldEntities.SingleBuilding() != targetFilter)
			{
				Show();
			}
		}
	}
	
	public override MenuClassification IsModal()
	{
		return MenuClassification.ModalOverlay;
	}

	public override bool IsPinnable()
	{
		return true;
	}
}
