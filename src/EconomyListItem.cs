/*
 * Fills one economy table row from a HouseSellData. The row shows the item icon and label, the
 * satisfaction category icon, the coin icon with its value, and the experience and happiness
 * numbers, and it sets hover texts for the icons.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class EconomyListItem : ListButton
{
	public ItemIcon mainItemIcon;
	public TextMeshProUGUI mainItemLabel;
	public ItemIcon valueItemIcon;
	public TextMeshProUGUI valueLabel;
	public ItemIcon categoryItemIcon;
	public ItemIcon xpIcon;
	public TextMeshProUGUI xpLabel;
	public ItemIcon happinessIcon;
	public TextMeshProUGUI happinessLabel;

	public void LoadData(HouseSellData saleData)
	{
		iconImage.sprite = IconManager.SpriteForItem(saleData.itemType);
		// The image is hidden when the item has no sprite, rather than showing an empty image.
		iconImage.enabled = null != iconImage.sprite;
		mainItemLabel.text = TextDisplay.GetLabel(saleData.itemType);

		categoryItemIcon.itemIcon.sprite = IconManager.SpriteForSellCategory(saleData.satisfactionCategory);
		categoryItemIcon.defaultHoverText = TextDisplay.LabelForItem(saleData.satisfactionCategory);
		categoryItemIcon.tooltipType = TooltipType.SatisfactionCategory;

		xpIcon.defaultHoverText = TextDisplay.Text("ExperiencePoints");
		happinessIcon.defaultHoverText = TextDisplay.Text("Happiness");

		// A positive value with no coin type shows a question mark in place of a coin icon.
		// Otherwise Menu.SetOrHideSprite sets the coin sprite or hides the icon.
		if(saleData.coinType == ItemType.None && saleData.goldValue > 0)
		{
			valueItemIcon.itemIcon.sprite = IconManager.Instance.menuQuestionMark;
			valueItemIcon.itemIcon.enabled = true;
		}
		else
		{
			Menu.SetOrHideSprite(valueItemIcon.itemIcon, IconManager.SpriteForItem(saleData.coinType));
		}

		valueLabel.text = TextDisplay.LocalizedNumber(saleData.goldValue);
		// The colour of the value text depends on the coin type.
		valueLabel.color = ColorManager.TextColorForCurrency(saleData.coinType);

		mainItemIcon.LoadItem(saleData.itemType);
		valueItemIcon.LoadItem(saleData.coinType);

		xpLabel.text = TextDisplay.LocalizedNumber(saleData.xpValue);
		happinessLabel.text = TextDisplay.LocalizedNumber(saleData.happinessValue);
	}
}
