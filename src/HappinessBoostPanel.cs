/*
 * Builds a modal overlay that breaks a building's production rate into one row per contributing
 * boost and shows the combined rate at the top. ShowForBuilding, or TestForDisplayUpdate when the
 * same building changes, clears the list and calls UpdateDisplay. UpdateDisplay adds the worker
 * row or a default summary row, then the upgrade, omnistone, building-research, steam and
 * elemental rows that apply, and sizes the panel to fit. Several row icons carry hover delegates
 * that build a tooltip in the reusable StringBuilder and pass it to Menu.Instance.ShowTooltip. The
 * total label is refreshed every frame, while the rows are only rebuilt on request.
 */
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HappinessBoostPanel : MenuListPanel
{
	public RectTransform panelRect;

	public GameObject boostSummaryPrefab;

	public TextMeshProUGUI totalBoostTextLabel, totalBoostValueLabel;

	bool needsSubtotalRow;

	/// <summary>
	/// Pixel heights per row kind, summed in UpdateDisplay on top of a fixed 98 to size panelRect.
	/// </summary>
	const int detailRowHeight = 46;
	const int summaryRowHeight = 40;

	/// <summary>
	/// Runs each frame so the total follows the building's current productionMultiplier even though
	/// the rows are only rebuilt by ShowForBuilding.
	/// </summary>
	void Update()
	{
		UpdateFixedElements();
	}

	void UpdateFixedElements()
	{
		if (displayedBuilding != null)
		{
			totalBoostTextLabel.text = TextDisplay.Text("Total");
			totalBoostValueLabel.SetText(TextDisplay.WorkUnitsPerSecondString(displayedBuilding.productionMultiplier));
		}
	}

	Building displayedBuilding
	{
		get { return displayedEntity as Building; }
	}

	/// <summary>
	/// Sets the temp-hover flag and entity first, then empties the list so UpdateDisplay appends a
	/// fresh set of rows instead of adding to the old ones.
	/// </summary>
	public void ShowForBuilding( Building b, bool showInTempMode )
	{
		needsSubtotalRow = false;

		isInTempHoverState = showInTempMode;
		SetDisplayedEntity(b);

		ClearListItems();

		Show();

		UpdateDisplay();
	}


	public override void Hide()
	{
		isInTempHoverState = false;
		base.Hide();
	}

	/// <summary>
	/// Buildings with worker support and a worker progress value get a worker row followed by
	/// optional happiness, coin-booster and global-speed rows; any other building gets a single
	/// summary row showing the default rate of 1 work unit per second.
	/// </summary>
	void ShowWorkerBaseline()
	{
		if( displayedBuilding.canSupportWorkers && displayedBuilding.progressValueWorkers != null )
		{
			BoostDetailsItem item = GetGenericItem<BoostDetailsItem>(listItemPrefab);

			item.label.text = TextDisplay.Text("WorkerCount");
			item.image.sprite = IconManager.SpriteForItem(ItemType.Worker);

			item.icon1.gameObject.SetActive(true);
			item.icon1.SetSprite(IconManager.SpriteForItem(ItemType.Worker));
			TextDisplay.SetLocalizedNumber(item.icon1.textMeshProLabel, displayedBuilding.workersAssigned);

			item.icon2.gameObject.SetActive(false);

			item.UpdateColor(true, !displayedBuilding.isInactive );

			// The bonus is looked up by numBoostsAssigned on the worker progress value, while the
			// icon count shows workersAssigned.
			item.boostValueLabel.text = TextDisplay.BoostString(displayedBuilding.progressValueWorkers.ProductionBonusForNumWorkers(displayedBuilding.progressValueWorkers.numBoostsAssigned) );

			item.icon1.onHoverDelegate += ShowWorkerTooltip;

			if( displayedBuilding.linkedHouseCount > 0 )
			{
				ShowHappinessMultiplier();

				needsSubtotalRow = true;
			}
			// One attempt per coin colour; TryShowCoinBooster adds a row only when the building
			// has that booster's adjustable progress value.
			TryShowCoinBooster(ItemType.UtilityYellowCoinBoost, displayedBuilding.numYellowCoinBoostsAssigned);
			TryShowCoinBooster(ItemType.UtilityRedCoinBoost, displayedBuilding.numRedCoinBoostsAssigned);
			TryShowCoinBooster(ItemType.UtilityBlueCoinBoost, displayedBuilding.numBlueCoinBoostsAssigned);
			TryShowCoinBooster(ItemType.UtilityPurpleCoinBoost, displayedBuilding.numPurpleCoinBoostsAssigned);

			if( Research.LevelOfKnowledge(ItemType.KnowledgeGlobalSpeed) > 0 )
			{
				ShowGlobalSpeedBoost();

				needsSubtotalRow = true;
			}
		}
		else
		{
			BoostSummaryItem item = GetGenericItem<BoostSummaryItem>(boostSummaryPrefab);

			item.rowLabel.text = TextDisplay.Text("Default");
			item.valueLabel.text = TextDisplay.WorkUnitsPerSecondString(1);
		}
	}

	/// <summary>
	/// levelOfBooster is only shown as the icon's count; the row's value comes from the booster's
	/// current boost.
	/// </summary>
	void TryShowCoinBooster( ItemType coinBoosterItem, int levelOfBooster )
	{
		ProgressValueAdjustableBooster pvaBooster = displayedBuilding.ProgressValueForElement(coinBoosterItem) as ProgressValueAdjustableBooster;
		if( pvaBooster != null )
		{
			BoostDetailsItem item = GetGenericItem<BoostDetailsItem>(listItemPrefab);

			item.label.text = TextDisplay.LabelForItem(coinBoosterItem);
			item.image.sprite = IconManager.SpriteForItem(coinBoosterItem);

			item.icon1.gameObject.SetActive(true);
			// Storing the item on the icon lets ShowCoinBoosterTooltip recover which booster was
			// hovered from the element alone.
			item.icon1.loadedEntity = EntityId.FromItem(coinBoosterItem);
			item.icon1.SetSprite(IconManager.SpriteForItem(coinBoosterItem));
			TextDisplay.SetLocalizedNumber(item.icon1.textMeshProLabel, levelOfBooster);
			item.icon1.onHoverDelegate += ShowCoinBoosterTooltip;

			item.boosterItem = coinBoosterItem;
			// The delegate is invoked at once so the row is filled in now, and stays attached so
			// it can be called again.
			item.updateDelegate += displayedBuilding.UpdateBoostDetails;
			item.updateDelegate(item);

			item.icon2.gameObject.SetActive(false);

			item.boostValueLabel.text = TextDisplay.BoostString(pvaBooster.CurrentBoostValue(), true);
		}
	}

	/// <summary>
	/// The worker icon shows the count the per-worker modifier is multiplied by and the upgrade
	/// icon shows the research level; each icon has its own tooltip explaining that part.
	/// </summary>
	void ShowGlobalSpeedBoost()
	{
		BoostDetailsItem item = GetGenericItem<BoostDetailsItem>(listItemPrefab);

		item.label.text = TextDisplay.Text("SpeedModifierGlobal");
		item.image.sprite = IconManager.SpriteForItem(ItemType.KnowledgeGlobalSpeed);

		item.icon1.gameObject.SetActive(true);
		item.icon1.SetSprite(IconManager.SpriteForItem(ItemType.Worker));
		TextDisplay.SetLocalizedNumber(item.icon1.textMeshProLabel, displayedBuilding.workersAssigned);
		// Assigned with = rather than +=, so it replaces any hover handler already on the icon.
		item.icon1.onHoverDelegate = ShowWorkerMultiplierGlobalProduction;

		item.icon2.gameObject.SetActive(true);
		item.icon2.SetSprite(IconManager.Instance.upgrade);
		TextDisplay.SetLocalizedNumber(item.icon2.textMeshProLabel, Research.LevelOfKnowledge(ItemType.KnowledgeGlobalSpeed));
		item.icon2.onHoverDelegate += ShowGlobalProductionTooltip;

		item.UpdateColor(true, !displayedBuilding.isInactive );

		item.boostValueLabel.text = TextDisplay.BoostString(displayedBuilding.productionModifierResearchGlobalSpeed);
	}

	void ShowUpgradeBonus()
	{
		BoostDetailsItem item = GetGenericItem<BoostDetailsItem>(listItemPrefab);
		item.label.text = TextDisplay.Text("SpeedModifierUpgrades");
		item.image.sprite = IconManager.Instance.upgrade;

		item.icon1.SetSprite(IconManager.Instance.upgrade);
		TextDisplay.SetLocalizedNumber(item.icon1.textMeshProLabel, displayedBuilding.primaryUpgradeCount);

		item.icon2.gameObject.SetActive(false);

		item.boostValueLabel.text = TextDisplay.BoostString(displayedBuilding.productionModifierUpgrades);
	}

	void ShowOmnistoneBonus()
	{
		BoostDetailsItem item = GetGenericItem<BoostDetailsItem>(listItemPrefab);
		item.label.text = TextDisplay.LabelForItem(ItemType.UpgradeOmnistoneBonus);
		item.image.sprite = IconManager.SpriteForItem(ItemType.UpgradeOmnistoneBonus);

		item.icon1.SetSprite(IconManager.SpriteForItem(ItemType.UpgradeOmnistoneBonus));
		TextDisplay.SetLocalizedNumber(item.icon1.textMeshProLabel, displayedBuilding.LevelOfUpgrade(RecipeType.UpgradeOmnistoneBonus));

		item.icon2.gameObject.SetActive(false);

		item.boostValueLabel.text = TextDisplay.BoostString( displayedBuilding.productionModifierOmnistones);
		item.UpdateColor(true, !displayedBuilding.isInactive );
	}

	/// <summary>
	/// The booster count comes from numSteamBoostsAssigned, while the shown value is the fixed
	/// Data.SteamBoosterBonusRate, not a building-specific modifier.
	/// </summary>
	void ShowSteamBonus()
	{
		BoostDetailsItem item = GetGenericItem<BoostDetailsItem>(listItemPrefab);
		item.label.text = TextDisplay.LabelForItem(ItemType.UtilitySteamBoost);
		item.image.sprite = IconManager.Instance.steamBoost;

		item.icon1.SetSprite(IconManager.Instance.powerSteam);
		TextDisplay.SetLocalizedNumber(item.icon1.textMeshProLabel, displayedBuilding.numSteamBoostsAssigned);
		item.boosterItem = ItemType.UtilitySteamBoost;
		item.updateDelegate += displayedBuilding.UpdateBoostDetails;
		item.updateDelegate(item);

		item.icon2.gameObject.SetActive(false);

		item.boostValueLabel.text = TextDisplay.BoostString(Data.SteamBoosterBonusRate);
	}

	/// <summary>
	/// Adds nothing when the building has no progress value for that element; the row is drawn as
	/// active only while currentValue is above zero.
	/// </summary>
	void ShowElementalBoost(ProgressValue booster, int levelOfBooster)
	{
		if (booster == null)
			return;

		BoostDetailsItem item = GetGenericItem<BoostDetailsItem>(listItemPrefab);

		item.label.text = TextDisplay.LabelForItem(booster.progressType);
		item.image.sprite = IconManager.SpriteForItem(booster.progressType);

		item.icon1.SetSprite(IconManager.SpriteForItem(booster.progressType));
		TextDisplay.SetLocalizedNumber(item.icon1.textMeshProLabel, levelOfBooster);

		item.UpdateColor(booster.currentValue > 0, !displayedBuilding.isInactive );

		item.icon2.gameObject.SetActive(false);
		item.boosterItem = booster.progressType;
		item.updateDelegate += displayedBuilding.UpdateBoostDetails;
		item.updateDelegate(item);

		item.boostValueLabel.text = TextDisplay.BoostString(Data.ElementalBoosterBonusRate);
	}

	/// <summary>
	/// The icon count is the knowledge level of the research that Building.BuildingTypeResearch
	/// maps this building's type to.
	/// </summary>
	void ShowBuildingResearchBonus()
	{
		BoostDetailsItem item = GetGenericItem<BoostDetailsItem>(listItemPrefab);
		item.label.text = TextDisplay.Text("SpeedModifierBuildingType");
		item.image.sprite = IconManager.SpriteForBuilding(displayedBuilding.type);

		item.icon1.SetSprite(IconManager.Instance.research);
		TextDisplay.SetLocalizedNumber(item.icon1.textMeshProLabel, Research.LevelOfKnowledge(Building.BuildingTypeResearch(displayedBuilding.type)));

		item.icon2.gameObject.SetActive(false);

		item.boostValueLabel.text = TextDisplay.BoostString(displayedBuilding.productionModifierBuildingType);
	}

	/// <summary>
	/// icon1 explains the per-worker happiness modifier and icon2 the reward brackets; no value
	/// label is set here, the row is filled by UpdateHappinessDetails, invoked at once.
	/// </summary>
	void ShowHappinessMultiplier()
	{
		BoostDetailsItem item = GetGenericItem<BoostDetailsItem>(listItemPrefab);

		item.label.text = TextDisplay.Text("Happiness");
		item.image.sprite = IconManager.Instance.happinessSpeedBoost;

		item.icon1.gameObject.SetActive(true);
		item.icon1.SetSprite(IconManager.SpriteForItem(ItemType.Worker));
		TextDisplay.SetLocalizedNumber(item.icon1.textMeshProLabel, displayedBuilding.workersAssigned);
		item.icon1.onHoverDelegate = ShowWorkerMultiplierHappiness;

		item.icon2.gameObject.SetActive(true);
		item.icon2.SetSprite(IconManager.Instance.happinessGeneral);
		item.icon2.onHoverDelegate += ShowHappinessTooltip;

		item.UpdateColor(true, !displayedBuilding.isInactive );

		item.updateDelegate += displayedBuilding.UpdateHappinessDetails;
		item.updateDelegate(item);
	}

	/// <summary>
	/// Appends rows in a fixed order, so the list is expected to be empty first, as ShowForBuilding
	/// ensures; the worker or default row always comes first.
	/// </summary>
	public void UpdateDisplay()
	{
		UpdateTempPinnedDisplay();

		if(displayedBuilding == null)
			return;

		bool needsSubtotal = false;

		ShowWorkerBaseline();

		// Upgrade, omnistone and building-research rows are only added when their modifier is
		// above zero.
		if( displayedBuilding.productionModifierUpgrades > 0 || needsSubtotal )
		{
			ShowUpgradeBonus();
		}

		if( displayedBuilding.productionModifierOmnistones > 0 || needsSubtotal )
		{
			ShowOmnistoneBonus();
		}

		if( displayedBuilding.productionModifierBuildingType > 0 || needsSubtotal )
		{
			ShowBuildingResearchBonus();
		}

		if( displayedBuilding.progressValueSteamBooster != null )
		{
			ShowSteamBonus();
		}

		ShowElementalBoost(displayedBuilding.progressValueFireBooster, displayedBuilding.numElementalFireBoostsAssigned);
		ShowElementalBoost(displayedBuilding.progressValueWaterBooster, displayedBuilding.numElementalWaterBoostsAssigned);
		ShowElementalBoost(displayedBuilding.progressValueAirBooster, displayedBuilding.numElementalAirBoostsAssigned);
		ShowElementalBoost(displayedBuilding.progressValueEarthBooster, displayedBuilding.numElementalEarthBoostsAssigned);

		// E.g. worker, happiness and one elemental row give 98 + 3 * 46 = 236, and the lone
		// default row gives 98 + 40 = 138; elements of any other type add nothing.
		int bottomRowHeight = 0;
		foreach(InteractiveMenuElement element in listItems)
		{
			if( element is BoostSummaryItem )
				bottomRowHeight += summaryRowHeight;
			else if( element is BoostDetailsItem)
				bottomRowHeight += detailRowHeight;
		}
		panelRect.SetHeight(98 + bottomRowHeight);

		UpdateFixedElements();
	}


	public override MenuClassification IsModal()
	{
		return MenuClassification.ModalOverlay;
	}

	/// <summary>
	/// Rebuilds only when this panel is visible and showing that same building, keeping the current
	/// temp-hover mode.
	/// </summary>
	public void TestForDisplayUpdate( Building modifiedBuilding )
	{
		if( IsVisible() && displayedBuilding == modifiedBuilding )
		{
			ShowForBuilding(modifiedBuilding, isInTempHoverState);
		}
	}
	/// <summary>
	/// Below the last bracket it lists the previous bracket if any, the current one in bold, and
	/// the next; e.g. with five brackets and index 2 it shows brackets 1, 2 and 3. At or past the
	/// last index it shows only the top bracket as " &gt;min = bonus". Upper bounds print as
	/// maxHappinessExclusive - 1, so a 10 to 20 bracket reads 10...19.
	/// </summary>
	public void ShowHappinessTooltip(InteractiveMenuElement element)
	{
		StringBuilder sb = TextDisplay.ReusableStringBuilder();
		sb.Clear();

		int currentRewardIndex = GameUtility.RewardIndexForHappiness( displayedBuilding.linkedTotalHappiness );
		if( currentRewardIndex >= Data.Instance.happinessRewards.Count-1 )
		{
			HappinessRange range = Data.Instance.happinessRewards[Data.Instance.happinessRewards.Count-1];
			sb.Append( " >" + range.minHappinessInclusive + " = " + range.productionBonus );
		}
		else
		{
			if( currentRewardIndex > 0 )
			{
				HappinessRange range = Data.Instance.happinessRewards[currentRewardIndex-1];
				sb.Append( range.minHappinessInclusive + "..." + (range.maxHappinessExclusive-1) + " = +" + range.productionBonus + " / " + TextDisplay.LabelForItem( ItemType.Worker) );
				sb.Append("\n");
			}

			{
				HappinessRange range = Data.Instance.happinessRewards[currentRewardIndex];
				sb.Append("<b>");
				sb.Append( range.minHappinessInclusive + "..." + (range.maxHappinessExclusive-1) + " = +" + range.productionBonus + " / " + TextDisplay.LabelForItem( ItemType.Worker) );
				sb.Append("</b>");
				sb.Append("\n");
			}

			{
				// currentRewardIndex + 1 is in range because this branch only runs when the index
				// is below Count - 1.
				HappinessRange range = Data.Instance.happinessRewards[currentRewardIndex+1];
				sb.Append( range.minHappinessInclusive + "..." + (range.maxHappinessExclusive-1) + " = +" + range.productionBonus + " / " + TextDisplay.LabelForItem( ItemType.Worker) );
			}
		}

		Menu.Instance.ShowTooltip(sb.ToString());
	}

	/// <summary>
	/// Uses the singular worker label for exactly one worker and the "WorkerCount" text otherwise,
	/// including zero.
	/// </summary>
	string WorkerCountLabel( int numWorkers )
	{
		if( numWorkers == 1 )
		{
			return TextDisplay.Text(numWorkers + " " + TextDisplay.LabelForItem(ItemType.Worker) );
		}
		else
		{
			return TextDisplay.Text(numWorkers + " " + TextDisplay.Text("WorkerCount"));
		}
	}

	/// <summary>
	/// Lists the bonus for each worker count from 1 to maxBoosts, one per line, bolding the line
	/// matching workersAssigned; with no workers assigned no line is bold.
	/// </summary>
	public void ShowWorkerTooltip(InteractiveMenuElement element)
	{
		if(displayedBuilding.progressValueWorkers == null)
			return;

		StringBuilder sb = TextDisplay.ReusableStringBuilder();
		sb.Clear();

		bool first = true;
		for( int i = 1; i <= displayedBuilding.progressValueWorkers.maxBoosts; ++i )
		{
			if(!first)
				sb.Append("\n");

			if(i == displayedBuilding.workersAssigned)
				sb.Append("<b>");

			sb.Append( WorkerCountLabel(i) + " = +" + displayedBuilding.progressValueWorkers.ProductionBonusForNumWorkers(i)  );

			if(i == displayedBuilding.workersAssigned)
				sb.Append("</b>");

			first = false;
		}

		Menu.Instance.ShowTooltip(sb.ToString());
	}

	public void ShowGlobalProductionTooltip(InteractiveMenuElement element)
	{
		StringBuilder sb = TextDisplay.ReusableStringBuilder();
		sb.Clear();

		int researchLevel = Research.LevelOfKnowledge(ItemType.KnowledgeGlobalSpeed);
		string label = TextDisplay.FormattedString("FormattedLevelAbbreviation", TextDisplay.LocalizedNumber(researchLevel, true));
		sb.Append(label + " = " + TextDisplay.SignedModifier( displayedBuilding.productionModifierResearchGlobalSpeedPerWorker ));
		sb.Append(" / " + TextDisplay.LabelForItem( ItemType.Worker ));

		Menu.Instance.ShowTooltip(sb.ToString());
	}

	/// <summary>
	/// Reads as per-worker modifier times assigned workers equals the total happiness modifier, all
	/// taken from the building.
	/// </summary>
	public void ShowWorkerMultiplierHappiness(InteractiveMenuElement element)
	{
		StringBuilder sb = TextDisplay.ReusableStringBuilder();
		sb.Clear();

		sb.Append( TextDisplay.SignedModifier( displayedBuilding.productionModifierHappinessPerWorker ) + " * " + WorkerCountLabel(displayedBuilding.workersAssigned) + " = " + TextDisplay.SignedModifier( displayedBuilding.productionModifierHappiness ) );

		Menu.Instance.ShowTooltip(sb.ToString());
	}

	public void ShowWorkerMultiplierGlobalProduction(InteractiveMenuElement element)
	{
		StringBuilder sb = TextDisplay.ReusableStringBuilder();
		sb.Clear();

		sb.Append( TextDisplay.SignedModifier( displayedBuilding.productionModifierResearchGlobalSpeedPerWorker ) + " * " + WorkerCountLabel(displayedBuilding.workersAssigned) + " = " + TextDisplay.SignedModifier( displayedBuilding.productionModifierResearchGlobalSpeed ) );

		Menu.Instance.ShowTooltip(sb.ToString());
	}

	/// <summary>
	/// Shows nothing if the hovered element is not a PlayerInventoryItem, holds no item, or the
	/// building has no adjustable booster for it; otherwise baseline rate times boost level equals
	/// current boost.
	/// </summary>
	public void ShowCoinBoosterTooltip(InteractiveMenuElement element)
	{
		PlayerInventoryItem invItem = element as PlayerInventoryItem;
		ItemType itemType;
		if (invItem != null && invItem.loadedEntity.TryAsItem(out itemType))
		{
			StringBuilder sb = TextDisplay.ReusableStringBuilder();
			sb.Clear();

			ProgressValueAdjustableBooster adjustableBooster = displayedBuilding.ProgressValueForElement(itemType) as ProgressValueAdjustableBooster;
			if (adjustableBooster != null)
			{
				string label = TextDisplay.FormattedLevelAbbreviation(adjustableBooster.numBoostsAssigned);
				sb.Append(TextDisplay.SignedModifier(adjustableBooster.baselineProductionRate) + " * " + label + " = " + TextDisplay.SignedModifier(adjustableBooster.CurrentBoostValue()));
				Menu.Instance.ShowTooltip(sb.ToString());
			}
		}
	}
}
