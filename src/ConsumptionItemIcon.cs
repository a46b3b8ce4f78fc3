/*
 * Shows an item icon with a small value and a coin sprite taken from the item's house sale data.
 * LoadItem shows the gold value, and ConfigureHappiness replaces it with the happiness value and
 * icon. HideHappiness greys out the whole icon and ShowHappiness restores it.
 * AddCategoryComponents creates the prefab, loads the item, then applies the happiness layout.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ConsumptionItemIcon : ItemIcon
{
	public TextMeshProUGUI coinValueText;
	public Image coinIcon;

	public override void LoadItem( ItemType itemType )
	{
		base.LoadItem( itemType );
		HouseSellData happiness;
		if ( Crafting.houseSellData.TryGetValue( itemType, out happiness ) )
		{
			TextDisplay.SetLocalizedNumber( coinValueText, happiness.goldValue );
			coinIcon.sprite = IconManager.SpriteForItem( happiness.coinType );
			// The coin sprite is hidden when the coin type has no sprite.
			coinIcon.enabled = ( null != coinIcon.sprite );

			if ( happiness.coinType == ItemType.None )
			{
				coinValueText.text = string.Empty;
			}
		} else 
		{
			// Items without sale data show no value and no coin.
			coinValueText.text = string.Empty;
			coinIcon.enabled = false;
		}
	}

	public void HideHappiness()
	{
		coinValueText.color = new Color( 0.75f, 0.75f, 0.75f );
		coinIcon.color = Color.gray;
		itemIcon.color = Color.gray;
	}

	public void ConfigureHappiness()
	{
		HouseSellData happiness;
		if ( Crafting.houseSellData.TryGetValue( loadedItem, out happiness ) )
		{
			// Moves the number left for the happiness layout; a zero happiness value then blanks
			// the text.
			coinValueText.rectTransform.SetPosX( -4 );
			TextDisplay.SetLocalizedNumber( coinValueText, happiness.happinessValue );
			Menu.SetOrHideSprite( coinIcon, IconManager.Instance.happiness16 );
			if ( happiness.happinessValue == 0 )
			{
				coinValueText.text = string.Empty;
			}
		} else 
		{
			coinValueText.text = string.Empty;
			coinIcon.enabled = false;
		}
	}

	public void ShowHappiness()
	{
		itemIcon.color = Color.white;
		coinValueText.color = Color.white;
		coinIcon.color = Color.white;
	}

	public static ConsumptionItemIcon AddCategoryComponents( ItemType satisfactionItem, Transform parentTransform )
	{
		var newItemIcon = AddToParent( satisfactionItem, parentTransform );
		newItemIcon.ConfigureHappiness();

		return newItemIcon;
	}

	static ConsumptionItemIcon AddToParent( ItemType t, Transform parentTransform )
	{
		var newIcon = GameObject.Instantiate( PrefabManager.Instance.consumptionItemIcon, parentTransform );
		// Resets local scale to one on the new child.
		newIcon.gameObject.transform.localScale = Vector3.one;
		newIcon.LoadItem( t );

		return newIcon;
	}
}
