using System.Collections.Generic;

/// <summary>
/// A piece laid on a conveyor path that acts on the movers passing it: sorters, pushers, filters,
/// blockers, splitters and mergers. It acts only on movers that match its item filter and its
/// signal tags.
/// </summary>
public class PathLogicStructure : Structure
{
    public EntityFilterList itemFilter;
    /// <summary>
    /// Created by Structure.LoadDef; the cache holds the trimmed tags of the filter text.
    /// </summary>
    public PropertyItem<string> signalTagFilter;
    public List<string> signalTagCache;

    public override void AwakeEntity()
    {
        base.AwakeEntity();
        itemFilter = new EntityFilterList(OnItemFilterChanged);
    }

    public void OnSignalTagChanged()
    {
        LogicStructure.ReadSignalTags(signalTagFilter.value, signalTagCache);
        OnPropertyChanged();
    }

    public override void GetData(StructureData d)
    {
        base.GetData(d);
        d.SetEntityFilterList("itemFilter", itemFilter);
        if (signalTagFilter != null && !string.IsNullOrEmpty(signalTagFilter.value))
        {
            d.SetProperty("signalTag", signalTagFilter.value);
        }
    }

    protected override void LoadFromData(StructureData data)
    {
        base.LoadFromData(data);
        LoadFilterAndTags(data);
    }

    protected override void PasteData(StructureData data)
    {
        base.PasteData(data);
        LoadFilterAndTags(data);
    }

    void LoadFilterAndTags(StructureData data)
    {
        if (data.HasProperty("itemFilter"))
        {
            data.GetEntityFilterList("itemFilter", itemFilter);
        }
        if (signalTagFilter != null && data.TryGetString("signalTag", out string tags))
        {
            signalTagFilter.InitializeValue(tags);
            OnSignalTagChanged();
        }
    }

    /// <summary>
    /// A splitter's or merger's ratio count: one mover a turn until set, calling onChanged when changed.
    /// </summary>
    protected static PropertyItem<int> NewRatioCounter(OnChanged onChanged)
    {
        PropertyItem<int> counter = new PropertyItem<int>(1);
        counter.onChangedDelegate += onChanged;
        return counter;
    }

    protected static void SaveRatioCounters(StructureData d, PropertyItem<int> left, PropertyItem<int> straight, PropertyItem<int> right)
    {
        d.SetInt("ratioL", left.value);
        d.SetInt("ratioS", straight.value);
        d.SetInt("ratioR", right.value);
    }

    protected static void LoadRatioCounters(StructureData data, PropertyItem<int> left, PropertyItem<int> straight, PropertyItem<int> right)
    {
        if (data.TryGetInt("ratioL", out int l))
        {
            left.InitializeValue(l);
        }
        if (data.TryGetInt("ratioS", out int s))
        {
            straight.InitializeValue(s);
        }
        if (data.TryGetInt("ratioR", out int r))
        {
            right.InitializeValue(r);
        }
    }

    /// <summary>
    /// The side a move comes in from, relative to the facing: 0 from behind, 1 from the left,
    /// 3 from the right, 2 against the facing.
    /// </summary>
    protected int LocalEntrySide(MoveDir movementDirectionIntoNode)
    {
        int globalDir = GridPos.GlobalDirForMoveDir(movementDirectionIntoNode);
        return ((globalDir - facingDir) % 4 + 4) % 4;
    }
}
