/*
 * Holds one entity's overrides of its definition, where a null field or a missing rules key means
 * the default applies. IsPropertyModified reads that state and ResetPropertyToDefault restores it,
 * while the Clear, SetEmpty, Enable and Disable methods set values and leave the property marked
 * as modified. Properties without their own field live in rules. The icon is kept as encoded bytes
 * and as a sprite built from them.
 */
using System.Collections.Generic;
using UnityEngine;

public class EntityOverride
{
	public EntityId entityId;

	public string name;

	public PropertyItem<bool> enabled;

	public ItemList cost;

	public ItemList inputs;

	public ItemList outputs;

	public ItemList sellValue;

	public PropertyItem<float> productionTime;

	public List<int> recipes;

	public byte[] iconTextureBytes;

	public Sprite sprite;

	public Dictionary<CreateGameProperty, object> rules;

	public bool isIconSpriteStale;

	/// <summary>
	/// A null enabled counts as enabled; only an explicit false value disables the entity.
	/// </summary>
	public bool isEnabled => enabled == null || enabled.value;

	public EntityOverride()
	{
	}

	public EntityOverride(EntityId id)
	{
		entityId = id;
	}

	/// <summary>
	/// An empty list still counts as modified. The icon checks sprite rather than iconTextureBytes,
	/// so bytes not yet turned into a sprite do not count.
	/// </summary>
	public bool IsPropertyModified(CreateGameProperty property)
	{
		switch (property)
		{
		case CreateGameProperty.ObjectPropertyCost:
			return null != cost;
		case CreateGameProperty.ObjectPropertyInput:
			return null != inputs;
		case CreateGameProperty.ObjectPropertySellValue:
			return sellValue != null;
		case CreateGameProperty.ObjectPropertyOutput:
			return null != outputs;
		case CreateGameProperty.ObjectPropertyName:
			return null != name;
		case CreateGameProperty.ObjectPropertyIcon:
			return null != sprite;
		case CreateGameProperty.ObjectPropertyEnabled:
			return enabled != null;
		case CreateGameProperty.ObjectPropertyPotentialRecipes:
			return recipes != null;
		case CreateGameProperty.ObjectPropertyProductionTime:
			return productionTime != null;
		default:
			if (rules != null)
			{
				return rules.ContainsKey(property);
			}
			return false;
		}
	}

	/// <summary>
	/// Lists are cleared before being dropped, so code still holding the same ItemList sees it
	/// empty.
	/// </summary>
	public void ResetPropertyToDefault(CreateGameProperty targetProperty)
	{
		switch (targetProperty)
		{
		case CreateGameProperty.ObjectPropertyCost:
			cost?.Clear();
			cost = null;
			break;
		case CreateGameProperty.ObjectPropertyInput:
			inputs?.Clear();
			inputs = null;
			break;
		case CreateGameProperty.ObjectPropertySellValue:
			sellValue?.Clear();
			sellValue = null;
			break;
		case CreateGameProperty.ObjectPropertyOutput:
			outputs?.Clear();
			outputs = null;
			break;
		case CreateGameProperty.ObjectPropertyName:
			name = null;
			break;
		// Both go, or a later LoadIconSpriteFromTextureBytes would rebuild the icon from the
		// bytes.
		case CreateGameProperty.ObjectPropertyIcon:
			sprite = null;
			iconTextureBytes = null;
			break;
		case CreateGameProperty.ObjectPropertyEnabled:
			enabled = null;
			break;
		case CreateGameProperty.ObjectPropertyPotentialRecipes:
			recipes?.Clear();
			recipes = null;
			break;
		case CreateGameProperty.ObjectPropertyProductionTime:
			productionTime = null;
			break;
		default:
			rules?.Remove(targetProperty);
			break;
		}
	}

	/// <summary>
	/// Empties the list but keeps it, so the property stays modified with no items; rules values
	/// that are not an ItemList are left alone.
	/// </summary>
	public void ClearCost(CreateGameProperty targetProperty)
	{
		switch (targetProperty)
		{
		case CreateGameProperty.ObjectPropertyCost:
			cost?.Clear();
			return;
		case CreateGameProperty.ObjectPropertyInput:
			inputs?.Clear();
			return;
		case CreateGameProperty.ObjectPropertyOutput:
			outputs?.Clear();
			return;
		case CreateGameProperty.ObjectPropertySellValue:
			sellValue?.Clear();
			return;
		}
		if (rules != null && rules.TryGetValue(targetProperty, out var value) && value is ItemList itemList)
		{
			itemList.Clear();
		}
	}

	/// <summary>
	/// Makes the property an explicit empty list, creating it if missing; for rules, an existing
	/// ItemList is emptied and any other value is replaced by a new empty list.
	/// </summary>
	public void SetEmptyCost(CreateGameProperty targetProperty)
	{
		switch (targetProperty)
		{
		case CreateGameProperty.ObjectPropertyCost:
			if (cost == null)
			{
				cost = new ItemList();
				return;
			}
			cost.Clear();
			return;
		case CreateGameProperty.ObjectPropertyInput:
			if (inputs == null)
			{
				inputs = new ItemList();
				return;
			}
			inputs.Clear();
			return;
		case CreateGameProperty.ObjectPropertySellValue:
			if (sellValue == null)
			{
				sellValue = new ItemList();
				return;
			}
			sellValue.Clear();
			return;
		case CreateGameProperty.ObjectPropertyOutput:
			if (outputs == null)
			{
				outputs = new ItemList();
				return;
			}
			outputs.Clear();
			return;
		}
		if (rules != null && rules.TryGetValue(targetProperty, out var value) && value is ItemList itemList)
		{
			itemList.Clear();
		}
		else
		{
			SetEntityRule(targetProperty, new ItemList());
		}
	}

	/// <summary>
	/// Null entries, count 0 and item type 0 are skipped; the list is created through ref on the
	/// first real entry, so AddCost(e, ref cost) sets the field itself.
	/// </summary>
	public void AddCost(CostEntry e, ref ItemList targetList)
	{
		if (e != null && e.count != 0 && e.itemType != 0)
		{
			if (targetList == null)
			{
				targetList = new ItemList();
			}
			targetList.AddItem(e.itemType, e.count);
		}
	}

	public void LoadIconSpriteFromTextureBytes()
	{
		if (iconTextureBytes != null)
		{
			// 2x2 is only a starting size; LoadImage resizes the texture to the decoded image.
			Texture2D texture2D = new Texture2D(2, 2);
			texture2D.LoadImage(iconTextureBytes);
			Sprite sprite = Sprite.Create(texture2D, new Rect(0f, 0f, texture2D.width, texture2D.height), new Vector2(0.5f, 0.5f));
			this.sprite = sprite;
			isIconSpriteStale = false;
		}
	}

	public bool TryGetEntityRule(CreateGameProperty p, out object obj)
	{
		obj = null;
		if (rules == null)
		{
			return false;
		}
		return rules.TryGetValue(p, out obj);
	}

	public void SetEntityRule(CreateGameProperty p, object obj)
	{
		GetOrCreateEntityRules()[p] = obj;
	}

	public Dictionary<CreateGameProperty, object> GetOrCreateEntityRules()
	{
		if (rules == null)
		{
			rules = new Dictionary<CreateGameProperty, object>(new CreateGamePropertyComparer());
		}
		return rules;
	}

	public void Disable()
	{
		if (enabled == null)
		{
			enabled = new PropertyItem<bool>(initialValue: false);
		}
		else
		{
			enabled.InitializeValue(false);
		}
	}

	public void Enable()
	{
		if (enabled == null)
		{
			enabled = new PropertyItem<bool>(initialValue: true);
		}
		else
		{
			enabled.InitializeValue(true);
		}
	}

	/// <summary>
	/// The first change seeds the list with the building's default recipes, so toggling one recipe
	/// keeps the others; with no default entry the list starts empty.
	/// </summary>
	public void SetAvailableRecipeState(BuildingType b, RecipeType recipeType, bool nextState)
	{
		if (recipes == null)
		{
			recipes = new List<int>();
			if (Data.Instance.defaultBuildingRecipes.TryGetValue(b, out var value))
			{
				foreach (RecipeType item in value)
				{
					recipes.Add((int)item);
				}
			}
		}
		// Add does not check for an existing entry, and Remove drops only the first match.
		if (nextState)
		{
			recipes.Add((int)recipeType);
		}
		else
		{
			recipes.Remove((int)recipeType);
		}
	}
}
