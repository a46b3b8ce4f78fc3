/*
 * FarmingActionDef holds a farming action's type, an enabled flag that starts true, and a cost
 * list. FarmingAssessment gathers the inputs for producing one item: which aids are present,
 * terrain compatibility and the affinity item with its percent. CalcMetadata then sets bonus
 * weights by item category and an affinity multiplier, and CalcYield combines these into an
 * integer yield. Callers fill the input fields before calling CalcMetadata, and yield is valid
 * only after that call.
 */
using UnityEngine;


public class FarmingActionDef
{
    public FarmingAction type;
    public bool enabled;
    public readonly ItemList cost;

    public FarmingActionDef(FarmingAction type)
    {
        this.type = type;
        enabled = true;
        cost = new ItemList();
    }
}

public class FarmingAssessment
{
    public ItemType itemType;
    public int baseline;
    public bool farmTile;
    public bool treePlanter;
    public bool water;
    public bool fertilizer;
    public bool pickaxe;

    public ItemType affinityItem;
    public int affinityValue;

    public int yield;

    public float affinityPercent;

    // Metadata
    public TerrainType terrainType;
    public bool terrainCompatibility;
    public bool isUnderground;
    public float actualAffinityMultiplier;
    public float waterBonus;
    public float fertilizerBonus;
    public float farmlandBonus;
    public float treePlanterBonus;
    public float potentialAffinityMultiplier;
    public float pickaxeBonus;

	// Metadata Logic
	public void CalcMetadata()
	{
        // Incompatible terrain clears the water flag. CalcYield returns 0 in that case anyway.
        if(terrainCompatibility == false)
        {
            water = false;
        }

        baseline = ItemSource.GetDefaultYield(this.itemType);

        treePlanterBonus = 0f;
        // Categories are tested in order: mine output, forester output, farm output, then Fish. An
        // item that matches none of them keeps whatever bonus and multiplier values the fields
        // already held.
        if (Item.MatchesFilterCache(this.itemType, ItemType.FilterMineOutput))
        {
            farmlandBonus = 0;
            waterBonus = 0;
            fertilizerBonus = 0;
            // Underground mine output gains from the pickaxe but not from affinity. Surface mine
            // output gains from affinity but not from the pickaxe.
            if (isUnderground)
            {
                potentialAffinityMultiplier = 0;
                pickaxeBonus = 4f;
            }
            else
            {
                pickaxeBonus = 0;
                potentialAffinityMultiplier = 4f;
            }
        }
        else if (Item.MatchesFilterCache(this.itemType, ItemType.FilterForesterOutput))
        {
            treePlanterBonus = 1f;
            pickaxeBonus = 0f;
            farmlandBonus = 0f;
            waterBonus = 0f;
            fertilizerBonus = 0f;
            potentialAffinityMultiplier = 4f;
        }
        else if (Item.MatchesFilterCache(this.itemType, ItemType.FilterFarmOutput))
        {
            pickaxeBonus = 0;
            potentialAffinityMultiplier = 4f;
            if (this.itemType == ItemType.CactusFruit)
            {
                farmlandBonus = 0;
                waterBonus = 0;
                fertilizerBonus = 0;
            }
            else if (this.itemType == ItemType.Tomato || this.itemType == ItemType.Cotton)
            {
                farmlandBonus = 0.5f;
                waterBonus = 1;
                fertilizerBonus = 0.5f;
            }
            else if (this.itemType == ItemType.Sugar)
            {
                farmlandBonus = 0.5f;
                waterBonus = 2;
                fertilizerBonus = 0.5f;
                potentialAffinityMultiplier = 2f;
            }
            else if (this.itemType == ItemType.Grain)
            {
                farmlandBonus = 1;
                waterBonus = 0.5f;
                fertilizerBonus = 0.5f;
                potentialAffinityMultiplier = 2f;
            }
            else
            {
                farmlandBonus = 1;
                waterBonus = 0.5f;
                fertilizerBonus = 0.5f;
            }
        }
        else if (this.itemType == ItemType.Fish)
        {
            treePlanterBonus = 0f;
            pickaxeBonus = 0f;
            farmlandBonus = 0f;
            waterBonus = 0f;
            fertilizerBonus = 0f;
            potentialAffinityMultiplier = 0;
        }

        actualAffinityMultiplier = 1;
        // Affinity applies only when the affinity item is this item. Example: a potential of 4 and
        // an affinityPercent of 0.5 give Lerp(1, 4, 0.5) = 2.5. Mathf.Lerp clamps the percent to
        // the range 0 to 1.
        if (affinityItem == this.itemType && potentialAffinityMultiplier > 1)
        {
            actualAffinityMultiplier = Mathf.Lerp(1, potentialAffinityMultiplier, affinityPercent);
        }

        CalcYield();
    }

    private void CalcYield()
    {
        if (!terrainCompatibility)
        {
            this.yield = 0;
            return;
        }
        // Bonuses add to a base of 1 instead of multiplying. For example, a default crop with
        // farmland, water and fertilizer gets 1 + 1 + 0.5 + 0.5 = 3 times the baseline.
        float bonus = 1;
        if (farmTile)
        {
            bonus += farmlandBonus;
        }
        if (treePlanter)
        {
            bonus += treePlanterBonus;
        }
        if (water)
        {
            bonus += waterBonus;
        }

        if (fertilizer)
        {
            bonus += fertilizerBonus;
        }

        if (pickaxe)
        {
            bonus += pickaxeBonus;
        }

        float yield = (this.baseline * bonus);

        if (actualAffinityMultiplier > 1f)
        {
            yield *= actualAffinityMultiplier;
        }

        int knowledgeLevel = Research.LevelOfKnowledge(ItemType.KnowledgeCropYield);
        if (knowledgeLevel > 0)
        {
            // Example: baseline 2 with bonus 3 gives 6. Affinity 2.5 raises that to 15, and
            // knowledge level 1 adds 50% for 22.5, which rounds up to 23.
            float knowledgeBonus = knowledgeLevel * .50f;  // 50% per level
            float offsetBonus = yield * knowledgeBonus;
            yield += offsetBonus;
        }

        // Rounding up means any positive fractional yield produces at least 1.
        this.yield = (int)Mathf.Ceil(yield);
    }
}
