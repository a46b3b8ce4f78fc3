/*
 * Builds a per-button recipe for upgrading a building or attaching a rail car, shows its label and
 * cost, and spends it on request. LoadEntityTarget fills the recipe from a target and entity id.
 * Update re-checks affordability every frame and reloads when isRecipeStale is set. SpendRecipe
 * lets the building react or places the rail car unit before GameManager deducts the cost.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class UpgradeButton : InteractiveMenuElement {

	[System.NonSerialized]
	public BehaviorTarget target;
	Recipe buttonRecipe;
	public TextMeshProUGUI label;
	public CostGrid costGrid;
	public bool isRecipeStale;

	/// <summary>
	/// Lazily creates an empty recipe so the methods below can use buttonRecipe without null
	/// checks.
	/// </summary>
	void ConfirmButtonRecipe(){
		if(buttonRecipe == null){
			buttonRecipe = new Recipe(RecipeType.None);
		}
	}

	public RecipeType UpgradeRecipeType(){
		if(buttonRecipe != null){
			return buttonRecipe.type;
		}
		return RecipeType.Incinerate;
	}

	public void Update(){
		UpdateAffordability();
		// Reloads the same target, using the current recipe type converted back to an entity id.
		if(isRecipeStale && target != null && buttonRecipe != null){
			LoadEntityTarget(target, EntityId.FromRecipe(buttonRecipe.type));
		}
	}

	public void LoadEntityTarget(BehaviorTarget b, EntityId entityIdToLoad){
		target = b;
		ConfirmButtonRecipe();
		if(entityIdToLoad.TryAsRecipe(out RecipeType recipeTypeToLoad)){
			Recipe baseUpgradeRecipe = Crafting.GetRecipe(recipeTypeToLoad);
			if(baseUpgradeRecipe == null) {
				Debug.LogWarning("Could not find base recipe " + recipeTypeToLoad);
				return;
			}
			buttonRecipe.CopyFrom(baseUpgradeRecipe);

			Building building = (b as Building);
			if(building != null){
				if(Crafting.upgradeLevels.TryGetValue(recipeTypeToLoad, out List<ItemList> upgradeLevel)){
					// The level indexes the cost table. With three entries, level 2 loads entry 2,
					// while level 3 keeps the base inputs.
					int level = building.LevelOfUpgrade(recipeTypeToLoad);

					if(level < upgradeLevel.Count){
						ItemList dynamicInput = GameUtility.GetFreshItemList();
						dynamicInput.AddList(upgradeLevel[level]);
						buttonRecipe.LoadDynamicInput(dynamicInput);
					}
				}
			}else{
				Debug.LogWarning("Tried to load recipe on non-building");
			}
		} else if(entityIdToLoad.TryAsConveyor(out ItemType itemTypeToLoad)){
			ItemConveyor railCartParent = b as ItemConveyor;

			// Rail cart conveyors get a recipe built from scratch, with the agent cost as input
			// and one unit as output. Other conveyors keep the recipe's previous contents.
			if(railCartParent != null && Item.IsRailCartUnit(railCartParent.type)){
				buttonRecipe.Clear();
				buttonRecipe.type = RecipeType.AttachRailCar;
				buttonRecipe.inputs.AddList(Crafting.GetCachedAgentDef(itemTypeToLoad).cost);
				buttonRecipe.outputs.AddItem(itemTypeToLoad, 1);
				buttonRecipe.category = RecipeCategory.Agent;
				buttonRecipe.enabled = true;
				buttonRecipe.FinalizeMetadata();
			}
		}

		label.text = TextDisplay.LabelForRecipe(buttonRecipe);
		costGrid.LoadBuildingRecipe(buttonRecipe, b);
		isRecipeStale = false;
		UpdateAffordability();
	}

	void UpdateAffordability () {
		ConfirmButtonRecipe();
		costGrid.UpdateAffordability(target);
		// Only manually triggered recipes change the disabled state.
		if(buttonRecipe != null && buttonRecipe.isManuallyTriggered){
			if(CanAffordRecipeResult() == CraftResult.Valid){
				SetDisabledState(false);
			}else{
				SetDisabledState(true);
			}
		}
	}

	public CraftResult CanAffordRecipeResult() {
		ConfirmButtonRecipe();
		return GameManager.CanAfford(buttonRecipe, target);
	}

	public InvalidReason SpendRecipe(){
		ConfirmButtonRecipe();

		Building building = target as Building;

		if (building != null) {
			building.OnCrafted(RecipeInstance.Create(buttonRecipe, 0f));
		}else{
			ItemConveyor railCartParent = target as ItemConveyor;

			// Units are placed before spending. The first placement failure returns its reason,
			// and GameManager.SpendRecipe is skipped.
			if(railCartParent != null && railCartParent is RailCart && buttonRecipe.type == RecipeType.AttachRailCar){
				foreach(ItemCount itemTypeCount in buttonRecipe.cachedOutput){
					if(Item.IsRailCartUnit(itemTypeCount.itemType)){
						InvalidReason reason = CursorActionPlaceWorker.TryPlaceFromButton(railCartParent, itemTypeCount.itemType);
						if(reason != InvalidReason.None){
							return reason;
						}
					}
				}
			}
		}
		GameManager.SpendRecipe(buttonRecipe, target);
		return InvalidReason.None;
	}
}
