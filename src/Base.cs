using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// The Base building is both the foundation of a town & the heart of a market.
//  * Markets are the main features that coordinate NPCs & make towns
//      "come alive". Except for the starting base, Bases cannot be built
//      outside the NPCs building influence radius. That is, the places
//      NPCs can walk normally.
//  * There is only one type of Base, with many upgrades.
public class Base : Building {
	// This gets its own progress increment to continuously add to the Temple job.
	public ProgressValueCounter omniTempleOutputCounter;
	
	// Normally None, this is a specialty indicating the
	//  most popular associated resource.
	public PropertyItem<TownSpecialty> townSpecialty;
	
	public bool isPrimaryStorage;
	public HouseNetwork townNetwork;
	public int townHappinessCurrent;
	public int townHappinessMax;

	// Index of the base as the player creates new towns
	public int townIndex;

	public HashSet<GridPos> townRoadPositions;
	public HashSet<GridPos> rawTownPositions;
	// This caches the actual houses linked to the market, so we don't need to compute this each frame.
	public HashSet<GridPos> actualTownPositions;
	
	public int linkedHouseLevels;
	public bool hasConfirmedSpecialty;
	public int primaryUpgradeCountActive;

	public override void AwakeEntity() {
		base.AwakeEntity();
		omniTempleOutputCounter = new ProgressValueCounter();
		omniTempleOutputCounter.maxValue = 1000;
		cachedInfluenceNetwork = new HashSet<GridPos>();
		cachedFootprint = new HashSet<GridPos>();
		townRoadPositions = new HashSet<GridPos>();
		rawTownPositions = new HashSet<GridPos>();
		actualTownPositions = new HashSet<GridPos>();
		townSpecialty = new PropertyItem<TownSpecialty>(OnTownSpecialtyChanged);
		townNetwork = new HouseNetwork();
	}

	public override string DetailText() {
		// Show the upgrade level & such if upgrading
		if (primaryUpgradeCountActive < primaryUpgradeCount) {
			return TextDisplay.FormattedLevelAbbreviation(
				TextDisplay.LabelForItem(ItemType.UtilityLinkedHouseUpgrades) + " = ",
				primaryUpgradeCountActive + 1);
		} else {
			return string.Empty;
		}
	}

	// We are tracking the linked houses via influence range, so we need
	//  to just use GetInfluencePositions & GetBuildingFootprint.
	protected override void PerformCalcLinkedPositions() {
		if (GameManager.allowBasesToJoinMarkets) {
			Building.LoadBuildingFootprint(type, cachedFootprint, block.Position, 0);
			LoadBaseInfluenceGrid(cachedInfluenceNetwork, block.Position, primaryUpgradeCount);
		}
		// The network is marked fresh even when bases may not join markets, so it is not
		// recomputed again each frame.
		isCachedNetworkStale = false;
	}
	
	public static int MaxInfluenceRadius(int baseUpgradeCount) {
		// The reach grows by 3 cells per upgrade, so 0 upgrades gives 25 and 4 upgrades give 37.
		return 25 + baseUpgradeCount * 3;
	}
	// Distance squared computed since we're comparing with another squared distance.
	public static int MaxInfluenceRadiusSqr(int baseUpgradeCount) {
		int rad = MaxInfluenceRadius(baseUpgradeCount);
		// Subtracting one turns the <= test a caller makes into a strict < on the true radius.
		// With no upgrades the radius is 25, so this returns 624 and a cell at squared distance
		// 625 falls outside.
		return rad * rad - 1; // Looking for distance strictly <
	}
	public static void LoadBaseInfluenceGrid(HashSet<GridPos> targetList, GridPos origin,
		int numUpgrades
	) {
		int maxSqrRadius = MaxInfluenceRadiusSqr(numUpgrades);

		// This reuses one shared search condition and overwrites its origin and radius, so the
		// search must run before anything else changes that condition.
		NavSearchConditionMarketPath condition = NavManager.Instance.searchConditionBase;
		condition.origin = origin;
		condition.maxSqrRadius = maxSqrRadius;
		NavManager.Instance.PerformLoadNavPositionsWithCondition(condition, targetList);
	}
	
	protected override EntityAlertType GetCurrentEntityAlertState() {
		if (GameManager.Instance.currentFileSource == FileSource.StreamingTutorial) {
			// Suppress alerts during the tutorial.
			return base.GetCurrentEntityAlertState();
		}
		
		// Utility costs are checked against this building's own stock; all other items are checked
		// against the player's stock. Any one shortfall stops the alert.
		if (Crafting.upgradeLevels.TryGetValue(RecipeType.UpgradeBase, out List<ItemList> baseUpgrades)) {
			int nextLevel = LevelOfUpgrade(RecipeType.UpgradeBase);
			if (nextLevel < baseUpgrades.Count) {
				var baseRequirements = baseUpgrades[nextLevel];

				bool canBuildNextLevel = true;
				foreach (var kv in baseRequirements.items) {
					if (Item.IsUtility(kv.Key)) {
						if (!CanAfford(kv.Key, kv.Value)) {
							canBuildNextLevel = false;
							break;
						}
					} else if (!GameManager.CanPlayerAfford(kv.Key, kv.Value)) {
						canBuildNextLevel = false;
						break;
					}
				}

				if (canBuildNextLevel) {
					return EntityAlertType.UpgradeReady;
				}
			}
		}

		// The specialty alert is checked only when no upgrade is ready, because the upgrade alert
		// returns first.
		if (townSpecialty.value == TownSpecialty.None && !hasConfirmedSpecialty) {
			foreach (var kv in Crafting.townSpecialtyDefs) {
				if (kv.Value.enabled && kv.Key != TownSpecialty.None) {
					if (GetSpecialtyAvailability(kv.Key) == BuildObjectAvailability.Available) {
						return EntityAlertType.NoSpecialty;
					}
				}
			}
		}
		
		return base.GetCurrentEntityAlertState();
	}

	public override void OnUpgraded() {
		base.OnUpgraded();
		UpdateDisplayForLevel();
		// The influence reach depends on the upgrade count, so the cached network must be rebuilt
		// after an upgrade.
		isCachedNetworkStale = true;

		// Include this market in the current network, and recompute outputs
		TileHighlightManager.Instance.areStaticHighlightsStale = true;
		// Propagates changes when a market is upgraded, or built
		//  so houses & markets in range can all find the new network
		BlockManager.Instance.isHouseMarketRoadNetworkActuallyStale = true;
		// The metadata queue runs at once so houses and markets see the new network before the
		// stat update below.
		BlockManager.Instance.ProcessMetadataQueue();
		
		if (!GameManager.Instance.creativeMode) {
			// The upgrade level is zero-based, but the stat is one-based.
			int highBaseLevel = LevelOfUpgrade(RecipeType.UpgradeBase) + 1;
			Platform.Instance.SetStat(StatType.MaxBaseLevel, highBaseLevel);
		}
	}

	public override void CalcLocalMetadata() {
		base.CalcLocalMetadata();
		UpdateDisplayForLevel();
	}

	protected override void OnCreatedFromCursor(BuildingType createdType) {
		base.OnCreatedFromCursor(createdType);

		if (parentBaseBuilding != null) {
			parentBaseBuilding.townNetwork.OnJoinedNetwork(this);
		}

		// This local hides the field until it is assigned below; the loop must not read the field
		// for this base.
		int townIndex = 0;
		// The new index is one past the highest index held by any other base, so gaps left by
		// removed towns are not filled. With indices 0 and 3 in use, the new town gets 4.
		foreach (Base b in BuildingManager.Instance.cachedBases) {
			// Take one past the highest townIndex in use.
			if (b != this && b.townIndex >= townIndex) {
				townIndex = b.townIndex + 1;
			}
		}
		this.townIndex = townIndex;

		// Starting a new town resets the stat.
		Platform.Instance.SetStat(StatType.MaxBaseLevel, 1);
	}

	public override BuildingData GetData() {
		var data = base.GetData();
		// Zero and default values are not written. Loading reads missing keys through GetInt and
		// GetBool, so it must treat absent keys as zero or false for this to round-trip.
		if (omniTempleOutputCounter.currentValue > 0) {
			data.SetInt("omniOutput", Mathf.RoundToInt((float)omniTempleOutputCounter.currentValue));
		}
		if (townSpecialty.value != TownSpecialty.None) {
			data.SetInt("ts", (int)townSpecialty.value);
		}
		if (townIndex > 0) {
			data.SetInt("townIndex", townIndex);
		}
		if (hasConfirmedSpecialty) {
			data.SetBool("hasConfirmedSpecialty", true);
		}
		if (isPrimaryStorage) {
			data.SetBool("isPrimaryStorage", true);
		}
		return data;
	}

	protected override void LoadFromData(BuildingData data) {
		base.LoadFromData(data);
		omniTempleOutputCounter.InitializeValue(data.GetInt("omniOutput"));
		// Storage capacity is never saved. It is rebuilt from the loaded upgrade level, so the
		// base must restore that level first.
		int slotCapacity = SlotCapacityForLevel(LevelOfUpgrade(RecipeType.UpgradeBase));
		slotInventory.expandableSlotCapacity = slotCapacity;
		if (data.TryGetInt("ts", out int ts)) {
			townSpecialty.InitializeValue((TownSpecialty)ts);
		}
		townIndex = data.GetInt("townIndex");
		hasConfirmedSpecialty = data.GetBool("hasConfirmedSpecialty");
		isPrimaryStorage = data.GetBool("isPrimaryStorage");
	}

	public void OnTownSpecialtyChanged() {
		// Any change of specialty, including a change to None, counts as confirmed, which turns
		// off the NoSpecialty alert from then on.
		hasConfirmedSpecialty = true;

		GameManager.Instance.isHappinessStale = true;
		townNetwork.UpdateCachedSpecialties();
		foreach (var building in townNetwork.townProductionBuildings) {
			building.isStaticProductionModifierStale = true;
		}
		CalcEntityAlertState();

		OnPropertyChanged();
	}

	public static int SlotCapacityForLevel(int level) {
		// Levels past the end of the table keep the last defined capacity rather than going out of
		// range. The table must not be empty.
		if (level >= Data.Instance.slotCapacityPerBaseLevel.Length) {
			level = Data.Instance.slotCapacityPerBaseLevel.Length - 1;
		}
		return Data.Instance.slotCapacityPerBaseLevel[level];
	}

	protected override bool IsQuestObsolete(ProgressValueQuest quest) {
		// A quest becomes obsolete once the base has already reached the level it would grant.
		if (quest.rewardItem == ItemType.BaseUpgrade && LevelOfUpgrade(RecipeType.UpgradeBase) >= quest.rewardAmount) {
			return true;
		}
		return false;
	}

	protected override void CompleteQuest(ProgressValueCounter counter) {
		if (counter is ProgressValueQuest quest) {
			if (quest.rewardItem == ItemType.BaseUpgrade) {
				SetUpgrade(RecipeType.UpgradeBase, quest.rewardAmount);
				OnUpgraded();
			}
		}
	}
	
	public static int TownRadiusForNumUpgrades(int numUpgrades) {
		return 3;
	}

	public static int TownLinkDistance(GridPos testBasePosition, GridPos testLinkPosition) {
		return testBasePosition.BlockDistance(testLinkPosition);
	}

	public override void OnHighlightStateChanged() {
		base.OnHighlightStateChanged();
		townNetwork.CalcLinkedOverlayState();
	}

	public override void OnSelectedStateChanged() {
		base.OnSelectedStateChanged();
		townNetwork.CalcLinkedOverlayState();
	}

	public string DynamicTownName() {
		if (string.IsNullOrEmpty(assignedName.value)) {
			return TextDisplay.LabelForBuilding(BuildingType.Base);
		}
		return assignedName.value;
	}

	public BuildObjectAvailability GetSpecialtyAvailability(TownSpecialty s) {
		return UnlockManager.GetTownSpecialtyAvailability(s, this);
	}

	public float ProbabilityForDoublingSpecialty() {
		return Data.ProbabilityForDoublingSpecialty(townSpecialty.value, primaryUpgradeCountActive + 1);
	}

	public void UpdateLinkedHouseProgress(ChargeProgressItem chargeProgressItem) {
		// Show linked house progress according to each base level filled
		if (Crafting.upgradeLevels.TryGetValue(RecipeType.UpgradeBase, out List<ItemList> baseUpgrades)) {
			// Once every defined level is filled, there is no next threshold, so only the raw
			// house count is shown.
			if (primaryUpgradeCount >= baseUpgrades.Count) {
				// If we exceed the highest defined upgrade level,
				// we're maxed out. Only show the count.
				chargeProgressItem.countLabel.text =
					TextDisplay.LocalizedNumber(linkedHouseCount, true);
			} else {
				int nextThreshold =
					Crafting.LinkedHousesRequiredForBaseLevel(primaryUpgradeCount);
				// For the first level this asks for the threshold at index -1, so that function
				// must accept it.
				int previousThreshold =
					Crafting.LinkedHousesRequiredForBaseLevel(primaryUpgradeCount - 1);

				// InverseLerp clamps to 0..1. For example, with thresholds 10 and 20 and 15 house
				// levels, the slider shows 0.5.
				chargeProgressItem.progressSlider.value =
					Mathf.InverseLerp(
						previousThreshold,
						nextThreshold,
						linkedHouseLevels);

				TextDisplay.SetFractionalIntWide(
					chargeProgressItem.countLabel,
					linkedHouseLevels,
					nextThreshold);
			}
		}
	}

	public override void RemoveFromGame(bool updateMetadata) {
		base.RemoveFromGame(updateMetadata);
		// The primary storage base is chosen again only during normal removal, not while the whole
		// game is being cleared.
		if (!GameManager.isClearing) {
			BuildingManager.ConfirmPrimaryStorageBase();
		}
	}
}
