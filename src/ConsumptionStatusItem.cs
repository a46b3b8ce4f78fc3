/*
 * One row of a happiness breakdown. It is either a header row set up by LoadHeader, or a category
 * row set up by ConfigureCategory and then bound to a happiness value with LoadProgressValue.
 * UpdateDisplay copies the value's consumption and happiness levels into the sliders, the supplied
 * highlight and the category icon's grey or white tint. The displayed item type and happiness
 * amount are cached, and isStale forces a full label rewrite after Clear or a new category.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ConsumptionStatusItem : ListButton
{
	public CostGrid inputItemGrid;
	public Transform itemIconParent;
	public Image backgroundImage;
	public Image suppliedStateHighlight;
	public InteractiveMenuElement happinessIcon;
	public Slider consumptionSlider;
	public Slider consumptionSliderBackground;
	public Slider happinessSlider;
	public Slider happinessSliderBackground;
	public ItemType satisfactionItem;
	public GameObject consumptionIconPrefab;
	public InteractiveMenuElement lockedIcon;
	public Image lockedTierImage;


	ProgressValueHappiness currentHappinessValue;
	ItemType displayedItemType;
	int displayedHappinessAmount;
	bool isStale;
	ConsumptionItemIcon consumptionItemIcon;

	public void LoadHeader()
	{
		if ( null != happinessIcon )
		{
			happinessIcon.gameObject.SetActive( true );
		}

		if ( null != buttonText )
		{
			buttonText.enabled = false;
		}

		if ( null != inputItemGrid )
		{
			// The header puts a checkmark icon in the item grid as the heading for supply state.
			var iconObject = Menu.AddItemIcon( inputItemGrid.grid.transform );
			iconObject.defaultHoverText = TextDisplay.Text( "Supplied" );
			iconObject.itemIcon.sprite = IconManager.Instance.satisfactionCheckmark;
		}

		happinessSlider.value = 0f;
		consumptionSlider.value = 0f;
		if ( null != happinessSliderBackground )
		{
			happinessSliderBackground.value = 0f;
		}

		if ( null != consumptionSliderBackground )
		{
			consumptionSliderBackground.value = 0f;
		}

		backgroundImage.color = new Color( 0.22f, 0.22f, 0.23f, 1f );

		if ( null != happinessIcon )
		{
			happinessIcon.defaultHoverText = TextDisplay.Text( "Happiness" );
		}

		if ( null != lockedIcon )
		{
			lockedIcon.gameObject.SetActive( false );
		}
	}

	public void LoadProgressValue( ProgressValueHappiness p )
	{
		currentHappinessValue = p;

		// A null value clears the row, and the UpdateDisplay call below then returns at once.
		if ( p == null )
		{
			Clear();
		} else if ( null != happinessIcon )
		{
			happinessIcon.gameObject.SetActive( false );
		}

		UpdateDisplay();
	}

	public void ConfigureCategory( ItemType inSatisfactionItem )
	{
		isStale = true;
		// Clear destroys the icon from any previous category before a new one is made.
		Clear();
		satisfactionItem = inSatisfactionItem;
		if ( null != buttonText )
		{
			buttonText.text = TextDisplay.SignedInt( Data.ValueForSatisfyingCategory( satisfactionItem ) );
		}

		// use this for the Header
		if ( null != inputItemGrid )
		{
			// When both parents are set, two icons are created and consumptionItemIcon ends up
			// referring to the one under itemIconParent.
			consumptionItemIcon = ConsumptionItemIcon.AddCategoryComponents( satisfactionItem, inputItemGrid.grid.transform );
		}

		// use this for the Status Display
		if ( null != itemIconParent )
		{
			consumptionItemIcon = ConsumptionItemIcon.AddCategoryComponents( satisfactionItem, itemIconParent );
		}
	}

	public void Clear()
	{
		happinessSlider.value = 0f;
		consumptionSlider.value = 0f;
		suppliedStateHighlight.enabled = false;
		if ( null != happinessSliderBackground )
		{
			happinessSliderBackground.value = 0f;
		}

		if ( null != consumptionSliderBackground )
		{
			consumptionSliderBackground.value = 0f;
		}

		if ( null != buttonText )
		{
			buttonText.text = string.Empty;
		}

		if ( null != inputItemGrid )
		{
			inputItemGrid.Clear();
		}

		if ( null != consumptionItemIcon )
		{
			// Unity defers the destroy to the end of the frame, so the reference is dropped right
			// away below.
			Destroy( consumptionItemIcon.gameObject );
		}
		consumptionItemIcon = null;

		displayedItemType = ItemType.None;
		displayedHappinessAmount = 0;
		// Marks the row so the next UpdateDisplay rewrites the label even when the new amount
		// equals the reset value of 0.
		isStale = true;
	}

	void LoadConsumedItem( ItemType t )
	{
		displayedItemType = currentHappinessValue.progressType;
	}

	void LoadHappinessAmount( int amount )
	{
		displayedHappinessAmount = amount;
		if ( null != buttonText )
		{
			// Zero is shown as the plain localized number rather than in signed form.
			if ( amount == 0 )
			{
				buttonText.text = TextDisplay.LocalizedNumber( 0 );
			} else {
				buttonText.text = TextDisplay.SignedInt( amount );
			}
		}

	}

	public void UpdateDisplay()
	{
		if ( currentHappinessValue == null )
		{
			return;
		}

		// A bound value switches the row to the bound-row background color and hides the lock
		// icon.
		backgroundImage.color = ColorManager.ColorFromRGBA( 35f, 92f, 103f, 255f );

		if ( null != inputItemGrid )
		{
			inputItemGrid.gameObject.SetActive( true );
		}

		if ( null != lockedIcon )
		{
			lockedIcon.gameObject.SetActive( false );
		}

		if ( isStale || displayedItemType != currentHappinessValue.progressType )
		{
			displayedItemType = currentHappinessValue.progressType;
		}

		if ( null != buttonText )
		{
			buttonText.color = currentHappinessValue.happinessValue > 0f ? Color.white : Color.grey;
		}

		// The label is rewritten only when the row is stale or the amount has changed, so repeated
		// refreshes leave the text alone.
		if ( isStale || displayedHappinessAmount != currentHappinessValue.HappinessValue() )
		{
			LoadHappinessAmount( currentHappinessValue.HappinessValue() );
		}

		// The highlight follows the cached amount, which the step above has just brought up to
		// date.
		suppliedStateHighlight.enabled = displayedHappinessAmount > 0f;
		consumptionSlider.value = currentHappinessValue.currentValue;
		happinessSlider.value = currentHappinessValue.happinessValue;

		if ( null != consumptionSliderBackground )
		{
			consumptionSliderBackground.value = currentHappinessValue.currentValue;
		}

		if ( null != happinessSliderBackground )
		{
			happinessSliderBackground.value = currentHappinessValue.happinessValue;
		}

		// This dereferences consumptionItemIcon, so ConfigureCategory must have created one before
		// a value is displayed.
		if ( currentHappinessValue.happinessValue > 0f )
		{
			consumptionItemIcon.ShowHappiness();
		} else 
		{
			consumptionItemIcon.HideHappiness();
		}

		isStale = false;
	}
}
