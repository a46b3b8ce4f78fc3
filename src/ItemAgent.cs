/*
 * Runs a mobile item-carrying agent as a per-tick state machine that works through a list of
 * command behaviors and walks it along a node path. SelectCurrentBehavior picks the next usable
 * behavior, starting from commandBehaviorIndex and wrapping around. Each UpdateSimulation tick
 * then uses moveState and pathState to reselect, assess, finalize, path or move. SeekPath fills
 * pathNodes through NavManager, and OnPathComplete starts the walk. AdvancePathToNextSegment and
 * TryAdvancedOccupied then step node by node, handling nodes that are occupied or cannot be
 * walked. The rest of the class saves and restores behaviors, applies a timed speed boost with
 * trail particles, and reports alert states and icons for the UI.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using InControl;

/// <summary>
/// ITargetable's targetID appears in ToString as "name(targetID)", which is the form used in every
/// warning this class logs.
/// </summary>
public class ItemAgent : ItemConveyor, ITargetable {
    public int targetID { get; set; }

    /// <summary>
    /// This is a plain C# cast of the inherited inventory. If inventory holds any other inventory
    /// type, reading this property throws InvalidCastException.
    /// </summary>
    public SlotInventory slotInventory
    {
        get
        {
            return (SlotInventory)inventory;
        }
    }
    
    /// <summary>
    /// serialized creation 
    /// </summary>
    public int commandBehaviorIndex;
    /// <summary>
    /// The behavior being run right now, or null while idle. TrySetCurrent sets it. SetAsIdle,
    /// LoadFromData and RemoveFromGame clear it.
    /// </summary>
    public Behavior currentBehavior;
    /// <summary>
    /// Order matters here. SelectCurrentBehavior and CurrentDropOff scan this list cyclically from
    /// commandBehaviorIndex. AddDiscard puts a discard at the front, and SwapLastBehaviors reorders
    /// the last two entries.
    /// </summary>
    public List<Behavior> commandBehaviors;
    public List<Behavior> defaultBehaviors;
    /// <summary>
    /// ClearCommandBehavior copies commandBehaviors into this list and loops over the copy. That
    /// way RemoveFromAgent is never called while commandBehaviors itself is being enumerated.
    /// </summary>
    private List<Behavior> behaviorsToRemove; //cache for removal

    /// <summary>
    /// Filled by NavManager in SeekPath and indexed by pathIndex; when a path is valid its last
    /// entry is the final node of the route.
    /// </summary>
    public List<NavData> pathNodes;
    //agent animators
    public List<AgentAnimator> agentAnimators;
    /// <summary>
    /// Nodes found occupied or unwalkable while trying to advance. The set is emptied on every
    /// successful step, on reaching the target, and when an alternate target is tried.
    /// </summary>
    public HashSet<NavData> encounteredObstructions;

    [System.NonSerialized]
    public float baseMoveSpeed;
    [System.NonSerialized]
    public bool canPlant;

    //Used for grid display purposes
    public bool isAssigningBehaviors;

    //Type used by agents with ItemFilters
    //used by structures that spawn agents for this type
    [System.NonSerialized]
    public ItemType harvestableFilter;
    [System.NonSerialized]
    public int inventorySlotSize;

    public LineRenderer pathIndicator;
    /// <summary>
    /// Set by OnPathStateChanged when pathState turns to Error, and cleared by the next
    /// OnPathComplete. While set, the alert shows AgentHasNoRoute.
    /// </summary>
    public bool isUnableToFindRoute = false;
    /// <summary>
    /// Any value other than None takes priority over every other alert in
    /// GetCurrentEntityAlertState. ConfigureEntityAlertDetail also draws the thought bubble from
    /// it.
    /// </summary>
    public EntityAlertType isWaitingForBuilding;
    public ItemType waitingForItemType = ItemType.None;

    public bool debugPath;
    /// <summary>
    /// When true, TryAdvancedOccupied skips the walkability test for one step. AdvanceOccupiedBlock
    /// resets it after every successful advance.
    /// </summary>
    public bool tempIgnoreWalkability;

    /// <summary>
    /// Endpoints for drawing the agent's route. RecalculateTargetTransforms rebuilds them from the
    /// command behaviors, and either one may be left null.
    /// </summary>
    public TargetData targetTransformStart;
    public TargetData targetTransformEnd;

    /// <summary>
    /// Item types currently held, refreshed by CalcInventoryMetadata. AssignAndRunDeliverAll uses
    /// it as the default list of types to deliver.
    /// </summary>
    HashSet<ItemType> uniqueOwnedItems;
    HashSet<ItemType> tempItemsToDiscard;

    public PropertyItem<string> assignedName;

    /// <summary>
    /// Cleared whenever the current behavior, the command list or the idle state changes, so the
    /// cached overview gets rebuilt.
    /// </summary>
    public bool isOverviewCached;
    /// <summary>
    /// Stays null until ApplyBoost runs or a save carrying a "boost" value is loaded. It runs from
    /// 0 to 1 and drains while the agent is moving.
    /// </summary>
    public ProgressValue boostAmount;
    /// <summary>
    /// A value of 0 means no multiplier is applied. RecalcSpeedMultiplier sets it to 2 while any
    /// boost fill remains.
    /// </summary>
    public float speedMultiplier;

    #region ENTITY LIFECYCLE
    /// <summary>
    /// Allocates every collection the other methods read. Those methods assume this has already
    /// run, because none of them checks these lists for null.
    /// </summary>
    public override void AwakeEntity() {
        base.AwakeEntity();

        itemFilter = new EntityFilterList(OnItemFilterChanged, false);
        itemFilterCache = new ItemFilterCache();

        // The capacity of 100 only presizes the list. Longer paths still fit, because the list
        // grows as needed.
        pathNodes = new List<NavData>(100);
        encounteredObstructions = new HashSet<NavData>();
        defaultBehaviors = new List<Behavior>();
        commandBehaviors = new List<Behavior>();

        behaviorsToRemove = new List<Behavior>();

        uniqueOwnedItems = GameUtility.ItemHashSet();
        tempItemsToDiscard = GameUtility.ItemHashSet();

        assignedName = new PropertyItem<string>(OnPropertyChanged);
    }

    /// <summary>
    /// Copies per-type settings from the definition after the base class has loaded its own
    /// settings.
    /// </summary>
    protected override void LoadDef(AgentDefinition def) {
        base.LoadDef(def);
        
        baseMoveSpeed = def.defaultSpeed;
        harvestableFilter = def.harvestableFilter;
        inventorySlotSize = def.inventorySlotSize;
    }

    /// <summary>
    /// An idle change can alter which agents the build action panel lists. It also changes this
    /// agent's overview, so both are invalidated.
    /// </summary>
    protected override void OnIdleStateChanged() {
        BuildActionPanel.SetStale(1);
        isOverviewCached = false;
    }
    
    /// <summary>
    /// Default behaviors are written before command behaviors. LoadBehaviorFromData restores them
    /// in that same order. The name is stored only when non-empty.
    /// </summary>
    public override AgentData GetData() {
        AgentData t = base.GetData();

        t.behaviors = new List<BehaviorData>();


        foreach (Behavior defaultBehavior in defaultBehaviors) {
            t.behaviors.Add(defaultBehavior.GetData());
        }
        
        foreach (Behavior b in commandBehaviors) {
            t.behaviors.Add(b.GetData());
        }

        if (!string.IsNullOrEmpty(assignedName.value)) {
            t.SetProperty("name", assignedName.value);
        }

        
        
        // Saving the rotation position lets SelectCurrentBehavior carry on from the same behavior
        // after a reload, instead of starting again at the first one.
        t.SetInt("idx", commandBehaviorIndex);

        // With boostAmount null, the lifted comparison is false, so no "boost" key is written. A
        // boost that is already spent is skipped too.
        if (boostAmount?.currentValue > 0) {
            t.SetFloat("boost", boostAmount.currentValue);
        }
        
        return t;
    }

    /// <summary>
    /// Data from an agent of a different type is ignored completely. Otherwise the existing
    /// commands are dropped before the pasted ones are loaded.
    /// </summary>
    protected override void PasteData(AgentData data) {
        if (type != data.agentType) {
            return;
        }
        
        ClearCommandBehavior();

        MoveState moveState = MoveState.Idle;
        // The local starts at Idle and changes only if TryGetEnumProperty writes a value through
        // the ref.
        data.TryGetEnumProperty(data.moveState, ref moveState);
        this.moveState = moveState;
        
        LoadBehaviorFromData(data.behaviors);
        
        //recalc that whole thing sucka!
        this.moveState = MoveState.RecalculatingBehavior;
    }

    public virtual void LoadDefaultBehaviors() {
        //hook
    }
    
    /// <summary>
    /// Deselecting the agent while behaviors are still being assigned ends the assignment, through
    /// TestTempBehaviorFinalization.
    /// </summary>
    public override void OnSelectedStateChanged() {
        base.OnSelectedStateChanged();

        if (isAssigningBehaviors && !isSelected) {
            TestTempBehaviorFinalization();
        }
    }

    //check if all behaviors are only pickups or combines pickup and harvests. if so, finalize assignment
    private void TestTempBehaviorFinalization() {
        // Counts pending behaviors, pending harvests and settled behaviors. For example, a pending
        // harvest alone gives numTemp 1 and numTempHarvest 1. A pending pickup plus a pending
        // dropoff gives numTemp 2 and numTempHarvest 0.
        int numNotTemp = 0;
        int numTemp = 0;
        int numTempHarvest = 0;

        foreach (Behavior behavior in commandBehaviors) {
            if (behavior.isTemporarilyAssignedPendingFinalize) {
                ++numTemp;

                if (behavior is HarvestItem) {
                    ++numTempHarvest;
                }
            }
            else {
                ++numNotTemp;
            }
        }

        // When every pending behavior is a HarvestItem, they are removed rather than finalized,
        // and assignment ends. Settled behaviors are left in place.
        if (numTemp > 0 && numTemp == numTempHarvest) {
            commandBehaviors.RemoveAll(x => x.isTemporarilyAssignedPendingFinalize);
            isAssigningBehaviors = false;
            return;
        }
        
        // In any other mix, even one pending behavior finalizes all of them. With none pending
        // nothing happens, and isAssigningBehaviors keeps its value.
        if (numTemp >= 1) {
            FinalizeBehaviorAssignment();
        }
    }

    protected override void RecalcMoveSpeedForTerrain() {
        // The terrain factor is scaled by 0.1, and speed is inversely proportional to it. A node
        // factor of 10 gives exactly baseMoveSpeed. A factor of 20 halves it and 5 doubles it.
        float speedFactor = SpeedFactorForNode(terrainNode) * 0.1f;
        currentMoveSpeed = 1f / speedFactor * baseMoveSpeed;

        // The boost multiplier is applied after terrain. With a base speed of 2, a terrain factor
        // of 10 and a boost, the result is 4.
        if (speedMultiplier > 0.0f) {
            currentMoveSpeed *= speedMultiplier;
        }
    }

    #endregion

    public override NavData TargetNavNode() {
        return occupiedNode;
    }

    /// <summary>
    /// Needs a non-null currentBehavior, which every caller in this class checks first. When the
    /// search condition is missing, it logs and leaves the states unchanged.
    /// </summary>
    public void CalcBehaviorPath() {
        NavSearchCondition condition = currentBehavior.navSearchCondition;

        if (condition == null) {
            Debug.LogWarning("No search condition specified");
            return;
        }

        // While avoiding an obstruction, the search is told to exclude occupied nodes. OnPathError
        // later treats a failure under this flag as arrival for a MoveToPosition.
        if (moveState == MoveState.AvoidingObstruction) {
            condition.excludeOccupied = true;
        }

        // If the target is held by an idle agent and the condition treats that as blocking, no
        // path is searched. Instead the state becomes TargetBlocked, which makes UpdateSimulation
        // try an alternate target.
        if (condition.isBlockedByIdleOccupied && condition.targetNode.isOccupied &&
            condition.targetNode.occupyingAgent.moveState == MoveState.Idle) {
            Debug.LogWarning(this + " Blocked by idle " + condition.targetNode.occupyingAgent?.ToString());
            moveState = MoveState.TargetBlocked;
            return;
        }

        SeekPath(occupiedNode, condition);
    }

    /// <summary>
    /// Steps run in a fixed order, and a state set by one step can be acted on by a later step in
    /// the same tick. Reselection comes first, then the cooldown gate, then the blocked and error
    /// handling, then assess, finalize, path, move and arrival.
    /// </summary>
    public virtual void UpdateSimulation() {

        // Draws the debug line from the agent to the current behavior's target node, whenever a
        // LineRenderer is attached.
        if (pathIndicator != null && currentBehavior != null && currentBehavior.targetNode != null) {
            pathIndicator.SetPosition(0, transform.position);
            pathIndicator.SetPosition(1, currentBehavior.targetNode.position.WorldVector);
        }
            
        // Reselection waits until the cooldown has run out. QueueBehaviorRecalc(0.5f), for
        // example, delays it by half a game second.
        if (moveState == MoveState.RecalculatingBehavior && recalcCooldown <= 0.0f) {
            SelectCurrentBehavior();
        }

        // A behavior waiting for an inventory change re-tests its target on every tick, even
        // during a cooldown.
        if (currentBehavior != null && currentBehavior.invalidReason == InvalidBehaviorReason.WaitForInventoryChange) {
            currentBehavior.TestTargetState();
        }

        // The cooldown counts down in game time and ends the tick, so nothing below runs until it
        // reaches zero.
        if (recalcCooldown > 0.0f) {
            recalcCooldown -= TimeManager.deltaGameTime;       
            return;
        }

        if (moveState == MoveState.Idle)
            return;

        // A blocked target or a failed path search makes the behavior pick another target. The
        // remembered obstructions are forgotten because they belonged to the old route.
        if (moveState == MoveState.TargetBlocked || pathState == PathfindState.Error) {
            if(currentBehavior != null) {
                currentBehavior.TryAlternateTarget();
                encounteredObstructions.Clear();
            }
        }

        if (moveState == MoveState.PendingAssess && currentBehavior != null) {
            currentBehavior.AssessTarget();
        }

        if (moveState == MoveState.PendingFinalize && currentBehavior != null) {
            currentBehavior.FinalizeTarget();
        }

        if (currentBehavior != null){ 
            // A path is only requested when no search result is held (pathState None). This avoids
            // recomputing a path that is already Valid or in Error.
            if (moveState == MoveState.PendingPath || moveState == MoveState.AvoidingObstruction) {
                if (pathState == PathfindState.None) {
                    CalcBehaviorPath();

                    // currentBehavior is checked again after each call that runs behavior code,
                    // here and below.
                    if (currentBehavior != null) {
                        currentBehavior.requireUnobstructedPath = false;
                    }
                }
            }

            
            UpdateMove();
            
            if (currentBehavior != null && moveState == MoveState.ReachedTarget) {
                currentBehavior.UpdateWhileAtTarget();
            }

            // An invalid behavior queues reselection after 0.5 game seconds, rather than
            // reselecting on the same tick.
            if (currentBehavior != null && currentBehavior.isInvalid) {
                QueueBehaviorRecalc(0.5f);
            }
        }
    }

    /// <summary>
    /// Animators advance by game time multiplied by currentMoveSpeed, so the walk animation speeds
    /// up with terrain and boost the same way movement does.
    /// </summary>
    protected override void UpdateMove() {
        
        base.UpdateMove();

        if (agentAnimators != null) {
            foreach (AgentAnimator currentAnimator in agentAnimators) {
                currentAnimator.Animate(TimeManager.deltaGameTime * currentMoveSpeed);
            }
        }
        
        // Boost drains only while the agent is actually in the Moving state. Waiting, idling and
        // working at a target do not use it up.
        if (moveState == MoveState.Moving) {
            if (boostAmount != null && boostAmount.hasAnyFill) {
                DecreaseBoostCharge(TimeManager.deltaGameTime * -0.05f);
            }
        }
    }

    /// <summary>
    /// Lowers boostAmount by deltaGameTime × 0.05 on each call. A full charge of 1.0 therefore
    /// lasts 20 game seconds of movement. OnBoostStateChanged is subscribed to the value's flip
    /// delegate.
    /// </summary>
    public void DecreaseBoostCharge(float amount) {
        boostAmount?.ModifyValue(TimeManager.deltaGameTime * -0.05f);
    }

    /// <summary>
    /// Arriving at the last path index counts as reaching the target. Any earlier index steps on to
    /// the next segment.
    /// </summary>
    protected override void OnFullyArrivedAtOccupiedNode() {
        if (pathIndex == pathNodes.Count - 1) {
            OnReachedTarget();
        }
        else {
            AdvancePathToNextSegment();
        }
    }

    /// <summary>
    /// Puts the agent into RecalculatingBehavior. UpdateSimulation runs SelectCurrentBehavior once
    /// delayTime game seconds have passed.
    /// </summary>
    public void QueueBehaviorRecalc(float delayTime) {
        moveState = MoveState.RecalculatingBehavior;
        recalcCooldown = delayTime;
    }
    
    /// <summary>
    /// Returns true when the occupant of the next node is in a transitional state and may move out
    /// of the way, so this agent keeps waiting. Settled states return false, which forces a
    /// decision. States not listed count as transitional.
    /// </summary>
    private bool ShouldContinueWaiting(MoveState occupyingAgentState) {
        switch (occupyingAgentState) {
            case MoveState.Idle:
            case MoveState.ReachedTarget:
            case MoveState.WaitingForOccupiedNodeToClear:
            case MoveState.TargetBlocked:
            case MoveState.Invalid:
            case MoveState.RecalculatingBehavior:
                return false;
            case MoveState.Moving:
            case MoveState.AvoidingObstruction:
            case MoveState.PendingAssess:
            case MoveState.PendingFinalize:
            case MoveState.PendingPath:
                return true;
            default:
                return true;
        }
    }

    /// <summary>
    /// A pathIndex at or past Count means the path is no longer usable, so it is marked as an
    /// error. A null node is treated the same way.
    /// </summary>
    protected override void AdvancePathToNextSegment() {
        if (pathIndex >= pathNodes.Count) {
            Debug.LogWarning("Out of index on " + this + " in AdvancePathToNextSegment");
            pathState = PathfindState.Error;
            return;
        }

        lastPathNode = pathNodes[pathIndex];

        if (lastPathNode == null) {
            pathState = PathfindState.Error;
            return;
        }

        // The clamp stops the index at the last node. For example, pathNodes [A,B,C] at index 0
        // gives lastPathNode A and nextPathNode B. At index 2 both become C.
        pathIndex = Mathf.Clamp(pathIndex + 1, 0, pathNodes.Count - 1);

        //Ensure there's next behavior required, the remaining node might not be valid anymore
        nextPathNode = pathNodes[pathIndex];

        // Behaviors that finish when adjacent end here, before the agent tries to enter the next
        // node.
        if (TestReachBehaviorTarget()) {
            OnReachedTarget();
        }
        else {
            TryAdvancedOccupied(nextPathNode);
        }
    }

    /// <summary>
    /// Decides whether the agent may step into testNode. The node must be unoccupied and walkable
    /// (or tempIgnoreWalkability set) before AdvanceOccupiedBlock is called.
    /// </summary>
    protected override void TryAdvancedOccupied(NavData testNode) {
        bool shouldResumeProcess = false;

        // An occupied node is never entered in this call. Each branch either keeps waiting or
        // calls OnAdvanceBlockFailed with a new state, and then returns.
        if (testNode.isOccupied) {
            // While already waiting, a transitional occupant means the agent keeps waiting. A red
            // debug line is drawn halfway toward the blocked node.
            if (moveState == MoveState.WaitingForOccupiedNodeToClear) {
                if (ShouldContinueWaiting(testNode.occupyingAgent.moveState)) {
                    
                    Vector3 start = transform.position + Vector3.up;
                    Vector3 end = testNode.worldVector + Vector3.up;
                    Debug.DrawLine(start,start + (end -start)*0.5f,Color.red);
                    return;
                }
            }
            // When the occupied node is the target itself, a MoveToPosition counts as arrived next
            // to it. Every other behavior type reports TargetBlocked.
            if (IsBehaviorTargetNode(testNode)) {
                if (currentBehavior != null && currentBehavior.type == BehaviorType.MoveToPosition) {
                    OnReachedTarget();
                }
                else {
                    OnAdvanceBlockFailed(MoveState.TargetBlocked);
                }
            }
            else if (testNode.occupyingAgent.moveState == MoveState.Idle || testNode.occupyingAgent.moveState == MoveState.RecalculatingBehavior) {
                encounteredObstructions.Add(testNode);
                OnAdvanceBlockFailed(MoveState.AvoidingObstruction);
            }
            else if (testNode.occupyingAgent.moveState == MoveState.Moving) {
                //object collide, await stationary or move around
                encounteredObstructions.Add(testNode);
                OnAdvanceBlockFailed(MoveState.AvoidingObstruction);
            }
            else if (testNode.occupyingAgent.moveState == MoveState.TargetBlocked) {
                //attempt to reassess immediately
                encounteredObstructions.Add(testNode);
                // An occupant that is itself blocked makes this agent reassess its target straight
                // away, instead of rerouting.
                OnAdvanceBlockFailed(MoveState.PendingAssess);
            }
            else if (testNode.occupyingAgent.moveState == MoveState.ReachedTarget) {
                encounteredObstructions.Add(testNode);
                OnAdvanceBlockFailed(MoveState.AvoidingObstruction);
            }
            else if (testNode.occupyingAgent.moveState == MoveState.AvoidingObstruction) {
                //wait for move around to finish
                OnAdvanceBlockFailed(MoveState.WaitingForOccupiedNodeToClear);
            }
            else if (testNode.occupyingAgent.moveState == MoveState.WaitingForOccupiedNodeToClear) {
                //this agent may be waiting for me to move forward, check
                if (testNode.occupyingAgent.nextPathNode == occupiedNode) {
                    shouldResumeProcess = false;
                }
                encounteredObstructions.Add(testNode);
                OnAdvanceBlockFailed(MoveState.AvoidingObstruction);
            }
            else if (testNode.occupyingAgent.moveState == MoveState.Invalid) {
                encounteredObstructions.Add(testNode);
                OnAdvanceBlockFailed(MoveState.AvoidingObstruction);
            }
            else {
                OnAdvanceBlockFailed(MoveState.WaitingForOccupiedNodeToClear);
            }

            if (!shouldResumeProcess) {
                return;
            }
        }

        // Unwalkable ground at the target blocks the behavior. Anywhere else along the path it is
        // recorded so the agent can reroute.
        if (testNode.IsPotentiallyWalkable(type) == false && tempIgnoreWalkability == false) {
            if (currentBehavior != null && currentBehavior.targetNode == testNode) {
                Debug.LogWarning(this +"  Encountered unwalkable at target node! set as blocked");
                OnAdvanceBlockFailed(MoveState.TargetBlocked);
            }
            else {
                Debug.LogWarning(this + " encountered unwalkable in path: " + testNode.navPathType + " " +
                                 testNode.GetWalkabilityPotential(type));
                encounteredObstructions.Add(testNode);
                OnAdvanceBlockFailed(MoveState.AvoidingObstruction);
            }

            return;
        }

        AdvanceOccupiedBlock(testNode);
    }

    /// <summary>
    /// A successful step clears the obstruction memory and the one-step walkability override before
    /// the base class moves the agent.
    /// </summary>
    protected override void AdvanceOccupiedBlock(NavData testNode) {
        CheckExploration(testNode);
        encounteredObstructions.Clear();
        tempIgnoreWalkability = false;
        base.AdvanceOccupiedBlock(testNode);
    }

    private bool IsNodeBlockedByUnrelatedQueue(NavData testNode) {
        if (Item.IsItemAgent(testNode.occupyingAgent.type)) {
            ItemAgent agentOccupykingNextDestination = (ItemAgent)testNode.occupyingAgent;

            if (agentOccupykingNextDestination.currentBehavior != null &&
                agentOccupykingNextDestination.currentBehavior.targetNode != currentBehavior.targetNode) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Compares against currentBehavior.targetNode, so the caller must make sure a current behavior
    /// exists.
    /// </summary>
    protected override bool IsBehaviorTargetNode(NavData testNode) {
        return testNode == currentBehavior.targetNode;
    }

    public bool IsIdle() {
        return moveState == MoveState.Idle;
    }

    /// <summary>
    /// Only behaviors flagged isTargetReachedWhenAdjacent can finish early. They do so when the
    /// upcoming path node meets their search condition.
    /// </summary>
    protected override bool TestReachBehaviorTarget() {
        if (currentBehavior == null) {
            return false;
        }
        NavSearchCondition condition = currentBehavior.navSearchCondition;

        if (condition == null) {
            Debug.LogWarning("No search condition specified on " + this);
            return false;
        }

        if (currentBehavior.isTargetReachedWhenAdjacent && condition.MeetsRequirement(nextPathNode)) {
            return true;
        }

        return false;
    }

    protected override void CheckExploration(NavData testNode) {

    }

    /// <summary>
    /// Fills pathNodes toward the condition's target. On success it ends in OnPathComplete. On
    /// failure it ends in OnPathError, or in OnReachedTarget when the agent already stands on the
    /// target.
    /// </summary>
    public void SeekPath(NavData occupiedStartNode, NavSearchCondition condition) {
        if (occupiedStartNode == null) {
            OnPathError(PathErrorType.NullStartNode, condition);
            return;
        }

        // Standing on the target while part-way through a step rebuilds a two-node path [last,
        // next] at index 1, so the current step is finished first. Otherwise the target counts as
        // reached.
        if (occupiedStartNode == condition.targetNode) {
            pathState = PathfindState.Valid;

            if ((progressToNextNodePosition > 0.0f && lastPathNode != null) || (nextPathNode != null &&
                                                                                lastPathNode != nextPathNode)) {
                pathNodes.Clear();
                pathNodes.Add(lastPathNode);
                pathNodes.Add(nextPathNode);
                pathIndex = 1;
                moveState = MoveState.Moving;
            }
            else {
                OnReachedTarget();
            }

            return;
        }

        
        if (condition.targetNode != null) {
            // The search radius is the larger of 8 and twice the coordinate distance. A target 3
            // away gives 8, and a target 10 away gives 20.
            int maxRadius = Mathf.Max(8,
                occupiedStartNode.position.CoordDistance(condition.targetNode.position) * 2);
            condition.maxBlockRadius = maxRadius;
        }

        condition.origin = occupiedStartNode.position;
        Airship agentAsAirship = this as Airship;

        // Airships route from their world position through CalculateAirshipRoute and then go
        // straight to OnPathComplete. With no target node, nothing is computed.
        if (agentAsAirship != null) {
            if (condition.targetNode != null) {
                if (agentAsAirship == null) {
                    Debug.LogError("null airship");
                }
                if (agentAsAirship.transform == null) {
                    Debug.LogError("null airship transform");
                }
                if (condition == null) {
                    Debug.LogError("null condition");
                }
                if (pathNodes == null) {
                    Debug.LogError("null pathNodes");
                }
                if (NavManager.Instance == null) {
                    Debug.LogError("null nav manager");
                }
                NavManager.Instance.CalculateAirshipRoute(agentAsAirship.transform.position,condition,pathNodes,true); 
                OnPathComplete();
            }

            return;
        }

        // Ground agents route node to node. Any result other than PathErrorType.None goes to
        // OnPathError.
        PathErrorType calcPathError = NavManager.Instance.NavPathWithCondition(occupiedStartNode, condition, this, pathNodes, true);

        if (calcPathError == PathErrorType.None) {
            OnPathComplete();
        }
        else {
            OnPathError(calcPathError, condition);
        }
    }

    /// <summary>
    /// Needs a current behavior, because the behavior is told of the arrival after the agent has
    /// stopped and its state is set.
    /// </summary>
    protected override void OnReachedTarget() {
        StopMovementAtEndOfPath();

        encounteredObstructions.Clear();

        moveState = MoveState.ReachedTarget;
        currentBehavior.OnReachedTarget();
    }

    protected virtual bool TryOverrideBehavior() {
        return false;
    }

    //call when waiting for inventory change
    public void SelectCurrentBehavior() {
        // Tries each command behavior exactly once, starting at commandBehaviorIndex and wrapping.
        // With 3 behaviors and an index of 2, the order is 2, 0, 1.
        bool allConcretelyInvalid = true;

        for (int i = 0; i < commandBehaviors.Count; i++) {
            int idx = (i + commandBehaviorIndex) % commandBehaviors.Count;
            Behavior testBehavior = commandBehaviors[idx];

            if (TrySetCurrent(testBehavior)) {
                // The winning index is stored, so the next selection tries this same behavior
                // first.
                commandBehaviorIndex = idx;
                return;
            }
            else if (!testBehavior.IsPermanentlyInvalid()) {
                allConcretelyInvalid = false;
            }
        }

        if (currentBehavior != null) {
            currentBehavior.OnRemovedFromCurrent();
        }

        // When nothing can be selected, the agent goes idle. If any commands remain,
        // QueueBehaviorRecalc(1.0f) retries the round one game second later.
        SetAsIdle();

        if (allConcretelyInvalid) {
            if (commandBehaviors.Count > 0) {
                QueueBehaviorRecalc(1.0f);
            }
            
            CalcEntityAlertState();
        }
        else {
            if (commandBehaviors.Count > 0) {
                QueueBehaviorRecalc(1.0f);
            }
            
            CalcEntityAlertState();
        }
    }

    /// <summary>
    /// The checks run in order: permanent failure, then ShouldBeCurrent (which tags
    /// ShouldNotBeCurrent), then temporary invalidity, then a fresh AssessTarget. Only a behavior
    /// still valid after all of them becomes current.
    /// </summary>
    public bool TrySetCurrent(Behavior b) {
        if (b.invalidReason == InvalidBehaviorReason.PermanentFailure) {
            return false;
        }

        if (!b.ShouldBeCurrent()) {
            b.invalidReason = InvalidBehaviorReason.ShouldNotBeCurrent;
            return false;
        }

        if (b.IsTemporarilyInvalid()) {
            return false;
        }

        //double check
        b.invalidReason = InvalidBehaviorReason.None;
        b.AssessTarget(); //validate it

        if (b.isInvalid) {
            return false;
        }

        //make sure we don't call remove if it returned to the same behavior.

        if (currentBehavior != null && b != currentBehavior) {
            currentBehavior.OnRemovedFromCurrent();
        }

        if (currentBehavior == null || b != currentBehavior) {
            isOverviewCached = false;
        }

        currentBehavior = b;
        OnCurrentBehaviorChanged();
        // The cooldown is zeroed, so the rest of the same UpdateSimulation tick already acts on
        // the new behavior.
        recalcCooldown = 0.0f;

        CalcEntityAlertState();

        return true;
    }



    /// <summary>
    /// Converts the grid position to its nav node and issues a move command there.
    /// </summary>
    public void AssignAndRunMove(GridPos p) {
        AssignAndRunMove(NavManager.Instance.GetData(p));
    }

    /// <summary>
    /// Unlike harvest and pickup, a move is selected at once. It still passes through
    /// AddCommandBehavior, so it starts out pending finalization.
    /// </summary>
    public Behavior AssignAndRunMove(NavData targetNode) {
        MoveToPosition moveb = MoveToPosition.CreateMoveToPosition();
        moveb.AssignTarget(targetNode);
        moveb.category = BehaviorCategory.Command;

        AddCommandBehavior(moveb);
        SelectCurrentBehavior();

        return moveb;
    }

    /// <summary>
    /// True if any MoveItem command handles type t. That happens in one of three ways: an explicit
    /// type list matched through the filter cache, a pickup target that provides t, or a dropoff
    /// target that accepts t.
    /// </summary>
    bool IsItemIncludedInBehaviors(ItemType t) {
        foreach (Behavior behavior in commandBehaviors) {
            MoveItem canPickUpItems = behavior as MoveItem;

            if (canPickUpItems == null)
                continue;
            else if (canPickUpItems.validItemTypes != null && canPickUpItems.validItemTypes.Count > 0) {
                foreach (ItemType itemType in canPickUpItems.validItemTypes) {
                    if (Item.MatchesFilterCache(t, itemType)) {
                        return true;
                    }
                }
            }
            else if (canPickUpItems.moveItemTarget != null) {
                PickUpItem pickupBehavior = behavior as PickUpItem;

                if (pickupBehavior != null &&
                    pickupBehavior.moveItemTarget.behaviorTarget != null) {
                    if (!pickupBehavior.moveItemTarget.behaviorTarget.ProvidesItem(t)) {
                        continue;
                    }

                    return true;
                }

                DropOffItem dropoffBehavior = behavior as DropOffItem;

                if (dropoffBehavior != null &&
                    dropoffBehavior.moveItemTarget.behaviorTarget != null &&
                    dropoffBehavior.moveItemTarget.behaviorTarget.ItemsAccepted().Contains(t)) {
                    return true;
                }
            }
        }


        return false;
    }

    /// <summary>
    /// Only agents with a pickup command are affected. Each filled slot holding a type that no
    /// command handles is emptied completely.
    /// </summary>
    public void TestInsertDiscard() {
        bool gatheringBehavior = false;

        foreach (Behavior behavior in commandBehaviors) {
            if (behavior is PickUpItem) {
                gatheringBehavior = true;
                break;
            }
        }

        if (!gatheringBehavior) {
            return;
        }


        bool slotChanged = false;

        SlotInventory s = slotInventory;
        
        foreach (ItemSlot itemSlot in s.itemSlotList.itemSlots) {
            if (itemSlot.filledItemType != ItemType.None && IsItemIncludedInBehaviors(itemSlot.filledItemType) == false) {
                s.RemoveItemFromSlot(itemSlot.filledItemType, itemSlot.itemCount, itemSlot);
                slotChanged = true;
            }
        }

        // The inventory change is reported once after the whole loop, however many slots were
        // emptied.
        if (slotChanged) {
            OnInventoryChanged(InventoryChangeMode.Remove);
        }
    }

    public DiscardItem CurrentDiscardBehavior() {
        foreach (Behavior behavior in commandBehaviors) {
            if (behavior.type == BehaviorType.DiscardItem) {
                return (DiscardItem)behavior;
            }
        }

        return null;
    }

    /// <summary>
    /// An existing DiscardItem gets the new types merged in without duplicates. Otherwise a new one
    /// is placed at index 0 of the command list.
    /// </summary>
    public void AddDiscard(HashSet<ItemType> itemsToDiscard) {
        //check for existing dicsard
        DiscardItem dib = CurrentDiscardBehavior();

        if (dib != null) {
            foreach (ItemType type in itemsToDiscard) {
                if (!dib.validItemTypes.Contains(type)) {
                    dib.validItemTypes.Add(type);
                }
            }
        }
        else {
            dib = DiscardItem.CreateDiscardItem();
            dib.validItemTypes = new List<ItemType>();
            dib.validItemTypes.AddRange(itemsToDiscard);
            dib.itemAgent = this;
            commandBehaviors.Insert(0, dib);
        }

        QueuePathRecalc();
    }

    public override void ProcessInventoryChange(InventoryChangeMode pendingInventoryChange) {
        base.ProcessInventoryChange(pendingInventoryChange);
        CalcInventoryMetadata();
    }

    /// <summary>
    /// Refreshes uniqueOwnedItems after the base metadata, so AssignAndRunDeliverAll sees the
    /// current contents.
    /// </summary>
    public override void CalcInventoryMetadata() {
        base.CalcInventoryMetadata();

        inventory.CalcUniqueOwnedItems(uniqueOwnedItems);
    }

    /// <summary>
    /// The order matters. The pending flags are cleared first, so selection treats all behaviors as
    /// settled. The inventory is trimmed before selection, so held items match the final command
    /// set.
    /// </summary>
    public void FinalizeBehaviorAssignment() {
        foreach (Behavior b in commandBehaviors) {
            b.isTemporarilyAssignedPendingFinalize = false;
        }

        TestInsertDiscard();
        SelectCurrentBehavior();
        isAssigningBehaviors = false;
    }

    /// <summary>
    /// The harvest is added but not selected. It starts once assignment is finalized or a
    /// reselection runs.
    /// </summary>
    public Behavior AssignAndRunHarvest(ItemType itemType, NavData initialHarvestNode) {
        HarvestItem harvestBehavior = HarvestItem.CreateHarvestItem();
        harvestBehavior.ConfigureHarvest(itemType, initialHarvestNode);
        AddCommandBehavior(harvestBehavior);
        return harvestBehavior;
    }

    public bool IsTargeting(BehaviorTarget target) {
        foreach (Behavior behavior in commandBehaviors) {
            if (behavior.IsTargeting(target)) {
                return true;
            }
        }

        return false;
    }

    public bool IsTargeting(NavData d) {
        foreach(Behavior behavior in commandBehaviors) {
            if (behavior.IsTargetingNode(d)) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Walks the command list and stops at the first behavior with no current target. Harvests and
    /// pickups set the start, while dropoffs and house deliveries set the end. A move with a node,
    /// or a DeliverAll, draws from the agent itself and ends the walk. For example, [PickUp,
    /// DropOff] draws from the pickup target to the dropoff target.
    /// </summary>
    public virtual void RecalculateTargetTransforms() {
        targetTransformStart = null;
        targetTransformEnd = null;

        //try to draw path lines for last element of behavior chain that has singular meaningful target
        foreach (Behavior behavior in commandBehaviors) {
            if (behavior.CurrentTarget() == null) {
                return;
            }

            HouseDeliver houseDeliver = behavior as HouseDeliver;

            if (houseDeliver != null) {
                targetTransformEnd = houseDeliver.moveItemTarget;
                continue;
            }

            MoveToPosition move = behavior as MoveToPosition;

            if (move != null) {
                if (move.targetNode == null) {
                    continue;
                }

                targetTransformStart = new TargetData(this);
                targetTransformEnd = new TargetData(move.targetNode);
                return;
            }

            DeliverAll deliverAll = behavior as DeliverAll;

            if (deliverAll != null) {
                targetTransformStart = new TargetData(this);
                targetTransformEnd = deliverAll.moveItemTarget;
                return;
            }

            HarvestItem harvest = behavior as HarvestItem;

            if (harvest != null) {
                targetTransformStart = harvest.moveItemTarget;
                continue;
            }

            DropOffItem drop = behavior as DropOffItem;

            if (drop != null) {
                targetTransformEnd = drop.moveItemTarget;
                continue;
            }

            PickUpItem pickUp = behavior as PickUpItem;

            if (pickUp != null) {
                targetTransformStart = pickUp.moveItemTarget;
                continue;
            }

            SupplyItem supplyItem = behavior as SupplyItem;

            if (supplyItem != null) {
                if (supplyItem.calculatedBehavior == null) {
                    continue;
                }

                targetTransformStart = supplyItem.calculatedBehavior.CurrentTarget();
            }
        }
    }

    /// <summary>
    /// Delivers the types selected on the cursor. If none are selected, it delivers every type the
    /// agent currently holds.
    /// </summary>
    public void AssignAndRunDeliverAll(TargetData deliveryTarget) {
        DeliverAll deliverAll = DeliverAll.CreateDeliverAll();
        deliverAll.AssignTarget(deliveryTarget);

        //default, all
        deliverAll.validItemTypes = new List<ItemType>();

        if (CustomCursor.Instance.transferItemTypes.Count > 0) {
            deliverAll.validItemTypes.AddRange(CustomCursor.Instance.transferItemTypes);
        }
        else {
            deliverAll.validItemTypes.AddRange(uniqueOwnedItems);
        }

        AddCommandBehavior(deliverAll);
        SelectCurrentBehavior();
    }

    /// <summary>
    /// The pickup reads the cursor's selected types. Like harvest, it is added without being
    /// selected.
    /// </summary>
    public Behavior AssignAndRunPickUp(TargetData actualStart) {
        PickUpItem pickUpBehavior = PickUpItem.CreatePickUpItem();

        pickUpBehavior.LoadFromTarget(actualStart, CustomCursor.Instance.transferItemTypes);
        
        AddCommandBehavior(pickUpBehavior);

        return pickUpBehavior;
    }

    /// <summary>
    /// Returns null for a null target. Otherwise it creates one of three behaviors: a move for a
    /// plain ground click, a HouseDeliver for a House, or a DropOffItem for anything else.
    /// </summary>
    public Behavior AddDropoffBehavior(TargetData specifiedDropoff, BehaviorTarget excludeTarget,
        List<ItemType> dropoffItems) {
        if (specifiedDropoff == null) {
            return null;
        }

        bool specialPathStructure = false;

        // A structure on the item path counts as a real dropoff even without a behaviorTarget. It
        // also notifies the tutorial.
        if (specifiedDropoff.structure != null &&
            Structure.IsPhysicalItemPathStructure(specifiedDropoff.structure.type)) {
            specialPathStructure = true;
            TutorialManager.Instance.OnDroppedOffToStructure();
        }

        //player clicked on ground
        if (specifiedDropoff.behaviorTarget == null &&
            !specialPathStructure) {
            MoveToPosition moveNavDrop = MoveToPosition.CreateMoveToPosition();
            moveNavDrop.AssignTarget(specifiedDropoff.nodeTarget);
            moveNavDrop.category = BehaviorCategory.Command;
            // requireItem marks this ground move as a dropoff trip.
            moveNavDrop.requireItem = true;
            AddCommandBehavior(moveNavDrop);
            return moveNavDrop;
        }
        
        if (specifiedDropoff.behaviorTarget != null && specifiedDropoff.behaviorTarget is House) {
            HouseDeliver houseDeliver = HouseDeliver.CreateHouseDeliver();

            houseDeliver.AssignHouseDeliverTarget(specifiedDropoff, dropoffItems);

            AddCommandBehavior(houseDeliver);

            return houseDeliver;
        }

        DropOffItem dropoffBehavior = DropOffItem.CreateDropOffItem();
        dropoffBehavior.AssignTarget(specifiedDropoff, excludeTarget, dropoffItems
        );

        AddCommandBehavior(dropoffBehavior);

        return dropoffBehavior;
    }

    /// <summary>
    /// Each behavior is detached from the agent before the list is emptied. The rotation index
    /// returns to 0.
    /// </summary>
    public void ClearCommandBehavior() {
        behaviorsToRemove.AddRange(commandBehaviors);

        foreach (var behavior in behaviorsToRemove) {
            behavior.RemoveFromAgent();
        }
        
        behaviorsToRemove.Clear();
        commandBehaviors.Clear();

        commandBehaviorIndex = 0;
        isOverviewCached = false;
    }

    /// <summary>
    /// Appended at the end of the rotation and marked pending finalization, then the state display
    /// and action buttons are asked to refresh.
    /// </summary>
    public void AddCommandBehavior(Behavior b) {
        b.itemAgent = this;
        QueuePathRecalc();
        commandBehaviors.Add(b);

        b.isTemporarilyAssignedPendingFinalize = true;
        isOverviewCached = false;

        Menu.Instance.TestForStateDisplayChange(this, false);
        Menu.Instance.actionButtonPanel.TestForDisplayRebuild(this);
    }

    /// <summary>
    /// When a search that excluded occupied nodes fails for a MoveToPosition, the target is treated
    /// as reached. The target area is considered full.
    /// </summary>
    public void OnPathError(PathErrorType errorType, NavSearchCondition searchCondition) {
        if (searchCondition.excludeOccupied && currentBehavior != null && currentBehavior.type == BehaviorType.MoveToPosition) {
            OnReachedTarget();
            return;
        }


        // Any other failure invalidates the move and waits one game second. After that,
        // UpdateSimulation sees the Error and tries an alternate target.
        moveState = MoveState.Invalid;
        pathState = PathfindState.Error;
        recalcCooldown = 1.0f;
    }

    /// <summary>
    /// Clears the path before the base idle logic runs. Dropping a non-null current behavior fires
    /// OnCurrentBehaviorChanged.
    /// </summary>
    public override void SetAsIdle() {
        pathNodes.Clear();
        base.SetAsIdle();

        if (currentBehavior != null) {
            currentBehavior = null;
            OnCurrentBehaviorChanged();
            isOverviewCached = false;
        }

        RecalculateTargetTransforms();
    }

    /// <summary>
    /// The path indicator is destroyed once a path exists.
    /// </summary>
    public void OnPathComplete() {
        if (pathIndicator != null) {
            Destroy(pathIndicator.gameObject);
            pathIndicator = null;
        }

        pathState = PathfindState.Valid;

        if (pathIndicator != null) {
            pathIndicator.enabled = false;
        }

        if (isUnableToFindRoute) {
            isUnableToFindRoute = false;
            CalcEntityAlertState();
        }
        
        // An airship restarts its step and turns toward the horizontal direction from the first to
        // the last path node.
        if (this is Airship) {
            progressToNextNodePosition = 0;
            if (pathNodes.Count >= 2) {
                Vector3 first =  pathNodes[0].navMetadata.worldVector;
                Vector3 last = pathNodes[pathNodes.Count - 1].navMetadata.worldVector;
                transform.rotation = Quaternion.LookRotation(new Vector3(last.x - first.x,0,last.z - first.z));
            }
        }
        
        // With two or more nodes, a step already in progress is kept by putting lastPathNode in
        // front at index 1. Otherwise the walk starts at index 0, and AdvancePathToNextSegment
        // moves it to index 1, for example A to B in [A,B,C].
        if (pathNodes.Count >= 2) {
            moveState = MoveState.Moving;
            
            if ( progressToNextNodePosition > 0f && lastPathNode != null) {
                pathIndex = 1;
                pathNodes.Insert(0,lastPathNode);
            }
            else {
                pathIndex = 0;
                AdvancePathToNextSegment();
            }
        }
        else if (pathNodes.Count == 1) {
            Debug.LogWarning("Hasn't accounted for 1 path vector on " + gameObject.name);
            OnReachedTarget();
        }
        else {
            Debug.LogWarning("Hasn't accounted for 0 path vectors");
            moveState = MoveState.Invalid;
            pathIndex = 0;
            pathState = PathfindState.None;
        }

        // Any waiting-for-building alert ends once the agent is moving again. It is kept when the
        // agent has arrived.
        if (moveState != MoveState.ReachedTarget) {
            SetWaitingForBuilding(EntityAlertType.None, ItemType.None);
        }
        
    }

    public bool IsNodeInPath(NavData testNode) {
        return pathNodes.Contains(testNode);
    }

    /// <summary>
    /// removed target from all behaviors. Assume that this behavior is removed only when the target is removed.
    /// </summary>
    /// <param name="target"></param>
    public void RemoveFromBehaviors(WorldEntity target) {
        List<Behavior> allBehaviors = new List<Behavior>();
        allBehaviors.AddRange(defaultBehaviors);
        allBehaviors.AddRange(commandBehaviors);
        foreach (Behavior b in allBehaviors) {
            b.OnTargetRemoved(target);
        }
    }

    /// <summary>
    /// Maps each agent type to its prefab. Any other type logs an error and returns null.
    /// </summary>
    public static UnityEngine.GameObject AgentPrefab(ItemType type) {
        switch (type) {
            case ItemType.Wagon:
                return PrefabManager.Instance.wagon;
            case ItemType.Harvester:
                return PrefabManager.Instance.harvester;
            case ItemType.Worker:
                return PrefabManager.Instance.person;
            case ItemType.FishingBoat:
                return PrefabManager.Instance.fishingBoat;
            case ItemType.Caravan:
                return PrefabManager.Instance.caravan;
            case ItemType.CargoBoat:
                return PrefabManager.Instance.cargoBoat;
            case ItemType.Raft:
                return PrefabManager.Instance.raft;
            case ItemType.Airship:
                return PrefabManager.Instance.airship;
        }

        Debug.LogError("No prefab for agent " + type);
        return null;
    }


    #region SERIALIZATION

    public string Label() {
        return type.ToString();
    }

    public override string ToString() {
        return gameObject.name + "(" + targetID + ")";
    }

    protected override void OnCreatedFromCursor(ItemType conveyorType) {
        base.OnCreatedFromCursor(conveyorType);

        BuildActionPanel.SetStale(1);
    }

    /// <summary>
    /// Behaviors themselves are not read here. The caller loads them afterwards through
    /// LoadBehaviorFromData.
    /// </summary>
    public override void LoadFromData(AgentData data) {
        base.LoadFromData(data);

        currentBehavior = null;
        isOverviewCached = false;
        ClearCommandBehavior();

        commandBehaviorIndex = data.GetInt("idx");

        // A saved boost creates the ProgressValue and subscribes to it before setting the value,
        // just as ApplyBoost does.
        if (data.TryGetFloat("boost", out float boostResult)) {
            if (boostAmount == null) {
                boostAmount = new ProgressValue(ItemType.UtilityBoostWorker);
                boostAmount.onValueFlippedDelegate += OnBoostStateChanged;
            }
            boostAmount.InitializeValue(boostResult);
        }

        if (data.TryGetString("name", out string assignedName)) {
            this.assignedName.InitializeValue(assignedName);
        }
        
        RecalcSpeedMultiplier();
        RecalcParticleState();

        // pathNodes is seeded with the saved position nodes in the order occupied, last, next,
        // queued, and null ones are skipped.
        if (occupiedNode != null) {
            pathNodes.Add(occupiedNode);
        }

        if (lastPathNode != null) {
            pathNodes.Add(lastPathNode);
        }

        if (nextPathNode != null) {
            pathNodes.Add(nextPathNode);
        }

        if (queuedPathNode != null) {
            pathNodes.Add(queuedPathNode);
        }
    }

    /// <summary>
    /// An empty or missing list leaves the agent idle. A SupplyItem entry is not loaded itself. Its
    /// sub-behavior is loaded as a command in its place, taking on the wrapper's isCurrent flag.
    /// </summary>
    public void LoadBehaviorFromData(List<BehaviorData> behaviorData) {
        if (behaviorData == null || behaviorData.Count == 0) {
            SetAsIdle();
            return;
        }

        
        foreach (BehaviorData thisBehaviorData in behaviorData) {
            if (thisBehaviorData.type == BehaviorType.SupplyItem) {
                
                if (thisBehaviorData.subBehavior != null) {
                    thisBehaviorData.subBehavior.category = BehaviorCategory.Command;
                    thisBehaviorData.isCurrent = thisBehaviorData.subBehavior.isCurrent;
                    thisBehaviorData.subBehavior.LoadBehaviorForAgent(this);
                }
            }
            else {
                thisBehaviorData.LoadBehaviorForAgent(this);
            }
        }
    }

    /// <summary>
    /// While GameManager.isClearing is true, the panel refresh and AgentManager removal are
    /// skipped. The agent's own behaviors, particles and indicator are still torn down.
    /// </summary>
    public override void RemoveFromGame(bool updateMetadata) {
        if (!GameManager.isClearing) {
            BuildActionPanel.SetStale(1);
        }
            

        if (pathIndicator != null) {
            Destroy(pathIndicator.gameObject);
            pathIndicator = null;
        }
        ClearAllParticles();
        

        foreach (Behavior behavior in commandBehaviors) {
            Behavior.BehaviorDestroy(behavior);
        }

        foreach (Behavior behavior in defaultBehaviors) {
            Behavior.BehaviorDestroy(behavior);
        }

        currentBehavior = null;
        commandBehaviors.Clear();
        defaultBehaviors.Clear();

        if (!GameManager.isClearing) {
            AgentManager.RemoveAgent(this);
        }

        base.RemoveFromGame(updateMetadata);

        isOverviewCached = false;
    }

    /// <summary>
    /// Only command behaviors are retargeted. Default behaviors keep their nodes.
    /// </summary>
    public void ReplaceTargetNode(NavData oldNode, NavData newNode) {
        foreach (Behavior c in commandBehaviors) {
            c.ReplaceTargetNode(oldNode, newNode);
        }
    }
    #endregion

    /// <summary>
    /// Harvesting is allowed only for items that match this agent type's harvestableFilter.
    /// </summary>
    public bool CanHarvest(ItemType itemToPickup) {
        return Item.MatchesFilterCache(itemToPickup, harvestableFilter);
    }

    /// <summary>
    /// The current behavior's icon is shown if there is one. Otherwise, an agent that is not idle
    /// shows the icon of its first pickup command.
    /// </summary>
    public Sprite HoverHeaderIcon() {
        if (currentBehavior != null) {
            return currentBehavior.Icon();
        }

        if (moveState != MoveState.Idle) {
            foreach (Behavior behavior in commandBehaviors) {
                if (behavior is PickUpItem) {
                    return ((PickUpItem)behavior).Icon();
                }
            }
        }

        return null;
    }

    public bool IsBehaviorIconFullAlpha(int index) {
        if (currentBehavior != null) {
            return currentBehavior.IsIconFullAlpha(index);
        }

        return false;
    }

    #region BOOST

    /// <summary>
    /// Any boost fill at all doubles the speed. Without boost the multiplier is 0, which
    /// RecalcMoveSpeedForTerrain skips.
    /// </summary>
    private void RecalcSpeedMultiplier() {
        //2x move speed, etc.
        if (boostAmount != null && boostAmount.hasAnyFill) {
            speedMultiplier = 2.0f;
        }
        else {
            speedMultiplier = 0.0f;
        }
    }

    /// <summary>
    /// The multiplier is recomputed before RecalcMoveSpeedForTerrain, so the new speed takes the
    /// boost change into account.
    /// </summary>
    private void OnBoostStateChanged(ProgressValue sender) {
        RecalcSpeedMultiplier();
        RecalcParticleState();
        SetParticleState(ParticleSystemType.SpeedBoost, sender.hasAnyFill);
        
        RecalcMoveSpeedForTerrain();
    }

    /// <summary>
    /// Each particle system is stopped, detached from the agent and returned to its pool before the
    /// map is emptied.
    /// </summary>
    public void ClearAllParticles() {
        if (activeParticles != null) {
            foreach (var activeParticle in activeParticles) {
                activeParticle.Value.particles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                activeParticle.Value.transform.SetParent(null);
                activeParticle.Value.ReturnToSourcePool();
            }

            activeParticles.Clear();
        }
    }

    void RecalcParticleState() {
        SetParticleState(ParticleSystemType.SpeedBoost, boostAmount != null && boostAmount.hasAnyFill);
    }

    /// <summary>
    /// Created on the first request to enable a particle type. It maps each type to at most one
    /// pooled system.
    /// </summary>
    private Dictionary<ParticleSystemType, PooledParticleSystem> activeParticles;

    /// <summary>
    /// The first enable of a type attaches a pooled system. Later enables replay the stored one.
    /// Disabling stops it but keeps it in the map. Playback also depends on
    /// Preferences.useParticles.
    /// </summary>
    public void SetParticleState(ParticleSystemType particleType, bool nextState) {
        if (nextState) {
            if (activeParticles == null) {
                activeParticles = new Dictionary<ParticleSystemType, PooledParticleSystem>(new ParticleTypeEqualityComparer());
            }
            else {
                if (activeParticles.TryGetValue(particleType, out PooledParticleSystem pooledParticleSystem)) {
                    if (Preferences.useParticles) {
                        pooledParticleSystem.particles.Play();
                    }
                    return;
                }
            }

            AttachParticleType(particleType);
        }
        else {
            if (activeParticles != null && activeParticles.TryGetValue(particleType, out var pooledParticleSystem)) {
                pooledParticleSystem.particles.Stop();
            }
        }
    }

    /// <summary>
    /// Only SpeedBoost has a pool. Any other type attaches nothing and is not stored.
    /// </summary>
    private void AttachParticleType(ParticleSystemType particleType) {
        PooledParticleSystem newParticle = null;
        if (particleType == ParticleSystemType.SpeedBoost) {
            newParticle = BlockManager.Instance.speedBoostTrailParticlePool.PooledObject();
            newParticle.sourcePool = BlockManager.Instance.speedBoostTrailParticlePool;
        }

        

        if (newParticle != null) {
            var newTransform = newParticle.transform;
            newTransform.SetParent(transform, false);
            newTransform.localPosition = Vector3.zero;

            if (Preferences.useParticles) {
                newParticle.PlayFromPool(0);
            }

            activeParticles[particleType] = newParticle;
        }
    }

    /// <summary>
    /// A new boost is allowed when none exists or 0.2 or less remains. For example, 0.15 is
    /// boostable and 0.3 is not.
    /// </summary>
    public bool IsBoostable() {
        return boostAmount == null || boostAmount.currentValue <= 0.2f;
    }

    /// <summary>
    /// The first boost creates the value and hooks OnBoostStateChanged. Every boost then refills it
    /// to 1.0.
    /// </summary>
    public void ApplyBoost() {
        if (boostAmount == null) {
            boostAmount = new ProgressValue(ItemType.UtilityBoostWorker);
            boostAmount.onValueFlippedDelegate += OnBoostStateChanged;
            
            //visual updates
            Menu.Instance.TestForStateDisplayChange(this, false);
            Menu.Instance.actionButtonPanel.TestForDisplayRebuild(this);
        }

        boostAmount.SetValue(1.0f);
    }



    #endregion

    //if the returned value is true, process won't continue
    public virtual bool IsWaitingForAnimation() {
        return false;
    }

    /// <summary>
    /// Moves the last behavior in front of the one before it. For example, [A,B,C] becomes [A,C,B].
    /// Lists with fewer than two entries are left unchanged.
    /// </summary>
    public void SwapLastBehaviors() {
        if (commandBehaviors.Count > 1) {
            Behavior agentBehaviors = commandBehaviors[commandBehaviors.Count - 1];
            commandBehaviors.Remove(agentBehaviors);
            commandBehaviors.Insert(commandBehaviors.Count - 1, agentBehaviors);
        }
    }

    /// <summary>
    /// Moves the agent, assigns itemdropoff or right clicking at target
    /// </summary>
    /// <param name="previewType"></param>
    /// <param name="target"></param>
    /// <returns></returns>
    public Behavior AssignBehavior(PreviewType previewType, TargetData target) {
        if (previewType == PreviewType.Move) {
            return AssignAndRunMove(target.TargetNavNode());
        }

        if (previewType == PreviewType.ItemDropoff) {
            return AddDropoffBehavior(target, null, CustomCursor.Instance.transferItemTypes);
        }

        if (previewType == PreviewType.Harvest) {
            if (CanHarvest(target.specifiedItem)) {
                return AssignAndRunHarvest(target.specifiedItem, target.TargetNavNode());
            }
        }
        else if (previewType == PreviewType.ItemPickup) {
            return AssignAndRunPickUp(target);
        }

        return null;
    }

    /// <summary>
    /// Returns early when nothing changed, so the alert is only recalculated on a real change.
    /// </summary>
    public void SetWaitingForBuilding(EntityAlertType nextState, ItemType itemType = ItemType.None) {
        if (isWaitingForBuilding == nextState && waitingForItemType == itemType) {
            return;
        }

        waitingForItemType = itemType;
        isWaitingForBuilding = nextState;
        CalcEntityAlertState();
    }

    /// <summary>
    /// The alert priority, highest first: waiting for a building, no route, no commands, idle with
    /// commands, then the base class's own state.
    /// </summary>
    protected override EntityAlertType GetCurrentEntityAlertState() {
        if (isWaitingForBuilding != EntityAlertType.None) {
            return isWaitingForBuilding;
        }

        if (isUnableToFindRoute) {
            return EntityAlertType.AgentHasNoRoute;
        }

        if (currentBehavior == null) {
            if (commandBehaviors.Count == 0) {
                return EntityAlertType.AgentHasNoCommand;
            }

            return EntityAlertType.AgentIsIdle;
        }

        return base.GetCurrentEntityAlertState();
    }

    /// <summary>
    /// Only the move into Error sets the no-route flag here. It is cleared later in OnPathComplete.
    /// </summary>
    public override void OnPathStateChanged() {
        if (!isUnableToFindRoute && pathState == PathfindState.Error) {
            isUnableToFindRoute = true;
            CalcEntityAlertState();
        }
    }

    /// <summary>
    /// After the current behavior, this searches backward starting just before
    /// commandBehaviorIndex. With n=3 and index 1, it checks offsets 0, 2, then 1.
    /// </summary>
    public PickUpItem CurrentPickUp() {
        PickUpItem pickUpBehavior = currentBehavior as PickUpItem;

        if (pickUpBehavior != null) {
            return pickUpBehavior;
        }

        int n = commandBehaviors.Count;

        if (n > 0) {
            for (int i = n-1; i >= 0; i--) {
                int offset = (i + commandBehaviorIndex) % n;
                pickUpBehavior = commandBehaviors[offset] as PickUpItem;
            
                if (pickUpBehavior != null) {
                    return pickUpBehavior;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// After the current behavior, this searches forward from commandBehaviorIndex. With n=3 and
    /// index 1, it checks offsets 1, 2, then 0.
    /// </summary>
    public DropOffItem CurrentDropOff() {
        DropOffItem dropOffBehavior = currentBehavior as DropOffItem;
        if (dropOffBehavior != null) {
            return dropOffBehavior;
        }
        
        int n = commandBehaviors.Count;

        if (n > 0) {
            for (int i = 0; i < n; i++) {
                int offset = (i + commandBehaviorIndex) % n;
                dropOffBehavior = commandBehaviors[offset] as DropOffItem;

                if (dropOffBehavior != null) {
                    return dropOffBehavior;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// A waiting alert uses a left-pivoted thought bubble. It shows the item icon at 26 px, or the
    /// pickup or dropoff icon at 20 px. Other alerts use a centered 40 px icon.
    /// </summary>
    public void ConfigureEntityAlertDetail() {
        if (entityAlert != null) {
            if (isWaitingForBuilding != EntityAlertType.None) {
                entityAlert.backgroundImage.sprite = IconManager.Instance.alertThoughtBubble;
                entityAlert.backgroundImage.enabled = true;
                entityAlert.backgroundImage.raycastTarget = false;

                if (waitingForItemType != ItemType.None) {
                    entityAlert.image.sprite = IconManager.SpriteForItem(waitingForItemType);
                    entityAlert.image.rectTransform.SetWidth(26f);
                    entityAlert.image.rectTransform.SetHeight(26f);
                    entityAlert.image.rectTransform.SetPosY(8f);
                }
                else if (entityAlert.state == EntityAlertType.AgentWaitingForPickup) {
                    entityAlert.image.sprite = IconManager.Instance.pickup;
                    entityAlert.image.rectTransform.SetWidth(20f);
                    entityAlert.image.rectTransform.SetHeight(20f);
                    entityAlert.image.rectTransform.SetPosY(6f);
                }
                else if (entityAlert.state == EntityAlertType.AgentWaitingForDropoff) {
                    entityAlert.image.sprite = IconManager.Instance.dropoff;
                    entityAlert.image.rectTransform.SetWidth(20f);
                    entityAlert.image.rectTransform.SetHeight(20f);
                    entityAlert.image.rectTransform.SetPosY(6f);
                }

                entityAlert.rectTransform.pivot = new Vector2(0f, 0.5f);
            }
            else {
                entityAlert.image.rectTransform.SetWidth(40f);
                entityAlert.image.rectTransform.SetHeight(40f);
                entityAlert.image.rectTransform.SetPosY(0);
                entityAlert.rectTransform.pivot = new Vector2(0.5f, 0.5f);
            }
        }
    }

    public override bool IsPrimaryHighlightObject() {
        return true;
    }

    public override PropertyItem<string> AssignedNameProperty() {
        return assignedName;
    }

    public override bool CanPotentiallyBeMoved() {
        return true;
    }

    /// <summary>
    /// The Status tab is shown only for PersonAgent instances, and Tasks is shown for every item
    /// agent. Other tabs defer to the base class.
    /// </summary>
    public override bool ShouldShowTab(ActionTabType tabType) {
        if (tabType == ActionTabType.Status) {
            return this is PersonAgent;
        }
        else if(tabType == ActionTabType.Tasks) {
            return true;
        }

        return base.ShouldShowTab(tabType);
    }

    public virtual void OnCurrentBehaviorChanged() {
        //hook
    }
}
