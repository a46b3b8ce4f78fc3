/// <summary>
/// A counter that grants rewardAmount of rewardItem once it reaches its target.
/// </summary>
public class ProgressValueQuest : ProgressValueCounter
{
    public ItemType rewardItem;
    public int rewardAmount;

    public ProgressValueQuest(ItemType progressType, int maxValue, ItemType rewardItem, int rewardAmount) : base(progressType, maxValue)
    {
        this.rewardItem = rewardItem;
        this.rewardAmount = rewardAmount;
    }
}
