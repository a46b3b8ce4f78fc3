/*
 * Shows four buttons for a worker's skin, shirt, hair colour and hair style, each with the icon of
 * the current choice. ShowForWorker stores the person, and Show creates the buttons once and then
 * refreshes them. Choosing a button loads that category into the shared item filter panel and
 * opens it at the current value. The picked EntityId returns through OnChangedAttribute, which
 * writes it onto the person, updates the matching button and asks the person's entity to redraw.
 * Hide drops the person reference.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

/// <summary>
/// Menu panel for customizing a worker's appearance.
/// </summary>
public class WorkerCustomizationPanel : MenuListPanel
{
	private ListButton skinSelectionButton;
	private ListButton shirtSelectionButton;
	private ListButton hairColorSelectionButton;
	private ListButton hairStyleSelectionButton;
	// Person being customized.
	private PersonAgent displayedPerson;

	/// <summary>
	/// Loads the specified worker into the panel
	/// </summary>
	public void ShowForWorker(PersonAgent p)
	{
		displayedPerson = p;
		Show();
	}

	public override void Show()
	{
		// The buttons are created only while listItems is null, which is on the first Show. Later
		// calls reuse them and their handlers.
		if(null == listItems)
		{
			hairColorSelectionButton = GetListButton();
			hairColorSelectionButton.onSelectedDelegate = OnSelectedHairColorButton;
			hairStyleSelectionButton = GetListButton();
			hairStyleSelectionButton.onSelectedDelegate = OnSelectedHairStyleButton;
			skinSelectionButton = GetListButton();
			skinSelectionButton.onSelectedDelegate = OnSelectedSkinButton;
			shirtSelectionButton = GetListButton();
			shirtSelectionButton.onSelectedDelegate = OnSelectedShirtButton;
		}
		// Without a loaded person, the buttons keep whatever labels and icons they last showed.
		if(displayedPerson != null)
		{
			UpdateSkin();
			UpdateShirt();
			UpdateHairColor();
			UpdateHairStyle();
		}
		base.Show();
	}

	private void UpdateSkin()
	{
		if(null == displayedPerson)
		{
			return;
		}
		skinSelectionButton.buttonText.text = TextDisplay.Text("WorkerSkin");
		skinSelectionButton.iconImage.sprite = IconManager.SpriteForWorkerSkin(displayedPerson.skin);
	}

	private void UpdateShirt()
	{
		if(null == displayedPerson)
		{
			return;
		}
		shirtSelectionButton.buttonText.text = TextDisplay.Text("WorkerShirt");
		shirtSelectionButton.iconImage.sprite = IconManager.SpriteForWorkerShirt(displayedPerson.shirt);
	}

	private void UpdateHairStyle()
	{
		if(null == displayedPerson)
		{
			return;
		}
		hairStyleSelectionButton.buttonText.text = TextDisplay.Text("WorkerHairStyle");
		hairStyleSelectionButton.iconImage.sprite = IconManager.SpriteForWorkerHairStyle(displayedPerson.hairStyle);
	}

	private void UpdateHairColor()
	{
		if(null == displayedPerson)
		{
			return;
		}
		hairColorSelectionButton.buttonText.text = TextDisplay.Text("WorkerHairColor");
		hairColorSelectionButton.iconImage.sprite = IconManager.SpriteForWorkerHairColor(displayedPerson.hairColor);
	}

	public override void Hide()
	{
		// Clearing the person makes the Update methods return early until ShowForWorker loads
		// another one.
		displayedPerson = null;
		base.Hide();
	}

	private void OnSelectedSkinButton(InteractiveMenuElement sender)
	{
		Menu.Instance.itemFilterPanel.LoadWorkerSkins();
		// The skin options are loaded into the shared filter panel before it opens at the person's
		// current skin. The choice comes back through OnChangedAttribute.
		Menu.Instance.itemFilterPanel.ShowFromDelegate(EntityId.FromWorkerSkin(displayedPerson.skin), OnChangedAttribute, false);

	}
	private void OnSelectedShirtButton(InteractiveMenuElement sender)
	{
		Menu.Instance.itemFilterPanel.LoadWorkerShirts();
		Menu.Instance.itemFilterPanel.ShowFromDelegate(EntityId.FromWorkerShirt(displayedPerson.shirt), OnChangedAttribute, false);
	}
	private void OnSelectedHairColorButton(InteractiveMenuElement sender)
	{
		Menu.Instance.itemFilterPanel.LoadWorkerHairColors();
		Menu.Instance.itemFilterPanel.ShowFromDelegate(EntityId.FromWorkerHairColor(displayedPerson.hairColor), OnChangedAttribute, false);

	}
	private void OnSelectedHairStyleButton(InteractiveMenuElement sender)
	{
		Menu.Instance.itemFilterPanel.LoadWorkerHairStyles();
		Menu.Instance.itemFilterPanel.ShowFromDelegate(EntityId.FromWorkerHairStyle(displayedPerson.hairStyle), OnChangedAttribute, false);
	}

	private void OnChangedAttribute(EntityId id)
	{
		// Each Try check is independent, so an id updates only the attribute it converts to. The
		// entity is then refreshed once, after all four checks.
		if(id.TryAsWorkerShirt(out var s))
		{
			displayedPerson.shirt = s;
			UpdateShirt();
		}
		if(id.TryAsWorkerSkin(out var sk))
		{
			displayedPerson.skin = sk;
			UpdateSkin();
		}
		if(id.TryAsWorkerHairColor(out var c))
		{
			displayedPerson.hairColor = c;
			UpdateHairColor();
		}
		if(id.TryAsWorkerHairStyle(out var d))
		{
			displayedPerson.hairStyle = d;
			UpdateHairStyle();
		}

		// Force the person to refresh
		if(displayedPerson.entityComponent is Person p)
		{
			// Runs only when the entity component is a Person. Otherwise the new values are stored
			// on the agent but nothing is redrawn.
			p.UpdateCustomization();
		}
	}

	public override MenuClassification IsModal()
	{
		return MenuClassification.ModalOverlay;
	}
}
