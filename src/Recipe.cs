using System.Collections.Generic;

/// <summary>
/// The definition of one recipe: what goes in, what comes out, how long it takes and what unlocks
/// it. inputs and outputs are the editable counts; FinalizeMetadata derives the cached lists and
/// sets from them, so call it after any change.
/// </summary>
[System.Serializable]
public class Recipe
{
    /// <summary>
    /// A research recipe's purchase recipe sits this many enum values after it.
    /// </summary>
    public const int PurchaseOffset = 1000;

    public RecipeType type;
    public RecipeCategory category;
    public bool enabled = true;
    public float craftingTime;
    public int tradeLevel;

    public ItemList inputs;
    public ItemList outputs;
    public ItemList externallyRequiredResources;
    // An external resource is only looked for, not used up, unless this is set.
    public bool consumesExternalResource;

    public bool isInfiniteResearch;
    public bool isManuallyTriggered;
    public bool isOneOff;
    public bool hideWhenLocked;
    public bool suppressNotification;
    public bool provideCurrencyAtProductionStart;
    public string overrideLocalizationKey;
    // Unlocks: the research items needed first and the tech level needed.
    public List<ItemType> requiredResearch;
    public int requiredTechLevel;

    [System.NonSerialized]
    public List<ItemCount> cachedInput;
    [System.NonSerialized]
    public List<ItemCount> cachedOutput;
    [System.NonSerialized]
    public HashSet<ItemType> uniqueInputs;
    [System.NonSerialized]
    public HashSet<ItemType> uniqueOutputs;
    // Filled by Crafting.LoadDerivedData from the buildings that make this recipe.
    [System.NonSerialized]
    public List<TownSpecialty> linkedSpecialties;
    // Filled by Crafting.LoadDerivedData from Research's default requirements.
    [System.NonSerialized]
    public List<Requirement> requirements;

    public Recipe()
    {
        inputs = new ItemList();
        outputs = new ItemList();
        externallyRequiredResources = new ItemList();
        cachedInput = new List<ItemCount>();
        cachedOutput = new List<ItemCount>();
        uniqueInputs = GameUtility.ItemHashSet();
        uniqueOutputs = GameUtility.ItemHashSet();
        linkedSpecialties = new List<TownSpecialty>();
        requirements = new List<Requirement>();
    }

    public Recipe(RecipeType type) : this()
    {
        this.type = type;
    }

    public static Recipe GetCopy(Recipe source)
    {
        Recipe copy = new Recipe(source.type);
        copy.CopyFrom(source);
        return copy;
    }

    public static bool IsInfiniteResearch(RecipeType type)
    {
        Recipe recipe = Crafting.GetRecipe(type);
        return recipe != null && recipe.isInfiniteResearch;
    }

    public void Clear()
    {
        category = RecipeCategory.DefaultItem;
        enabled = true;
        craftingTime = 0f;
        tradeLevel = 0;
        inputs.Clear();
        outputs.Clear();
        externallyRequiredResources.Clear();
        consumesExternalResource = false;
        isInfiniteResearch = false;
        isManuallyTriggered = false;
        isOneOff = false;
        hideWhenLocked = false;
        suppressNotification = false;
        provideCurrencyAtProductionStart = false;
        overrideLocalizationKey = null;
        requiredResearch = null;
        requiredTechLevel = 0;
        linkedSpecialties.Clear();
        requirements.Clear();
        FinalizeMetadata();
    }

    /// <summary>
    /// Copies every value of the other recipe; the lists are copied, not shared. Requirements are
    /// shared, as they are read only.
    /// </summary>
    public void CopyFrom(Recipe other)
    {
        type = other.type;
        category = other.category;
        enabled = other.enabled;
        craftingTime = other.craftingTime;
        tradeLevel = other.tradeLevel;
        inputs.Clear();
        inputs.AddList(other.inputs);
        outputs.Clear();
        outputs.AddList(other.outputs);
        externallyRequiredResources.Clear();
        if (other.externallyRequiredResources != null)
        {
            externallyRequiredResources.AddList(other.externallyRequiredResources);
        }
        consumesExternalResource = other.consumesExternalResource;
        isInfiniteResearch = other.isInfiniteResearch;
        isManuallyTriggered = other.isManuallyTriggered;
        isOneOff = other.isOneOff;
        hideWhenLocked = other.hideWhenLocked;
        suppressNotification = other.suppressNotification;
        provideCurrencyAtProductionStart = other.provideCurrencyAtProductionStart;
        overrideLocalizationKey = other.overrideLocalizationKey;
        requiredResearch = other.requiredResearch == null ? null : new List<ItemType>(other.requiredResearch);
        requiredTechLevel = other.requiredTechLevel;
        linkedSpecialties.Clear();
        if (other.linkedSpecialties != null)
        {
            linkedSpecialties.AddRange(other.linkedSpecialties);
        }
        requirements.Clear();
        if (other.requirements != null)
        {
            requirements.AddRange(other.requirements);
        }
        FinalizeMetadata();
    }

    public void AddExternalResource(ItemCount itemCount)
    {
        if (externallyRequiredResources == null)
        {
            externallyRequiredResources = new ItemList();
        }
        externallyRequiredResources.AddItemCount(itemCount);
    }

    /// <summary>
    /// Replaces the inputs, for recipes whose cost changes with level.
    /// </summary>
    public void LoadDynamicInput(ItemList list)
    {
        inputs.Clear();
        inputs.AddList(list);
        FinalizeMetadata();
    }

    /// <summary>
    /// Rebuilds the cached lists and sets from inputs and outputs; zero counts are left out.
    /// </summary>
    public void FinalizeMetadata()
    {
        if (cachedInput == null) cachedInput = new List<ItemCount>();
        if (cachedOutput == null) cachedOutput = new List<ItemCount>();
        if (uniqueInputs == null) uniqueInputs = GameUtility.ItemHashSet();
        if (uniqueOutputs == null) uniqueOutputs = GameUtility.ItemHashSet();
        if (linkedSpecialties == null) linkedSpecialties = new List<TownSpecialty>();
        if (requirements == null) requirements = new List<Requirement>();
        if (externallyRequiredResources == null) externallyRequiredResources = new ItemList();

        cachedInput.Clear();
        uniqueInputs.Clear();
        foreach (KeyValuePair<ItemType, int> kvp in inputs.items)
        {
            if (kvp.Value != 0)
            {
                cachedInput.Add(new ItemCount(kvp.Key, kvp.Value));
                uniqueInputs.Add(kvp.Key);
            }
        }
        cachedOutput.Clear();
        uniqueOutputs.Clear();
        foreach (KeyValuePair<ItemType, int> kvp in outputs.items)
        {
            if (kvp.Value != 0)
            {
                cachedOutput.Add(new ItemCount(kvp.Key, kvp.Value));
                uniqueOutputs.Add(kvp.Key);
            }
        }
    }

    /// <summary>
    /// Ignored when the recipe costs nothing; otherwise each input decides its own source.
    /// </summary>
    public CostSource GetCostOverride()
    {
        if (cachedInput.Count == 0)
        {
            return CostSource.Ignored;
        }
        return CostSource.None;
    }

    /// <summary>
    /// Coins come from the player; utility counts (population, happiness) are checked but not
    /// spent, a base's linked house levels on the base itself; nearby resources come from the land;
    /// research, upgrades and new units are paid by the player; everything else comes out of the
    /// building making the recipe.
    /// </summary>
    public CostSource GetCostSource(ItemType t)
    {
        if (Item.IsCurrency(t))
        {
            return CostSource.FromPlayer;
        }
        if (t == ItemType.UtilityLinkedHouseUpgrades)
        {
            return CostSource.FromTarget;
        }
        if (Item.IsUtility(t))
        {
            return CostSource.FromMetadata;
        }
        if (externallyRequiredResources != null && externallyRequiredResources.Contains(t))
        {
            return CostSource.FromNaturalResources;
        }
        switch (category)
        {
            case RecipeCategory.Research:
            case RecipeCategory.ResearchPurchase:
            case RecipeCategory.Upgrade:
            case RecipeCategory.Agent:
                return CostSource.FromPlayer;
        }
        return CostSource.FromTarget;
    }

    /// <summary>
    /// The first output's label, or the recipe's own text when it has no output.
    /// </summary>
    public string GenericLabel()
    {
        if (cachedOutput.Count > 0)
        {
            return TextDisplay.LabelForItem(cachedOutput[0].itemType);
        }
        return TextDisplay.Text("Recipe" + type.ToString());
    }

    /// <summary>
    /// The item that stands for the recipe: its first output, else its first input.
    /// </summary>
    public ItemType IconItem()
    {
        if (cachedOutput.Count > 0)
        {
            return cachedOutput[0].itemType;
        }
        if (cachedInput.Count > 0)
        {
            return cachedInput[0].itemType;
        }
        return ItemType.None;
    }

    public override string ToString()
    {
        return "Recipe " + type + " " + Data.PrintedList(cachedInput) + " > " + Data.PrintedList(cachedOutput);
    }
}
