/// <summary>
/// Splits one conveyor input into up to three outlets by ratio: the current outlet takes its count
/// of movers, then the next outlet with a nonzero count takes over. In Hold mode a blocked outlet
/// makes movers wait; otherwise they go on to the next open outlet.
/// </summary>
public class Splitter : PathLogicStructure
{
    public readonly int maxDirections = 4;

    public PropertyItem<int> counterLeft;
    public PropertyItem<int> counterStraight;
    public PropertyItem<int> counterRight;
    public PropertyItem<ConnectorOverflowBehavior> overflowBehavior;

    // The current outlet relative to the facing: 0 straight, 1 right, 3 left; never 2 (the inlet).
    private int localOutlet;
    private int sentOnCurrentOutlet;

    /// <summary>
    /// The current outlet as a grid direction.
    /// </summary>
    public int nextOutletDirection
    {
        get { return (facingDir + localOutlet) % maxDirections; }
    }

    public override void AwakeEntity()
    {
        base.AwakeEntity();
        counterLeft = NewRatioCounter(OnRatioChanged);
        counterStraight = NewRatioCounter(OnRatioChanged);
        counterRight = NewRatioCounter(OnRatioChanged);
        overflowBehavior = new PropertyItem<ConnectorOverflowBehavior>(ConnectorOverflowBehavior.Bypass);
        overflowBehavior.onChangedDelegate += OnPropertyChanged;
        localOutlet = 3;
    }

    void OnRatioChanged()
    {
        sentOnCurrentOutlet = 0;
        if (MaxForLocalDir(localOutlet) <= 0)
        {
            MoveToNextOutlet();
        }
        OnPropertyChanged();
    }

    int MaxForLocalDir(int localDir)
    {
        switch (localDir)
        {
            case 0: return counterStraight.value;
            case 1: return counterRight.value;
            case 3: return counterLeft.value;
            default: return 0;
        }
    }

    /// <summary>
    /// The ratio count of the outlet in the given grid direction; zero for the inlet side.
    /// </summary>
    public int MaxForGlobalDir(int globalDir)
    {
        return MaxForLocalDir(((globalDir - facingDir) % maxDirections + maxDirections) % maxDirections);
    }

    /// <summary>
    /// Counts one mover out of the current outlet and moves on once its count is used.
    /// </summary>
    public void AdvanceCounter()
    {
        sentOnCurrentOutlet++;
        if (sentOnCurrentOutlet >= MaxForLocalDir(localOutlet))
        {
            MoveToNextOutlet();
        }
    }

    /// <summary>
    /// Makes the given outlet current after a mover went out of it, and counts that mover.
    /// </summary>
    public void ForceSetDirection(int globalDir)
    {
        localOutlet = ((globalDir - facingDir) % maxDirections + maxDirections) % maxDirections;
        sentOnCurrentOutlet = 0;
        AdvanceCounter();
    }

    // Outlets in turn order, clockwise from the left: left, straight, right.
    void MoveToNextOutlet()
    {
        sentOnCurrentOutlet = 0;
        int candidate = localOutlet;
        for (int i = 0; i < maxDirections; i++)
        {
            candidate = (candidate + 1) % maxDirections;
            if (candidate != 2 && MaxForLocalDir(candidate) > 0)
            {
                localOutlet = candidate;
                return;
            }
        }
    }

    public override void GetData(StructureData d)
    {
        base.GetData(d);
        SaveRatioCounters(d, counterLeft, counterStraight, counterRight);
        d.SetInt("overflow", (int)overflowBehavior.value);
    }

    protected override void LoadFromData(StructureData data)
    {
        base.LoadFromData(data);
        LoadSettings(data);
    }

    protected override void PasteData(StructureData data)
    {
        base.PasteData(data);
        LoadSettings(data);
    }

    void LoadSettings(StructureData data)
    {
        LoadRatioCounters(data, counterLeft, counterStraight, counterRight);
        if (data.TryGetInt("overflow", out int overflow))
        {
            overflowBehavior.InitializeValue((ConnectorOverflowBehavior)overflow);
        }
        OnRatioChanged();
    }
}
