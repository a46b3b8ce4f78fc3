/*
 * Switches an icon between up and down caret sprites to show whether something is expanded.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ExpandButton : InteractiveMenuElement
{
	public Image expansionStateIcon;

	public void DisplayExpandedState(bool isExpanded)
	{
		if (isExpanded)
		{
			expansionStateIcon.sprite = IconManager.Instance.caratUp;
		}
		else
		{
			expansionStateIcon.sprite = IconManager.Instance.caratDown;
		}
	}
}
