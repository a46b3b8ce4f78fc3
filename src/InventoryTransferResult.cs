/// <summary>
/// Outcome of moving items between inventories: how many operations (or linked units) took part,
/// how many items moved, and whether the source still held items the destination would take.
/// </summary>
public struct InventoryTransferResult
{
    public readonly int numOperations;
    public readonly int numTransfers;
    public readonly ItemTransferResult resultCode;
    public readonly bool stillHadValidItems;

    public InventoryTransferResult(ItemTransferResult resultCode)
        : this(0, 0, resultCode)
    {
    }

    public InventoryTransferResult(int inLinks, int numTransfers, ItemTransferResult resultCode, bool stillHadValidItems = false)
    {
        this.numOperations = inLinks;
        this.numTransfers = numTransfers;
        this.resultCode = resultCode;
        this.stillHadValidItems = stillHadValidItems;
    }
}
