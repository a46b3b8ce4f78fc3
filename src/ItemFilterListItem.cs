/*
 * Holds one entity for the filter list and shows its sprite, or hides the image, with the text
 * label turned off.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ItemFilterListItem : InteractiveMenuElement
{
	public Image iconImage;
	public TextMeshProUGUI label;
	public EntityId loadedEntity;

	public void LoadEntity(EntityId entity) {
		label.enabled = false;
		Menu.SetOrHideSprite(iconImage, IconManager.SpriteForEntity(entity));
		loadedEntity = entity;
	}
}
