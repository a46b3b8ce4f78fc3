/// <summary>
/// Joins up to three conveyor inputs into the one it faces. Inputs take turns by ratio: the
/// current side lets through its count of movers, then the next side with a nonzero count gets
/// its turn. Movers the filter does not cover pass freely.
/// </summary>
public class Merger : PathLogicStructure
{
    // Sides in turn order: from the left, from behind, from the right (local entry sides).
    static readonly int[] sideOrder = { 1, 0, 3 };

    public PropertyItem<int> counterLeft;
    public PropertyItem<int> counterStraight;
    public PropertyItem<int> counterRight;

    private int currentSideIndex;
    private int passedOnCurrentSide;

    public override void AwakeEntity()
    {
        base.AwakeEntity();
        counterLeft = NewRatioCounter(OnRatioChanged);
        counterStraight = NewRatioCounter(OnRatioChanged);
        counterRight = NewRatioCounter(OnRatioChanged);
    }

    void OnRatioChanged()
    {
        passedOnCurrentSide = 0;
        if (CountForSide(sideOrder[currentSideIndex]) <= 0)
        {
            MoveToNextSide();
        }
        OnPropertyChanged();
    }

    int CountForSide(int localSide)
    {
        switch (localSide)
        {
            case 1: return counterLeft.value;
            case 0: return counterStraight.value;
            case 3: return counterRight.value;
            default: return 0;
        }
    }

    /// <summary>
    /// Only the side whose turn it is may enter; with every ratio at zero all sides may.
    /// </summary>
    public bool IsNavigableDirectionIn(MoveDir movementDirectionIntoNode)
    {
        int side = LocalEntrySide(movementDirectionIntoNode);
        if (side == 2)
        {
            return false;
        }
        if (counterLeft.value <= 0 && counterStraight.value <= 0 && counterRight.value <= 0)
        {
            return true;
        }
        return side == sideOrder[currentSideIndex];
    }

    /// <summary>
    /// Counts one mover through the current side and hands the turn on once its count is used.
    /// </summary>
    public void AdvanceCounter()
    {
        passedOnCurrentSide++;
        if (passedOnCurrentSide >= CountForSide(sideOrder[currentSideIndex]))
        {
            MoveToNextSide();
        }
    }

    void MoveToNextSide()
    {
        passedOnCurrentSide = 0;
        for (int i = 1; i <= sideOrder.Length; i++)
        {
            int next = (currentSideIndex + i) % sideOrder.Length;
            if (CountForSide(sideOrder[next]) > 0)
            {
                currentSideIndex = next;
                return;
            }
        }
    }

    public override void GetData(StructureData d)
    {
        base.GetData(d);
        SaveRatioCounters(d, counterLeft, counterStraight, counterRight);
    }

    protected override void LoadFromData(StructureData data)
    {
        base.LoadFromData(data);
        LoadRatios(data);
    }

    protected override void PasteData(StructureData data)
    {
        base.PasteData(data);
        LoadRatios(data);
    }

    void LoadRatios(StructureData data)
    {
        LoadRatioCounters(data, counterLeft, counterStraight, counterRight);
        OnRatioChanged();
    }
}
