/*
 * Holds one running copy of a crafting recipe as a Unity ScriptableObject, bound to a Recipe
 * template through AssignTemplate. Create, or PostProcessLoad after loading, copies the template's
 * cached inputs and outputs and works out speed in CalculateProductionSpeed. Callers feed work
 * through ApplyWorkUnits, which turns it into progress using baselineProductionRate and marks the
 * recipe Complete at 1.0; WorkUnitCapacityRemaining says how much more work fits. ResetToBaseState
 * clears progress, rebuilds the item lists from the template and notifies listeners through
 * onChangedDelegate. Inputs and outputs can also be replaced by dynamic lists, or have filter
 * items resolved to random concrete items.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class RecipeInstance : ScriptableObject
{
    public Recipe recipeTemplate;

    public RecipeType type;
    public RecipeCategory category;
    public ProductionState productionState;

    public List<ItemCount> inputs;
    public List<ItemCount> outputs;

    public bool isSpecialty;
    public bool isDoubledOutput;

    public float baselineProductionTime; //time required at default speed
    public float baselineProductionRate; //items per second at default speed

    public float currentProductionTime;

    public float progress;

    // Delegate
    public delegate void OnChanged();
    public OnChanged onChangedDelegate;

    public bool preserveIngredients; //if true, ingredients will be a copy of the crafting template

    public ItemType missingPowerElement; //if this recipe can't be produce due to lacking power, this element is missing

    bool hasDynamicOutput;

    [System.NonSerialized]
    public bool cancelRestart;

    /// <summary>
    /// Logs and returns null when r is null. Any specialtyChance above zero marks the instance as
    /// specialty, even if no output roll succeeds.
    /// </summary>
    public static RecipeInstance Create(Recipe r, float specialtyChance = 0f)
    {
        if(r == null)
        {
            Debug.LogError("Null recipe template");
            return null;
        }

        RecipeInstance recipe = CreateInstance<RecipeInstance>();

        recipe.AssignTemplate(r);

        recipe.isSpecialty = specialtyChance > 0;

        recipe.inputs = new List<ItemCount>();
        recipe.outputs = new List<ItemCount>();

        recipe.inputs.AddRange(r.cachedInput);
        // Each template output rolls on its own, so with two outputs that can be doubled, one may
        // double and the other not.
        if(specialtyChance > 0 && GameManager.specialtyDoublesOutput)
        {
            foreach(ItemCount ic in r.cachedOutput)
            {
                bool isSpecialty = GameUtility.RandomBool(specialtyChance);

                if (Item.CanBeDoubledSpecialty(ic.itemType) && isSpecialty)
                    recipe.outputs.Add(new ItemCount(ic.itemType, ic.count * 2));
                else
                    recipe.outputs.Add(ic);
            }

        }
        else
            recipe.outputs.AddRange(r.cachedOutput);
        
        recipe.progress = 0;
        recipe.productionState = ProductionState.None;
        recipe.CalculateProductionSpeed();

        return recipe;
    }

    public void ClearInstanceItems()
    {
        inputs.Clear();
        outputs.Clear();
    }

    /// <summary>
    /// preserveIngredients is set for OmniTempleConsumeRequestedItems recipes, infinite research
    /// and Trade recipes; ResetToBaseState then keeps the current inputs instead of reloading the
    /// template's.
    /// </summary>
    public void AssignTemplate(Recipe r)
    {
        recipeTemplate = r;
        type = r.type;
        category = r.category;

        preserveIngredients = r.type == RecipeType.OmniTempleConsumeRequestedItems ||
                            r.isInfiniteResearch ||
                            r.category == RecipeCategory.Trade;
    }

    /// <summary>
    /// Unlike Create, every output that can be doubled is doubled with no random roll. Outputs are
    /// rebuilt from the template, so any dynamic outputs are dropped. isDoubledOutput only turns
    /// true here; ResetToBaseState clears it before calling.
    /// </summary>
    public void DoubleSpecialtyOutputs()
    {
        outputs.Clear();

        foreach(ItemCount ic in recipeTemplate.cachedOutput)
        {
            if(Item.CanBeDoubledSpecialty(ic.itemType))
            {
                ItemCount doubledSpecialtyItem = new ItemCount(ic.itemType, ic.count*2);
                outputs.Add(doubledSpecialtyItem);

                isDoubledOutput = true;
            }
            else
            {
                outputs.Add(ic);
            }
        }
    }

    public void ResetToBaseState()
    {
        cancelRestart = false;
        productionState = ProductionState.None;
        progress = 0;

        // Speed is worked out again so that changed global multipliers apply to the next run.
        CalculateProductionSpeed();

        if(!preserveIngredients)
        {
            inputs.Clear();
            inputs.AddRange(recipeTemplate.cachedInput);
        }

        isDoubledOutput = false;
        if (isSpecialty && GameManager.specialtyDoublesOutput)
        {
            DoubleSpecialtyOutputs();
        }
        else
        {
            outputs.Clear();
            outputs.AddRange(recipeTemplate.cachedOutput);
        }

        // Listeners hear of the change only after both lists are rebuilt.
        OnItemsChanged();
    }

    public void OnItemsChanged()
    {
        if (onChangedDelegate != null)
            onChangedDelegate();
    }

    public override string ToString()
    {
        return "Rec: " + type + " " + Data.PrintedList(inputs) + " " + Data.PrintedList(outputs) + " p:" + progress + " ps:" + productionState;
    }


    /// <summary>
    /// Returns the work units needed to bring progress to 1.0. Example: rate 0.5 and progress 0.2
    /// give 0.8 / 0.5 = 1.6 units. With a rate of zero, the remaining progress itself is returned.
    /// </summary>
    public float WorkUnitCapacityRemaining()
    {
        if (baselineProductionRate <= 0) return 1.0f - progress; //edge case -- item isn't time gated, so can receive unlimited work
        return (1.0f - progress) / baselineProductionRate;
    }

    public void ApplyWorkUnits(float amount)
    {
        // Applying exactly WorkUnitCapacityRemaining lands progress on 1.0; with a rate of zero,
        // progress does not change.
        progress += amount * baselineProductionRate;

        if (progress >= 1.0f)
            productionState = ProductionState.Complete;
    }

    //recalculate production time and rate based on item template, game multiplers
    public void CalculateProductionSpeed()
    {
        if (recipeTemplate == null)
        {
            baselineProductionTime = 0;
            baselineProductionRate = 0;
            return;
        }

        // Example: craftingTime 4 gives rate 0.25; a Research recipe with researchSpeedMultiplier
        // 2 then gets rate 0.5 and currentProductionTime 2. The multiplier checks read the
        // instance's category while the Trade check reads the template's; AssignTemplate keeps the
        // two equal.
        baselineProductionTime = recipeTemplate.craftingTime;

        //global hack to reduce time on certain item categories
        if (recipeTemplate.category == RecipeCategory.Trade)
            baselineProductionTime = 0.1f; //speed up instance items so the monument resetting doesn't look bad


        // A time of zero or less means the recipe is not time gated, so both the rate and
        // currentProductionTime end at zero.
        if (baselineProductionTime <= 0)
        {
            baselineProductionRate = 0;
        }
        else
        {
            baselineProductionRate = 1.0f / baselineProductionTime;

            //modify by research or other multipliers
            if (category == RecipeCategory.Research)
                baselineProductionRate *= Crafting.researchSpeedMultiplier;
            else if (category == RecipeCategory.DefaultItem)
                baselineProductionRate *= Crafting.globalProductionMultiplier;

        }

        if (baselineProductionRate > 0)
            currentProductionTime = 1.0f / baselineProductionRate;
        else
            currentProductionTime = 0;
    }

    //current temple inputs are empty, set to this list instead
    public void LoadDynamicInput(ItemList list)
    {
        // Entries are added in the order the list's items are enumerated.
        inputs.Clear();
        foreach(KeyValuePair<ItemType, int> kvp in list.items)
        {
            inputs.Add(new ItemCount(kvp.Key, kvp.Value));
        }
    }

    // Replaces all current outputs with the given list, as LoadDynamicInput does the inputs.
    public void LoadDynamicOutput(ItemList list)
    {
        outputs.Clear();
        foreach(KeyValuePair<ItemType, int> kvp in list.items)
        {
            outputs.Add(new ItemCount(kvp.Key, kvp.Value));
        }
    }

    public void ConvertFiltersToFixedValues()
    {
        // Rebuilds from the template looked up by type in Crafting, not from recipeTemplate.
        Recipe template = Crafting.GetRecipe(type);
        inputs.Clear();
        outputs.Clear();
        foreach (ItemCount ic in template.cachedInput)
        {
            if(Item.IsFilter(ic.itemType))
            {
                ItemType randomItem = Item.RandomItemFromFilter(ic.itemType, null);
                // The multiplier is 1, so a resolved input keeps the template's count.
                int count = 1;
                inputs.Add(new ItemCount(randomItem, ic.count*count));
            }
            else
            {
                inputs.Add(ic);
            }
        }

        foreach(ItemCount ic in template.cachedOutput)
        {
            if(Item.IsFilter(ic.itemType))
            {
                // This set is rebuilt for each filter output, after every input is resolved, and
                // holds the input item types that are passed to RandomItemFromFilter.
                HashSet<ItemType> existingItems = GameUtility.GetFreshItemHashSet();
                foreach(ItemCount input in inputs)
                {
                    existingItems.Add(input.itemType);
                }

                ItemType randomItem = Item.RandomItemFromFilter(ic.itemType, existingItems);
                int count = 1;
                outputs.Add(new ItemCount(randomItem, ic.count * count));
            }
            else
            {
                outputs.Add(ic);
            }
        }

        // With this flag set, ResetToBaseState keeps these resolved inputs, but it still rebuilds
        // outputs from the template.
        preserveIngredients = true;
    }

    public string PrintedInputs()
    {
        return Data.PrintedList(inputs);
    }

    public void PostProcessLoad()
    {
        // Only type is needed from saved data; the template and the speed fields are restored from
        // Crafting. If the lookup fails, the method logs and leaves every field as loaded.
        Recipe template = Crafting.GetRecipe(type);
        if(template == null)
        {
            Debug.LogError("Unable to find crafting template for " + type);
            return;
        }

        AssignTemplate(template);

        CalculateProductionSpeed();
    }

    public bool HasStartedProduction()
    {
        // Looks only at progress; productionState is not checked.
        return progress > 0;
    }
}
