/*
 * Header row for an inventory grid section. LoadHeader sets the label for the slot type; only
 * Output sections show the progress image and keep this component enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class InventoryGridHeader : GridItem
{
	public Text label;
	public Image progressImage;
    public Building parentBuilding;

	public virtual void LoadHeader(SlotType type)
	{
		label.text = TextDisplay.LabelForSlotType(type);

		if (type == SlotType.Output)
		{
			progressImage.enabled = true;
			enabled = true;
		}
		else
		{
			progressImage.enabled = false;
			enabled = false;
		}
	}
}
