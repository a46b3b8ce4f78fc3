/*
 * Central registry for moving things: agents, rail carts, airships and pooled auto movers. Agents
 * and rail carts are built from prefabs and kept in hash sets. Physical item movers and mana pipe
 * items come from object pools and are listed in inUseAutoMovers, and each one remembers its own
 * slot. Returns to the pool are deferred while isRunningAutoMoverSimulation is set and are applied
 * later by ProcessAutoMoverQueue. The static helpers work only after Awake has set the instance.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;

public class AgentManager : MonoBehaviour
{
    static AgentManager instance;
    public static AgentManager Instance { get { return instance; } }

    public HashSet<ItemAgent> agents;
    public HashSet<RailCart> railCarts;
    /// <summary>
    /// A subset of agents. AddAgent and RemoveAgent keep it in step, so ClearAll can simply clear
    /// it.
    /// </summary>
    public HashSet<Airship> airships;

    [System.NonSerialized]
    public DynamicPool<PhysicalItemRender> physicalItemComponentPool;
    [System.NonSerialized]
    public DynamicPool<PipeItemComponent> pipeItemComponentPool;

    public int debugDiscardedMovers;
    [System.NonSerialized]
    public IObjectPool<PhysicalItemMover> physicalItemEntityPool;
    [System.NonSerialized]
    public IObjectPool<ManaPipeItem> pipeItemEntityPool;
    [System.NonSerialized]
    public List<AutoMover> inUseAutoMovers;
    /// <summary>
    /// Movers whose return was asked for during the simulation, waiting for ProcessAutoMoverQueue.
    /// </summary>
    List<AutoMover> retiredAutoMovers;

    public bool isRunningAutoMoverSimulation;
    public static int autoMoverCounter;

    void Awake()
    {
        instance = this;
        agents = new HashSet<ItemAgent>();
        railCarts = new HashSet<RailCart>();
        airships = new HashSet<Airship>();

        physicalItemComponentPool = new DynamicPool<PhysicalItemRender>(PrefabManager.Instance.physicalItemMover, 5, null);
        pipeItemComponentPool = new DynamicPool<PipeItemComponent>(PrefabManager.Instance.manaPipeItem, 0, null);

        // Unity ObjectPool arguments, in order: create, on-get, on-release, no destroy callback, a
        // collection check that throws on a double release, default capacity 10, and at most 10000
        // kept.
        physicalItemEntityPool = new ObjectPool<PhysicalItemMover>(CreateAutoMover, OnAutoMoverGet, OnAutoMoverRelease, null, true, 10, 10000);
        pipeItemEntityPool = new ObjectPool<ManaPipeItem>(CreatePipeItemEntity, OnAutoMoverGet, OnAutoMoverRelease, null, true, 10, 10000);
        inUseAutoMovers = new List<AutoMover>(5000);
        retiredAutoMovers = new List<AutoMover>(10);

        autoMoverCounter = 0;
    }

    /// <summary>
    /// isPooled is set at creation, while OnAutoMoverGet resets state on every Get.
    /// </summary>
    PhysicalItemMover CreateAutoMover() {
        PhysicalItemMover c = new PhysicalItemMover();
        c.AwakeWithDef(ItemType.PhysicalItemMover);
        c.isPooled = true;
        return c;
    }

    ManaPipeItem CreatePipeItemEntity() {
        ManaPipeItem c = new ManaPipeItem();
        c.AwakeWithDef(ItemType.ManaPipeItem);
        c.isPooled = true;
        return c;
    }

    void OnAutoMoverGet(AutoMover m) {
        m.ResetState();
    }

    void OnAutoMoverRelease(AutoMover m) {
    }

    void OnAddedPoolItem(EntityComponent pooledItem) {
    }

    /// <summary>
    /// The unselected agents are first copied into a separate set, so the removal loop does not
    /// iterate agents while removal may change it.
    /// </summary>
    public void ClearAgentsExceptSelected() {
        var newSet = new HashSet<ItemAgent>();
        foreach (var a in agents) {
            if (!a.isSelected) {
                newSet.Add(a);
            }
        }
        foreach (var a in newSet) {
            a.RemoveFromGame(true);
        }
    }

    /// <summary>
    /// Tears down agents, rail carts, every layer's renderers, the in-use movers and the nav node
    /// pool. Airships are only cleared because each is also in agents.
    /// </summary>
    public void ClearAll() {
        foreach (var a in agents) {
            a.RemoveFromGame(false);
        }
        agents.Clear();
        airships.Clear();
        foreach (var a in railCarts) {
            a.RemoveFromGame(false);
        }
        railCarts.Clear();

        foreach (var r in RenderManager.Instance.directRenderItems.Values) {
            r.Reset();
        }
        foreach(var r in RenderManager.Instance.miningLayerRenderers.Values) {
            r.Reset();
        }
        foreach (var r in RenderManager.Instance.steamLayerRenderers.Values) {
            r.Reset();
        }
        foreach (var r in RenderManager.Instance.waterLayerRenderers.Values) {
            r.Reset();
        }
        foreach (var r in RenderManager.Instance.manaLayerRenderers.Values) {
            r.Reset();
        }
        foreach (var r in RenderManager.Instance.omniLayerRenderers.Values) {
            r.Reset();
        }
        foreach (var r in RenderManager.Instance.fadedUndergroundItemRenderers.Values) {
            r.Reset();
        }
        foreach (var a in inUseAutoMovers) {
            a.RemoveFromGame(false);
        }
        inUseAutoMovers.Clear();

        NavManager.Instance.navNodePool.Clear();
    }

    public static void AddAgent(ItemAgent agent) {
        instance.agents.Add(agent);
        if (agent is Airship a) {
            instance.airships.Add(a);
        }
    }

    /// <summary>
    /// Besides dropping the agent, this notifies the game manager and re-checks menu conditions.
    /// </summary>
    public static void RemoveAgent(ItemAgent agent) {
        instance.agents.Remove(agent);
        GameManager.Instance.OnRemoveAgent(agent);
        Menu.OnConditionStateChanged();
        if(agent is Airship b) {
            instance.airships.Remove(b);
        }
    }

    public static void RemoveTarget(WorldEntity e) {
        foreach (var w in instance.agents) {
            w.RemoveFromBehaviors(e);
        }
    }

    /// <summary>
    /// Gets a fresh target ID and builds the agent. It then sets node as both terrain and occupied
    /// node, seeds the last path nodes, snaps the transform and marks the agent idle with an alert.
    /// </summary>
    public ItemAgent CreateAgent(ItemType agentType, NavData node) {
        int id = TargetManager.GetNextID();
        ItemAgent n = CreateAgentWithID(agentType, node.position, id);
        n.PerformCreateFromCursor(agentType);
        n.LoadDefaultBehaviors();
        n.SetTerrainAndOccupied(node, null, node);
        n.SetLastPathNodesFromOccupiedForStoppedWorker();
        n.MoveToCurrentPositionAndRotation();

        n.SetAsIdle();
        n.SetEntityAlertState(EntityAlertType.AgentIsIdle);
        Menu.OnConditionStateChanged();

        return n;
    }

    /// <summary>
    /// Worker gives PersonAgent, Airship gives Airship, and anything else gives a plain ItemAgent.
    /// The prefab's EntityComponent is reused or added, then linked before AwakeWithDef.
    /// </summary>
    public ItemAgent CreateAgentWithID(ItemType agentType, GridPos pos, int targetID) {
        var agentPrefab = ItemAgent.AgentPrefab(agentType);
        var agentObject = GameObject.Instantiate(agentPrefab, pos.WorldVector, Quaternion.identity);

        EntityComponent f;
        if(!agentObject.TryGetComponent<EntityComponent>(out f)) {
            f = agentObject.AddComponent<EntityComponent>();
        }

        ItemAgent n;
        if (agentType == ItemType.Worker) {
            n = new PersonAgent();
        }
        else if (agentType == ItemType.Airship) {
            n = new Airship();
        }
        else {
            n = new ItemAgent();
        }

        f.LinkToWorldEntity(n);
        n.AwakeWithDef(agentType);
        if(f is PhysicalInventoryComponent) {
            n.physicalInventoryRegion = (f as PhysicalInventoryComponent).physicalInventoryRegion;
        }
        // An airship gets a one-entry animator list holding the first AgentAnimator among its
        // children.
        if(n is Airship) {
            var a = f.GetComponentInChildren<AgentAnimator>();
            if(null != a) {
                (n as Airship).agentAnimators = new List<AgentAnimator>();
                (n as Airship).agentAnimators.Add(a);
            }
        }
        // Hidden unless the show-agents debug flag is on, and always while isCapturingTrailer is
        // set.
        if (!DebugCommands.showAgentsInHierarchy || DebugCommands.isCapturingTrailer) {
            agentObject.hideFlags = HideFlags.HideInHierarchy;
        }

        AddAgent(n);
        TargetManager.Add(n, targetID);
        return n;
    }

    /// <summary>
    /// Logs and returns null for a null node. Only conveyors that implement ITargetable are
    /// registered with TargetManager.
    /// </summary>
    public ItemConveyor SpawnConveyor(ItemType conveyorType, NavData node, NavData secondary) {
        if (node == null) {
            Debug.LogError("Trying to create conveyor at null node");
            return null;
        }
        ItemConveyor c = CreateItemConveyor(conveyorType, node.position);

        if(c as ITargetable is ITargetable t) {
            TargetManager.Add(t);
        }
        
        if(c is AutoMover m) {
            m.isBeingSpawned = true;
            m.ignorePathDirRestriction = true;
        }
        
        c.PerformCreateFromCursor(conveyorType);
        if(null != c.entityComponent) {
            c.entityComponent.transform.position = node.AgentPosition();
        }
        c.SetTerrainAndOccupied(node, secondary, node);
        c.SetLastPathNodesFromOccupiedForStoppedWorker();
        return c;
    }

    /// <summary>
    /// Rail cart types get a prefab instance tracked in railCarts, and the two mover types come
    /// from their pools. Any other type logs an error and returns null.
    /// </summary>
    public ItemConveyor CreateItemConveyor(ItemType conveyorType, GridPos pos) {
        if (conveyorType.IsRailCartUnit()) {
            var conveyorPrefab = PrefabManager.PrefabForRailConveyor(conveyorType);
            var conveyorObject = GameObject.Instantiate(conveyorPrefab, pos.WorldVector, Quaternion.identity);
            var conveyor = new RailCart();
            EntityComponent f;
            if (!conveyorObject.TryGetComponent<EntityComponent>(out f)) {
                f = conveyorObject.AddComponent<EntityComponent>();
            }
            f.LinkToWorldEntity(conveyor);
            conveyor.AwakeWithDef(conveyorType);
            if (f is PhysicalInventoryComponent) {
                conveyor.physicalInventoryRegion = (f as PhysicalInventoryComponent).physicalInventoryRegion;
            }

            railCarts.Add(conveyor);
            conveyor.ResetState();
            return conveyor;
        }
        else if (conveyorType == ItemType.ManaPipeItem) {
            var pipeEntity = pipeItemEntityPool.Get();
            pipeEntity.ResetState();
            return pipeEntity;
        }
        else if (conveyorType == ItemType.PhysicalItemMover) {
            var pEntity = physicalItemEntityPool.Get();
            return pEntity;
        }

        Debug.LogError("Not a valid conveyor type: " + conveyorType.ToString());
        return null;
    }

    /// <summary>
    /// Returns the first agent with no command behaviours, of any type, in unspecified HashSet
    /// order. Returns null if every agent is busy.
    /// </summary>
    public static ItemAgent NextIdleWorker() {
        foreach (var kvp in instance.agents) {
            if (kvp.commandBehaviors.Count == 0) {
                return kvp;
            }
        }
        return null;
    }

    public static int NumAgentsOfType(ItemType t) {
        int i = 0;
        foreach (var kvp in Instance.agents) {
            if(kvp.type == t) {
                i++;
            }
        }
        return i;
    }

    /// <summary>
    /// autoMoverIndex records the slot so that ReturnToPool can remove the mover without searching.
    /// </summary>
    public void SetAsActiveMover(AutoMover mover) {
        inUseAutoMovers.Add(mover);
        mover.autoMoverIndex = inUseAutoMovers.Count - 1;
    }

    /// <summary>
    /// During the simulation the mover is parked, so inUseAutoMovers and its indices stay
    /// unchanged.
    /// </summary>
    public void TryReturnToPool(AutoMover autoMover) {
        if (isRunningAutoMoverSimulation) {
            retiredAutoMovers.Add(autoMover);
        }
        else {
            ReturnToPool(autoMover);
        }
    }

    /// <summary>
    /// Swap-remove: the last mover fills the freed slot and takes its index. For example, returning
    /// A from [A, B, C] moves C to slot 0, sets C's index to 0 and leaves [C, B]. The mover then
    /// goes to the pool matching its class.
    /// </summary>
    void ReturnToPool(AutoMover autoMover) {
        var last = inUseAutoMovers.Count - 1;
        if(autoMover.autoMoverIndex == last) {
            inUseAutoMovers.RemoveAt(last);
        }
        else {
            var lastMover = inUseAutoMovers[last];
            inUseAutoMovers[autoMover.autoMoverIndex] = lastMover;
            lastMover.autoMoverIndex = autoMover.autoMoverIndex;

            inUseAutoMovers.RemoveAt(last);
            autoMover.autoMoverIndex = -1;
        }
        if(autoMover is PhysicalItemMover phys) {
            physicalItemEntityPool.Release(phys);
        }
        else if(autoMover is ManaPipeItem pipe) {
            pipeItemEntityPool.Release(pipe);
        }

        autoMover.RemoveFromRenderer();
    }

    /// <summary>
    /// Returns the deferred movers in the order they were queued, then empties the queue.
    /// </summary>
    public void ProcessAutoMoverQueue() {
        foreach (var v in retiredAutoMovers) {
            ReturnToPool(v);
        }
        retiredAutoMovers.Clear();
    }

    /// <summary>
    /// Only pipe items whose navigation or inversion layer matches recompute visibility.
    /// </summary>
    public void CalcPipeItemVisibilityForLayer(StructureOverlayLayer layer) {
        foreach(var mover in inUseAutoMovers) {
            if(mover is ManaPipeItem pipeItem) {
                if(pipeItem.navigationLayer == layer || pipeItem.inversionLayer == layer) {
                    pipeItem.CalcCurrentVisibility();
                }
            }
        }
    }
}
