/*
 * Shows a progress value as a main slider, a secondary slider, status and count labels, and icons.
 * Each load method decides what to show, installs UpdateSliderDisplay as updateDelegate and runs
 * it once. Unity's per-frame Update then reruns it while the delegate is set, and Refresh runs it
 * on demand. UpdateSliderDisplay picks a work-units, slot-fill, currency-pie or plain-bar layout
 * from the flags set at load time, and GetLabelColor tints the labels from the booster's state.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ChargeProgressItem : GridItem
{
	public GameObject sliderParent;
	public GameObject secondarySliderParent;
	public Slider progressSlider;
	public Slider secondarySlider;
	public Image secondaryIcon;
	public bool fadeItemWhenEmpty = false;
	public ItemSlot displayedSlot;
	public ProgressValue displayedProgressValue { get; private set; }
	public TextMeshProUGUI statusLabel;
	public TextMeshProUGUI countLabel;
	public GameObject progressFrame;
	public delegate void UpdateDelegate( ChargeProgressItem chargeProgressItem );
	public UpdateDelegate updateDelegate;
	public bool showNumBoosts;

	private bool showHappiness;
	private bool isCurrency;
	private bool isWorkUnits;

	[System.NonSerialized]
	public ItemType displayedItem;

	public void LoadWorkUnitsProgress( ProgressValueAdjustableBooster p )
	{
		isWorkUnits = true;
		isCurrency = false;
		displayedSlot = null;
		showHappiness = false;
		iconImage.sprite = IconManager.Instance.workUnits;
		displayedProgressValue = p;
		secondaryIcon.gameObject.SetActive( false );
		updateDelegate = UpdateSliderDisplay;
		updateDelegate( this );
	}

	public void LoadProgress( ProgressValue p, ItemSlot s )
	{
		displayedProgressValue = p;
		displayedSlot = s;

		// The icon item is picked in this order: a coin booster's currency, a booster's consumed
		// item, the slot's designated type, then the progress type itself.
		var coinBooster = p as ProgressValueCoinBooster;
		if ( coinBooster != null )
		{
			displayedItem = coinBooster.currencyType;
		} else
		{
			var booster = p as ProgressValueBooster;
			if ( booster != null )
			{
				displayedItem = booster.consumedItem;
			} else
			{
				if ( s != null )
				{
					displayedItem = displayedSlot.designatedItemType;
				} else
				{
					displayedItem = p.progressType;
				}
			}
		}
		iconImage.sprite = IconManager.SpriteForItem( displayedItem );

		showHappiness = p is ProgressValueHappiness;
		if ( null != secondaryIcon )
		{
			secondaryIcon.gameObject.SetActive( showHappiness );
		}

		// Only these four coin-boost progress types count as currency and get the pie layout.
		isCurrency = displayedProgressValue.progressType == ItemType.UtilityYellowCoinBoost ||
		             displayedProgressValue.progressType == ItemType.UtilityRedCoinBoost ||
		             displayedProgressValue.progressType == ItemType.UtilityBlueCoinBoost ||
		             displayedProgressValue.progressType == ItemType.UtilityPurpleCoinBoost;

		updateDelegate = UpdateSliderDisplay;		
		updateDelegate( this );
	}

	void Update()
	{
		if ( updateDelegate != null )
		{
			updateDelegate( this );
		}
	}

	public void Refresh()
	{
		if ( updateDelegate != null )
		{
			updateDelegate( this );
		}
	}

	/// <summary>
	/// Only adjustable boosters get a tint, tested in priority order: work units that cannot boost
	/// are inactive, a paused coin booster is paused, any booster that cannot boost is depleted,
	/// and one with no boosts assigned is inactive. Everything else is white.
	/// </summary>
	private Color GetLabelColor()
	{
		if ( displayedProgressValue is ProgressValueAdjustableBooster adjustableBooster )
		{
			if ( isWorkUnits && !adjustableBooster.CanCurrentlyBoost() )
			{
				return ColorManager.ChargeProgressInactive;
			}

			var coinBooster = displayedProgressValue as ProgressValueCoinBooster;
			if ( coinBooster != null && coinBooster.isPaused )
			{
				return ColorManager.ChargeProgressPaused;
			}

			if ( !adjustableBooster.CanCurrentlyBoost() )
			{
				return ColorManager.ChargeProgressDepleted;
			}

			if ( adjustableBooster.numBoostsAssigned == 0 )
			{
				return ColorManager.ChargeProgressInactive;
			}
		}

		return Color.white;
	}

	/// <summary>
	/// The parameter is not read; it is there to match UpdateDelegate.
	/// </summary>
	public void UpdateSliderDisplay( ChargeProgressItem chargeProgressItem )
	{
		var tc = GetLabelColor();
		statusLabel.color = tc;
		countLabel.color = tc;

		// Only the work-units layout tints the icon; other layouts leave its color to the fade
		// step at the end.
		if ( isWorkUnits )
		{
			iconImage.color = tc;
		}

		if ( isWorkUnits )
		{
			if ( displayedProgressValue is ProgressValueAdjustableBooster booster )
			{
				progressSlider.value = booster.productionProgress;
				if ( null != secondarySliderParent )
				{
					secondarySliderParent.gameObject.SetActive( false );
				}

				statusLabel.gameObject.SetActive( true );
				statusLabel.text = "+" + TextDisplay.WorkUnitsPerSecondString( booster.effectiveProductionRate );
				countLabel.gameObject.SetActive( false );
			}
		}
		else 
		{
			if ( displayedSlot != null )
			{
				// A zero capacity shows an empty bar instead of asking the slot for its fill.
				if ( displayedSlot.itemCapacity == 0 )
				{
					progressSlider.value = 0f;
				} else 
				{
					progressSlider.value = displayedSlot.FillPercent();
				}

				var displayAmount = displayedProgressValue.GetProgress();
				// Progress at or below 0.01 empties the secondary bar; above that it is remapped
				// onto 0.01 to 1, so 0.5 becomes 0.01 + 0.99 × 0.5 = 0.505 and even small values
				// show a sliver.
				if ( displayAmount <= 0.01f )
				{
					secondarySlider.value = 0f;
				}
				else
				{
					secondarySlider.value = Mathf.Lerp(0.01f, 1f, displayAmount);
				}
				secondarySliderParent.gameObject.SetActive( true );

				var sb = TextDisplay.ReusableStringBuilder();
				// Shows the slot's contents against its capacity, for example "3 / 10".
				sb.AppendFormat( "{0} / {1}", displayedSlot.itemCount, displayedSlot.itemCapacity );
				countLabel.SetText( sb );

				if ( displayedProgressValue is ProgressValueAdjustableBooster adjustableBooster )
				{
					statusLabel.gameObject.SetActive( true );

					if ( showNumBoosts )
					{
						// The shared builder still holds the count text, so it is cleared before
						// the status text is built.
						sb.Clear();
						sb.Append( 'x' );
						sb.Append( TextDisplay.LocalizedNumber( adjustableBooster.numBoostsAssigned ) );

						statusLabel.SetText( sb );
					} else {
						sb.Clear();
						sb.Append( '-' );
						sb.Append( TextDisplay.WorkUnitsPerSecondString( adjustableBooster.effectiveDepletionRate ) );

						statusLabel.SetText( sb );
					}
				}
				else 
				{
					var absorbProgress = displayedProgressValue as ProgressValueAbsorbWater;
					if ( absorbProgress != null )
					{
						statusLabel.gameObject.SetActive( true );
						statusLabel.text = "+" + TextDisplay.WorkUnitsPerSecondString( absorbProgress.rate );
					} else {
						statusLabel.gameObject.SetActive( false );
					}
				}
				// Returning here skips the happiness, pause-icon and fade steps below.
				return;
			}

			if ( isCurrency )
			{
				// display slider turned into a pie with the remaining total funds of a given currency.
				var booster = displayedProgressValue as ProgressValueCoinBooster;
				if ( booster != null )
				{
					int altCount = GameManager.Instance._playerInventory.Count( booster.currencyType );
					// The main bar acts as an all-or-nothing pie: full while the player holds any
					// of the currency, empty at zero.
					if ( altCount == 0 )
					{
						progressSlider.value = 0f;
					} else {
						progressSlider.value = 1f;
					}

					var displayAmount = displayedProgressValue.GetProgress();
					// Same remap as the slot layout but with a 0.05 floor, so 0.5 becomes 0.05 +
					// 0.95 × 0.5 = 0.525.
					if ( displayAmount <= 0.05f )
					{
						secondarySlider.value = 0f;
					}
					else
					{
						secondarySlider.value = Mathf.Lerp(0.05f, 1f, displayAmount);
					}
					secondarySliderParent.gameObject.SetActive( true );

					TextDisplay.SetLocalizedNumber( countLabel, altCount );

					statusLabel.gameObject.SetActive( true );
					if ( showNumBoosts )
					{
						statusLabel.text = "x" + TextDisplay.LocalizedNumber( booster.numBoostsAssigned );
					} else {
						statusLabel.text = "-" + TextDisplay.WorkUnitsPerSecondString( booster.effectiveDepletionRate );
					}
					return;
				}
			}

			// Reached for plain values and for currency types whose value is not a coin booster.
			progressSlider.value = displayedProgressValue.GetProgress();

			if ( null != secondarySliderParent )
			{
				secondarySliderParent.gameObject.SetActive( false );
			}
			statusLabel.gameObject.SetActive( false );
		}

		if ( null != secondaryIcon )
		{
			// Happiness values put their signed amount in the count label and disable the icon
			// image; all other values get an empty count label.
			if ( showHappiness && displayedProgressValue is ProgressValueHappiness happinessBooster )
			{
				secondaryIcon.enabled = false;
				countLabel.SetText( TextDisplay.SignedInt( happinessBooster.HappinessValue() ), createCopy: true );
			} else {
				countLabel.SetText( string.Empty, createCopy: true );
			}

			var coinBooster = displayedProgressValue as ProgressValueCoinBooster;
			if ( coinBooster != null )
			{
				// A paused coin booster shows the unpause icon in the secondary icon slot.
				if ( coinBooster.isPaused )
				{
					secondaryIcon.gameObject.SetActive( true );
					secondaryIcon.sprite = IconManager.Instance.actionUnpause;
				} else {
					secondaryIcon.gameObject.SetActive( false );
				}
			}
		}

		// With fading on, an empty bar hides the slider and draws the icon at half alpha.
		if ( fadeItemWhenEmpty )
		{
			if ( null != sliderParent )
			{
				sliderParent.gameObject.SetActive( progressSlider.value > 0f );
			}

			if ( progressSlider.value > 0f )
			{
				iconImage.color = Color.white;
			} else {
				iconImage.color = new Color( 1f, 1f, 1f, 0.5f );
			}
		}
	}

	public void OnHoverWorkUnits( InteractiveMenuElement sender )
	{
		Menu.Instance.ShowTooltip( TextDisplay.LabelForItem( ItemType.UtilityWorkUnits ) );
	}

	public void OnHoverConsumedItem( InteractiveMenuElement sender )
	{
		Menu.Instance.ShowTooltip( TextDisplay.LabelForItem( displayedItem ) );
	}
}
