using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A base class, forms the basis of the items that move along the conveyor network
/// Implements an interface allowing these agents to be "drawn" using a merged-mesh instanced rendering technique in Direct Renderer
/// Finds a path through the node network to move to new targets
/// </summary>

public class AutoMover : ItemConveyor, IDirectRenderSource
{
	public int pathDirection;                       // Stores the direction of the next path segment from occupiedNode
	public bool isRenderDataStale = false;          // Tells the auto mover to update it's render data
	public bool isBeingSpawned = false;             // Items are in the process of being spawned in, stepping into the conveyor network
	public bool ignorePathDirRestriction;           // During spawns - sometimes automover need to step opposite against the allowed outlet path directions
	public bool ignoreSlope = false;                // This flag forces the mover to ignore the slope of the conveyor it is moving onto
	public float terrainSlope;                      // If slope is applied, then this is the cached value for the terrain
	public float terrainMinSpeedUphill;
	public float terrainMinSpeedFlat;
	public float terrainMaxSpeed;
	public float terrainSpeedDeltaFlat;

	public DirectRenderer directRenderer;           // Our renderer (what we spawn in)
	public int directRenderIndex;                   // Index in the direct renderer
	public int autoMoverIndex; // which throughput tracking array this automover belongs to

	public static float WoodenBeltSpeed;
	public static float ClothBeltSpeed;
	public static float MetalBeltSpeed;
	public static float MagicBeltSpeed;
	public static float ManaPipeSpeed;
	public static float OmniPipeSpeed;
	public static float WaterPipeSpeed;
	public static float SteamPipeSpeed;

	public bool debugDestroy = false;

	public override void AwakeEntity()
	{
		if (type == ItemType.None)
		{
			Debug.LogError("Awake entity without type specified: " + this);
		}
		base.AwakeEntity();
		moveDir = MoveDir.None;
	}

	public static void CalcBeltSpeed()
	{
		WoodenBeltSpeed = Data.ConveyorBeltWoodenSpeed;
		ClothBeltSpeed = Data.ConveyorBeltClothSpeed;
		MetalBeltSpeed = Data.ConveyorBeltMetalSpeed;
		MagicBeltSpeed = Data.ConveyorBeltMagicSpeed;
		// Each research level adds a proportional bonus. Level 2 with a bonus of 0.1 gives base
		// speed times 1.2.
		ManaPipeSpeed = Data.ManaMoveSpeed * (1f + Research.LevelOfKnowledge(ItemType.KnowledgeManaPipeSpeed) * Data.ManaMoveSpeedBonus);
		OmniPipeSpeed = Data.OmniPipeMoveSpeed * (1f + Research.LevelOfKnowledge(ItemType.KnowledgeOmniPipeSpeed) * Data.OmniPipeMoveSpeedBonus);
		WaterPipeSpeed = Data.WaterPipeSpeed;
		SteamPipeSpeed = Data.SteamPipeSpeed;
		MaterialManager.Instance.beltSpeed = MaterialManager.BaseBeltSpeed * (1f + Research.LevelOfKnowledge(ItemType.KnowledgeBeltSpeed) * Data.BeltMoveSpeedBonus);

	}

	public void RunAutomatically()
	{
		pathState = PathfindState.Valid;
		moveState = MoveState.Moving;
		RecalcPathFromOccupied();
	}


	//--------------------------
	// Save / Load
	//--------------------------
	public override void OnNearbyNodeChanged()
	{
		if (lastPathNode == null || nextPathNode == null)
		{
			QueuePathRecalc();
		}
	}

	public override AgentData GetData()
	{
		AgentData data = base.GetData();
		data.SetFloat("speed", currentMoveSpeed);
		// These flags are written only when true. A missing key on load must therefore read as
		// false.
		if (isBeingSpawned)
		{
			data.SetBool("isBeingSpawned", true);
		}
		if (ignorePathDirRestriction)
		{
			data.SetBool("ignorePathDirRestriction", true);
		}
		return data;
	}

	public override void LoadFromData(AgentData data)
	{
		base.LoadFromData(data);
		// Abs drops any reversed (negative) speed saved mid-reverse. The mover resumes moving
		// forward.
		currentMoveSpeed = Mathf.Abs(data.GetFloat("speed"));
		isBeingSpawned = data.GetBool("isBeingSpawned");
		ignorePathDirRestriction = data.GetBool("ignorePathDirRestriction");
		// Only movers that were still travelling resume with a valid path. Finished or idle ones
		// must pathfind again.
		if (moveState == MoveState.ReachedTarget || moveState == MoveState.Idle)
		{
			pathState = PathfindState.None;
		}
		else
		{
			pathState = PathfindState.Valid;
		}
	}



	//---------------------------
	// Automover specific
	//---------------------------
	/// <summary>
	/// Move the auto mover each simulation step
	/// </summary>
	public void UpdateAutoMoverSimulation()
	{
		RailCart railCart = this as RailCart;
		if (railCart != null)
		{
			railCart.UpdateRailCartSimulation();
		}
		// If we have finished our path and ended up in an unloading room then do nothing
		if (moveState == MoveState.Idle)
		{
			return;
		}

		// If we are attached to a parent, do nothing
		if (parentMover != null)
		{
			return;
		}

		//-------------------
		// Periodic reassess
		//-------------------
		if (recalcCooldown >= 0f)
		{
			recalcCooldown -= TimeManager.deltaGameTime; // Unlike game sim, this happens for every object, so we need to use the floating point delta
			if (recalcCooldown > 0f)        // Only do anything if we've counted down all the way
			{
				return;
			}
			// Even after the countdown, a mover partway into a next node that another agent now
			// holds waits another quarter second before stepping again.
			if (progressToNextNodePosition > 0f && nextPathNode != lastPathNode && nextPathNode != null && nextPathNode.isOccupied && nextPathNode.occupyingAgent != this)
			{
				recalcCooldown = 0.25f;
				return;
			}
		}

		//-----------------------
		// Step forward
		//-----------------------
		if (moveState == MoveState.ReachedTarget)
		{
			UpdateWhileAtTarget();
		}

		if (isBeingRemoved)
		{
			return;
		}

		UpdateMove(); // Also checks move state, don't need to recheck

	}
	public virtual void RecalcSpeed() { }

	/// <summary>
	/// Clear the debug square around this agent
	/// </summary>
	[System.Diagnostics.Conditional("UNITY_EDITORx")]
	protected void ClearDebug(float f) { }

	/// <summary>
	/// Draw a debug square around this agent
	/// </summary>
	[System.Diagnostics.Conditional("UNITY_EDITORx")]
	protected void SetDebugPathForce(float f) { }

	/// <summary>
	/// Draw a debug square around this agent
	/// </summary>
	[System.Diagnostics.Conditional("UNITY_EDITORx")]
	protected void SetDebugFriction(float f) { }


	public override void CacheTerrainNodeAttributes()
	{
		// Limits reset to no-limit sentinels, so a mover with no path structure below gets no
		// clamping from them.
		terrainMinSpeedUphill = float.MinValue;
		terrainSlope = 0f;
		terrainMinSpeedFlat = float.MinValue;
		terrainMaxSpeed = float.MaxValue;
		terrainSpeedDeltaFlat = 0f;

		if (terrainNode != null)
		{
			Structure structure = terrainNode.pathStructure;
			if (isBeingSpawned && nextPathNode != null)
			{
				structure = nextPathNode.pathStructure; // If just spawned in cheat to show the mover on the next segment
			}

			if (structure == null)
			{
				// Between segments the nearer end's structure is used. Under halfway this is the
				// next node, otherwise the last.
				if (progressToNextNodePosition < 0.5f)
				{
					if (nextPathNode != null)
					{
						structure = nextPathNode.pathStructure;
					}
				}
				else
				{
					if (lastPathNode != null)
					{
						structure = lastPathNode.pathStructure;
					}
				}
			}

			if (structure != null)
			{
				if (Structure.IsConveyorBelt(structure.type))
				{
					ConveyorBelt belt = (ConveyorBelt)structure;
					terrainMinSpeedUphill = belt.moveSpeed;
					terrainMinSpeedFlat = belt.moveSpeed;
					if (structure.type == StructureType.ConveyorBeltWooden)
					{
						terrainSpeedDeltaFlat = -0.5f;    // Slowly friction to stationary
						// Wooden belts let speed rise to 4 on slopes even though flat movement is
						// capped by belt speed.
						terrainMaxSpeed = 4f;    // Aaaannntttt too too too faaaast!

					}
					else
					{
						terrainSpeedDeltaFlat = 0f;   // Only stop on occupied node
						terrainMaxSpeed = belt.moveSpeed;  // Max speed determined by the speed of the conveyor - if you put this on a chute you are a doofus.
					}
				}
				else if (structure.type == StructureType.Chute)
				{
					terrainMinSpeedUphill = float.MinValue;                     // Chutes only have a min speed to get started
					// On flat chute sections speed gains 1 per second from at least 3, up to a
					// maximum of 10.
					terrainMinSpeedFlat = 3f;       // This flat speed is the min speed maintained through a 0 slope, flat surface in the chute
					terrainSpeedDeltaFlat = 1f;         // Step +1 per second over flat surfaces (neutral)
					terrainMaxSpeed = 10f;
				}
				else
				{
					terrainMinSpeedUphill = 1f;
					if (type == ItemType.SteamTrainEngine)
					{
						terrainMinSpeedFlat = 0f;
					}
					else if (Item.IsRailCartUnit(type))
					{
						terrainMinSpeedFlat = 4f;
					}
					else
					{
						terrainMinSpeedFlat = 1f;
					}
					terrainMaxSpeed = 10f;
					terrainSpeedDeltaFlat = -0.5f;
				}

				if (structure.type.UsesSlope())
				{
					terrainSlope = CurrentSlope();
				}
			}
		}
		else
		{
			Debug.LogError("Null terrain node for automover");
		}
	}

	protected virtual void UpdateSpeedFromSlope(float simulationTime)
	{
		if (ignoreSlope)
		{
			return;
		}
		if (terrainNode == null)
		{
			return;
		}

		if (currentMoveSpeed < terrainMinSpeedUphill)
		{
			currentMoveSpeed = terrainMinSpeedUphill;
		}

		float nextAdjust = terrainSlope;
		// terrainSlope is always finite here, so this condition always holds.
		if (nextAdjust > float.MinValue)
		{
			if (nextAdjust > 0.1f)
			{
				// Uphill slowdown is three times steeper than downhill speedup. A slope of 0.5
				// over 0.1 s costs 3 units of speed.
				currentMoveSpeed -= nextAdjust * 60f * simulationTime;
				if (currentMoveSpeed < terrainMinSpeedUphill)
				{
					currentMoveSpeed = terrainMinSpeedUphill;
				}

				// If we've gotten too slow that means the belt has advanced faster than the cart can move against the direction of travel
				if (currentMoveSpeed < 0f)
				{
					ReversePath();

				}
			}
			else if (nextAdjust < -0.1f)
			{
				currentMoveSpeed -= nextAdjust * 20f * simulationTime;
			}
			else
			{
				ApplyCoastFriction();
			}
		}

		if (currentMoveSpeed > terrainMaxSpeed)
		{
			currentMoveSpeed = terrainMaxSpeed;
		}
	}

	protected virtual void ApplyCoastFriction()
	{
		if (moveDir != MoveDir.None && currentMoveSpeed > 0f)
		{
			// Friction uses the frame delta, not simulationTime, and only runs while moving
			// forward.
			currentMoveSpeed += TimeManager.deltaGameTime * terrainSpeedDeltaFlat;
		}

		// The flat minimum also acts as a floor for slowing down. On chutes it keeps speed at 3 or
		// above.
		if (currentMoveSpeed <= terrainMinSpeedFlat)
		{
			currentMoveSpeed = terrainMinSpeedFlat;
		}
	}

	protected void ReversePath()
	{
		// secondaryPreviousNode is preferred over lastPathNode when set. Reversal must step back
		// onto the node actually occupied behind this one.
		NavData targetNode = secondaryPreviousNode ?? lastPathNode;
		// If the node behind is taken the mover cannot reverse. It stops and retries after the
		// cooldown instead.
		if (targetNode.isOccupied)
		{
			currentMoveSpeed = 0f;
			recalcCooldown = 0.25f;
			return;
		}

		lastPathNode = nextPathNode;
		nextPathNode = targetNode;
		queuedMoveDir = MoveDir.None;
		queuedPathNode = null;
		TransitionToOccupiedNode(nextPathNode);

		moveDir = GridData.InverseMove(moveDir);
		// Progress is mirrored, so 0.3 of the way toward the old next node becomes 0.7 toward the
		// new one. The on-screen position stays the same.
		progressToNextNodePosition = 1f - progressToNextNodePosition;
		// Speed is negated rather than reset. A mover that slowed below zero uphill continues
		// backwards at the same magnitude.
		currentMoveSpeed *= -1f;
		// The terrain node follows whichever end the mover is nearer, after progress has been
		// mirrored.
		SetTerrainNode(progressToNextNodePosition >= 0.5f ? nextPathNode : lastPathNode);
		CacheTerrainNodeAttributes();
		MoveToCurrentPositionAndRotation();
	}

	protected virtual void UpdateWhileAtTarget() { }

	protected bool TryDepositInto(Building hitBuilding, SlotFilter targetSlotFilter)
	{
		if (hitBuilding == null)
		{
			return false;
		}
		ItemType type = this.inventory.AnyItem();
		Inventory targetInventory = hitBuilding.inventory;
		NavData occupiedNode = this.occupiedNode;
		if (type == ItemType.None)
		{
			Debug.LogError("No item type assigned to conveyor: " + this + " pos " + occupiedNode.position.ToString());
			return false;
		}
		int num = this.inventory.Count(type);
		if (num == 0)
		{
			return false;
		}
		if (hitBuilding.itemFilter != null && !hitBuilding.itemFilterCache.IsAccepted(type))
		{
			return false;
		}

		// A single item uses the cheaper single-slot space test.
		if (num == 1)
		{
			if (!targetInventory.HasSpaceForSingleItem(type, targetSlotFilter))
			{
				return false;
			}
		}
		else if (!targetInventory.HasSpaceForItem(type, num, targetSlotFilter))
		{
			return false;
		}
		if (Item.TryTransfer(type, num, num, this.inventory, targetInventory, targetSlotFilter).numTransfers > 0)
		{

			OnInventoryChanged(InventoryChangeMode.Remove);
			ProcessQueue.QueueInventoryChange(hitBuilding, InventoryChangeMode.Add);
			return true;
		}
		return false;
	}

	protected override void OnFullyArrivedAtOccupiedNode()
	{
		// Arriving fully at a node ends spawning, so later outlet checks apply normal
		// restrictions.
		isBeingSpawned = false;
		moveState = MoveState.PendingPath;
		RecalcPathFromOccupied();
	}

	protected override void AdvancePathToNextSegment()
	{
		// Lateral spawn moves are allowed for only the first segment.
		ignorePathDirRestriction = false;
		lastPathNode = occupiedNode;
		secondaryPreviousNode = secondaryOccupyingNode;
		if (lastPathNode == null)
		{
			// This should never happen
			pathState = PathfindState.Error;
			return;
		}
		if (TestReachBehaviorTarget())
		{
			// We will end up here if our actual inventory is transferred to the final target
			// Or if it is a duplicate spawn and has a destination that happens to overlap
			OnReachedTarget();
			return;
		}
		TryAdvancedOccupied(nextPathNode);
	}

	protected override void TryAdvancedOccupied(NavData testNode)
	{
		bool flag = testNode.isOccupied;
		if (flag)
		{
			moveState = MoveState.PendingPath;
			progressToNextNodePosition = 0f;
			return;
		}
		else
		{
			AdvanceOccupiedBlock(testNode);
		}
	}

	protected override void AdvanceOccupiedBlock(NavData testNode)
	{
		AgentPath agentPath = occupiedNode.pathStructure;
		base.AdvanceOccupiedBlock(testNode);
		// The chute is captured before the base advance changes occupiedNode. This lets the chute
		// it just left learn its flow direction.
		Chute chute = agentPath as Chute;
		if (chute != null && chute.derivedMoveDir == MoveDir.None)
		{
			chute.derivedMoveDir = moveDir;
		}
	}

	protected string DebugName
	{
		get
		{
			return "AutoMover";
		}
	}

	/// <summary>
	/// Called for an agent that has already reached its destination node and needs a new path
	/// </summary>
	protected override void RecalcPathFromOccupied()
	{
		pathIndex = 0;
		if (occupiedNode == null)
		{
			Debug.LogError("Tried to RecalcPathFromOccupied on " + gameObject.name + " id:" + DebugName + " with conveyed " + inventory.AnyItem().ToString() + " but null occupied - removing");
			RemoveFromGame(true);
			return;
		}
		try
		{
			lastPathNode = occupiedNode;
			secondaryPreviousNode = secondaryOccupyingNode;
		}
		catch (System.Exception e)
		{
			Debug.LogError("Tried to RecalcPathFromOccupied on " + gameObject.name + " with conveyed " + inventory.AnyItem().ToString() + " hit exception " + e);
			RemoveFromGame(true);
			return;
		}
		ManaPipeItem manaPipeItem = this as ManaPipeItem;
		if (manaPipeItem != null && manaPipeItem.TryInterruptFromOverlay())
		{
			StopMovementAtEndOfPath();
			moveState = MoveState.ReachedTarget;
			moveDir = MoveDir.None;
			return;
		}


		// A node with only one viable exit never searches alternatives. If that exit is blocked,
		// the mover waits.
		if (occupiedNode.onlyViableNextMoveDir != MoveDir.None) // And onlyViableNextMoveDir is not none
		{
			NavData targetNode = occupiedNode.GetNeighbor(occupiedNode.onlyViableNextMoveDir);
			if (targetNode == null)
			{
				OnFailedToFindValidAutoNode();
				return;
			}
			if (targetNode.isOccupied)
			{
				PrioritySorter prioritySorter = targetNode.overlayStructure as PrioritySorter;
				if (prioritySorter != null)
				{
					prioritySorter.OnAgentBlocked(this);
				}
				// Wait
				OnFailedToFindValidAutoNode();

				// If the node was occupied with a moving agent we want to listen for when it clears its node to recalc
				if (targetNode.occupyingAgent != null)
				{
					if (targetNode.occupyingAgent.moveState == MoveState.Moving || targetNode.occupyingAgent.moveState == MoveState.WaitingForOccupiedNodeToClear)
					{
						// A zero cooldown together with the waiting state makes the mover recalc
						// on the next simulation tick, not after 0.25 s.
						moveState = MoveState.WaitingForOccupiedNodeToClear;
						// Zero means the countdown block is skipped entirely on the next update.
						recalcCooldown = 0f;
					}
				}
				return;
			}
		}

		// Although we have checked that our previous occupied node has the same nav type as us, it is still possible that that node was filled by an automover and we still have null path dir
		// In the case of chutes we will just abort and go back to pending path
		if (moveDir == MoveDir.None)
		{
			moveDir = occupiedNode.DefaultMoveDir();
		}
		// A chute with no derivable direction cannot choose a move yet, so the path is queued for
		// recalc.
		if (moveDir == MoveDir.None && occupiedNode.navPathType == NavPathType.Chute)
		{
			QueuePathRecalc();
			StopMovementAtEndOfPath();
			return;
		}


		// AutoMovers can pathfind to any node - they only have to shuffle one node forward
		// Agents on occupied nodes will try and find a new path after a cooldown, at which point we will find a node where we can step forward from
		// Initially this will head back in the parent path and push us onto the segment that will get us there fastest
		// If we never get the desired agent to the correct node after many cooldown iterations, then something is probably wrong.
		// Perhaps the network of the final destination has broken and the agent needs to wait until the network self-repairs
		AutoNodeResult nextNodeSearchResult = TryAddNextAutoNode();
		if (nextNodeSearchResult == AutoNodeResult.Ok)
		{
			UnregisterFromNodeEvents();
			// Checked again because TryAddNextAutoNode may have removed the mover from the game.
			if (isBeingRemoved)
			{
				return;
			}
			pathState = PathfindState.Valid;
			AdvancePathToNextSegment();
			ignoreSlope = false;
		}
		else
		{
			OnFailedToFindValidAutoNode();
			if (nextNodeSearchResult == AutoNodeResult.OccupiedByMovingAgent)
			{
				moveState = MoveState.WaitingForOccupiedNodeToClear;
				recalcCooldown = 0f;
			}
		}
	}

	protected virtual void OnFailedToFindValidAutoNode()
	{
		// If we are currently moving we want to stop at the end of the path
		if (moveState == MoveState.Moving)
		{
			StopMovementAtEndOfPath();
		}
		else
		{
			// Otherwise we are going to recalc the path after a cooldown
			currentMoveSpeed = terrainMinSpeedFlat;
			moveState = MoveState.PendingPath;
		}

		if (occupiedNode != null && occupiedNode.onlyViableNextMoveDir != MoveDir.None)
		{
			// But our only option is blocked, so we shouldn't recalc until something frees up
			recalcCooldown = 0f;
			return;
		}
		recalcCooldown = 0.25f;
	}

	public void NodeEventResponder(NodeEvent nodeEvent)
	{
		if (nodeEvent == NodeEvent.BecameUnoccupied)
		{
			// Just above zero so the next update counts down once, reaches zero and recalcs.
			recalcCooldown = 0.0001f;
		}
		UnregisterFromNodeEvents();
	}

	private void UnregisterFromNodeEvents()
	{
		// Do nothing, this is a leftover method
	}

	/// <summary>
	/// Update the nextPathNode to an adjacent node in the right direction - or return an error
	/// </summary>
	/// <returns>The result of the search, Ok if successful</returns>
	private AutoNodeResult TryAddNextAutoNode()
	{
		if (occupiedNode == null)
		{
			Debug.LogError("Null occupied node, remove from game");
			RemoveFromGame(true);
			// Ok is returned after removal. The caller checks isBeingRemoved and stops before
			// advancing.
			return AutoNodeResult.Ok;
		}

		// If we have a queued move dir, or did not succeed in the queued move dir, then try to move int he queued direction
		if (queuedMoveDir != MoveDir.None)
		{
			return TryAddNode(occupiedNode, queuedMoveDir, false);
		}

		// Alternatively try and move in the current direction
		MoveDir specialMoveDir = MoveDir.None;
		bool isSpecialMover = false;

		Structure overlayStructure = occupiedNode.overlayStructure;
		PathLogicStructure structure = overlayStructure as PathLogicStructure;
		if (structure != null && structure.IsActive())
		{

			bool meetsFilter = MeetsAgentFilterReqirement(structure.itemFilter) && MatchesTagRequirement(structure.signalTagCache);
			if (overlayStructure.type == StructureType.Sorter) // Sorters always push forward
			{
				if (meetsFilter)
				{
					return TryAddNode(occupiedNode, overlayStructure.facingMoveDir, occupiedNode.RequiresOutletForDirectionPush());
				}
				// A sorter's facing direction is excluded from the generic moves, so filtered-out
				// items cannot slip through it.
				specialMoveDir = overlayStructure.facingMoveDir;
			}
			else
			{
				Splitter splitter = overlayStructure as Splitter;
				if (splitter != null)
				{
					if (meetsFilter) // Splitters split forward    // This override cannot be done without a query on the planned target node, which we don't have yet - all we can do is modulo the unit with an offset index
					{
						if (splitter.overflowBehavior.value == ConnectorOverflowBehavior.Hold)
						{
							// In Hold mode only the splitter's current outlet is tried. If it is
							// blocked the mover waits, and the counter advances only on success.
							int globalOutlet = splitter.nextOutletDirection % splitter.maxDirections;
							MoveDir targetMoveDir = GridData.moveDirections[globalOutlet];
							var result = TryAddNode(occupiedNode, targetMoveDir, occupiedNode.RequiresOutletForDirectionPush());
							if (result == AutoNodeResult.Ok)
							{
								splitter.AdvanceCounter();
								return AutoNodeResult.Ok;
							}
						}
						else
						{
							for (int i = 0; i < splitter.maxDirections; i++)
							{
								// Check next direction
								int globalOutlet = (splitter.nextOutletDirection + i) % splitter.maxDirections;

								// Cannot add input node as output on same tile
								if (globalOutlet == GridData.Inverse(splitter.facingDir))
								{
									continue;
								}

								// We can filter down directions to continue from
								if (splitter.MaxForGlobalDir(globalOutlet) == 0)
								{
									continue;
								}

								// Attempt move
								MoveDir targetMoveDir = GridData.moveDirections[globalOutlet];
								var result = TryAddNode(occupiedNode, targetMoveDir, occupiedNode.RequiresOutletForDirectionPush());
								if (result == AutoNodeResult.Ok)
								{
									// Update the splitter's global direction to this new one, since this one is valid
									// Except in the case where we exhausted the cap for an outlet and need to push to the next one - in this case we don't want to alter the intended direction
									if (i == 0)
									{
										splitter.AdvanceCounter();
									}
									else
									{
										splitter.ForceSetDirection(globalOutlet);
									}
									return AutoNodeResult.Ok;
								}
							}
						}
						// A mover that meets a splitter's filter never falls through to the
						// generic moves below. The splitter decides alone.
						return AutoNodeResult.NoNodeFound;
					}
				}
				else if (overlayStructure.type == StructureType.Pusher)
				{
					if (meetsFilter)
					{
						var result = TryAddNode(occupiedNode, overlayStructure.facingMoveDir, occupiedNode.RequiresOutletForDirectionPush());
						// OccupiedByMovingAgent is returned as-is so the mover waits on that
						// pusher outlet and does not turn aside.
						if (result == AutoNodeResult.Ok || result == AutoNodeResult.OccupiedByMovingAgent)
						{
							return result;
						}
						else
						{
							// Pushers can only move in their specified direction, so if we didn't find it intended direction we need to say they are special and block the forwards move
							specialMoveDir = overlayStructure.facingMoveDir;
						}
					}
				}
			}
		}

		// It was not a sorter, so we are free to move in the direction we were already in
		if (moveDir != specialMoveDir && moveDir != MoveDir.None)
		{
			var result = TryAddNodeResult(occupiedNode, moveDir);
			if (result == AutoNodeResult.Ok)
			{
				return result;
			}
		}

		// If we did not find a push structure or a filter structure that flacks our fowards - check if there is a one-way direction we can follow
		// One-way directions must be followed to enter a structure or device - they cannot be forfeited, so pathfind to it before the rest of the network
		if (occupiedNode.specifiedOneWayDirection != MoveDir.None && occupiedNode.specifiedOneWayDirection != specialMoveDir && occupiedNode.specifiedOneWayDirection != moveDir)
		{
			return TryAddNode(occupiedNode, occupiedNode.specifiedOneWayDirection, true);
		}

		// Allow lateral moves in chute
		if (ignorePathDirRestriction && occupiedNode.navPathType == NavPathType.Chute)
		{
			Structure pathStructure = occupiedNode.pathStructure;
			if (pathStructure.type == StructureType.Chute)
			{
				MoveDir spawnMoveDir = ((Chute)pathStructure).SpawnMoveDirection();
				// A spawned mover may move laterally in a chute along its spawn direction, but
				// never straight back against moveDir.
				if (spawnMoveDir != MoveDir.None && spawnMoveDir != GridData.InverseMove(moveDir))
				{
					var result = TryAddNode(occupiedNode, spawnMoveDir, false);
					if (result == AutoNodeResult.Ok)
					{
						return AutoNodeResult.Ok;
					}
				}
			}
		}

		// Initial
		if (moveDir == MoveDir.None)
		{
			if (occupiedNode.isPipePath)
			{
				foreach (MoveDir dir in GridData.moveDirections)
				{
					if (TryAddNode(occupiedNode, dir))
					{
						return AutoNodeResult.Ok;
					}
				}
			}
		}
		else if (moveDir == MoveDir.Up || moveDir == MoveDir.Down)
		{
			// A vertical mover tries the directions below GameManager.maxPipeDirs, skipping its
			// own direction and any excluded one.
			for (int i = 0; i < GameManager.maxPipeDirs; i++)
			{
				MoveDir perpendicularDir = (MoveDir)i;
				if (perpendicularDir == moveDir || perpendicularDir == specialMoveDir)
				{
					continue;
				}
				if (TryAddNode(occupiedNode, perpendicularDir))
				{
					return AutoNodeResult.Ok;
				}
			}
		}
		else
		{
			// If we failed to move forwards, try to move left or right
			int rotDir = 1;
			MoveDir leftDir = GridData.RotateMoveDir(moveDir, rotDir);
			// Left is tried before right. Right is simply the inverse of left.
			if (leftDir != specialMoveDir)
			{
				if (TryAddNode(occupiedNode, leftDir))
				{
					return AutoNodeResult.Ok;
				}
			}

			MoveDir rightDir = GridData.InverseMove(leftDir);
			if (rightDir != specialMoveDir)
			{
				if (TryAddNode(occupiedNode, rightDir))
				{
					return AutoNodeResult.Ok;
				}
			}
		}

		if (occupiedNode.isPipePath)
		{
			// Otherwise also try and move back the way we came
			MoveDir inverseMoveDir = GridData.InverseMove(moveDir);
			// isSpecialMover is never set true here, so back-tracking only happens when the
			// reverse direction isn't excluded.
			if (inverseMoveDir != specialMoveDir || isSpecialMover)
			{
				if (TryAddNode(occupiedNode, inverseMoveDir))
				{
					return AutoNodeResult.Ok;
				}
			}

			// If we failed to move up or down, try to move up
			if (TryAddNode(occupiedNode, MoveDir.Up))
			{
				return AutoNodeResult.Ok;
			}

			// If we failed to move up or down, try to move down
			if (TryAddNode(occupiedNode, MoveDir.Down))
			{
				return AutoNodeResult.Ok;
			}
		}
		else if (occupiedNode.navPathType == NavPathType.Chute && currentMoveSpeed == 0 && terrainSlope > 0f)
		{
			MoveDir inverseMoveDir = GridData.InverseMove(moveDir);
			if (inverseMoveDir != specialMoveDir)
			{
				if (TryAddNode(occupiedNode, inverseMoveDir))
				{
					return AutoNodeResult.Ok;
				}
			}
		}

		if (occupiedNode.isPipePath)
		{
			PipeTransmitterStructure pipeTransmitter = occupiedNode.overlayStructure as PipeTransmitterStructure;
			if (pipeTransmitter != null)
			{
				TransmissionResult canTransfer = CanTransferToPairedConnector(pipeTransmitter);
				bool andThenTerminate = false;
				if (canTransfer == TransmissionResult.Success)
				{
					if (TryAddConnectorNode(pipeTransmitter.pairedConnector))
					{
						return AutoNodeResult.Ok;
					}
					// The pair accepted the item but the far node refused it. The result reports a
					// moving-agent wait so the mover retries soon instead of giving up.
					andThenTerminate = true;
				}

				ManaPipeItem manaPipeItem = this as ManaPipeItem;
				if (manaPipeItem != null && manaPipeItem.moveState != MoveState.ReachedTarget && pipeTransmitter.destinationBuilding != null)
				{
					pipeTransmitter.destinationBuilding.HasSlotAccepting(manaPipeItem.carriedItem, SlotFilter.Withdraw);
				}
				if (andThenTerminate)
				{
					return AutoNodeResult.OccupiedByMovingAgent;
				}

			}
		}

		// We have exhausted all options, there is no next node to move to
		return AutoNodeResult.NoNodeFound;
	}

	protected bool TryAddConnectorNode(PipeTransmitterStructure p)
	{
		NavData node = p.cachedNavNode;
		if (node != null && !node.isOccupied)
		{
			// Try each direction in turn (up or down is okay)
			foreach (MoveDir dir in GridData.moveDirections)
			{
				if (TryAddNode(node, dir))
				{
					TransitionToOccupiedNode(node);
					if (p.connectorLogicProcessor != null)
					{
						p.connectorLogicProcessor.TriggerOutput();
					}
					ManaPipeItem manaPipeItem = this as ManaPipeItem;
					if (manaPipeItem != null)
					{
						manaPipeItem.ApplyLayerFromNode();
						manaPipeItem.AttachToRenderer();
					}
					return true;
				}
			}
		}
		return false;
	}

	protected virtual TransmissionResult CanTransferToPairedConnector(PipeTransmitterStructure source)
	{
		if (source == null || source.pairedConnector == null)
		{
			return TransmissionResult.NoPairedConnector;
		}
		return TransmissionResult.Success;
	}

	/// <summary>
	/// Return true if it is now possible to add the next node
	/// </summary>
	public bool TryAddNode(NavData originNode, MoveDir dir)
	{
		return TryAddNode(originNode, dir, true) == AutoNodeResult.Ok;
	}

	/// <summary>
	/// Return the result of trying to add the next node
	/// </summary>
	public AutoNodeResult TryAddNodeResult(NavData originNode, MoveDir dir)
	{
		return TryAddNode(originNode, dir, true);
	}

	/// <summary>
	/// Return an error result, or Ok if successful
	/// </summary>
	public AutoNodeResult TryAddNode(NavData originNode, MoveDir dir, bool requireOutlet)
	{
		if (dir == MoveDir.None)
		{
			return AutoNodeResult.NoSpecifiedMoveDir;
		}

		AgentPath path;
		// Outlet checks apply only when requested and the origin has a path structure. Nodes
		// without one are checked only for neighbour and navigability.
		if (requireOutlet && originNode.TryGetPathStructure(out path))
		{
			if (ignorePathDirRestriction)
			{
				// Unit has spawned in - if the node is a chute it always needs the path dir to follow the chute direction
				if (path is Chute) // and its the moveDirIn
				{
					// A spawned mover on a chute that entered through a real inlet must still
					// follow the chute's outlets. Otherwise any open path face is allowed.
					if (path.HasPathInletFacing(GridData.InverseMove(moveDir)))
					{
						if (!path.IsLocalPathOutletForMoveDir(moveDir, dir))
						{
							return AutoNodeResult.NoAgentPathOutlet;
						}
					}
					else
					{
						if (!path.HasPathFacing(dir))
						{
							return AutoNodeResult.NoAgentPathOutlet;
						}
					}
				}
				else if (!path.HasPathFacing(dir))
				{
					return AutoNodeResult.NoAgentPathOutlet;
				}
			}
			else if (!path.IsLocalPathOutletForMoveDir(moveDir, dir))
			{
				return AutoNodeResult.NoAgentPathOutlet;
			}
		}
		NavData neighbor = originNode.GetNeighbor(dir);
		if (neighbor == null)
		{
			// Not possible to move off the grid
			return AutoNodeResult.NoNodeFound;
		}

		if (requireOutlet)
		{
			if (!originNode.IsNavigableDirectionOut(dir))
			{
				return AutoNodeResult.NotNavigableOut;
			}
		}
		if (!neighbor.IsNavigableDirectionIn(dir))
		{
			return AutoNodeResult.NotNavigableIn;
		}

		// Ok, the next node is reachable - but it may be a sorter that we are not allowed to move onto due to our filter
		Merger merger = neighbor.overlayStructure as Merger;
		if (merger != null && merger.IsActive())
		{
			// A merger limits entry only for movers that match its filter and tags. Other movers
			// pass through freely.
			if (MeetsAgentFilterReqirement(merger.itemFilter) && MatchesTagRequirement(merger.signalTagCache))
			{
				if (!merger.IsNavigableDirectionIn(dir))
				{
					return AutoNodeResult.NotNavigableIn;
				}
			}
		}

		PrioritySorter prioritySorter = neighbor.overlayStructure as PrioritySorter;
		if (prioritySorter != null && prioritySorter.IsActive()) // Will always return false, but generically it is how to handle the next overlay being something like a splitter
		{
			if (!prioritySorter.IsNavigableDirectionIn(dir))
			{
				return AutoNodeResult.NotNavigableIn;
			}
		}

		// Also you might be targeting a source building - in which case we need to know if it is possible to do a transfer now
		if (neighbor.isBuildingObstructed && type == ItemType.PhysicalItemMover)
		{
			Building building = neighbor.parentBlock.obstructingBuilding;
			if (TryDepositInto(building, SlotFilter.Deposit))
			{
				return AutoNodeResult.Ok;
			}
			return AutoNodeResult.BuildingNotAvailable;
		}

		// After this we've handled any chance that there is a building and this node is accessible
		NavMetadata navMetadata = neighbor.GetOrCreateLocalMetadata();

		if (GameUtility.IsShiftedFlagSet(navMetadata.navModifier, (int)NavModifier.Blocked))          // Any assigned resitrction that cannot be overruled (can 100% be overridden if a player variant unit does not honor this flag)
		{
			return AutoNodeResult.GateBlocked;
		}
		if (GameUtility.IsShiftedFlagSet(navMetadata.navModifier, (int)NavModifier.SpecialAccessRequired))   // Overhead pump in fluid tile (can be overridden with consumables blessed by mama mana stone)
		{
			return AutoNodeResult.OverheadBlocked;
		}

		if (neighbor.isOccupied)
		{
			// Head-on movers get their own result, separate from ordinary blockers.
			if (neighbor.occupyingAgent.moveDir == GridData.InverseMove(dir))
			{
				return AutoNodeResult.OccupiedByOppositeMover;
			}
			neighbor.flagForPing = true; // the next node we are looking at has an occupying agent on it, which is moving same direction - so we should ask it to recalc if it is resting - the unit on the current node is renewing its walk cooldowns to do this

			// Only a neighbour at least as fast and still moving counts as moving. A slower one is
			// treated as stopped.
			if (neighbor.occupyingAgent.currentMoveSpeed >= currentMoveSpeed)
			{
				if (neighbor.occupyingAgent.moveState == MoveState.Moving || neighbor.occupyingAgent.moveState == MoveState.WaitingForOccupiedNodeToClear)
				{
					return AutoNodeResult.OccupiedByMovingAgent;
				}
			}

			return AutoNodeResult.OccupiedByStoppedAgent;
		}
		// Nodes awaiting reassessment are avoided until that finishes.
		if (neighbor.isQueuedForReAssess)
		{
			return AutoNodeResult.NodeQueuedForAssess;
		}
		if (!IsCompatibleWithPotentialNextNode(neighbor))
		{
			return AutoNodeResult.NotCompatibleWithNextNode;
		}
		// nextPathNode is written only on success. Every failed check leaves it unchanged.
		nextPathNode = neighbor;
		return AutoNodeResult.Ok;
	}

	public void InitializeFromOutput(NavData originNode)
	{
		if (occupiedNode == null)
		{
			return;
		}

		lastPathNode = originNode ?? occupiedNode;
		nextPathNode = occupiedNode;
		secondaryOccupyingNode = null;
		secondaryPreviousNode = null;
		queuedPathNode = null;
		queuedMoveDir = MoveDir.None;
		
		SetTerrainNode(occupiedNode);
		moveDir = occupiedNode.specifiedOneWayDirection;

		pathState = PathfindState.Valid;
		moveState = MoveState.Moving;
		// pathIndex starts at 1 so the next update finishes this move. The mover is already on its
		// target node and no step forward was triggered.
		pathIndex = 1; // intentionally set to one here to finish off this move when next updating - since we did not trigger a "step forward" we are already on the node we need to be on
		MoveTo(PositionForCurrentProgress(), RotationForCurrentProgress());
		occupiedNode.OnAgentEntered(this);
	}


	public virtual bool IsCompatibleWithPotentialNextNode(NavData node)
	{
		Structure overlayStructure = node.GetOverlayStructure();
		PathLogicStructure structure = overlayStructure as PathLogicStructure;
		if (structure != null && structure.IsActive())
		{
			// You cannot step onto a filter or gate that prevents you from doing so
			if (overlayStructure.type == StructureType.Blocker)
			{
				if (MeetsAgentFilterReqirement(structure.itemFilter) && MatchesTagRequirement(structure.signalTagCache))
				{
					return false;
				}
			}
			else if (overlayStructure.type == StructureType.Filter)
			{
				if (!MeetsAgentFilterReqirement(structure.itemFilter) || !MatchesTagRequirement(structure.signalTagCache))
				{
					return false;
				}
			}
		}
		return true;
	}

	protected void DebugDrawPosition(float duration)
	{
		Debug.DrawLine(transform.position, transform.position + new Vector3(0f, 2f, 0f), UnityEngine.Color.green, duration);
	}

	private void DebugDrawSlope()
	{
		float nextAdjust = terrainSlope;

		Vector3 start = transform.position + Vector3.up;
		Vector3 end = transform.position + Vector3.up + GridPos.VectorForBlockDir(moveDir);
		end = new Vector3(end.x, end.y + nextAdjust , end.z);
		
		Debug.DrawLine(start, end, Color.green, 1f);

		if (progressToNextNodePosition < 0.5f)
		{
			Debug.DrawLine(start, terrainNode.position.Vector, Color.yellow, 1f);
		}
	}

	public override void ResetState()
	{
		isBeingSpawned = false;
		ignorePathDirRestriction = false;
		currentMoveSpeed = 0f;
		base.ResetState();
	}

	protected float CurrentSlope()
	{
		if (moveDir == MoveDir.None)
		{
			return 0f;
		}
		if (terrainNode == null)
		{
			Debug.LogError("CurrentSlope: Null terrainNode on " + this + " " + DebugName);
			return 0f;
		}
		int toWorldDir = moveDir.ToWorldDir();
		AgentPath structure;
		if (terrainNode.TryGetPathStructure(out structure))
		{
			if (progressToNextNodePosition < 0.5f)
			{
				return structure.GetPathSlope(toWorldDir);
			}
			// Past halfway, the slope is read from the far side in the opposite direction and
			// negated, so its sign still follows travel.
			return structure.GetPathSlope(GridData.Inverse(toWorldDir)) * -1f;
		}
		return 0f;
	}

	public override string ToString()
	{
		return base.ToString();
	}


	public void AttachToRenderer()
	{
		ItemType key = RenderManager.DirectRenderIndex(this);
		StructureOverlayLayer layer = StructureOverlayLayer.None;
		ManaPipeItem manaPipeItem = this as ManaPipeItem;
		if (manaPipeItem != null)
		{
			layer = manaPipeItem.navigationLayer;
		}
		DirectRenderer itemRenderer = RenderManager.Instance.GetItemRenderer(key, layer);
		// A mover changing layer or type is taken out of its old batch before joining the new one.
		if (directRenderer != null && directRenderer != itemRenderer)
		{
			RemoveFromRenderer();
		}
		// With no renderer for this key, directRenderer keeps its previous value unless that was
		// removed above.
		if (itemRenderer == null)
		{
			return;
		}
		directRenderer = itemRenderer;
		directRenderer.AddRenderSource(this);
	}

	public void AssignToIndex(int index)
	{
		directRenderIndex = index;
		isRenderDataStale = true;
	}


	public override void SetVisible(bool visibilityState)
	{
		base.SetVisible(visibilityState);
		isRenderDataStale = true;
	}


	public void RemoveFromRenderer()
	{
		directRenderer?.RemoveAtIndex(directRenderIndex);
		directRenderer = null;
		// Index 0 is only a reset value. directRenderer being null is what marks detachment.
		directRenderIndex = 0;
	}


	public void UpdateRenderData()
	{
		if (!isRenderDataStale)
		{
			return;
		}
		if (isVisible)
		{
			Vector3 target = PositionForCurrentProgress();
			if (directRenderer.ignoreRotation)
			{
				directRenderer.instData[directRenderIndex] = Matrix4x4.Translate(target);
			}
			else
			{
				directRenderer.instData[directRenderIndex] = Matrix4x4.TRS(target, RotationForCurrentProgress(), Vector3.one);
			}
		}
		else
		{
			// Hidden items are written as a zero matrix, not removed, so their slot index stays
			// valid.
			directRenderer.instData[directRenderIndex] = Matrix4x4.zero;
		}
		isRenderDataStale = false;
	}
}
