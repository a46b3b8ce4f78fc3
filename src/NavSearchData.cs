/// <summary>
/// Per-node scratch values of one path search. NavManager clears them through
/// NavData.ClearTempSearchData before the next search.
/// </summary>
public class NavSearchData
{
    public int costFromStart;
    public int costToGoal;
    public int searchPriority;
    public NavData searchParent;

    public void Clear()
    {
        costFromStart = 0;
        costToGoal = 0;
        searchPriority = 0;
        searchParent = null;
    }
}
