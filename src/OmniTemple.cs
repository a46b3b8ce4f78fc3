using System;
using System.Collections.Generic;

/// <summary>
/// A temple built in two stages. First its build recipe fills the construction progress; once
/// that is full the player completes it, and from then on it takes offerings of requested items,
/// counting finished requests.
/// </summary>
public class OmniTemple : Building
{
    // Offerings asked for in one request.
    const int OfferingItemKinds = 3;
    const int OfferingItemCount = 5;
    // Finished requests the counter tracks.
    const int RequestsPerCycle = 10;

    [NonSerialized]
    public ProgressValueCounter buildProgress;
    [NonSerialized]
    public ProgressValueCounter requestCompletionCounter;
    [NonSerialized]
    public bool hasFinishedBuilding;

    public override void AwakeEntity()
    {
        base.AwakeEntity();
        buildProgress = new ProgressValueCounter(ItemType.UtilityBuildProgress, RequiredBuildProgress());
        requestCompletionCounter = new ProgressValueCounter(ItemType.Star, RequestsPerCycle);
    }

    /// <summary>
    /// The build progress the completion recipe asks for; at least one.
    /// </summary>
    static int RequiredBuildProgress()
    {
        Recipe complete = Crafting.GetRecipe(RecipeType.CompleteOmniTempleConstruction);
        if (complete != null)
        {
            foreach (ItemCount input in complete.cachedInput)
            {
                if (input.itemType == ItemType.UtilityBuildProgress && input.count > 0)
                {
                    return input.count;
                }
            }
        }
        return 1;
    }

    /// <summary>
    /// Before completion the temple only runs its build recipe; afterwards only the offerings.
    /// </summary>
    public override void SelectDefaultRecipes()
    {
        RecipeType wanted = hasFinishedBuilding ? RecipeType.OmniTempleConsumeRequestedItems : RecipeType.ProgressOmniTempleBuild;
        if (hasFinishedBuilding == false && buildProgress.IsFull())
        {
            // Construction is waiting for the player to complete it.
            DestroyAllActiveRecipes();
            OnActiveRecipeChanged();
            return;
        }
        SetActiveRecipe(wanted);
    }

    /// <summary>
    /// Fills the offering recipe with a fresh request: a few kinds of goods the houses use.
    /// </summary>
    public void LoadOfferings(RecipeInstance instance)
    {
        List<ItemType> candidates = new List<ItemType>();
        foreach (var kv in Crafting.houseSellData)
        {
            if (kv.Value.isSellable)
            {
                candidates.Add(kv.Key);
            }
        }

        ItemList request = new ItemList();
        for (int i = 0; i < OfferingItemKinds && candidates.Count > 0; i++)
        {
            int index = UnityEngine.Random.Range(0, candidates.Count);
            request.AddItem(candidates[index], OfferingItemCount);
            candidates.RemoveAt(index);
        }
        instance.LoadDynamicInput(request);
        instance.preserveIngredients = true;
    }

    public override void OnCrafted(RecipeInstance craftedRecipe)
    {
        base.OnCrafted(craftedRecipe);
        if (craftedRecipe == null)
        {
            return;
        }

        if (craftedRecipe.type == RecipeType.ProgressOmniTempleBuild)
        {
            buildProgress.ModifyValue(1);
            if (buildProgress.IsFull())
            {
                craftedRecipe.cancelRestart = true;
                CalcEntityAlertState();
            }
        }
        else if (craftedRecipe.type == RecipeType.OmniTempleConsumeRequestedItems)
        {
            requestCompletionCounter.ModifyValue(1);
            if (requestCompletionCounter.IsFull())
            {
                requestCompletionCounter.InitializeValue(0);
            }
            // Each finished request asks for new goods.
            LoadOfferings(craftedRecipe);
        }
    }

    public override void ApplyTrigger(RecipeType triggeredRecipe)
    {
        base.ApplyTrigger(triggeredRecipe);
        if (triggeredRecipe == RecipeType.CompleteOmniTempleConstruction && !hasFinishedBuilding && buildProgress.IsFull())
        {
            hasFinishedBuilding = true;
            UpdateDisplayForLevel();
            SelectDefaultRecipes();
            GameManager.Instance.OnPlayerUpgradedBuilding(this);
            Menu.Instance.actionButtonPanel.TestForDisplayRebuild(this);
        }
    }

    /// <summary>
    /// Shows the finished or unfinished model.
    /// </summary>
    public override void UpdateDisplayForLevel()
    {
        if (entityComponent == null)
        {
            return;
        }
        OmniTempleComponent component = gameObject.GetComponentInChildren<OmniTempleComponent>();
        if (component == null)
        {
            return;
        }
        if (component.renderIncomplete != null)
        {
            component.renderIncomplete.SetActive(!hasFinishedBuilding);
        }
        if (component.renderComplete != null)
        {
            component.renderComplete.SetActive(hasFinishedBuilding);
        }
    }

    public override BuildingData GetData()
    {
        BuildingData data = base.GetData();
        data.SetFloat("buildProgress", buildProgress.currentValue);
        data.SetFloat("requests", requestCompletionCounter.currentValue);
        if (hasFinishedBuilding)
        {
            data.SetBool("finished", true);
        }
        return data;
    }

    protected override void LoadFromData(BuildingData data)
    {
        base.LoadFromData(data);
        buildProgress.InitializeValue(data.GetFloat("buildProgress"));
        requestCompletionCounter.InitializeValue(data.GetFloat("requests"));
        hasFinishedBuilding = data.GetBool("finished");
        UpdateDisplayForLevel();
    }
}
