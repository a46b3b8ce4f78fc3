/// <summary>
/// Holds a pending removal of removalAmount items of one type from the target with the given id;
/// ToString formats these three values as text.
/// </summary>
public struct QueuedResourceRemoval {
    public int targetId;
    public ItemType itemType;
    public int removalAmount;

    public QueuedResourceRemoval(int targetId, ItemType itemType, int removalAmount) {
	this.targetId = targetId;
        this.itemType = itemType;
        this.removalAmount = removalAmount;
    }

    public override string ToString() {
        return "QueuedRemoval: " + targetId + ":" + removalAmount + " of " + itemType;
    }
}
