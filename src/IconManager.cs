using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Finds the icon for anything the interface shows: items, buildings, structures, tools, settings
/// and states. Icons are the sprites set on the prefab, found by name (for example "ItemWood" or
/// "BuildingBase"); an item with a custom icon from the rules uses that. An icon the prefab does
/// not have is made once as a blank placeholder under the same name, so every lookup gives a
/// sprite. Must exist before the prefab manager, which reads icons as it starts.
/// </summary>
public class IconManager : MonoBehaviour
{
	static private IconManager instance;
	public static IconManager Instance { get { return instance; } }

	/// <summary>
	/// Icons found by their names.
	/// </summary>
	public List<Sprite> sprites;

	// Icons the interface uses directly.
	public Sprite accessInput;
	public Sprite accessOutput;
	public Sprite actionBuild;
	public Sprite actionRemoveResource;
	public Sprite actionUnpause;
	public Sprite activeStateOff;
	public Sprite activeStateOn;
	public Sprite advanceTutorial;
	public Sprite affinity;
	public Sprite agentSleep;
	public Sprite alertThoughtBubble;
	public Sprite baseBuilding;
	public Sprite basicAlert;
	public Sprite caratDown;
	public Sprite caratUp;
	public Sprite categoryBlockComputational;
	public Sprite categoryBlockLogistic;
	public Sprite checkboxOff;
	public Sprite checkboxOn;
	public Sprite chute;
	public Sprite cloth;
	public Sprite crown;
	public Sprite dropoff;
	public Sprite enchantedBook;
	public Sprite filterSchoolKnowledge;
	public Sprite happiness16;
	public Sprite happinessGeneral;
	public Sprite happinessSpeedBoost;
	public Sprite healthPotion;
	public Sprite house;
	public Sprite inventory;
	public Sprite itemTooltipHarvestSource;
	public Sprite itemTooltipProducingBuilding;
	public Sprite itemTooltipResearchUnlock;
	public Sprite itemTooltipSellableValue;
	public Sprite locked;
	public Sprite market;
	public Sprite menuQuestionMark;
	public Sprite mergeRatioLeft;
	public Sprite mergeRatioRight;
	public Sprite mergeRatioStraight;
	public Sprite move;
	public Sprite omnistone;
	public Sprite pickaxe;
	public Sprite pickup;
	public Sprite plank;
	public Sprite powerElementalAir;
	public Sprite powerElementalEarth;
	public Sprite powerElementalFire;
	public Sprite powerElementalWater;
	public Sprite powerMana;
	public Sprite powerSteam;
	public Sprite rail;
	public Sprite research;
	public Sprite ringFire;
	public Sprite satisfactionCheckmark;
	public Sprite signalTag;
	public Sprite specialtyModifier;
	public Sprite splitterRatioLeft;
	public Sprite splitterRatioRight;
	public Sprite splitterRatioStraight;
	public Sprite star;
	public Sprite steamBoost;
	public Sprite steamPipe;
	public Sprite steamPipeItem;
	public Sprite steamTrainEngine;
	public Sprite techLevel;
	public Sprite terrainFarmland;
	public Sprite treePlanter;
	public Sprite tutorial;
	public Sprite upgrade;
	public Sprite water;
	public Sprite waterBlock;
	public Sprite waterPipeItem;
	public Sprite workUnits;
	public Sprite worker;

	readonly Dictionary<string, Sprite> spritesByName = new Dictionary<string, Sprite>();
	static readonly Dictionary<string, Sprite> placeholders = new Dictionary<string, Sprite>();
	static readonly Dictionary<long, Sprite> cachedItemSprites = new Dictionary<long, Sprite>();

	void Awake()
	{
		instance = this;
		spritesByName.Clear();
		if (sprites != null)
		{
			foreach (Sprite sprite in sprites)
			{
				if (sprite != null && !string.IsNullOrEmpty(sprite.name))
				{
					spritesByName[sprite.name] = sprite;
				}
			}
		}
		cachedItemSprites.Clear();
	}

	/// <summary>
	/// The prefab's sprite of that name, or the blank placeholder made for it.
	/// </summary>
	public static Sprite Named(string name)
	{
		if (instance != null && instance.spritesByName.TryGetValue(name, out Sprite sprite))
		{
			return sprite;
		}
		if (!placeholders.TryGetValue(name, out sprite))
		{
			sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
			sprite.name = name;
			placeholders[name] = sprite;
		}
		return sprite;
	}

	/// <summary>
	/// The icon for any value the menus hold; an enum value not covered below is looked up as its
	/// type name followed by its own name.
	/// </summary>
	public static Sprite GetSprite(object obj)
	{
		switch (obj)
		{
			case null:
				return SpriteForNoneItem();
			case Sprite sprite:
				return sprite;
			case ItemType itemType:
				return SpriteForItem(itemType);
			case EntityId entityId:
				return SpriteForEntity(entityId);
			case BuildingType buildingType:
				return SpriteForBuilding(buildingType);
			case StructureType structureType:
				return SpriteForStructure(structureType);
			case Recipe recipe:
				return SpriteForRecipe(recipe);
			case CursorTool cursorTool:
				return SpriteForCursorTool(cursorTool);
			case FarmingAction farmingAction:
				return SpriteForFarmAction(farmingAction);
			case TerrainType terrainType:
				return SpriteForTerrainType(terrainType);
			case AccessType accessType:
				return SpriteForAccess(accessType);
			case LogicGateType logicGateType:
				return SpriteForLogic(logicGateType);
			case AgentTriggerType triggerType:
				return SpriteForTriggerType(triggerType);
			case bool toggleState:
				return SpriteForToggleState(toggleState);
			case Enum value:
				return Named(value.GetType().Name + value);
			default:
				return Named(obj.GetType().Name);
		}
	}

	/// <summary>
	/// An item's custom icon from the rules when it has one, otherwise its named icon.
	/// </summary>
	public static Sprite SpriteForItem(ItemType itemType)
	{
		if (itemType == ItemType.None)
		{
			return SpriteForNoneItem();
		}
		if (Crafting.cachedItemDefs != null && Crafting.cachedItemDefs.TryGetValue(itemType, out ItemDef def) && def != null && def.sprite != null)
		{
			return def.sprite;
		}
		return Named("Item" + itemType);
	}

	/// <summary>
	/// The item's icon with its filter marks; each item and flag pair is made once.
	/// </summary>
	public static Sprite CachedSpriteForItem(ItemType itemType, int filterFlags)
	{
		if (filterFlags == 0)
		{
			return SpriteForItem(itemType);
		}
		long key = ((long)itemType << 32) | (uint)filterFlags;
		if (!cachedItemSprites.TryGetValue(key, out Sprite sprite))
		{
			sprite = Named("Item" + itemType + "Filter" + filterFlags);
			cachedItemSprites[key] = sprite;
		}
		return sprite;
	}

	public static Sprite SpriteForNoneItem()
	{
		return Named("ItemNone");
	}

	/// <summary>
	/// What a resource yields, shown with its harvest mark.
	/// </summary>
	public static Sprite SpriteForItemYield(ItemType itemType)
	{
		return Named("Yield" + itemType);
	}

	public static Sprite SpriteForNaturalResource(ItemType itemType)
	{
		return Named("NaturalResource" + itemType);
	}

	public static Sprite SpriteForNaturalResource(NaturalResource resource)
	{
		return Named("NaturalResource" + resource);
	}

	public static Sprite SpriteForMiningLayer(ItemType itemType)
	{
		return Named("MiningLayer" + itemType);
	}

	public static Sprite SpriteForSellCategory(ItemType category)
	{
		if (category == ItemType.None)
		{
			return SpriteForNoneItem();
		}
		return Named("SellCategory" + category);
	}

	public static Sprite SpriteForEntity(EntityId entityId)
	{
		switch (entityId.type)
		{
			case EntityType.None:
				return SpriteForNoneItem();
			case EntityType.Building:
				return SpriteForBuilding(entityId.AsBuilding);
			case EntityType.Structure:
				return SpriteForStructure(entityId.AsStructure);
			case EntityType.Item:
			case EntityType.ItemConveyor:
				return SpriteForItem(entityId.AsItem);
			case EntityType.CursorTool:
				return SpriteForCursorTool(entityId.AsCursorTool);
			case EntityType.FarmingAction:
				return SpriteForFarmAction(entityId.AsFarmingAction);
			case EntityType.Terrain:
				return SpriteForTerrainType(entityId.AsTerrain);
			case EntityType.AccessType:
				return SpriteForAccess(entityId.AsAccessType);
			case EntityType.WorkerShirt:
				return SpriteForWorkerShirt(entityId.AsWorkerShirt);
			case EntityType.WorkerSkin:
				return SpriteForWorkerSkin(entityId.AsWorkerSkin);
			case EntityType.WorkerHairStyle:
				return SpriteForWorkerHairStyle(entityId.AsWorkerHairStyle);
			case EntityType.WorkerHairColor:
				return SpriteForWorkerHairColor(entityId.AsWorkerHairColor);
			case EntityType.Recipe:
				return Named("Recipe" + entityId.AsRecipe);
			case EntityType.NaturalResource:
				return SpriteForNaturalResource(entityId.AsNaturalResource);
			case EntityType.TownSpecialty:
				return Named("TownSpecialty" + entityId.AsTownSpecialty);
			default:
				return Named("PlayerAction" + entityId.AsPlayerAction);
		}
	}

	public static Sprite SpriteForBuilding(BuildingType buildingType)
	{
		return Named("Building" + buildingType);
	}

	public static Sprite SpriteForStructure(StructureType structureType)
	{
		return Named("Structure" + structureType);
	}

	/// <summary>
	/// A recipe shows its first output; one without outputs has an icon of its own.
	/// </summary>
	public static Sprite SpriteForRecipe(Recipe recipe)
	{
		if (recipe == null)
		{
			return SpriteForNoneItem();
		}
		if (recipe.outputs != null)
		{
			foreach (KeyValuePair<ItemType, int> output in recipe.outputs.items)
			{
				return SpriteForItem(output.Key);
			}
		}
		return Named("Recipe" + recipe.type);
	}

	public static Sprite SpriteForBaseLevel(int level)
	{
		return Named("BaseLevel" + level);
	}

	public static Sprite SpriteForBuildCategory(BuildCategoryType category)
	{
		return Named("BuildCategory" + category);
	}

	public static Sprite SpriteForCursorTool(CursorTool tool)
	{
		return Named("CursorTool" + tool);
	}

	public static Sprite SpriteForFarmAction(FarmingAction action)
	{
		return Named("FarmingAction" + action);
	}

	public static Sprite SpriteForTerrainType(TerrainType terrainType)
	{
		return Named("Terrain" + terrainType);
	}

	public static Sprite SpriteForAccess(AccessType accessType)
	{
		return Named("Access" + accessType);
	}

	/// <summary>
	/// The mark shown on a connector's preview block.
	/// </summary>
	public static Sprite SpriteForConnectorAccess(AccessType accessType)
	{
		return Named("ConnectorAccess" + accessType);
	}

	public static Sprite SpriteForAlert(EntityAlertType alertType)
	{
		return Named("Alert" + alertType);
	}

	public static Sprite SpriteForAttribute(DataOverlayAttribute attribute)
	{
		return Named("DataOverlay" + attribute);
	}

	public static Sprite SpriteForBehavior(BehaviorType behaviorType)
	{
		return Named("Behavior" + behaviorType);
	}

	public static Sprite SpriteForFilterLogicSetting(FilterLogicSetting setting)
	{
		return Named("FilterLogic" + setting);
	}

	public static Sprite SpriteForFilterPackageSetting(FilterPackageSetting setting)
	{
		return Named("FilterPackage" + setting);
	}

	public static Sprite SpriteForLogic(LogicGateType gateType)
	{
		return Named("Logic" + gateType);
	}

	public static Sprite SpriteForTriggerType(AgentTriggerType triggerType)
	{
		return Named("Trigger" + triggerType);
	}

	public static Sprite SpriteForToggleState(bool isOn)
	{
		if (instance != null)
		{
			Sprite sprite = isOn ? instance.checkboxOn : instance.checkboxOff;
			if (sprite != null)
			{
				return sprite;
			}
		}
		return Named(isOn ? "CheckboxOn" : "CheckboxOff");
	}

	public static Sprite SpriteForWorkerShirt(WorkerShirt shirt)
	{
		return Named("WorkerShirt" + shirt);
	}

	public static Sprite SpriteForWorkerSkin(WorkerSkin skin)
	{
		return Named("WorkerSkin" + skin);
	}

	public static Sprite SpriteForWorkerHairStyle(WorkerHairStyle hairStyle)
	{
		return Named("WorkerHairStyle" + hairStyle);
	}

	public static Sprite SpriteForWorkerHairColor(WorkerHairColor hairColor)
	{
		return Named("WorkerHairColor" + hairColor);
	}

	/// <summary>
	/// The sprite's own texture when it covers the whole of it, otherwise a copy of the sprite's
	/// part of the texture.
	/// </summary>
	public static Texture2D TextureFromSprite(Sprite sprite)
	{
		if (sprite == null || sprite.texture == null)
		{
			return null;
		}
		Texture2D source = sprite.texture;
		Rect rect = sprite.textureRect;
		int width = Mathf.RoundToInt(rect.width);
		int height = Mathf.RoundToInt(rect.height);
		if (width == source.width && height == source.height)
		{
			return source;
		}
		var texture = new Texture2D(width, height);
		int x0 = Mathf.RoundToInt(rect.x);
		int y0 = Mathf.RoundToInt(rect.y);
		for (int y = 0; y < height; y++)
		{
			for (int x = 0; x < width; x++)
			{
				texture.SetPixel(x, y, source.GetPixel(x0 + x, y0 + y));
			}
		}
		texture.Apply();
		return texture;
	}
}
