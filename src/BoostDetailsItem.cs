/*
 * A booster row with two icons and a value label. If an update delegate is set, it is called with
 * the row every frame so its owner can refresh it, and UpdateColor dims parts of the row.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BoostDetailsItem : InteractiveMenuElement
{
	public TextMeshProUGUI label;
	public Image image;
	public PlayerInventoryItem icon1;
	public PlayerInventoryItem icon2;
	public TextMeshProUGUI boostValueLabel;
	public Image boostValueIcon;
	public ItemType boosterItem;
	public UpdateDelegate updateDelegate;

	public delegate void UpdateDelegate(BoostDetailsItem icon);
	
	
	
	void Update()
	{
		if (null != updateDelegate)
		{
			updateDelegate(this);
		}
	}
	
	
	
	/// <summary>
	/// The icons dim when the boost is inactive. The value label stays white only when both the
	/// boost and the entity are active.
	/// </summary>
	public void UpdateColor(bool isBoostActive, bool isEntityActive)
	{
		icon1.iconImage.color = isBoostActive ? Color.white : ColorManager.disabledIcon;
		icon2.iconImage.color = isBoostActive ? Color.white : ColorManager.disabledIcon;
		
		if (isBoostActive && isEntityActive)
		{
			boostValueLabel.color = Color.white;
		}
		else
		{
			boostValueLabel.color = ColorManager.disabledIcon;
		}
	}
}
