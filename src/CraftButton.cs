/*
 * A list row that shows one recipe's crafting state, made up of a progress bar, a coloured fill, a
 * flashing status icon with a tooltip, a label and a cost grid. LoadBuildingItem binds a building
 * and its recipe instance, subscribes to the instance's change callback and refreshes once. After
 * that, Update calls UpdateDisplay every frame, which maps the instance's production state to a
 * CraftProgressState and then derives the fill colour and icon from that state. When only a recipe
 * is bound, just affordability is refreshed. OnDisable drops the change callback.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class CraftButton : ListItem {

	public Slider progressSlider; public Image sliderFill;

	public Recipe recipe; public RecipeInstance recipeInstance; public Building building; public LogicMessageType logicMessageType;
	public BehaviorTarget sourceBehaviorTarget;

	public DynamicItemIcon statusIcon;
	public CraftProgressState state;
	/// <summary>
	/// Set by CurrentStatus to the first currency input that the shared pool cannot cover, and
	/// reset to None on every call. UpdateStatusIcon reads it to show that item's sprite.
	/// </summary>
	ItemType flaggedItemType;

	/// <summary>
	/// Phase of the highlight flash, kept in [0,1) and advanced by menu time, so one flash cycle
	/// lasts one unit of menu time.
	/// </summary>
	public float flashProgress;
	public Image statusHighlight;
	public TextMeshProUGUI label;

	public InteractiveMenuElement workUnitsElement;
	public Image workUnitsIcon; public TextMeshProUGUI workUnitsLabel;

	protected override void Awake() {
		base.Awake();

		progressSlider.value = 0f;
		statusIcon.onHoverDelegate += OnHoverStatus;

		workUnitsElement.onHoverDelegate += OnHoverWorkUnits;
	}

	public void Update() {
		UpdateDisplay();
	}

	#region Update

	public void UpdateDisplay() {
		if ( recipeInstance != null ) {
			progressSlider.value = recipeInstance.progress;
			// The state must be computed before the colour and icon updates, because both of them
			// read this field.
			state = CurrentStatus();
			UpdateSliderColor();
			UpdateStatusIcon();
		} else {
			progressSlider.value = 0f;
		}

		UpdateAffordability();
	}

	/// <summary>
	/// Inactive and the power-starved states match no branch, so they fall through to the final
	/// else and share the blocked colour.
	/// </summary>
	void UpdateSliderColor() {

		// Normal
		if ( state == CraftProgressState.Normal ) {
			sliderFill.color = ColorManager.craftProgressNormal;
		}

		// Slow
		else if ( state == CraftProgressState.Slow ) {
			sliderFill.color = ColorManager.craftProgressPenalty;
		}

		// Blocked
		else if ( state == CraftProgressState.InputStarved || state == CraftProgressState.ExternalInputStarved || state == CraftProgressState.SharedInputStarved || state == CraftProgressState.SharedInputPaused ) {
			sliderFill.color = ColorManager.craftProgressBlocked;
		}

		// Output Full
		else if ( state == CraftProgressState.OutputBlocked ) {
			sliderFill.color = ColorManager.craftProgressFull;
		} else if ( state == CraftProgressState.LinkableOutputFull ) {
			sliderFill.color = ColorManager.craftProgressFull;
		}

		// Error Full
		else {
			sliderFill.color = ColorManager.craftProgressBlocked;
		}
	}

	void UpdateStatusIcon() {
		// Healthy states hide the icon. If the cursor is over the icon, the tooltip is hidden
		// first so it does not remain after the icon disappears.
		if ( state == CraftProgressState.Normal || state == CraftProgressState.Slow || state == CraftProgressState.Inactive ) {
			if ( statusIcon.gameObject.activeInHierarchy ) {
				if ( CustomCursor.Instance.cursorHitObject == statusIcon.gameObject ) {
					Menu.Instance.HideTooltip();
				}
			}
			statusIcon.gameObject.SetActive(false);
			statusIcon.iconImage.sprite = IconManager.Instance.satisfactionCheckmark;
			return;
		}

		bool enableHighlight = true;
		statusIcon.gameObject.SetActive(true);

		// States
		if ( state == CraftProgressState.InputStarved ) {
			statusIcon.iconImage.sprite = IconManager.Instance.accessInput;
		} else if ( state == CraftProgressState.ExternalInputStarved || state == CraftProgressState.SharedInputStarved ) {
			// Only the shared-input path of CurrentStatus sets flaggedItemType. When it is None,
			// the generic input icon is used.
			if ( flaggedItemType != ItemType.None ) {
				statusIcon.iconImage.sprite = IconManager.SpriteForItem(flaggedItemType);
			} else {
				statusIcon.iconImage.sprite = IconManager.Instance.accessInput;
			}
		} else if (state == CraftProgressState.OutputBlocked ) {
			statusIcon.iconImage.sprite = IconManager.Instance.accessOutput;
		} else if (state == CraftProgressState.SharedInputPaused ) {
			statusIcon.iconImage.sprite = IconManager.Instance.actionUnpause;
		} else if (state == CraftProgressState.LinkableOutputFull ) {
			// A linkable full output shows the on-state icon without the flashing highlight.
			enableHighlight = false;
			statusIcon.iconImage.sprite = IconManager.Instance.activeStateOn;
		}

		else if ( state == CraftProgressState.ManaPowerStarved ) {
			statusIcon.iconImage.sprite = IconManager.Instance.powerMana;
		} else if ( state == CraftProgressState.FireManaPowerStarved ) {
			statusIcon.iconImage.sprite = IconManager.Instance.powerElementalFire;
		} else if ( state == CraftProgressState.WaterManaPowerStarved ) {
			statusIcon.iconImage.sprite = IconManager.Instance.powerElementalWater;
		} else if ( state == CraftProgressState.EarthManaPowerStarved ) {
			statusIcon.iconImage.sprite = IconManager.Instance.powerElementalEarth;
		} else if ( state == CraftProgressState.AirManaPowerStarved ) {
			statusIcon.iconImage.sprite = IconManager.Instance.powerElementalAir;
		}

		statusHighlight.enabled = enableHighlight;
		// The phase wraps by subtracting 1 rather than resetting to 0, which keeps the leftover
		// fraction of the frame.
		flashProgress += TimeManager.deltaMenuTime;
		if ( flashProgress >= 1f ) {
			flashProgress -= 1f;
		}
		// The sine of the phase is mapped from [-1,1] to [0,1] and used to blend half-transparent
		// red into solid red. For example, phase 0.25 gives sin 1 and solid red, while phase 0.75
		// gives alpha 0.5.
		statusHighlight.color = Color.Lerp(new Color(1f, 0f, 0f, 0.5f), Color.red, Mathf.InverseLerp(-1f, 1f, Mathf.Sin(flashProgress * Mathf.PI * 2f)));
	}

	/// <summary>
	/// Checks run in priority order: production states first, then the missing power element, then
	/// building inactivity and modifiers. For example, an instance that is input-starved and also
	/// missing mana reports InputStarved. A missing element outside the five listed falls through
	/// to the building checks.
	/// </summary>
	CraftProgressState CurrentStatus() {
		flaggedItemType = ItemType.None;

		if ( recipeInstance.productionState == ProductionState.InputStarved ) {
			return CraftProgressState.InputStarved;
		}
		// External starvation is reported as plain InputStarved.
		if ( recipeInstance.productionState == ProductionState.ExternalInputStarved ) {
			return CraftProgressState.InputStarved;
		}
		if ( recipeInstance.productionState == ProductionState.SharedInputStarved ) {

			// Only currency inputs are scanned. The first one whose count the shared pool cannot
			// cover is flagged, and if none is short the flag stays None.
			foreach ( ItemCount ic in recipeInstance.inputs ) {

				// Check currencies.
				if ( Item.IsCurrency(ic.itemType) == false ) {
					continue;
				}

				if ( GameManager.Instance.HasSharedResource(ic.itemType, ic.count) == false ) {
					flaggedItemType = ic.itemType;
					break;
				}
			}

			return CraftProgressState.SharedInputStarved;
		}
		if ( recipeInstance.productionState == ProductionState.OuputTempBlocked || recipeInstance.productionState == ProductionState.OutputFull ) {
			return CraftProgressState.OutputBlocked;
		}
		if ( recipeInstance.productionState == ProductionState.SharedInputPaused ) {
			return CraftProgressState.SharedInputPaused;
		}
		if ( recipeInstance.productionState == ProductionState.LinkableOutputFull ) {
			return CraftProgressState.LinkableOutputFull;
		}

		if ( recipeInstance.missingPowerElement != ItemType.None ) {

			if ( recipeInstance.missingPowerElement == ItemType.UtilityManaPower ) {
				return CraftProgressState.ManaPowerStarved;
			} else if ( recipeInstance.missingPowerElement == ItemType.UtilityElementalFirePower ) {
				return CraftProgressState.FireManaPowerStarved;
			} else if ( recipeInstance.missingPowerElement == ItemType.UtilityElementalWaterPower ) {
				return CraftProgressState.WaterManaPowerStarved;
			} else if ( recipeInstance.missingPowerElement == ItemType.UtilityElementalEarthPower ) {
				return CraftProgressState.EarthManaPowerStarved;
			} else if ( recipeInstance.missingPowerElement == ItemType.UtilityElementalAirPower ) {
				return CraftProgressState.AirManaPowerStarved;
			}
		}

		if ( building != null ) {

			// Inactive.
			if ( building.isInactive ) {
				return CraftProgressState.Inactive;
			}

			// Efficiency.
			if ( building.combinedProductionModifiers < 0f ) {
				return CraftProgressState.Slow;
			} else {
				return CraftProgressState.Normal;
			}
		}

		return CraftProgressState.Normal;
	}
	#endregion

	#region Hover
	public void OnHoverWorkUnits(InteractiveMenuElement sender) {
		Menu.Instance.ShowTooltip(TextDisplay.LabelForItem(ItemType.UtilityWorkUnits));
	}
	public void OnHoverStatus(InteractiveMenuElement icon) {
		if ( null == recipeInstance ) {
			return;
		}

		// These are the states that show the icon, plus ExternalInputStarved. Normal, Slow and
		// Inactive hide the tooltip instead.
		if ( state == CraftProgressState.InputStarved || state == CraftProgressState.ExternalInputStarved || state == CraftProgressState.SharedInputStarved || state == CraftProgressState.OutputBlocked || state == CraftProgressState.ManaPowerStarved || state == CraftProgressState.SharedInputPaused || state == CraftProgressState.FireManaPowerStarved || state == CraftProgressState.WaterManaPowerStarved || state == CraftProgressState.EarthManaPowerStarved || state == CraftProgressState.AirManaPowerStarved || state == CraftProgressState.LinkableOutputFull ) {
			Menu.Instance.ShowTooltip(TextDisplay.LabelForCraftProgressState(state));
		} else {
			Menu.Instance.HideTooltip();
		}
	}
	#endregion

	public void LoadLogicMessage(LogicMessageType m) {
		logicMessageType = m;
		label.text = TextDisplay.LabelForLogicMessage(m);
	}

	public void LoadBuildingItem(Building b, RecipeInstance r) {
		recipeInstance = r;
		building = b;

		// The first cached output's item type is taken as the researched category, and the label
		// shows the next level, so a current level of 3 is labelled 4.
		if ( recipeInstance.recipeTemplate.isInfiniteResearch ) {
			ItemType researchedCategory = recipeInstance.recipeTemplate.cachedOutput[0].itemType;
			int nextLevel = Research.LevelOfKnowledge(researchedCategory) + 1;

			label.text = TextDisplay.LabelForLeveledKnowledge(researchedCategory, nextLevel);
		} else {
			label.text = TextDisplay.LabelForRecipe(recipeInstance.recipeTemplate);
		}

		// Doubled-output recipes get the highlight text colour, and OnInstanceChanged reapplies
		// this rule.
		label.color = r.isDoubledOutput ? ColorManager.SpecialtyTextHighlight : Color.white;

		costGrid.LoadBuildingRecipe(recipeInstance, b);

		// The work-unit time is shown only for a positive baseline time on a non-trade recipe.
		// Otherwise the icon and label keep their previous content.
		if ( recipeInstance.baselineProductionTime > 0f && recipeInstance.recipeTemplate.category != RecipeCategory.Trade ) {
			workUnitsIcon.sprite = IconManager.SpriteForItem(ItemType.UtilityWorkUnits);
			workUnitsLabel.text = TextDisplay.LabelForProductionTime(recipeInstance.baselineProductionTime);
		}
		sourceBehaviorTarget = b;

		// Plain assignment replaces any other subscriber on the instance. OnDisable clears it.
		recipeInstance.onChangedDelegate = OnInstanceChanged;
		UpdateDisplay();
    }

	public void OnInstanceChanged() {
		// Clearing first keeps entries from a previous load from stacking up with the new ones.
		costGrid.Clear();
		costGrid.LoadBuildingRecipe(recipeInstance, building);

		label.color = recipeInstance.isDoubledOutput ? ColorManager.SpecialtyTextHighlight : Color.white;
	}

	public void UpdateAffordability() {
		if ( null != recipeInstance ) {

			// Idle and starved states use the default overload, full outputs pass false, and every
			// other state passes true.
			if ( ProductionState.None == recipeInstance.productionState || ProductionState.ExternalInputStarved == recipeInstance.productionState || ProductionState.SharedInputStarved == recipeInstance.productionState || ProductionState.InputStarved == recipeInstance.productionState ) {
				costGrid.UpdateAffordability(sourceBehaviorTarget);
			} else if ( ProductionState.OutputFull == recipeInstance.productionState || ProductionState.LinkableOutputFull == recipeInstance.productionState) {
				costGrid.UpdateAffordability(sourceBehaviorTarget, false);
			} else {
				costGrid.UpdateAffordability(sourceBehaviorTarget, true);
			}
		} else if ( null != recipe ) {

			costGrid.UpdateAffordability(sourceBehaviorTarget);
			
			// Manually triggered recipes are disabled whenever CanAfford returns anything other
			// than Valid.
			if ( recipe.isManuallyTriggered ) {
				SetDisabledState(!CanAffordRecipe());
			}
		}
	}

	bool CanAffordRecipe() {
		return ( GameManager.CanAfford(recipe, sourceBehaviorTarget) == CraftResult.Valid );
	}

	protected override void OnDisable() {
		base.OnDisable();

		// Unbinding the callback stops a disabled row from receiving change notifications.
		if ( null != recipeInstance ) {
			recipeInstance.onChangedDelegate = null;
		}
	}
}
