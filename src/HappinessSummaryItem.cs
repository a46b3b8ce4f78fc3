/*
 * Drives one grid cell that shows a happiness or consumption figure as text plus two sliders for a
 * Base, a House or a Market. A Load method picks the building and marks the cell stale, then
 * Update re-reads the building every frame. A Base shows town happiness out of its maximum, a
 * House its state for satisfactionCategoryType, and a Market the chosen figure summed over all
 * linked houses.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class HappinessSummaryItem : GridItem
{
	[NonSerialized]
	public ItemType satisfactionCategoryType;

	public Slider happinessSlider;
	public Slider consumptionSlider;

	int displayedValue;

	Building displayedBuilding;

	/// <summary>
	/// Forces the text to be rewritten on the first refresh after a Load call, even if the value
	/// equals the one last shown; cleared at the end of each refresh.
	/// </summary>
	bool isStale;

	public bool showHappiness, showConsumption;

	protected void Update()
	{
		UpdateDisplay();
	}
	void UpdateDisplay()
	{
		if(displayedBuilding == null)
			return;

		Base baseBuilding = displayedBuilding as Base;
		if(baseBuilding != null)
		{
			int currentHappiness = baseBuilding.townHappinessCurrent;
			int maxHappiness = baseBuilding.townHappinessMax;

			// Text is only rebuilt when the number changes or after a load, while the sliders are
			// set every frame.
			if( currentHappiness != displayedValue || isStale )
			{
				buttonText.text = string.Format("{0} / {1}", currentHappiness, maxHappiness );
			}

			displayedValue = currentHappiness;

			consumptionSlider.value = 0;
			// A zero maximum leaves the slider empty instead of dividing by zero; e.g. 30 of 120
			// gives 0.25.
			if(maxHappiness > 0)
				happinessSlider.value = (float)currentHappiness/ maxHappiness;
			else
				happinessSlider.value = 0;
		}
		else
		{
			House house = displayedBuilding as House;
			if(house != null)
			{
				SatisfactionCategoryState state = house.MarketHappiness(satisfactionCategoryType);

				if(state.happinessValue != displayedValue || isStale)
				{
					buttonText.text = state.happinessValue.ToString() + "/" + state.maxHappiness.ToString();
				}

				displayedValue = state.happinessValue;

				consumptionSlider.value = state.consumptionProgress;
				happinessSlider.value = state.happinessProgress;
			}
			else
			{
				Market market = displayedBuilding as Market;
				if(market != null)
				{
					if( showConsumption )
					{
						int currentConsumption = 0;
						int maxConsumption = 0;
						foreach(House linkedHouse in market.linkedHouses)
						{
							SatisfactionCategoryState state = linkedHouse.MarketHappiness(satisfactionCategoryType);

							currentConsumption += state.numConsuming;

							maxConsumption += state.maxConsuming;
						}
						displayedValue = currentConsumption;

						// A market whose linked houses have no capacity, or with no linked houses,
						// shows no text and an empty slider.
						if(maxConsumption == 0)
						{
							buttonText.text = string.Empty;
							consumptionSlider.value = 0;
						}
						else
						{
							buttonText.text = currentConsumption + "/" + maxConsumption;
							consumptionSlider.value = (float)currentConsumption/maxConsumption;
						}
					}
					else
					{
						consumptionSlider.value = 0;
					}

					if( showHappiness )
					{
						int currentHappiness = 0;
						int maxHappiness = 0;
						foreach(House linkedHouse in market.linkedHouses)
						{
							SatisfactionCategoryState state = linkedHouse.MarketHappiness(satisfactionCategoryType);

							currentHappiness += state.happinessValue;
							maxHappiness += state.maxHappiness;
						}
						displayedValue = currentHappiness;

						if(maxHappiness == 0)
						{
							buttonText.text = string.Empty;
							happinessSlider.value = 0;
						}
						else
						{
							buttonText.text = currentHappiness + "/" + maxHappiness;
							happinessSlider.value = (float)currentHappiness/maxHappiness;
						}
					}
					else
					{
						happinessSlider.value = 0;
					}
				}
			}
		}

		isStale = false;
	}
	public void LoadMarket( Market m, bool isConsumption )
	{
		isStale = true;

		displayedBuilding = m;

		// Exactly one market figure is enabled, so the text and displayedValue come from that one.
		showHappiness = !isConsumption;
		showConsumption = isConsumption;

		UpdateDisplay();
	}
	public void LoadHouse( House h )
	{
		isStale = true;

		displayedBuilding = h;

		UpdateDisplay();
	}
	public void LoadBase( Base baseBuilding )
	{
		isStale = true;

		displayedBuilding = baseBuilding;

		UpdateDisplay();
	}
}
