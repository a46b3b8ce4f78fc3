/*
 * Provides the base for agents that occupy navigation nodes and move between them by fractional
 * progress: workers, wagons, boats, rail carts and pipe items. These agents can be chained into
 * parent/child links like a train. UpdateMove dispatches on moveState to overridable hooks, and
 * AdvanceOccupiedBlock shifts occupancy one node forward, passing each child the node its parent
 * just vacated. Render position and rotation are derived from occupiedNode, lastPathNode,
 * nextPathNode and progressToNextNodePosition, and children copy the leader's progress each tick.
 * Filter caches, refunds, removal and item transfer walk the childMover chain, so a leader acts on
 * its whole train. Loading has two phases: LoadFromData stores link ids, and FinalizeConveyorLinks
 * later resolves them through TargetManager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Random = System.Random;


/// <summary>
/// Subclasses supply pathfinding, arrival, speed and target logic through the empty virtual hooks.
/// This class owns node occupancy, progress, linking, filters and persistence.
/// </summary>
public class ItemConveyor : BehaviorTarget
{
	/// <summary>
	/// Set only by LoadDef. It selects the node height offset, the slot layout in LoadItemSlots,
	/// and the speed and penalty tables.
	/// </summary>
	[NonSerialized] public ItemType type;
	/// <summary>
	/// The node whose terrain currently governs speed and height. CheckTerrainNode moves it from
	/// lastPathNode to nextPathNode once progress reaches 0.5.
	/// </summary>
	public NavData terrainNode;
	public NavData occupiedNode;
	/// <summary>
	/// The second node held by types for which UseSecondaryOccupied is true. When the agent
	/// advances, it takes over the node that was just vacated as primary.
	/// </summary>
	public NavData secondaryOccupyingNode;
	public NavData secondaryPreviousNode;
	/// <summary>
	/// Rotation cache keyed by the MoveDir cast to int. AwakeWithDef seeds the key with
	/// int.MinValue so the first lookup recomputes unless some direction casts to that value.
	/// </summary>
	Quaternion cachedRotation;
	int cachedRotationHash;
	/// <summary>
	/// Written by MoveTo and read by SelectionOrigin. It holds the last computed position even when
	/// only the render data is flagged stale.
	/// </summary>
	[NonSerialized] public Vector3 renderPosition;

	public MoveDir moveDir;
	/// <summary>
	/// The heading after the upcoming node. PauseAtOccupiedNode adopts it as moveDir, and
	/// RotationForProgress blends toward it late in a segment.
	/// </summary>
	public MoveDir queuedMoveDir;
	public MoveDir lastMoveDir;
	/// <summary>
	/// Progress units gained per unit of game time. Vertical moves and sub-node to sub-node moves
	/// gain twice this.
	/// </summary>
	public float currentMoveSpeed;
	public int pathIndex;
	public MoveState visualMoveState;
	public PathfindState visualPathState;
	/// <summary>
	/// Per-car state during chained transfers. None means the car has not been assessed since
	/// ClearTransferStatusRecursive.
	/// </summary>
	public ItemTransferResult transferStatus;

	/// <summary>
	/// Backing fields. Assign through the properties so the visual copies update and the change
	/// hooks fire.
	/// </summary>
	PathfindState _pathState;
	MoveState _moveState;
	public NavData lastPathNode;
	public NavData nextPathNode;
	public NavData queuedPathNode;
	/// <summary>
	/// The fraction 0 to 1 of travel from lastPathNode toward nextPathNode. When it reaches 1,
	/// UpdateMove subtracts 1 so the overshoot carries into the next segment.
	/// </summary>
	public float progressToNextNodePosition;
	public bool useSubPaths;

	public EntityFilterList itemFilter;
	public PhysicalInventoryRegion physicalInventoryRegion;
	public AgentDebug agentDebug;
	public float recalcCooldown;
	public bool didMovementTriggerMetadataCalc;

	/// <summary>
	/// nodeOffset is the per-type height set in LoadDef, and terrainOffset is the extra height from
	/// a bridge or chute under terrainNode. PositionForCurrentProgress passes their sum as the
	/// height.
	/// </summary>
	protected float nodeOffset;
	protected float terrainOffset;
	public ItemFilterCache itemFilterCache;
	/// <summary>
	/// A doubly linked chain. SetLinkState and the Unlink methods update both sides so that
	/// parent.childMover.parentMover stays equal to parent.
	/// </summary>
	public ItemConveyor parentMover;
	public ItemConveyor childMover;
	/// <summary>
	/// Link ids read from save data, pending resolution by FinalizeConveyorLinks. int.MaxValue
	/// means no link.
	/// </summary>
	public int tempParentMoverTarget;
	public int tempChildMoverTarget;

	/// <summary>
	/// Every set fires OnPathStateChanged, even when the value is unchanged.
	/// </summary>
	public PathfindState pathState
	{
		get { return _pathState; }
		set
		{
			visualPathState = value;
			_pathState = value;
			OnPathStateChanged();
		}
	}

	/// <summary>
	/// visualMoveState always mirrors the assignment. OnIdleStateChanged fires only when entering
	/// or leaving Idle, so Moving to Idle fires it and Moving to PendingPath does not.
	/// </summary>
	public MoveState moveState
	{
		get { return _moveState; }
		set
		{
			visualMoveState = value;
			var changedIdleState = false;
			if (value != _moveState)
			{
				if (value == MoveState.Idle || _moveState == MoveState.Idle)
				{
					changedIdleState = true;
				}
				_moveState = value;
				if (changedIdleState)
				{
					OnIdleStateChanged();
				}
			}
		}
	}

	/// <summary>
	/// LoadDef runs before AwakeEntity, so type and nodeOffset are already set when the entity
	/// wakes.
	/// </summary>
	public void AwakeWithDef(ItemType conveyorType)
	{
		LoadDef(conveyorType);
		cachedRotation = Quaternion.identity;
		cachedRotationHash = int.MinValue;
		AwakeEntity();
	}

	protected virtual void OnIdleStateChanged()
	{
		BuildActionPanel.SetStale(BuildActionPanel.staleFlagIdleWorkers);
	}

	public override string Title() => TextDisplay.LabelForItemConveyor(type);

	public virtual void OnPathStateChanged()
	{
	}

	/// <summary>
	/// Lifts the selection point 0.35 above the rendered position.
	/// </summary>
	public override Vector3 SelectionOrigin()
	{
		return new Vector3(renderPosition.x, renderPosition.y + 0.35f, renderPosition.z);
	}
	/// <summary>
	/// Types not listed keep their existing nodeOffset. The AgentDefinition overload runs only when
	/// the crafting cache has an entry for the type.
	/// </summary>
	void LoadDef(ItemType typeToLoad)
	{
		type = typeToLoad;
		if (type == ItemType.ManaPipeItem)
		{
			nodeOffset = 0.25f;
		}
		else if (type == ItemType.PhysicalItemMover)
		{
			nodeOffset = 0.3f;
		}
		else if (type == ItemType.FishingBoat)
		{
			nodeOffset = -0.22f;
		}
		else if (type == ItemType.CargoBoat)
		{
			nodeOffset = -0.34f;
		}
		else if (type == ItemType.Raft)
		{
			nodeOffset = -0.065f;
		}

		if (Crafting.agentDefinitionCache.TryGetValue(typeToLoad, out AgentDefinition def))
		{
			LoadDef(def);
		}
	}

	protected virtual void LoadDef(AgentDefinition def)
	{
	}

	/// <summary>
	/// Slot size comes from the subclass field, so for other classes it stays 0. Types missing from
	/// the switch get no slots. Caravan, CargoBoat and Airship get four general slots. The steam
	/// engine instead gets two fixed fuel slots of 40 water and 20 fuel. Pipe items and physical
	/// movers get a single slot of capacity 1.
	/// </summary>
	public void LoadItemSlots()
	{
		int slotSize = 0;
		if (this is ItemAgent agentMover)
		{
			slotSize = agentMover.inventorySlotSize;
		}
		else if (this is RailCart cart)
		{
			slotSize = cart.inventorySlotSize;
		}

		switch (type)
		{
			case ItemType.Worker:
			case ItemType.Wagon:
			case ItemType.RailCart:
			case ItemType.Harvester:
			case ItemType.FishingBoat:
			case ItemType.Boxcar:
			case ItemType.TankCar:
			case ItemType.HopperCar:
			case ItemType.Raft:
			case ItemType.RailCartWooden:
				inventory.CreateAgentSlot(ItemType.None, slotSize);
				return;
			case ItemType.Caravan:
			case ItemType.CargoBoat:
			case ItemType.Airship:
				for (int i = 0; i < 4; i++)
				{
					inventory.CreateAgentSlot(ItemType.None, slotSize);
				}
				return;
			case ItemType.SteamTrainEngine:
				inventory.CreateAgentSlot(ItemType.Water, 40, SlotType.Fuel);
				inventory.CreateAgentSlot(ItemType.FilterFuel, 20, SlotType.Fuel);
				return;
			case ItemType.PhysicalItemMover:
			case ItemType.ManaPipeItem:
				inventory.CreateOrUpdateSingleAgentSlot(ItemType.None, 1);
				return;
		}
	}

	/// <summary>
	/// After the base update, the visuals are refreshed. Any inventory sensors registered at the
	/// occupied node's position then re-evaluate this agent.
	/// </summary>
	public override void ProcessInventoryChange(InventoryChangeMode changeMode)
	{
		base.ProcessInventoryChange(changeMode);

		ConfigureVisibleItems();

		//search to see if this is on a node with an inventory sensor
		if (occupiedNode != null && occupiedNode.hasSensors && BuildingManager.Instance.sensors.TryGetValue(occupiedNode.position, out List<SensorStructure> sensorList))
		{
			foreach (var sensor in sensorList)
			{
				if (sensor is InventorySensor inv)
				{
					inv.EvalForInventoryAssess(this);
				}
			}
		}
	}

	protected virtual void ConfigureVisibleItems()
	{
		if (null != physicalInventoryRegion)
		{
			physicalInventoryRegion.ConfigureVisibleItems(inventory);
		}
	}
	/// <summary>
	/// Sets occupancy first and terrain last, because SetTerrainNode can recalculate speed from
	/// terrain.
	/// </summary>
	public void SetTerrainAndOccupied(NavData node, NavData secondary, NavData terrain)
	{
		SetOccupiedNode(node);
		SetSecondaryOccupied(secondary);
		SetTerrainNode(terrain);
	}
	public void SetLastPathNodesFromOccupiedForStoppedWorker()
	{
		lastPathNode = occupiedNode;
		secondaryPreviousNode = secondaryOccupyingNode;
	}

	/// <summary>
	/// The registration with NavManager happens even for null. Visibility is recomputed only when
	/// this agent's visibility differs from the new node's.
	/// </summary>
	void SetOccupiedNode(NavData node)
	{
		occupiedNode = node;
		NavManager.Instance.SetOccupied(occupiedNode, this);
		if (occupiedNode != null)
		{
			if (isVisible != occupiedNode.isVisible)
			{
				CalcCurrentVisibility();
			}
		}
	}
	void SetSecondaryOccupied(NavData node)
	{
		secondaryOccupyingNode = node;
		NavManager.Instance.SetOccupied(secondaryOccupyingNode, this);
	}
	protected virtual void ApplySlopeEffect(NavData slopeNode, float effectAmount)
	{
	}
	public virtual void CacheTerrainNodeAttributes()
	{
	}
	/// <summary>
	/// Runs again for the same node while speed is 0 or less, so a stopped agent regains a speed
	/// from its terrain. When there was no previous terrain node and this is not an ItemAgent, the
	/// speed recalculation is skipped. terrainOffset is reset on every call and then set from any
	/// path structure.
	/// </summary>
	protected virtual void SetTerrainNode(NavData node)
	{
		if (node != terrainNode || currentMoveSpeed <= 0)
		{
			var oldAgentCanMove = terrainNode == null && !(this is ItemAgent);
			terrainNode = node;
			CacheTerrainNodeAttributes();
			if (!oldAgentCanMove)
			{
				RecalcMoveSpeedForTerrain();
			}
		}

		terrainOffset = 0;
		if (terrainNode != null && terrainNode.TryGetPathStructure(out AgentPath path))
		{
			if (path.type == StructureType.LogBridge)
			{
				terrainOffset = 0.15f;
			}
			else if (path.type == StructureType.Chute)
			{
				//wooden threshold
				terrainOffset = 0.05f;
			}
		}
	}

	protected virtual void RecalcMoveSpeedForTerrain()
	{

	}

	/// <summary>
	/// A sub-path node defers to its parent node. A null node logs and returns 10. Nav modifier
	/// flags are tested in order, and the first match wins. For example, a Worker on a node with
	/// both the 4 and 128 flags set gets 30. Unlisted types get 10.
	/// </summary>
	public float SpeedFactorForNode(NavData node)
	{
		if (node is NavDataSubPath subPath)
		{
			return SpeedFactorForNode(subPath.parentNode);
		}
		else if (node == null)
		{
			Debug.LogError("Null node for " + this);
			return 10f;
		}

		var md = node.GetOrCreateLocalMetadata();
		var mod = md.navModifier;
		if (type == ItemType.Worker)
		{
			if (GameUtility.IsShiftedFlagSet(mod, 4))
			{
				return 30;
			}
			else if (GameUtility.IsShiftedFlagSet(mod, 128))
			{
				return 6;
			}
			else
			{
				return 10;
			}
		}
		else if (type == ItemType.Harvester)
		{
			return 10;
		}
		else if (type == ItemType.Wagon || type == ItemType.Caravan)
		{
			if (GameUtility.IsShiftedFlagSet(mod, 512))
			{
				return 40;
			}
			else if (GameUtility.IsShiftedFlagSet(mod, 256))
			{
				return 10;
			}
			else if (node.navPathType == NavPathType.FootPath)
			{
				return 15;
			}
			else
			{
				return 20;
			}

		}
		else if (type == ItemType.SteamTrainEngine)
		{
			return 10;
		}
		else if (Item.IsRailCartUnit(type))
		{
			if (node.navPathType == NavPathType.Rail)
			{
				return 10;
			}
			else
			{
				return 50;
			}
		}

		return 10;
	}

	/// <summary>
	/// A pathfinding heuristic that grades terrain as preferred, semi-preferred or non-preferred
	/// per type. Boats cost a flat 1 per step, as the inner comment explains.
	/// </summary>
	public int GuessPenaltyForNode(NavData node)
	{
		if (node is NavDataSubPath subPath)
		{
			return GuessPenaltyForNode(subPath.parentNode);
		}

		if (type == ItemType.Worker)
		{
			if (node.navPathType == NavPathType.FootPath || node.navPathType == NavPathType.Road)
			{
				return NavManager.preferredTerrainCost;
			}
			else
			{
				return NavManager.nonPreferredTerrainCost;
			}
		}
		else if (type == ItemType.Harvester)
		{
			return NavManager.preferredTerrainCost;
		}
		else if (type == ItemType.Wagon || type == ItemType.Caravan)
		{
			if (node.navPathType == NavPathType.Road)
			{
				return NavManager.preferredTerrainCost;
			}
			else if (node.navPathType == NavPathType.FootPath)
			{
				return NavManager.semiPreferredTerrainCost;
			}
			else
			{
				return NavManager.nonPreferredTerrainCost;
			}
		}
		else if (Item.IsBoat(type))
		{
			//every step costs 1 (since a water node is only visited if adjacent to another water node)
			//two routes of the same distance will be the same penalty regardless of navigation cost
			return 1;
		}
		return NavManager.nonPreferredTerrainCost;
	}

	/// <summary>
	/// The flag order differs from SpeedFactorForNode for wagons. A node with both the 256 and 512
	/// flags gives a move penalty of 2 here but a speed factor of 40 there. For rail cart units,
	/// with nextWalkable left at false, a rail node costs 10 and any other node costs 50.
	/// </summary>
	public int MovePenaltyForNode(NavData node, int moveDir)
	{
		if (node is NavDataSubPath subPath)
		{
			return MovePenaltyForNode(subPath.parentNode, moveDir);
		}
		else if (node == null)
		{
			Debug.LogError("Null node");
			return 10;
		}
		var md = node.GetOrCreateLocalMetadata();
		bool nextWalkable = false;

		var mod = md.navModifier;

		if (type == ItemType.Worker)
		{
			if (GameUtility.IsShiftedFlagSet(mod, 4))
			{
				return 50;
			}
			else if (GameUtility.IsShiftedFlagSet(mod, 128))
			{
				return 2;
			}
			else
			{
				return 10;
			}
		}
		else if (type == ItemType.Harvester)
		{
			return 10;
		}
		else if (type == ItemType.Wagon || type == ItemType.Caravan)
		{
			if (GameUtility.IsShiftedFlagSet(mod, 256))
			{
				return 2;
			}
			else if (GameUtility.IsShiftedFlagSet(mod, 512))
			{
				return 20;
			}
			else if (node.navPathType == NavPathType.FootPath)
			{
				return 6;
			}
			else
			{
				return 10;
			}
		}
		else if (type == ItemType.SteamTrainEngine)
		{
			return 10;
		}
		else if (Item.IsRailCartUnit(type))
		{
			if (node.navPathType == NavPathType.Rail)
			{
				if (!nextWalkable)
					return 10;
				else
					return 30;
			}
			else
			{
				if (!nextWalkable)
					return 50;
				else
					return 100;
			}
		}
		else if (Item.IsBoat(type))
		{
			//every step costs 1 (since a water node is only visited if adjacent to another water node)
			//two routes of the same distance will be the same penalty regardless of navigation cost
			return 1;
		}
		return 10;
	}

	/// <summary>
	/// Collapses the path onto the current nodes and zeroes speed. Setting PendingPath makes the
	/// next UpdateMove request a new path. The same reset is applied down the whole child chain.
	/// </summary>
	protected void StopMovementAtEndOfPath()
	{
		lastPathNode = occupiedNode;
		nextPathNode = occupiedNode;
		secondaryPreviousNode = secondaryOccupyingNode;
		queuedPathNode = null;
		queuedMoveDir = MoveDir.None;
		lastMoveDir = MoveDir.None;
		progressToNextNodePosition = 0;
		currentMoveSpeed = 0;
		pathState = PathfindState.None;
		moveState = MoveState.PendingPath;

		//mover is a word for conveyor item units that move along paths

		if (childMover != null)
		{
			childMover.StopMovementAtEndOfPath();
		}
	}
	/// <summary>
	/// Freezes progress at the occupied node without changing moveState. A queued heading, if any,
	/// becomes the current moveDir. Children are paused the same way.
	/// </summary>
	protected void PauseAtOccupiedNode()
	{
		currentMoveSpeed = 0;
		progressToNextNodePosition = 0;
		lastPathNode = occupiedNode;
		secondaryPreviousNode = secondaryOccupyingNode;
		nextPathNode = occupiedNode;
		lastMoveDir = moveDir;
		if (queuedMoveDir != MoveDir.None)
		{
			moveDir = queuedMoveDir;
		}

		if (childMover != null)
		{
			childMover.PauseAtOccupiedNode();
		}
	}

	/// <summary>
	/// PendingPath makes UpdateMove recalculate from the occupied node. This is applied to each
	/// child in turn.
	/// </summary>
	public void ResumeAtOccupiedNode()
	{
		moveState = MoveState.PendingPath;
		if (childMover != null)
		{
			childMover.ResumeAtOccupiedNode();
		}
	}
	protected virtual void AdvancePathToNextSegment()
	{
		//stub should be implemented in subclasses
	}

	protected virtual bool TestReachBehaviorTarget()
	{
		//stub should be implemented in subclasses
		return false;
	}

	/// <summary>
	/// Heading is taken from the vacated node to the new one. It falls back to N when they are not
	/// adjacent in a known direction. The heading is set before speed is recalculated so the
	/// terrain speed uses the new direction. A two-node agent moves its secondary into the vacated
	/// primary. Each child is then aimed at this agent's old rear node, or its old primary if it
	/// had none, and takes this agent's heading as its queued direction.
	/// </summary>
	protected virtual void AdvanceOccupiedBlock(NavData nextOccupiedNode)
	{
		NavData oldPrevious = occupiedNode;
		NavData oldPrev2 = secondaryOccupyingNode;

		var dir = nextOccupiedNode.MovingDirFrom(oldPrevious);
		if (dir == MoveDir.None)
		{
			dir = MoveDir.N;
		}
		SetTerrainDir(dir);
		RecalcMoveSpeedForTerrain();
		TransitionToOccupiedNode(nextOccupiedNode);

		if(secondaryOccupyingNode != null)
		{
			//we need to occupy two nodes at once, for mining engines and links
			TransitionToSecondaryOccupied(oldPrevious);

			//if we've hit ourselves, our next secondary block is our own node
			if(oldPrev2 == secondaryOccupyingNode)
			{
				oldPrev2 = secondaryOccupyingNode.ReverseNode(this.moveDir, type);
			}
		}
		moveState = MoveState.Moving;

		if (this is RailCart cart && cart.queueSecondaryNodeCalculation)
		{
			cart.queueSecondaryNodeCalculation = false;
			cart.TryAssignSecondaryOccupying();

			//if we've hit ourselves, our next secondary block is our own node
			if (secondaryOccupyingNode != null && childMover != null)
			{
				oldPrev2 = childMover.occupiedNode;
			}
		}

		if (childMover != null)
		{
			// With a secondary node, oldPrev2 is the node this agent's tail just left. Without one
			// it is null, so the child follows into the old primary.
			childMover.nextPathNode = oldPrev2 != null ? oldPrev2 : oldPrevious;
			childMover.queuedMoveDir = moveDir;
			childMover.AdvancePathToNextSegment();
		}

		// Only the chain leader clears its queued direction. For a child, the parent rewrites it
		// on each advance.
		if (parentMover == null)
		{
			queuedMoveDir = MoveDir.None;
		}

		if (didMovementTriggerMetadataCalc)
		{
			didMovementTriggerMetadataCalc = false;
			BlockManager.Instance.ProcessMetadataQueue();
		}
	}

	/// <summary>
	/// Occupancy of the old node is always released. The left event fires only when there is no
	/// secondary node or when the agent leaves to null, so a two-node agent does not signal leaving
	/// a node it is still partly on. The entered event fires only for a non-null node.
	/// </summary>
	public void TransitionToOccupiedNode(NavData nextOccupiedNode)
	{
		if (occupiedNode != null)
		{
			//there are multiple occupying parts of this agent (maybe an engine plus linked cars?)
			//so only exit from the tile if its not the secondary already occupying it

			NavManager.Instance.SetOccupied(occupiedNode, null);

			if(secondaryOccupyingNode == null || nextOccupiedNode == null)
			{
				//otherwise we better leave fired events in it as well
				occupiedNode.OnAgentLeft(this);
			}

		}

		SetOccupiedNode(nextOccupiedNode);
		nextPathNode = nextOccupiedNode;

		if (nextOccupiedNode != null)
		{
			occupiedNode.OnAgentEntered(this);
		}
	}

	/// <summary>
	/// Releases and signals leaving the old secondary before claiming the new one. A null argument
	/// just clears it.
	/// </summary>
	public void TransitionToSecondaryOccupied(NavData nextOccupiedNode)
	{
		if (secondaryOccupyingNode != null)
		{
			NavManager.Instance.SetOccupied(secondaryOccupyingNode, null);
			secondaryOccupyingNode.OnAgentLeft(this);
		}

		SetSecondaryOccupied(nextOccupiedNode);
	}

	public void CalcObstructionAction()
	{
	}

	protected virtual bool IsBehaviorTargetNode(NavData testNode)
	{
		//stub should be implemented in subclasses
		return false;
	}

	public virtual void OnNearbyNodeChanged()
	{
		QueuePathRecalc();
	}
	/// <summary>
	/// Resets both states so the next UpdateMove takes the PendingPath branch.
	/// </summary>
	public void QueuePathRecalc()
	{
		moveState = MoveState.PendingPath; //triggers recalculation in MoveManager
		pathState = PathfindState.None;
	}

	protected virtual void TryAdvancedOccupied(NavData testNode)
	{
		AdvanceOccupiedBlock(nextPathNode);
	}

	/// <summary>
	/// Branches test the state captured on entry, not the live value. A blocked agent that advances
	/// here, and so switches to Moving, does not also gain progress in the same call. When progress
	/// passes 1, for example 1.15, it becomes 0.15 before the arrival hook. An arrival that removes
	/// the agent stops further positioning.
	/// </summary>
	protected virtual void UpdateMove()
	{
		var currentState = moveState;
		if (currentState == MoveState.TargetBlocked || currentState == MoveState.WaitingForOccupiedNodeToClear)
		{
			if (nextPathNode != null)
			{
				TryAdvancedOccupied(nextPathNode);
			}
		}

		if (currentState == MoveState.PendingPath)
		{
			RecalcPathFromOccupied();
		}

		if (currentState == MoveState.Moving || currentState == MoveState.AvoidingObstruction)
		{
			UpdateMoveProgress();
			if (progressToNextNodePosition >= 1)
			{
				progressToNextNodePosition--;
				OnFullyArrivedAtOccupiedNode();
			}

			if (isBeingRemoved)
			{
				return;
			}
			MoveToCurrentPositionAndRotation();
			PropagateMovementToChildren();
		}
	}

	/// <summary>
	/// Each child copies the leader's progress and repositions, so the whole chain moves in step
	/// from a single update.
	/// </summary>
	void PropagateMovementToChildren()
	{
		if (childMover != null)
		{
			childMover.progressToNextNodePosition = progressToNextNodePosition;
			childMover.MoveToCurrentPositionAndRotation();
			childMover.CheckTerrainNode();
			childMover.PropagateMovementToChildren();
		}
	}

	/// <summary>
	/// Non-rail AutoMovers only mark render data stale and position themselves in their own update.
	/// Every other mover is placed immediately.
	/// </summary>
	public void MoveToCurrentPositionAndRotation()
	{
		//only rail carts get visuals movement from MoveManager, anything else is advanced at its update cycle
		//so statues etc. can properly keep up with crazy fast units
		if(this is AutoMover mvr && !(this is RailCart))
		{
			mvr.isRenderDataStale = true;
		}
		else
		{
			MoveTo(PositionForCurrentProgress(), RotationForCurrentProgress());
		}
	}

	protected virtual void OnFullyArrivedAtOccupiedNode()
	{
	}

	protected virtual void RecalcPathFromOccupied()
	{
		//stub should be implemented in subclasses
	}

	/// <summary>
	/// Progress grows only while the path is Valid. For example, at speed 1 and a delta of 0.1, a
	/// flat step gains 0.1, while a vertical step or a sub-node to sub-node step gains 0.2.
	/// </summary>
	protected void UpdateMoveProgress()
	{
		if (pathState == PathfindState.Valid)
		{
			if (occupiedNode.isSubNode && nextPathNode.isSubNode) //worker going along a zigzag
			{
				progressToNextNodePosition += TimeManager.deltaGameTime * currentMoveSpeed * 2f;
			}
			else if (moveDir == MoveDir.Up || moveDir == MoveDir.Down)
			{
				progressToNextNodePosition += TimeManager.deltaGameTime * currentMoveSpeed * 2f;
			}
			else
			{
				progressToNextNodePosition += TimeManager.deltaGameTime * currentMoveSpeed;
			}
			CheckTerrainNode();
		}
	}

	/// <summary>
	/// The terrain under the agent switches at the segment midpoint: below 0.5 it is lastPathNode,
	/// and from 0.5 it is nextPathNode. The slope effect is applied only on a switch.
	/// </summary>
	protected void CheckTerrainNode()
	{
		NavData foundNode = progressToNextNodePosition >= 0.5f ? nextPathNode : lastPathNode;
		if (terrainNode != foundNode)
		{
			SetTerrainNode(foundNode);
			ApplySlopeEffect(foundNode, 0.5f);
		}
	}

	/// <summary>
	/// Up and Down update the cache key but keep the previous cachedRotation, so a vertical move
	/// keeps its horizontal facing. None resets the rotation to identity.
	/// </summary>
	public virtual Quaternion RotationForCurrentProgress()
	{
		int dirHash = (int)moveDir;
		if(dirHash != cachedRotationHash)
		{
			cachedRotationHash = dirHash;

			if (moveDir != MoveDir.None)
			{
				if (moveDir == MoveDir.Up || moveDir == MoveDir.Down)
				{
					//goes in same rotation!
				}
				else
				{
					cachedRotation = Quaternion.LookRotation(GridPos.VectorForBlockDir(moveDir));
				}
			}
			else
			{
				cachedRotation = Quaternion.identity;
			}
		}

		return cachedRotation;
	}

	protected Vector3 PositionForCurrentProgressWithHeight(float h)
	{
		return NavData.PositionForProgress(occupiedNode, nextPathNode, lastPathNode, moveDir, progressToNextNodePosition, h);
	}
	/// <summary>
	/// Height is the type offset plus the offset from the current terrain structure.
	/// </summary>
	protected virtual Vector3 PositionForCurrentProgress()
	{
		return PositionForCurrentProgressWithHeight(nodeOffset + terrainOffset);
	}
	/// <summary>
	/// Physical item movers move their item component, raised by its vertical offset, instead of
	/// their own transform. Other movers move only when an entity component exists.
	/// </summary>
	protected void MoveTo(Vector3 position, Quaternion rotation)
	{
		//this call is expensive for some reason
		renderPosition = position;

		if(this is PhysicalItemMover mover && null != mover.itemComponent)
		{
			var itemPos = new Vector3(position.x, position.y + mover.itemComponent.verticalOffset, position.z);
			//had to make all the item draw order for things sorted by Y
			mover.itemComponent.transform.SetPositionAndRotation(itemPos, rotation);
		}
		else if(null != entityComponent)
		{
			transform.SetPositionAndRotation(position, rotation);
		}
	}

	protected virtual void OnReachedTarget()
	{
	}

	public override Vector3 CubeHighlightSize()
	{
		return new Vector3(1, 1, 1);
	}
	protected virtual void CheckExploration(NavData testNode)
	{
		//stub to be implemented in subclasses
	}
	/// <summary>
	/// Progress restarts at 0. Only the AvoidingObstruction state also invalidates the path so a
	/// new route is found.
	/// </summary>
	public void OnAdvanceBlockFailed(MoveState nextState)
	{
		progressToNextNodePosition = 0;
		moveState = nextState;
		if (nextState == MoveState.AvoidingObstruction)
		{
			pathState = PathfindState.None;
		}
	}
	/// <summary>
	/// lastMoveDir always receives the previous heading, even when the heading does not change. The
	/// change hook fires only on an actual change.
	/// </summary>
	void SetTerrainDir(MoveDir dir)
	{
		lastMoveDir = moveDir;
		if (moveDir != dir)
		{
			moveDir = dir;
			OnMoveDirChanged();
		}
	}
	public virtual void OnMoveDirChanged()
	{
		//stub to be implemented in subclasses
	}

	/// <summary>
	/// A leader refunds the inventory of every car behind it. RemoveFromGame then removes those
	/// cars through its own recursion.
	/// </summary>
	public void RemoveAndRefund()
	{
		inventory.TransferToPlayer();
		if (parentMover == null)
		{
			for (var mover = childMover; mover != null; mover = mover.childMover)
			{
				mover.inventory.TransferToPlayer();
			}
		}
		RemoveFromGame(updateMetadata: true);
	}

	/// <summary>
	/// Node occupancy is released unless the whole game is being cleared. The child is captured
	/// before UnlinkMovers clears the link. The detached child then has no parent, so its own
	/// RemoveFromGame captures its own child, and removal cascades to the end of the chain.
	/// </summary>
	public override void RemoveFromGame(bool updateMetadata)
	{
		if (!GameManager.isClearing)
		{
			TransitionToOccupiedNode(null);
			TransitionToSecondaryOccupied(null);
		}

		lastPathNode = null;
		nextPathNode = null;
		secondaryOccupyingNode = null;
		secondaryPreviousNode = null;
		terrainNode = null;
		queuedPathNode = null;
		queuedMoveDir = MoveDir.None;
		lastMoveDir = MoveDir.None;
		progressToNextNodePosition = 0;

		if (updateMetadata)
		{
			ItemConveyor train = null;
			if(childMover != null && parentMover == null)
            {
				train = childMover;
            }

			UnlinkMovers();

			if (train != null)
            {
				train.RemoveFromGame(updateMetadata);
            }
		}
		base.RemoveFromGame(updateMetadata);
	}

	public void PerformCreateFromCursor(ItemType conveyorType)
	{
		OnCreatedFromCursor(conveyorType);
		UpdateDisplay();
	}

	/// <summary>
	/// Slots are created before the fixed filter is applied and before the inventory metadata is
	/// computed from them.
	/// </summary>
	protected virtual void OnCreatedFromCursor(ItemType conveyorType)
	{
		LoadItemSlots();
		var fixedInputFilter = FixedInventoryFilter();
		if (fixedInputFilter != ItemType.None)
		{
			itemFilter.InitializeValue(fixedInputFilter);
		}
		CalcInventoryMetadata();
	}

	/// <summary>
	/// A non-targetable agent saves int.MaxValue as its id. Optional fields are written only when
	/// they differ from the default, and LoadFromData restores None or 0 when they are absent.
	/// Links are saved by target, so both ends of each link are recorded.
	/// </summary>
	public virtual AgentData GetData()
	{
		AgentData data = new AgentData();
		if (this is ITargetable targetable)
		{
			data.targetID = targetable.targetID;
		}
		else
		{
			data.targetID = int.MaxValue;
		}

		data.agentType = type;
		if (inventory == null)
		{
			Debug.LogError("NULL INVENTORY WHEN TRYING TO SAVE CONVEYOR DATA!");
		}
		if (inventory is SlotInventory slotInv)
		{
			var copy = slotInv.itemSlotList.GetCopy();
			data.inventory = copy;
		}
		else if(inventory is SingleItemInventory singleInv)
		{
			data.inventory = new List<ItemSlot>() { singleInv.singleItemSlot };
		}

		if (recalcCooldown > 0)
		{
			data.recalcCooldown = recalcCooldown.ToString();
		}

		if (transferStatus != ItemTransferResult.None)
		{
			data.SetInt("transferStatus", (int)transferStatus);
		}
		if(occupiedNode != null)
		{
			data.occupiedNodeString = occupiedNode.SerializedValue();
		}

		if (itemFilter != null)
		{
			data.SetEntityFilterList("itemFilter", itemFilter);
		}
		data.moveState = moveState.ToString();
		data.moveDir = moveDir;
		if (queuedMoveDir != MoveDir.None)
		{
			data.SetInt("queuedMoveDir", (int)queuedMoveDir);
		}
		if (lastMoveDir != MoveDir.None)
		{
			data.SetInt("lastMoveDir", (int)lastMoveDir);
		}

		data.SetNodeProperty("lastPathNode", lastPathNode);
		data.SetNodeProperty("nextPathNode", nextPathNode);
		data.SetNodeProperty("queuedPathNode", queuedPathNode);
		data.SetNodeProperty("occ2", secondaryOccupyingNode);
		data.SetNodeProperty("prev2", secondaryPreviousNode);
		data.SetFloat("prog", progressToNextNodePosition);

		data.SetTarget("parentMover", parentMover);
		data.SetTarget("childMover", childMover);

		return data;
	}

	/// <summary>
	/// Saved slot capacities are resized to the subclass's current positive slot size. A missing
	/// moveState loads as Moving, and an unrecognised one leaves the state unchanged. The terrain
	/// node is chosen by the same 0.5 rule as CheckTerrainNode. When the occupied node cannot be
	/// restored, the agent is removed before any link ids are stored.
	/// </summary>
	public virtual void LoadFromData(AgentData data)
	{
		if(data.inventory != null)
		{
			inventory.InitializeFromSlots(data.inventory);
		}
		ConfigureVisibleItems();

		if (inventory is SlotInventory si)
		{
			foreach(var slot in si.itemSlotList.itemSlots)
            {
				slot.CalcFilterConversion();
				slot.ValidateFilterConversion();

				//adjust for loading changes
                if (this is RailCart cart && slot.rawCapacity != cart.inventorySlotSize && cart.inventorySlotSize > 0)
                {
					slot.Resize(cart.inventorySlotSize);
                }
				else if(this is ItemAgent ia && slot.rawCapacity != ia.inventorySlotSize && ia.inventorySlotSize > 0)
                {
					slot.Resize(ia.inventorySlotSize);
                }
            }
		}

		moveDir = data.moveDir;

		if(data.TryGetInt("queuedMoveDir", out int rawQueuedMoveDir))
		{
			queuedMoveDir = (MoveDir)rawQueuedMoveDir;
		}
		else
		{
			queuedMoveDir = MoveDir.None;
		}
		if (data.TryGetInt("lastMoveDir", out int rawLastMoveDir))
		{
			lastMoveDir = (MoveDir)rawLastMoveDir;
		}
		else
		{
			lastMoveDir = MoveDir.None;
		}
		
		transferStatus = (ItemTransferResult)data.GetInt("transferStatus");
		if (data.moveState == null)
		{
			moveState = MoveState.Moving;
		}
		else if (Enum.IsDefined(typeof(MoveState), data.moveState))
		{
			moveState = (MoveState)Enum.Parse(typeof(MoveState), data.moveState);
		}

		data.GetEntityFilterList("itemFilter", itemFilter);

		if (data.recalcCooldown != null)
		{
			recalcCooldown = GameUtility.ParsedFloat(data.recalcCooldown);
		}

		NavData occupied = NavData.DeserializedNode(data.occupiedNodeString);
		lastPathNode = data.GetNode("lastPathNode");
		nextPathNode = data.GetNode("nextPathNode");
		queuedPathNode = data.GetNode("queuedPathNode");
		secondaryOccupyingNode = data.GetNode("occ2");
		secondaryPreviousNode = data.GetNode("prev2");
		progressToNextNodePosition = data.GetFloat("prog");

		if(occupied is null)
		{
			Debug.LogError("Wasn't able to load occupied node at " + data.occupiedNodeString + " for " + this);
			RemoveFromGame(updateMetadata: true);
			return;
		}

		NavData terrain = progressToNextNodePosition >= 0.5f ? nextPathNode : lastPathNode;
		var gameState = GameManager.Instance.gameState;

		SetTerrainAndOccupied(occupied, secondaryOccupyingNode, terrain);

		if (data.TryGetTargetId("parentMover", out int parent))
		{
			tempParentMoverTarget = parent;
		}
		else
		{
			tempParentMoverTarget = int.MaxValue;
		}

		if (data.TryGetTargetId("childMover", out int child))
		{
			tempChildMoverTarget = child;
		}
		else
		{
			tempChildMoverTarget = int.MaxValue;
		}
	}

	public void PerformPasteData(AgentData data)
	{
		PasteData(data);
		UpdateDisplay();
	}

	protected virtual void PasteData(AgentData data)
	{

	}

	/// <summary>
	/// Must run after every saved agent is registered with TargetManager. Each side sets only its
	/// own field, relying on both ends having saved the link. A self-reference or a non-conveyor
	/// target is logged and left unlinked.
	/// </summary>
	public void FinalizeConveyorLinks()
	{
		if (tempParentMoverTarget != int.MaxValue)
		{
			var target = TargetManager.Get(tempParentMoverTarget);
			if (target is ItemConveyor conveyor)
			{
				if (conveyor == this)
				{
					Debug.LogError("Tried to link self as parent: " + this);
				}
				else
				{
					parentMover = conveyor;
				}
			}
			else
			{
				Debug.LogError("Invalid target as parent mover: " + tempParentMoverTarget + ":" + target);
			}
		}

		if (tempChildMoverTarget != int.MaxValue)
		{
			var target = TargetManager.Get(tempChildMoverTarget);
			if (target is ItemConveyor conveyor)
			{
				if (conveyor == this)
				{
					Debug.LogError("Tried to link self as child: " + this);
				}
				else
				{
					childMover = conveyor;
				}
			}
			else
			{
				Debug.LogError("Invalid target as child mover: " + tempChildMoverTarget + ":" + target);
			}
		}
	}

	public virtual void FinalizeLoadFromData()
	{
		CalcInventoryMetadata();
	}

	public override GridPos TargetPos() => BlockManager.ClosestBlockPos(transform.position);

	public virtual void ConfigureForInventory()
	{
	}
	public virtual void SetAsIdle()
	{
		pathIndex = 0;
		progressToNextNodePosition = 0f;
		pathState = PathfindState.None;
		moveState = MoveState.Idle;
	}

	public override void OnPropertyChanged()
	{
		CalcInventoryMetadataRecursive();
		base.OnPropertyChanged();
	}

	void CalcInventoryMetadataRecursive()
	{
		CalcInventoryMetadata();
		childMover?.CalcInventoryMetadataRecursive();
	}

	public override void CalcInventoryMetadata()
	{
		CalcAcceptedGoodsCache();
	}
	/// <summary>
	/// Only the steam engine counts as a chain head for leader lookup.
	/// </summary>
	public static bool IsTrainEngine(ItemType type) => type == ItemType.SteamTrainEngine;

	//generic recursive call for any parent/child link
	public ItemConveyor LinkedMoverLeader()
	{
		if (parentMover == null)
		{
			if (IsTrainEngine(this.type))
			{
				return this;
			}
			else
			{
				//we're a regular conveyor
				return null;
			}
		}
		else
		{
			return parentMover.LinkedMoverLeader();
		}
	}

	/// <summary>
	/// Applies only to cars that have a parent, and only when the leader's filter has entries. The
	/// leader itself always gets null.
	/// </summary>
	public EntityFilterList GetParentOverrideFilter()
	{
		if (parentMover != null)
		{
			var leader = LinkedMoverLeader();
			if (leader != null && leader.itemFilter != null && !leader.itemFilter.IsEmpty)
			{
				return leader.itemFilter;
			}
		}
		return null;
	}

	/// <summary>
	/// The cache is rebuilt from scratch. A rail cart set to include its parent's filter merges its
	/// own filter with the leader's, or uses the leader's alone when it has none. Otherwise only
	/// its own filter is used. A type with a fixed inventory filter then has its definition's
	/// derived cache unioned in.
	/// </summary>
	public override void CalcAcceptedGoodsCache()
	{
		if (itemFilterCache == null)
		{
			return;
		}
		itemFilterCache.Clear();
		var includeParent = false;

		if (this is RailCart cart)
		{
			includeParent = cart.includeParentFilter.value;
		}

		EntityFilterList overrideFilter = GetParentOverrideFilter();

		if (includeParent && overrideFilter != null)
		{
			if (itemFilter != null)
			{
				var tempMerged = ItemFilterCache.TempMergedCache(itemFilter, overrideFilter);
				itemFilterCache.CopyFrom(tempMerged);
			}
			else
			{
				overrideFilter.LoadAllMatchingItems(itemFilterCache);
			}
		}
		else
		{
			itemFilter?.LoadAllMatchingItems(itemFilterCache);
		}

		//rails carts can travel stations and other places, so we include everything from their track network
		//which means the derived filter is actually the union of those things!
		var def = Crafting.GetCachedAgentDef(type);
		if (def.fixedInventoryFilter != ItemType.None)
		{
			var unionCache = ItemFilterCache.TempMergedCache(itemFilterCache, def.derivedFixedFilterCache);
			itemFilterCache.CopyFrom(unionCache);
		}
	}

	public override ItemFilterCache GetFilterCache() => itemFilterCache;

	public override HashSet<ItemType> ItemsAccepted() => itemFilterCache.acceptedItems;
	public override HashSet<ItemType> ItemsExcluded() => itemFilterCache.excludedItems;

	/// <summary>
	/// The agent is placed directly, without the usual advance steps. Which heading is treated as
	/// past or queued depends on progress. For example, at 0.3 the turn from last to occupied is
	/// still ahead, so it becomes queuedMoveDir. At 0.7 that turn is already done, so it becomes
	/// lastMoveDir and the given direction is queued.
	/// </summary>
	public void RepositionToNodeProgress(NavData occupied, NavData last, NavData secondary, NavData prevSecondary, MoveDir additionalDirData, float progressToNext)
	{
		//for anchored trains
		TransitionToOccupiedNode(occupied);
		if (secondary != null)
		{
			TransitionToSecondaryOccupied(secondary);
		}

		terrainNode = occupied;
		nextPathNode = occupied;
		lastPathNode = last;
		secondaryPreviousNode = prevSecondary;
		progressToNextNodePosition = progressToNext;
		queuedPathNode = null;
		CacheTerrainNodeAttributes();
		moveDir = additionalDirData;
		if (occupied != null)
		{
			if (progressToNext < 0.5f)
			{
				lastMoveDir = additionalDirData;
				queuedMoveDir = occupied.MovingDirFrom(last);
			}
			else
			{
				lastMoveDir = occupied.MovingDirFrom(last);
				queuedMoveDir = additionalDirData;
			}
		}
	}

	public void TestRepositionToNewAltNode() //doesn't seem to work - previous NavData isn't unique enough maybe?
	{
		// Only agents heading E or W whose occupied node has an alternate node are queued for
		// remapping.
		var newAltNode = occupiedNode.AltNode();
		if(newAltNode != null)
        {
			if(this.moveDir == MoveDir.E || this.moveDir == MoveDir.W)
            {
				BlockManager.Instance.agentMappingQueue.Add(this);
            }
        }
	}

	/// <summary>
	/// An empty or null condition always passes. Only rail carts match, by any tag in their signal
	/// cache or by a match anywhere further down the chain, so other types fail every non-empty
	/// condition.
	/// </summary>
	public bool MatchesTagRequirement(List<string> condition)
    {
		if(condition == null || condition.Count == 0)
        {
			return true;
        }

		if(this is RailCart passedCart)
        {
			if(passedCart.signalTagCache != null)
            {
				foreach(var element in passedCart.signalTagCache)
                {
					if (condition.Contains(element))
                    {
						return true;
                    }
                }
            }
			if(passedCart.childMover != null && childMover.MatchesTagRequirement(condition))
			{
				return true;
			}
		}
		return false;
    }

	/// <summary>
	/// Matches when the agent's type equals any filter's item type. An empty list accepts all.
	/// </summary>
	public bool MeetsAgentTypeFilter(EntityFilterList filterList)
    {
		if(filterList == null || filterList.filters.Count == 0)
        {
			return true;
        }
		foreach(var filter in filterList.filters)
        {
			if(type == filter.itemType)
            {
				return true;
            }
        }
		return false;
    }
	public bool MeetsAgentFilterReqirement(EntityFilterList filterList)
    {
		if(filterList == null)
        {
			return true;
        }
		return filterList.MeetsAgentRequirement(this);
    }

	/// <summary>
	/// Clears the movement data here before the base reset runs.
	/// </summary>
	public override void ResetState()
	{
		progressToNextNodePosition = 0;
		moveDir = MoveDir.None;
        queuedMoveDir = MoveDir.None;
        lastMoveDir = MoveDir.None;
		base.ResetState();
	}


	public override bool IsDeletable()
    {
		return true;
    }


	public override bool ShouldShowActionButtonPanel()
	{
		return true;
	}

	/// <summary>
	/// The refund covers the whole chain behind this agent. Detaching from the parent makes this
	/// agent the head of its remaining chain, so RemoveFromGame then also removes every car behind
	/// it.
	/// </summary>
	public override void DeleteFromCursor()
	{
		base.DeleteFromCursor();

		RefundRecursively();
        Menu.Instance.backgroundStatusPanel.isStale = true;
		UnlinkParent();
        RemoveFromGame(updateMetadata: true);
	}

	/// <summary>
	/// Each car returns its inventory. Outside creative mode, each car also returns its build cost
	/// to the shared pool.
	/// </summary>
	void RefundRecursively()
	{
		TransferInventoryToPlayer();
		if (!GameManager.Instance.creativeMode)
		{
			GameManager.Instance.AddToShared(Crafting.GetCachedItemConveyorCost(type));
		}
		childMover?.RefundRecursively();
	}

    /// <summary>
    /// Pipe and physical item renderers toggle only their sprite renderer. Any other component has
    /// its whole game object activated or deactivated.
    /// </summary>
    public override void SetVisible(bool visibilityState)
    {
		base.SetVisible(visibilityState);
		if(null != entityComponent)
        {
			if(entityComponent is PipeItemComponent pipe)
            {
				pipe.spriteRender.enabled = visibilityState;
			}
			else if(entityComponent is PhysicalItemRender rend)
            {
				rend.spriteRenderer.enabled = visibilityState;
			}
			else
            {
				entityComponent.gameObject.SetActive(visibilityState);
			}
        }
    }
	/// <summary>
	/// Any rail cart unit except the engine can be a child, so an engine can only head a chain.
	/// </summary>
	public static bool CanBeAttachedAsChildMover(ItemType conveyorType) => (conveyorType != ItemType.SteamTrainEngine && Item.IsRailCartUnit(conveyorType));

	public bool CanAttachChildConveyor() => this is RailCart;

    /// <summary>
    /// Any previous child of the parent and any previous parent of the child are detached first, so
    /// neither ends up in two chains. Filter caches are recalculated on all affected cars because a
    /// car's accepted goods can depend on its chain leader.
    /// </summary>
    public static void SetLinkState(ItemConveyor parent, ItemConveyor child)
    {
        if(parent == null || child == null)
        {
			Debug.LogError("Tried to set link to null unit");
			return;
        }
        if(parent == child)
        {
			Debug.LogError("Tried to set train link to itself!");
			return;
        }

        if (parent.childMover != null)
        {
            parent.childMover.parentMover = null;
            parent.childMover.CalcAcceptedGoodsCache();
        }

        parent.childMover = child;

		if(child.parentMover != null)
        {
			child.parentMover.childMover = null;
			child.parentMover.CalcAcceptedGoodsCache();
		}
        child.parentMover = parent;

		parent.CalcAcceptedGoodsCache();
		child.CalcAcceptedGoodsCache();
    }

	public void UnlinkMovers()
	{
		UnlinkParent();
		UnlinkChild();
	}

	/// <summary>
	/// The queued heading is cleared because, while linked, it was written by the parent on each
	/// advance.
	/// </summary>
	public void UnlinkParent()
    {
		if(parentMover != null)
        {
			parentMover.childMover = null;
        }
		parentMover = null;
		queuedMoveDir = MoveDir.None;
    }

	public void UnlinkChild()
    {
		if(childMover != null)
        {
			childMover.parentMover = null;
        }
		childMover = null;
    }

	public void ClearTransferStatusRecursive()
	{
		transferStatus = ItemTransferResult.None;
		if(childMover != null)
        {
			childMover.ClearTransferStatusRecursive();
        }
	}

	/// <summary>
	/// Walks the chain and reports true at the first car still unassessed, or still Partial when
	/// includePartial is set.
	/// </summary>
	public bool HasCarsLeftToAssess(bool includePartial)
	{
		if(transferStatus == ItemTransferResult.None)
        {
			return true;
        }
		if(transferStatus == ItemTransferResult.Partial && includePartial)
        {
			return true;
        }
        
		if(childMover != null)
        {
			return childMover.HasCarsLeftToAssess(includePartial);
        }

		return false;
	}

	/// <summary>
	/// Calls to this method are compiled only when the named conditional symbol is defined.
	/// </summary>
	[System.Diagnostics.Conditional("UNITY_EDITORx")]
	protected static void LogTransfer(string s)
	{
		Debug.Log("TRANSFER: " + s);
	}

	/// <summary>
	/// Only one car transfers per call. The first car that moves anything returns its own result
	/// without recursing, and cars that move nothing pass the call to their child. A car with
	/// nothing moved is marked Complete, or Partial when reassessing after a lack of space. A
	/// maxCount of int.MaxValue counts as unlimited and is never decremented. The last car of the
	/// chain always reports Complete.
	/// </summary>
	public InventoryTransferResult TransferSlotsOutRecursive(Inventory targetInventory, ItemFilterCache filterCache, int maxCount, bool reassessPartial)
    {
		var stillNeedsAssessment = transferStatus == ItemTransferResult.None || (transferStatus == ItemTransferResult.Partial && reassessPartial);
		ItemTransferResult stateOfSelf = ItemTransferResult.None;

		int numTransfersSelf = 0;
		var countRemaining = maxCount;


		if (stillNeedsAssessment && countRemaining > 0)
        {
			var results = inventory.TransferAllPossibleSlots(targetInventory, filterCache, SlotFilter.Deposit, countRemaining);

			if (results.numTransfers > 0)
            {
				numTransfersSelf = results.numTransfers;
				if (maxCount < int.MaxValue)
				{
					countRemaining -= results.numTransfers;
				}

				inventory.CalcItemListMetadata();
				OnInventoryChanged(InventoryChangeMode.Remove);
				if (inventory.totalItemCount == 0)
				{
					stateOfSelf = ItemTransferResult.Success;
				}
				else
                {
					stateOfSelf = ItemTransferResult.Partial; //I've got more to give
				}
            }
            else
            {
				if(reassessPartial)
                {
					if (results.resultCode == ItemTransferResult.NotEnoughSpace)
					{
						stateOfSelf = ItemTransferResult.Partial;
					}
					else{
						stateOfSelf = ItemTransferResult.Complete;
					}
				}
				else
                {
					stateOfSelf = ItemTransferResult.Complete; 
                }
            }
			
			transferStatus = stateOfSelf;
		}

		if(childMover == null)
        {
			return new InventoryTransferResult(inLinks: 1, numTransfersSelf, ItemTransferResult.Complete);
        }

		if(numTransfersSelf > 0)
        {
			return new InventoryTransferResult(inLinks: 1, numTransfersSelf, stateOfSelf);
		}
		else
		{
			return childMover.TransferSlotsOutRecursive(targetInventory, filterCache, countRemaining, reassessPartial);
		}
	}
	/// <summary>
	/// The rail stop's filter is merged with this car's cache to decide what it may take. The first
	/// car that receives anything returns Success at once. Otherwise the call passes to the child
	/// with the unused count. NotEnoughSpace is reported only when no car took anything.
	/// </summary>
	public InventoryTransferResult TransferSlotsInRecursive(Inventory sourceInventory, RailStop transferRailStop, int maxCount, bool reassessPartial)
	{
		var countRemaining = maxCount;
		var stillNeedsAssessment = transferStatus == ItemTransferResult.None || (transferStatus == ItemTransferResult.Partial && reassessPartial);

		int numTransfersSelf = 0;

		if (stillNeedsAssessment && countRemaining > 0)
		{
			var mergedFilter = RailStop.TempMergedCache(itemFilterCache, transferRailStop);
			var slotTryResult = sourceInventory.TransferAllPossibleSlots(inventory, mergedFilter, SlotFilter.Deposit, countRemaining);
			numTransfersSelf = slotTryResult.numTransfers;
			if(slotTryResult.numTransfers > 0)
            {
				inventory.CalcItemListMetadata();
				OnInventoryChanged(InventoryChangeMode.Add);
				transferStatus = ItemTransferResult.Partial;
			}
			else
            {
				if(reassessPartial)
                {
					transferStatus = ItemTransferResult.Partial;
                }
                else
                {
					transferStatus = ItemTransferResult.Complete;
				}
            }

			if (maxCount < int.MaxValue)
			{
				countRemaining -= slotTryResult.numTransfers;
			}
			if(slotTryResult.numTransfers > 0)
            {
				return new InventoryTransferResult(inLinks: 0, numTransfersSelf, ItemTransferResult.Success, slotTryResult.stillHadValidItems);
            }
		}

		var childStillValid = false;
		if (countRemaining > 0 && childMover != null)
		{
			var childResult = childMover.TransferSlotsInRecursive(sourceInventory, transferRailStop, countRemaining, reassessPartial);
			if(childResult.stillHadValidItems)
            {
				childStillValid = true;
            }
			numTransfersSelf += childResult.numTransfers;
		}

		if (numTransfersSelf > 0)
        {
			return new InventoryTransferResult(inLinks: 0, numTransfersSelf, ItemTransferResult.Success, childStillValid);
		}

		return new InventoryTransferResult(inLinks: 0, 0, ItemTransferResult.NotEnoughSpace);
	}

	/// <summary>
	/// True as soon as any car in the chain has a slot that can give an item the destination filter
	/// accepts.
	/// </summary>
	public bool HasTransferItemsRecursive(ItemFilterCache destinationFilterCache)
    {
		if(HasTransferItems(destinationFilterCache))
        {
			return true;
        }

		if(childMover != null)
        {
			return childMover.HasTransferItemsRecursive(destinationFilterCache);
		}
		return false;
	}

	public bool HasTransferItems(ItemFilterCache destinationFilterCache)
    {
		if(inventory is SlotInventory si)
        {
			foreach(var slot in si.itemSlotList.itemSlots)
            {
				if(slot.IsPotentialTransferSource() && slot.MatchesTransferFilterOut(destinationFilterCache))
                {
					return true;
                }
            }
        }
		return false;
	}

	/// <summary>
	/// Each car is checked against its own merged filter. The search stops at the first car with
	/// room.
	/// </summary>
	public bool HasTransferCapacityRecursive(RailStop transferStop)
    {
		var filterMerge = RailStop.TempMergedCache(itemFilterCache, transferStop);

		if (inventory.HasTransferCapacity(filterMerge, SlotFilter.Deposit))
		{
			return true;
		}

		return childMover != null && childMover.HasTransferCapacityRecursive(transferStop);
    }

	/// <summary>
	/// A null or empty filter counts every item. Otherwise only matching items are counted. Counts
	/// are summed down the chain.
	/// </summary>
	public int RecursiveItemCount(EntityFilterList filter)
	{
		int count = 0;

		if (filter == null || filter.filters.Count == 0)
		{
			count += inventory.totalItemCount;
		}
		else
		{
			count += inventory.CountPackedFilterList(filter);
		}
		if (childMover != null)
        {
			count += childMover.RecursiveItemCount(filter);
		}
		return count;
	}

	/// <summary>
	/// The types listed here occupy two nodes at once.
	/// </summary>
	public static bool UseSecondaryOccupied(ItemType t) => t == ItemType.SteamTrainEngine || t == ItemType.Boxcar || t == ItemType.TankCar || t == ItemType.HopperCar;

	//returns true IF it's able to place! it doesn't actually place unlike the anchored train function
	public bool TryRepositionRecursivelyFromParent(ItemConveyor parent, AttachData parentData)
    {
		var toPlaceDerivedData = new AttachData(this);
		AttachTool.DerivePlacementDataFromParent(parent, parentData, toPlaceDerivedData);

		if(BlockValidator.CalcValidityWorker(toPlaceDerivedData) == InvalidReason.None)
        {
			if(childMover == null)
            {
				AttachTool.ApplyPlacementData(this, toPlaceDerivedData);
				return true;
            }
			else
            {
				if(childMover.TryRepositionRecursivelyFromParent(this, toPlaceDerivedData))
                {
					AttachTool.ApplyPlacementData(this, toPlaceDerivedData);
					return true;
                }
            }
        }
		return false;
	}

	/// <summary>
	/// With a secondary node, the facing points from the rear anchor to the front anchor. Otherwise
	/// turns are blended near segment ends, with radius 0.2. Below progress 0.3, the facing goes
	/// halfway to fully from the last heading to the current one: at 0.15 the blend factor is 0.75.
	/// From 0.7, it goes from none to halfway toward the queued heading: at 0.85 the factor is
	/// 0.25. Between the two, the facing is straight.
	/// </summary>
	public static Quaternion RotationForProgress(NavData occupiedNode, NavData secondaryOccupyingNode, NavData lastPathNode, NavData secondaryPreviousNode, MoveDir dir, MoveDir lastMoveDir, MoveDir queuedMoveDir, float progressToNextNodePosition)
	{
		var nodeOffset = 0.3f;
		if (secondaryOccupyingNode != null)
		{
			Vector3 forwards = RotationAnchor(occupiedNode, lastPathNode, dir, progressToNextNodePosition, nodeOffset);
			Vector3 backwards = RotationAnchor(secondaryOccupyingNode, secondaryPreviousNode, dir, progressToNextNodePosition, nodeOffset);
			return Quaternion.LookRotation(forwards - backwards);
		}
		else if (dir != MoveDir.None)
		{
			var radius = 0.2f;
			if (progressToNextNodePosition < 0.5f - radius)
			{
				var invRadius = 0.5f - radius;
				if (dir != lastMoveDir && lastMoveDir != MoveDir.None)
				{
					var turnRotationalProgress = Mathf.InverseLerp(0, invRadius, progressToNextNodePosition);
					var startRotation = Quaternion.LookRotation(GridPos.VectorForBlockDir(lastMoveDir));
					var endRotation = Quaternion.LookRotation(GridPos.VectorForBlockDir(dir));
					return Quaternion.Lerp(startRotation, endRotation, turnRotationalProgress * 0.5f + 0.5f);
				}
			}
			else if (progressToNextNodePosition >= 0.5f + radius)
			{
				var mult = 0.5f + radius;
				if (dir != queuedMoveDir && queuedMoveDir != MoveDir.None)
				{
					var turnRotationalProgress = Mathf.InverseLerp(mult, 1, progressToNextNodePosition);
					var startRotation = Quaternion.LookRotation(GridPos.VectorForBlockDir(dir));
					var endRotation = Quaternion.LookRotation(GridPos.VectorForBlockDir(queuedMoveDir));
					return Quaternion.Lerp(startRotation, endRotation, turnRotationalProgress * 0.5f);
				}
			}
			return Quaternion.LookRotation(GridPos.VectorForBlockDir(dir));
		}
		else
		{
			return Quaternion.identity;
		}
	}

	/// <summary>
	/// Uses the front node for both occupied and next, so the anchor slides along the back-to-front
	/// segment by progress.
	/// </summary>
	public static Vector3 RotationAnchor(NavData front, NavData back, MoveDir dir, float p, float nodeOffset) => NavData.PositionForProgress(front, front, back, dir, p, nodeOffset);

	//debug function that can adjust inventory capacity
	public void RecalculateInventoryCapacity()
    {
		if(Crafting.agentDefinitionCache.TryGetValue(this.type, out var def))
        {
			var size = def.inventorySlotSize;
			if(size > 0)
            {
				if(inventory is SingleItemInventory sing)
                {
					sing.singleItemSlot.rawCapacity = size;
					sing.singleItemSlot.itemCapacity = size;
				}
				else if(inventory is SlotInventory si)
                {
					foreach(var slot in si.itemSlotList.itemSlots)
                    {
						if(slot.designatedItemType == ItemType.None)
                        {
							slot.rawCapacity = size;
							slot.itemCapacity = size;
						}
                    }
                }
            }
        }
    }

    public override void RevertLayer()
    {
		SetLayer(8);
    }

    public override void OnClickedEntityAlert(EntityAlert alert)
    {
		CustomCursor.Instance.SetSelection(this);
	}

    public override bool IsPrimaryHighlightObject() => false;

	public void CalcCurrentVisibility()
	{
		var desiredState = GetIsVisible();
		SetVisible(desiredState);
	}

	/// <summary>
	/// Hidden whenever there is no occupied node or that node is hidden. Pipe items also follow the
	/// visibility of their overlay layer. On any other layer, they show only when their inversion
	/// layer matches the current inverted structure layer.
	/// </summary>
	bool GetIsVisible()
	{
		if(occupiedNode == null || !occupiedNode.isVisible)
		{
			return false;
		}

		if(this is ManaPipeItem pi)
		{
			if(pi.navigationLayer == StructureOverlayLayer.Omni)
			{
				return Menu.Instance.omniLayerState.currentVisibilityState;
			}
			else if(pi.navigationLayer == StructureOverlayLayer.Mana)
			{
				return Menu.Instance.manaLayerState.currentVisibilityState;
			}
			else if (pi.navigationLayer == StructureOverlayLayer.Steam)
			{
				return Menu.Instance.steamLayerState.currentVisibilityState;
			}
			else if (pi.navigationLayer == StructureOverlayLayer.Water)
			{
				return Menu.Instance.waterLayerState.currentVisibilityState;
			}
			else
            {
				return pi.inversionLayer == Menu.Instance.invertedStructureLayer;
			}
		}
		return true;
	}
}
