/*
 * Shows a sell value on a drop target, or clears the value and dims the target to half opacity.
 */
using UnityEngine;
using UnityEngine.UI;

public class DropTargetPanel : MonoBehaviour 
{
	public Image target;
	public Image highlight;
	public Text sellValue;

	public void SetSellValue(int value)
	{
		// A value of zero means there is nothing to sell, so the target is dimmed instead.
		if(value == 0)
		{
			DisableSell();
			return;
		}

		sellValue.text = TextDisplay.SellValueText(value);
		target.color = Color.white;
	}

	public void DisableSell()
	{
		sellValue.text = string.Empty;
		target.color = new Color(1f, 1f, 1f, 0.5f);
	}
}
