/*
 * Moves items out of a building through its output channels and works out which nearby positions,
 * item sources, structures and buildings the building links to. CalcAccessPointMetadata lays
 * access points, grabbers, fluid, steam and omni connectors, rotational power, the power rail and
 * mana connectors into one flat index range. TryOutputItemFromSlot walks that range round-robin
 * from a stored cursor, and CalcNextAutoPathOutput calls it once per slot, or once per generator
 * filter. Linking runs clear, then compute, then finalize: candidate positions come from the
 * building type, ShouldLinkPosition filters them, and CalcLinkageMetadata turns the links into
 * resource counts and a water absorb rate. FinalizeLoadFromData repairs recipe assignments after a
 * load and then recalculates metadata.
 */
using System;
using System.Collections.Generic;
using Unity.Profiling;
using UnityEngine;

public partial class Building : BehaviorTarget, ITargetable
{
	/// <summary>
	/// Rebuilds availableNavOutput from the current links. Omni is added at most once because of
	/// the break, while steam and water entries are added once per connector that can output.
	/// </summary>
	private void LoadOutputNavTypes()
	{
		// Reset first, so the flag reflects only access points that qualify now.
		isPrimaryOutputOccupied = false;
		availableNavOutput.Clear();
		foreach (AccessPoint accessPoint in accessPoints)
		{
			if ((accessPoint.accessType == AccessType.Out || accessPoint.accessType == AccessType.InOut) && accessPoint.accessNode != null && accessPoint.accessNode.navPathType.IsAutoMoverNode())
			{
				isPrimaryOutputOccupied = true;
				availableNavOutput.Add(accessPoint.accessNode.navPathType);
			}
		}
		foreach (Grabber childEntity in grabberOutputs.childEntities)
		{
			availableNavOutput.Add(childEntity.underlyingPathFilter);
		}
		foreach (PipeTransmitterStructure childEntity2 in omniConnectorLinks.childEntities)
		{
			if (childEntity2.CanOutputDefaults())
			{
				availableNavOutput.Add(NavPathType.Omni);
				break;
			}
		}
		foreach (PipeTransmitterStructure childEntity3 in steamPowerLinks.childEntities)
		{
			if (childEntity3.CanOutputDefaults())
			{
				availableNavOutput.Add(NavPathType.SteamPipe);
			}
		}
		foreach (PipeTransmitterStructure childEntity4 in fluidPipeLinks.childEntities)
		{
			if (childEntity4.CanOutputDefaults())
			{
				availableNavOutput.Add(NavPathType.WaterPower);
			}
		}
	}

	/// <summary>
	/// Offers one unit of t to each output channel at most once per call, starting at a rotating
	/// cursor. With a source slot, each success removes one unit from that slot. With a null slot,
	/// which is how item generators call it, grabbers and connectors produce without touching the
	/// inventory. The rotational and rail branches ignore t and sourceSlot and take power from the
	/// inventory instead.
	/// </summary>
	public void TryOutputItemFromSlot(ItemType t, ItemSlot sourceSlot)
	{
		// A null slot skips this check, so generator output always proceeds.
		if (sourceSlot != null && (sourceSlot.filledItemType == ItemType.None || !sourceSlot.active))
		{
			return;
		}
		// Stays -1 unless some channel accepts, which leaves the cursors unchanged.
		int lastSuccessIndex = -1;
		debugAutoOutput = false;
		for (int i = 0; i < totalCount; i++)
		{
			int targetIndex;
			if (sourceSlot != null)
			{
				// Example: with totalCount 5 and nextOutputIndex 3, the visit order is 3, 4, 0, 1,
				// 2.
				targetIndex = (i + sourceSlot.nextOutputIndex) % totalCount;
			}
			else
			{
				targetIndex = (i + nextAutoOutputIndex) % totalCount;
			}
			// Indices below accessCount belong to access points, and this loop never outputs
			// through them.
			if (targetIndex < accessCount && accessCount > 0)
			{
				continue;
			}
			// This branch and each else-if below depend on the ascending, contiguous offsets set
			// by CalcAccessPointMetadata, so every index falls into exactly one channel.
			if (targetIndex < grabberIndexOffset + grabberCount)
			{
				using (CustomProfiling.TryOutputGrabber.Auto())
				{
					// Grabbers need a slot that allows Withdraw. Connectors check the slot's base
					// type inside TryOutputFromConnector instead.
					if (sourceSlot != null && !sourceSlot.MatchesSlotFilter(SlotFilter.Withdraw))
					{
						continue;
					}
					int index = targetIndex - grabberIndexOffset;
					Grabber grabber = grabberOutputs.childEntities[index];
					if (grabber.CanProduce())
					{
						NavPathType underlyingPathFilter = grabber.underlyingPathFilter;
						if (GetNextOutput(t, underlyingPathFilter, grabber, grabber.facingDir))
						{
							grabber.Produce(t);
							lastSuccessIndex = targetIndex;
							if (sourceSlot != null)
							{
								inventory.RemoveItemFromSlot(t, 1, sourceSlot);
								OnInventoryChanged(InventoryChangeMode.Remove);
							}
						}
					}
				}
			}
			else if (targetIndex < fluidIndexOffset + fluidCount)
			{
				int childIndex = targetIndex - fluidIndexOffset;
				if (TryOutputFromConnector(t, sourceSlot, childIndex, fluidPipeLinks))
				{
					lastSuccessIndex = targetIndex;
					if (sourceSlot != null)
					{
						inventory.RemoveItemFromSlot(t, 1, sourceSlot);
						OnInventoryChanged(InventoryChangeMode.Remove);
					}
				}
			}
			else if (targetIndex < steamIndexOffset + steamCount)
			{
				int childIndex2 = targetIndex - steamIndexOffset;
				if (TryOutputFromConnector(t, sourceSlot, childIndex2, steamPowerLinks))
				{
					lastSuccessIndex = targetIndex;
					if (sourceSlot != null)
					{
						inventory.RemoveItemFromSlot(t, 1, sourceSlot);
						OnInventoryChanged(InventoryChangeMode.Remove);
					}
				}
			}
			else if (targetIndex < omniIndexOffset + omniCount)
			{
				int childIndex3 = targetIndex - omniIndexOffset;
				if (TryOutputFromConnector(t, sourceSlot, childIndex3, omniConnectorLinks))
				{
					lastSuccessIndex = targetIndex;
					if (sourceSlot != null)
					{
						inventory.RemoveItemFromSlot(t, 1, sourceSlot);
						OnInventoryChanged(InventoryChangeMode.Remove);
					}
				}
			}
			else
			{
				// The rotational slot exists only when type is PowerGear. For any other index,
				// powerGear is null and the check falls through to the rail range.
				PowerGear powerGear = (targetIndex < rotationalIndexOffset + rotationCount) ? (this as PowerGear) : null;
				if (powerGear != null)
				{
					// Moves one unit of rotational power into the gear's target building, whatever
					// t is.
					if (TryAutoTransfer(powerGear.targetBuilding, ItemType.UtilityRotationalPower))
					{
						lastSuccessIndex = targetIndex;
					}
				}
				else if (targetIndex < powerRailOffset + powerRailCount)
				{
					// A single unit of rotational power drives every linked PoweredRail. Each rail
					// that has a rotational progress value gains 1, and the unit is spent only if
					// at least one rail did. Example: three such rails each gain 1, and the
					// inventory loses 1.
					ItemType powerItemType = ItemType.UtilityRotationalPower;
					if (inventory.Count(powerItemType) > 0)
					{
						bool anyRailPowered = false;
						foreach (Structure structure in linkedStructures.childEntities)
						{
							PoweredRail poweredRail = structure as PoweredRail;
							ProgressValue progressValue;
							if (poweredRail != null && poweredRail.progressValues.TryGetValue(ItemType.UtilityRotationalPower, out progressValue))
							{
								progressValue.ModifyValue(1f);
								anyRailPowered = true;
							}
						}
						if (anyRailPowered)
						{
							inventory.RemoveItemWithSlotFilter(powerItemType, 1, SlotFilter.Withdraw);
							OnInventoryChanged(InventoryChangeMode.Remove);
							lastSuccessIndex = targetIndex;
						}
					}
				}
				else if (targetIndex < manaOffset + manaCount)
				{
					int childIndex4 = targetIndex - manaOffset;
					if (TryOutputFromConnector(t, sourceSlot, childIndex4, linkedManaConnectors))
					{
						lastSuccessIndex = targetIndex;
						if (sourceSlot != null)
						{
							inventory.RemoveItemFromSlot(t, 1, sourceSlot);
							OnInventoryChanged(InventoryChangeMode.Remove);
						}
					}
				}
			}
			// Stop once the slot has been drained or turned off, so later channels are not offered
			// an item that is gone.
			if (sourceSlot != null && (sourceSlot.filledItemType == ItemType.None || !sourceSlot.active))
			{
				break;
			}
		}
		// The next call starts just after the last channel that succeeded. Example: success at
		// index 2 means the next call starts at 3, and the modulo wraps it back into range.
		if (lastSuccessIndex >= 0)
		{
			if (sourceSlot != null)
			{
				sourceSlot.nextOutputIndex = lastSuccessIndex + 1;
			}
			// This cursor is shared by all slots and generator calls. Each slot also keeps its own
			// cursor.
			nextAutoOutputIndex = lastSuccessIndex + 1;
		}
	}

	/// <summary>
	/// Assigns each channel type a consecutive index block. Example: 2 access points, 1 grabber, 0
	/// fluid, 1 steam, 0 omni, a non-PowerGear building and 2 mana connectors give grabber index 2,
	/// steam index 3, mana indices 4 and 5, and totalCount 6.
	/// </summary>
	private void CalcAccessPointMetadata()
	{
		accessCount = accessPoints.Count;
		grabberIndexOffset = accessCount;
		grabberCount = grabberOutputs.childEntities.Count;
		fluidIndexOffset = grabberIndexOffset + grabberCount;
		fluidCount = fluidPipeLinks.childEntities.Count;
		steamIndexOffset = fluidIndexOffset + fluidCount;
		steamCount = steamPowerLinks.childEntities.Count;
		omniIndexOffset = steamIndexOffset + steamCount;
		omniCount = omniConnectorLinks.childEntities.Count;
		rotationalIndexOffset = omniIndexOffset + omniCount;
		// The rotation and power rail slots each exist once, and only for PowerGear buildings.
		rotationCount = ((type == BuildingType.PowerGear) ? 1 : 0);
		powerRailOffset = rotationalIndexOffset + rotationCount;
		powerRailCount = ((type == BuildingType.PowerGear) ? 1 : 0);
		manaOffset = powerRailOffset + powerRailCount;
		manaCount = linkedManaConnectors.childEntities.Count;
		totalCount = accessCount + grabberCount + fluidCount + steamCount + omniCount + rotationCount + powerRailCount + manaCount;
		// Cleared here, so CalcNextAutoPathOutput recalculates only after something marks the
		// layout stale again.
		isAccessPointMetadataStale = false;
	}

	/// <summary>
	/// Drives automatic output. Item generators emit each non-None filter type with no source slot.
	/// Every other building tries each inventory slot, starting at nextOutputSlotIndex, which this
	/// method does not advance.
	/// </summary>
	private void CalcNextAutoPathOutput()
	{
		// An empty inventory has nothing to output, except for generators, which create items.
		if (inventory.totalItemCount == 0 && type != BuildingType.ItemGenerator)
		{
			return;
		}
		// Must run before the totalCount test, because totalCount is derived here.
		if (isAccessPointMetadataStale)
		{
			CalcAccessPointMetadata();
		}
		if (totalCount == 0)
		{
			return;
		}
		List<ItemSlot> itemSlots = slotInventory.itemSlotList.itemSlots;
		int count = itemSlots.Count;
		if (type == BuildingType.ItemGenerator)
		{
			foreach (ItemFilter filter in itemFilter.filters)
			{
				if (filter.itemType != ItemType.None)
				{
					TryOutputItemFromSlot(filter.itemType, null);
				}
			}
			return;
		}
		for (int i = 0; i < count; i++)
		{
			// Rotates the slot order. Example: with count 4 and nextOutputSlotIndex 1, the order
			// is 1, 2, 3, 0. When count is 0 the loop body never runs, so there is no modulo by
			// zero.
			int index = (nextOutputSlotIndex + i) % count;
			ItemSlot itemSlot = itemSlots[index];
			// Empty slots pass ItemType.None and are rejected at the top of TryOutputItemFromSlot.
			TryOutputItemFromSlot(itemSlot.filledItemType, itemSlot);
		}
	}

	/// <summary>
	/// Moves one unit of t into the target's Deposit slots. Both buildings are notified only if a
	/// transfer happened, and a null target returns false.
	/// </summary>
	private bool TryAutoTransfer(Building target, ItemType t)
	{
		if (target != null && Item.TryTransfer(t, 1, 1, inventory, target.inventory, SlotFilter.Deposit).numTransfers > 0)
		{
			OnInventoryChanged(InventoryChangeMode.Remove);
			target.OnInventoryChanged(InventoryChangeMode.Add);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Checks, in order, that the connector is active, accepts this building as a source, has
	/// outlets, allows the slot's type, has a path that accepts entry from the side opposite its
	/// facing, and has a nav node. It then spawns the item on that node if the node is free. If the
	/// node is occupied, it spawns on an adjacent output node, but only once the occupying agent
	/// has reached its target.
	/// </summary>
	private bool TryOutputFromConnector(ItemType t, ItemSlot slot, int childIndex, EntityLinkSet<Building, PipeTransmitterStructure> links)
	{
		PipeTransmitterStructure pipeTransmitterStructure = links.childEntities[childIndex];
		if (pipeTransmitterStructure.IsActive() && pipeTransmitterStructure.CanTransmitFromSource(this))
		{
			if (!pipeTransmitterStructure.HasAnyOutlets())
			{
				return false;
			}
			// A null slot, used for generator output, skips the per-slot-type toggles.
			if (slot != null)
			{
				if (slot.baseSlotType == SlotType.Input)
				{
					// A missing toggle counts as allowed. Only an explicit false blocks output
					// from this slot type.
					if (pipeTransmitterStructure.transfersOutFromInput?.value == false)
					{
						return false;
					}
				}
				else if (slot.baseSlotType == SlotType.Output)
				{
					if (pipeTransmitterStructure.transfersOutFromOutput?.value == false)
					{
						return false;
					}
				}
				else if (slot.baseSlotType == SlotType.Storage)
				{
					if (pipeTransmitterStructure.transfersOutFromStorage?.value == false)
					{
						return false;
					}
				}
			}
			AgentPath cachedPath = pipeTransmitterStructure.cachedPath;
			// The path must accept input from the direction opposite the connector's facingDir,
			// the side that faces into this building.
			if (cachedPath == null || !cachedPath.AcceptsInputFrom((MoveDir)GridData.Inverse(pipeTransmitterStructure.facingDir)))
			{
				return false;
			}
			if (pipeTransmitterStructure.cachedNavNode == null)
			{
				return false;
			}
			if (!pipeTransmitterStructure.cachedNavNode.isOccupied)
			{
				if (TryOutput(t, cachedPath, pipeTransmitterStructure, MoveDir.None, pipeTransmitterStructure.cachedNavNode))
				{
					return true;
				}
			}
			else
			{
				NavData navData;
				MoveDir initialMoveDir;
				// Proceeds only when the occupant's move state is ReachedTarget and
				// TryGetAdjacentOutputNode returns the default value of its result type. The item
				// then starts on that adjacent node with the returned move direction.
				if (pipeTransmitterStructure.cachedNavNode.occupyingAgent.moveState == MoveState.ReachedTarget && pipeTransmitterStructure.TryGetAdjacentOutputNode(out navData, out initialMoveDir) == default && TryOutput(t, cachedPath, pipeTransmitterStructure, initialMoveDir, navData))
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Gates the item against the connector path's filter, then asks the connector to produce it.
	/// The start node and direction are passed in, and the connector's cached node is passed as the
	/// second node.
	/// </summary>
	private bool TryOutput(ItemType t, AgentPath accessPath, PipeTransmitterStructure connector, MoveDir initialMoveDir, NavData initialOccupiedNode)
	{
		if (GetNextOutput(t, accessPath.pathFilter, connector, connector.facingDir))
		{
			NavData cachedNavNode = connector.cachedNavNode;
			connector.Produce(t, initialOccupiedNode, cachedNavNode, initialMoveDir);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Storage slots are withheld unless their item appears in combinedRecipeInputs. Other slot
	/// types are never withheld.
	/// </summary>
	private bool IsWithheldStorage(ItemSlot s)
	{
		if (s.baseSlotType == SlotType.Storage)
		{
			if (Item.MatchesFilterItemList(s.filledItemType, combinedRecipeInputs))
			{
				return false;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns true only when the item matches the path filter and is not a filter item. Steam
	/// power additionally requires a steam connector. Pipe connectors must be able to transmit the
	/// item, and logic blocks must allow spawning it toward outputDir. A null overlay skips the
	/// structure checks, but steam power is then rejected.
	/// </summary>
	private bool GetNextOutput(ItemType t, NavPathType pathFilter, Structure overlayStructure, int outputDir)
	{
		using (CustomProfiling.GetNextOutput.Auto())
		{
			if (!Item.MatchesPathFilter(t, pathFilter))
			{
				return false;
			}
			if (Item.IsFilter(t))
			{
				return false;
			}
			// Steam power is accepted only when the overlay is a PipeTransmitterStructure of type
			// SteamConnector.
			if (t == ItemType.UtilitySteamPower)
			{
				PipeTransmitterStructure pipeTransmitterStructure = overlayStructure as PipeTransmitterStructure;
				if (pipeTransmitterStructure == null || pipeTransmitterStructure.type != StructureType.SteamConnector)
				{
					return false;
				}
			}
			if (overlayStructure != null)
			{
				PipeTransmitterStructure pipeTransmitterStructure2 = overlayStructure as PipeTransmitterStructure;
				if (pipeTransmitterStructure2 != null)
				{
					if (!pipeTransmitterStructure2.CanTransmitItem(t))
					{
						return false;
					}
				}
				else
				{
					LogicBlockEntity logicBlockEntity = overlayStructure as LogicBlockEntity;
					if (logicBlockEntity != null && !logicBlockEntity.CanSpawnOutputItem(t, outputDir))
					{
						return false;
					}
				}
			}
			return true;
		}
	}

	/// <summary>
	/// Gives the structure type a building of this type gets automatically: mana consumer for the
	/// listed shrine and mana buildings, water connector for wells and pumps, otherwise None.
	/// </summary>
	public static StructureType AutomaticOverlay(BuildingType type)
	{
		StructureType result;
		switch (type)
		{
		case BuildingType.Diffuser:
		case BuildingType.Extractor:
		case BuildingType.FireShrine:
		case BuildingType.WaterShrine:
		case BuildingType.EarthShrine:
		case BuildingType.AirShrine:
			result = StructureType.ManaConsumer;
			break;
		case BuildingType.Well:
		case BuildingType.WaterPump:
			result = StructureType.WaterConnector;
			break;
		default:
			result = StructureType.None;
			break;
		}
		return result;
	}

	/// <summary>
	/// Repairs recipes after a load. The three flags are handled in priority order, and only the
	/// first one set takes effect. Local, input/output and inventory metadata are then
	/// recalculated, and a rescan runs if any assigned recipe is still in the None production
	/// state.
	/// </summary>
	public virtual void FinalizeLoadFromData()
	{
		// Forces the static production modifier to be recomputed on next use.
		isStaticProductionModifierStale = true;
		if (flagConvertManaRecipes)
		{
			BackwardsCompatibility.ConvertManaRecipes(this);
		}
		if (selectDefaultRecipeDuringFinalize)
		{
			Debug.LogWarning(string.Concat(new object[]
			{
				"Finalizing load on ",
				this,
				", was flagged to select default recipe! cur: ",
				currentlyAssignedRecipes.Count
			}));
			selectDefaultRecipeDuringFinalize = false;
			// Assigned recipes are reset to base state after default selection, then reassessed.
			SelectDefaultRecipes();
			foreach (RecipeInstance recipeInstance in currentlyAssignedRecipes)
			{
				recipeInstance.ResetToBaseState();
			}
			AssessAllRecipeProductionStates();
		}
		else if (forceAutoManageRecipes)
		{
			// Keeps the first instance of each recipe type and removes the later ones. Example:
			// assigned types [A, B, A] become [A, B] before defaults are reselected.
			List<RecipeType> seenRecipeTypes = new List<RecipeType>();
			List<RecipeInstance> duplicateRecipeInstances = null;
			foreach (RecipeInstance recipeInstance2 in currentlyAssignedRecipes)
			{
				if (seenRecipeTypes.Contains(recipeInstance2.recipeTemplate.type))
				{
					if (duplicateRecipeInstances == null)
					{
						duplicateRecipeInstances = new List<RecipeInstance>();
					}
					duplicateRecipeInstances.Add(recipeInstance2);
				}
				else
				{
					seenRecipeTypes.Add(recipeInstance2.recipeTemplate.type);
				}
			}
			if (duplicateRecipeInstances != null)
			{
				currentlyAssignedRecipes.RemoveAll((RecipeInstance x) => duplicateRecipeInstances.Contains(x));
			}
			SelectDefaultRecipes();
			AssessAllRecipeProductionStates();
		}
		else if (flagReassessAllRecipes)
		{
			foreach (RecipeInstance recipeInstance3 in currentlyAssignedRecipes)
			{
				// Forces every assigned recipe back to None before the full reassessment.
				recipeInstance3.productionState = ProductionState.None;
			}
			AssessAllRecipeProductionStates();
		}
		CalcLocalMetadata();
		CalcCombinedInputsAndOutputs();
		CalcInventoryMetadata();
		// Only the first None recipe is logged. The rescan below is meant to cover the rest.
		bool foundUnassessedRecipe = false;
		foreach (RecipeInstance recipeInstance4 in currentlyAssignedRecipes)
		{
			if (recipeInstance4.productionState == ProductionState.None)
			{
				string messagePrefix = "Found recipe in 'None' production state, re-assessing: ";
				string recipeTypeName = recipeInstance4.type.ToString();
				string separator = " ";
				Building building = this;
				Debug.LogWarning(messagePrefix + recipeTypeName + separator + ((building != null) ? building.ToString() : null));
				foundUnassessedRecipe = true;
				break;
			}
		}
		if (foundUnassessedRecipe)
		{
			ScanForRecipeState(ProductionState.None);
		}
	}

	public bool SupportsWaterWheel()
	{
		return SupportsWaterWheelFlag(type);
	}

	public static bool SupportsWaterWheelFlag(BuildingType type)
	{
		// Only these four mill and workshop types support a water wheel.
		return type == BuildingType.LumberMill || type == BuildingType.GrainMill || type == BuildingType.StoneMason || type == BuildingType.Workshop;
	}

	public static bool IsNaturalProducer(BuildingType type)
	{
		return type == BuildingType.Farm || type == BuildingType.Pasture || type == BuildingType.Forester || type == BuildingType.Mine || type == BuildingType.Fishery;
	}

	public static bool IsMechanicalProducer(BuildingType type)
	{
		return type == BuildingType.LumberMill || type == BuildingType.GrainMill || type == BuildingType.Bakery || type == BuildingType.Forge || type == BuildingType.StoneMason || type == BuildingType.Workshop || type == BuildingType.MachineShop || type == BuildingType.EnchantedForge || type == BuildingType.SteamPowerPlant || type == BuildingType.Packager || type == BuildingType.Crusher || type == BuildingType.Teleporter || type == BuildingType.Enchanter || type == BuildingType.Tailor || type == BuildingType.MedicineHut || type == BuildingType.TechLab || type == BuildingType.MagicLab;
	}

	/// <summary>
	/// The listed storage, market and service types return false. Pasture through WaterPump return
	/// true, the same as the default. School depends on the research-points game setting.
	/// </summary>
	public static bool HasDynamicInventory(BuildingType type)
	{
		switch (type)
		{
		case BuildingType.Lodge:
		case BuildingType.Base:
		case BuildingType.ZipLine:
		case BuildingType.Barn:
		case BuildingType.Crate:
		case BuildingType.Well:
		case BuildingType.Extractor:
		case BuildingType.Infuser:
		case BuildingType.Diffuser:
		case BuildingType.Market:
		case BuildingType.Stockpile:
		case BuildingType.ManaGrower:
		case BuildingType.Silo:
		case BuildingType.GeneralGoods:
		case BuildingType.Incinerator:
		case BuildingType.Void:
		case BuildingType.Hospital:
		case BuildingType.SpecialtyGoods:
		case BuildingType.RailStation:
		case BuildingType.AirshipDock:
		case BuildingType.FancyFoods:
		case BuildingType.Packager:
			return false;
		case BuildingType.Pasture:
		case BuildingType.Forester:
		case BuildingType.Mine:
		case BuildingType.Fishery:
		case BuildingType.WaterPump:
			break;
		case BuildingType.School:
			return !GameManager.useResearchPoints;
		default:
			return true;
		}
		return true;
	}

	/// <summary>
	/// The building's nav target is the node at its block position.
	/// </summary>
	public override NavData TargetNavNode()
	{
		return NavManager.Instance.GetData(block.Position);
	}

	public static int AreaOfEffectRadius(BuildingType t)
	{
		return Crafting.GetCachedBuildingDef(t).areaOfEffectRadius;
	}

	/// <summary>
	/// Adds candidate positions to targetList without clearing it. Type-specific positions come
	/// first, then area-of-effect positions when the radius is positive. Mines and shrines use
	/// their own area loaders and return early.
	/// </summary>
	public static void LoadPotentialLinkedPositions(HashSet<GridPos> targetList, BuildingType type, GridPos origin, int facingDir, int numUpgrades)
	{
		switch (type)
		{
		case BuildingType.Lodge:
			LoadBuildingFootprint(type, targetList, origin, 0);
			break;
		case BuildingType.Market:
		case BuildingType.GeneralGoods:
		case BuildingType.Hospital:
		case BuildingType.SpecialtyGoods:
		case BuildingType.FancyFoods:
			Market.LoadMarketInfluenceGrid(targetList, origin);
			break;
		case BuildingType.Base:
			if (GameManager.allowBasesToJoinMarkets)
			{
				Base.LoadBaseInfluenceGrid(targetList, origin, numUpgrades);
			}
			break;
		case BuildingType.PowerGear:
			PowerGear.LoadPotentialPowerGearLinkedPositions(targetList, origin, facingDir);
			break;
		}
		if (AreaOfEffectRadius(type) > 0)
		{
			if (type == BuildingType.Mine)
			{
				Mine.LoadMineShaftInfluenceGrid(targetList, origin);
				return;
			}
			if (Building.IsShrine(type))
			{
				Building.LoadVerticalPositionsInAreaOfEffect(type, targetList, origin);
				return;
			}
			Building.LoadPositionsInAreaOfEffect(type, targetList, origin);
		}
	}

	/// <summary>
	/// Adds every block in every existing column of a square, (2r+1) by (2r+1) columns, at all
	/// heights. Example: radius 2 covers 25 columns. Each added block also draws a red debug line
	/// for 5 seconds.
	/// </summary>
	private static void LoadVerticalPositionsInAreaOfEffect(BuildingType buildingType, HashSet<GridPos> targetList, GridPos origin)
	{
		int radius = Building.AreaOfEffectRadius(buildingType);
		for (int i = -radius; i <= radius; i++)
		{
			for (int j = -radius; j <= radius; j++)
			{
				int x = origin.x + i;
				int z = origin.z + j;
				BlockColumn blockColumn;
				if (BlockManager.Instance.blockColumns.TryGetValue(new Coord(x, z), out blockColumn))
				{
					foreach (KeyValuePair<int, Block> keyValuePair in blockColumn.blocks)
					{
						targetList.Add(keyValuePair.Value.Position);
						Debug.DrawLine(origin.WorldVector, keyValuePair.Value.Position.WorldVector + Vector3.up, Color.red, 5f);
					}
				}
			}
		}
	}

	/// <summary>
	/// Runs a nav search bounded by the radius. The building's foundation cells count as walkable
	/// so the search can leave the footprint. A radius of 0 logs an error, but the search still
	/// runs.
	/// </summary>
	private static void LoadPositionsInAreaOfEffect(BuildingType buildingType, HashSet<GridPos> targetList, GridPos origin)
	{
		int radius = Building.AreaOfEffectRadius(buildingType);
		if (radius == 0)
		{
			Debug.LogError("Tried to load potential resource linked positions on " + buildingType.ToString() + " with no AoE radius");
		}
		NavSearchConditionAny searchConditionAny = NavManager.Instance.searchConditionAny;
		searchConditionAny.Clear();
		searchConditionAny.origin = origin;
		searchConditionAny.maxBlockRadius = radius;
		// Path cost is capped at twice the radius. Example: radius 5 allows a cost of 10.
		searchConditionAny.maxPathCost = radius * 2;
		searchConditionAny.overrideIsWalkablePositions.Clear();
		searchConditionAny.targetRequiresWalkability = true;
		foreach (GridPos gridPos in Building.FoundationPositions(buildingType, origin, 0))
		{
			searchConditionAny.overrideIsWalkablePositions.Add(gridPos);
		}
		NavManager.Instance.PerformLoadNavPositionsWithCondition(searchConditionAny, targetList);
	}

	/// <summary>
	/// Scans a fixed 21 by 21 column square around the origin, one position per column at the
	/// lowest terrain y. It keeps positions next to water that are not water suppliers themselves.
	/// </summary>
	public static void LoadHydratedPositions(BuildingType buildingType, HashSet<GridPos> targetList, GridPos origin)
	{
		for (int i = -10; i <= 10; i++)
		{
			for (int j = -10; j <= 10; j++)
			{
				int x = origin.x + i;
				int z = origin.z + j;
				int y = TerrainManager.MinBlockYForGlobalCoord(x, z);
				GridPos gridPos = new GridPos(x, y, z);
				if (BlockManager.Instance.IsWaterAdjacent(gridPos) && !BlockManager.Instance.IsWaterSupplier(gridPos))
				{
					targetList.Add(gridPos);
				}
			}
		}
	}

	/// <summary>
	/// Finds water connected to the building. The foundation cells and their dynamic nav neighbours
	/// are marked walkable so the search can start from the building.
	/// </summary>
	public static void LoadConnectedWater(BuildingType buildingType, HashSet<GridPos> targetList, GridPos origin)
	{
		// Origins above y 3 add no water positions.
		if (origin.y > 3)
		{
			return;
		}
		NavSearchConditionConnectedWater searchConditionConnectedWater = NavManager.Instance.searchConditionConnectedWater;
		searchConditionConnectedWater.origin = origin;
		searchConditionConnectedWater.overrideIsWalkablePositions.Clear();
		foreach (GridPos gridPos in Building.FoundationPositions(buildingType, origin, 0))
		{
			searchConditionConnectedWater.overrideIsWalkablePositions.Add(gridPos);
			NavData data = NavManager.Instance.GetData(gridPos);
			if (data != null)
			{
				foreach (NavData navData in data.navNeighborsDynamic)
				{
					if (navData != null)
					{
						searchConditionConnectedWater.overrideIsWalkablePositions.Add(navData.position);
					}
				}
			}
		}
		NavManager.Instance.PerformLoadNavPositionsWithCondition(searchConditionConnectedWater, targetList);
	}

	/// <summary>
	/// Applies the general tests first, in this order: linkable resource sources, linkable child
	/// buildings, then water for types that can link to it. Any match returns true before the
	/// per-type switch is reached. The warnings below fire only for types whose positions reach
	/// this method even though their own loaders handle them.
	/// </summary>
	public static bool ShouldLinkPosition(GridPos p, BuildingType testType, GridPos testOrigin)
	{
		HashSet<ItemType> resourceItemTypes;
		if (Crafting.buildingPotentialResourceLinks.TryGetValue(testType, out resourceItemTypes))
		{
			Block block = BlockManager.Instance.GetBlock(p);
			if (((block != null) ? block.itemSource : null) != null && resourceItemTypes.Contains(block.itemSource.item))
			{
				return true;
			}
		}
		HashSet<BuildingType> linkableChildTypes;
		if (Crafting.linkableChildBuildings.TryGetValue(testType, out linkableChildTypes))
		{
			Block block2 = BlockManager.Instance.GetBlock(p);
			if (block2 != null && block2.obstructingBuilding != null && linkableChildTypes.Contains(block2.obstructingBuilding.type))
			{
				return true;
			}
		}
		// Water-linking building types take any water position.
		if (Crafting.GetCachedBuildingDef(testType).canLinkToWater && BlockManager.IsWater(p))
		{
			return true;
		}
		switch (testType)
		{
		case BuildingType.Well:
			return false;
		case BuildingType.Forester:
		{
			Block block3 = BlockManager.Instance.GetBlock(p);
			return block3 != null && block3.structure != null && block3.structure.type == StructureType.TreePlanter;
		}
		case BuildingType.Farm:
		{
			Block block4 = BlockManager.Instance.GetBlock(p);
			return block4 != null && block4.structure != null && block4.structure.type == StructureType.FarmTile;
		}
		case BuildingType.Mine:
			Debug.LogWarning("Wrong position link test");
			return false;
		case BuildingType.Market:
		case BuildingType.GeneralGoods:
		case BuildingType.Hospital:
		case BuildingType.SpecialtyGoods:
		case BuildingType.FancyFoods:
			Debug.LogWarning("Wrong position link test");
			return false;
		case BuildingType.Lodge:
			Debug.LogWarning("Wrong position link test");
			return false;
		case BuildingType.PowerGear:
			// A PowerGear links every candidate position it is given.
			return true;
		case BuildingType.EarthShrine:
		{
			Block block5 = BlockManager.Instance.GetBlock(p);
			// An earth shrine links item sources that carry earth mana, as long as they are not
			// mine output or are linked to an omni planter.
			return block5 != null && block5.itemSource != null && (block5.itemSource.localEarthManaAmount != null && (!Item.MatchesFilterCache(block5.itemSource.item, ItemType.FilterMineOutput) || block5.itemSource.IsLinkedToOmniPlanter()));
		}
		}
		return false;
	}

	public bool CanLinkToPowerGear()
	{
		// Only water pumps can take power from a PowerGear.
		return type == BuildingType.WaterPump;
	}

	/// <summary>
	/// Empties the link sets and caches in place and skips any that are null. Any cache that is
	/// present marks the cached network stale until PerformCalcLinkedPositions rebuilds it.
	/// </summary>
	protected void ClearLinkedPositions()
	{
		HashSet<GridPos> hashSet = this.linkedWaterPositions;
		if (hashSet != null)
		{
			hashSet.Clear();
		}
		EntityLinkSet<Building, ItemSource> entityLinkSet = this.linkedItemSources;
		if (entityLinkSet != null)
		{
			entityLinkSet.Clear(true);
		}
		EntityLinkSet<Building, Structure> entityLinkSet2 = this.linkedStructures;
		if (entityLinkSet2 != null)
		{
			entityLinkSet2.Clear(true);
		}
		if (this.cachedInfluenceNetwork != null)
		{
			this.cachedInfluenceNetwork.Clear();
			this.isCachedNetworkStale = true;
		}
		if (this.cachedFootprint != null)
		{
			this.cachedFootprint.Clear();
			this.isCachedNetworkStale = true;
		}
		if (this.cachedTownBorderEffect != null)
		{
			this.cachedTownBorderEffect.Clear();
			this.isCachedNetworkStale = true;
		}
	}

	/// <summary>
	/// The order matters: stale links are removed, links are recomputed, then metadata is derived
	/// from the new links.
	/// </summary>
	public void CalcAllLinkedPositions()
	{
		ClearLinkedPositions();
		PerformCalcLinkedPositions();
		FinalizeLinkedPositions();
	}

	/// <summary>
	/// Collects candidates into gm.tempReusablePositionSet, a shared buffer that is cleared first.
	/// It then links each position that ShouldLinkPosition accepts, according to what is on that
	/// block.
	/// </summary>
	private void CalcGenericLinkedPositions()
	{
		gm.tempReusablePositionSet.Clear();
		LoadPotentialLinkedPositions(gm.tempReusablePositionSet, type, block.Position, facingDir, primaryUpgradeCount);
		bool linkItemSources = true;
		bool linkStructures = true;
		bool linkPathStructures = true;
		// A PowerGear skips item sources and block structures and links only path structures and
		// powered buildings.
		if (type == BuildingType.PowerGear)
		{
			linkItemSources = false;
			linkStructures = false;
		}
		foreach (GridPos gridPos in gm.tempReusablePositionSet)
		{
			if (Building.ShouldLinkPosition(gridPos, type, block.Position))
			{
				Block block = BlockManager.Instance.GetBlock(gridPos);
				if (block != null)
				{
					if (linkItemSources && block.itemSource != null)
					{
						EntityLinkSet<Building, ItemSource> entityLinkSet = this.linkedItemSources;
						if (entityLinkSet != null)
						{
							entityLinkSet.AddChild(block.itemSource, true);
						}
					}
					if (linkStructures && block.structure != null)
					{
						EntityLinkSet<Building, Structure> entityLinkSet2 = this.linkedStructures;
						if (entityLinkSet2 != null)
						{
							entityLinkSet2.AddChild(block.structure, true);
						}
					}
					if (linkPathStructures && block.pathStructure != null)
					{
						EntityLinkSet<Building, Structure> entityLinkSet3 = this.linkedStructures;
						if (entityLinkSet3 != null)
						{
							entityLinkSet3.AddChild(block.pathStructure, true);
						}
					}
					PowerGear powerGear;
					// The link is stored on the other building. The gear is added to that
					// building's linkedPowerGearSources, not to this building.
					if ((powerGear = (this as PowerGear)) != null && block.obstructingBuilding != null && block.obstructingBuilding.CanLinkToPowerGear())
					{
						block.obstructingBuilding.linkedPowerGearSources.AddChild(powerGear, true);
					}
					// Shrines link each obstructing building once. The Contains test stops
					// multi-block buildings from being added once per cell.
					if ((type == BuildingType.FireShrine || type == BuildingType.WaterShrine || type == BuildingType.EarthShrine || type == BuildingType.AirShrine) && block.obstructingBuilding != null && this.shrineLinks != null && !this.shrineLinks.childEntities.Contains(block.obstructingBuilding))
					{
						EntityLinkSet<Building, Building> entityLinkSet4 = this.shrineLinks;
						if (entityLinkSet4 != null)
						{
							entityLinkSet4.AddChild(block.obstructingBuilding, true);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Water is computed first because the fishery step below reads linkedWaterPositions. Mines use
	/// their own position logic instead of the generic one.
	/// </summary>
	protected virtual void PerformCalcLinkedPositions()
	{
		CalcLinkedWater();
		Mine mine;
		if ((mine = (this as Mine)) != null)
		{
			mine.CalcMineLinkedPositions();
		}
		else
		{
			CalcGenericLinkedPositions();
		}
		// Fisheries also link fish item sources found on their linked water positions.
		if (type == BuildingType.Fishery && this.linkedWaterPositions != null)
		{
			foreach (GridPos gridPos in this.linkedWaterPositions)
			{
				Block block;
				if (BlockManager.TryGetBlock(gridPos, out block) && block.itemSource != null && block.itemSource.item == ItemType.Fish)
				{
					this.linkedItemSources.AddChild(block.itemSource, true);
				}
			}
		}
		if (this.cachedFootprint != null)
		{
			Building.LoadBuildingFootprint(type, this.cachedFootprint, block.Position, facingDir);
		}
		if (this.cachedTownBorderEffect != null)
		{
			Building.LoadBuildingBorderEffect(type, this.cachedTownBorderEffect, block.Position);
		}
		// Cleared only after the footprint and border caches have been rebuilt.
		this.isCachedNetworkStale = false;
	}

	private void CalcLinkedWater()
	{
		// The water set is created lazily, and only for types that can connect to water.
		if (Building.CanConnectToWater(type))
		{
			ConfirmLinkedWaterPositions();
			Building.LoadConnectedWater(type, this.linkedWaterPositions, block.Position);
		}
	}

	private void ConfirmLinkedWaterPositions()
	{
		if (this.linkedWaterPositions == null)
		{
			this.linkedWaterPositions = new HashSet<GridPos>();
		}
	}

	private void FinalizeLinkedPositions()
	{
		CalcLinkageMetadata();
	}

	/// <summary>
	/// Counts one linked resource per linked item source, plus one UtilityNearbyWater per linked
	/// water position. The absorb rate grows linearly and saturates at 40 positions. Example: 10
	/// positions give 0.25 and 60 give 1. While the game is loading, recipe selection and state
	/// updates are skipped.
	/// </summary>
	public void CalcLinkageMetadata()
	{
		this.linkedResources?.Clear();
		foreach (ItemSource itemSource in this.linkedItemSources.childEntities)
		{
			this.linkedResources?.AddItem(itemSource.item, 1);
		}
		int waterPositionCount = (this.linkedWaterPositions != null) ? this.linkedWaterPositions.Count : 0;
		if (waterPositionCount > 0)
		{
			this.linkedResources?.AddItem(ItemType.UtilityNearbyWater, waterPositionCount);
		}
		if (Building.CanAbsorbWater(type))
		{
			float absorbMultiplier = Mathf.Clamp01((float)waterPositionCount / 40f);
			progressValueAbsorbWater.rate = 1f * absorbMultiplier;
		}
		else
		{
			progressValueAbsorbWater.rate = 0f;
		}
		CalcStaticProductionModifier();
		if (!GameManager.isLoading)
		{
			if (isAutoManagingRecipes)
			{
				SelectDefaultRecipes();
			}
			foreach (RecipeInstance recipeInstance in currentlyAssignedRecipes)
			{
				// Only recipes blocked on external inputs or full linkable outputs are recomputed,
				// because link changes can clear those states.
				if (recipeInstance.productionState == ProductionState.ExternalInputStarved || recipeInstance.productionState == ProductionState.LinkableOutputFull)
				{
					CalcProductionState(recipeInstance);
				}
			}
		}
	}

	/// <summary>
	/// Uses the same formula as CalcLinkageMetadata, for callers that only have a type and a count.
	/// </summary>
	public static float GetAbsorbWaterMultiplier(BuildingType t, int numWaterPositions)
	{
		if (Building.CanAbsorbWater(t))
		{
			return Mathf.Clamp01((float)numWaterPositions / 40f);
		}
		return 0f;
	}

	/// <summary>
	/// Queues the building with BlockManager for a later metadata pass instead of recalculating
	/// immediately.
	/// </summary>
	public void SetMetadataStale()
	{
		BlockManager.Instance.QueueMetadataForBuilding(this);
	}
}
