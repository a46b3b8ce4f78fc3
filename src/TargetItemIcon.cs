/// <summary>
/// An item in the target inventory panel. Pointing at it targets the panel's building with this
/// item and the action the icon stands for.
/// </summary>
public class TargetItemIcon : ItemIcon
{
    [System.NonSerialized]
    public TargetAction targetAction;
    [System.NonSerialized]
    public TargetInventoryPanel parentTargetRow;

    public ItemType itemType
    {
        get { return loadedItem; }
    }

    /// <summary>
    /// The cursor preview that goes with the icon's action.
    /// </summary>
    public PreviewType ActionPreviewType()
    {
        switch (targetAction)
        {
            case TargetAction.PickUpOutputs:
                return PreviewType.ItemPickup;
            case TargetAction.DropOffHeldItems:
                return PreviewType.ItemDropoff;
        }
        return PreviewType.None;
    }
}
