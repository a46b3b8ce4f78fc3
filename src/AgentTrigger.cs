/// <summary>
/// Sensor that signals its logic links when a unit enters or leaves its tile. Only units whose type
/// passes the agent filter and whose cargo passes the item filter count as a match.
/// </summary>
public class AgentTrigger : SensorStructure
{
    public readonly EntityFilterList itemFilter;
    public readonly EntityFilterList agentFilter;

    public AgentTrigger()
    {
        itemFilter = new EntityFilterList(OnItemFilterChanged);
        agentFilter = new EntityFilterList(OnItemFilterChanged);
    }

    protected override bool MatchesConditions(ItemConveyor agent)
    {
        return agent.MeetsAgentTypeFilter(agentFilter) && agent.MeetsAgentFilterReqirement(itemFilter);
    }

    /// <summary>
    /// Inactive logic sends nothing. Each OnAgentLeft link with a resolved target receives 1 if the
    /// unit matches and 0 if it does not.
    /// </summary>
    public void EvalForOnAgentLeft(ItemConveyor agent)
    {
        if (logicStructure == null || !logicStructure.isActive)
        {
            return;
        }

        bool matches = MatchesConditions(agent);
        foreach (var transmission in logicStructure.linkedStructures)
        {
            if (transmission.outputFunction == LogicOutputFunction.OnAgentLeft && transmission.cachedTarget != null)
            {
                LogicManager.Push(new LogicMessage(transmission.cachedTarget, transmission.messageType, matches ? 1f : 0f));
                logicStructure.AnimateTransmissionTo(transmission.cachedTarget);
            }
        }
    }

    public override void GetData(StructureData d)
    {
        base.GetData(d);
        d.SetEntityFilterList("itemFilter", itemFilter);
        d.SetEntityFilterList("agentFilter", agentFilter);
    }

    protected override void LoadFromData(StructureData data)
    {
        base.LoadFromData(data);
        data.GetEntityFilterList("itemFilter", itemFilter);
        data.GetEntityFilterList("agentFilter", agentFilter);
    }
}
