/// <summary>
/// Outcome of moving items between inventories: how many items moved, the result code and the
/// stillHadValidItems flag.
/// </summary>
public struct InventoryTransferResult
{
    public readonly int numTransfers;
    public readonly ItemTransferResult resultCode;
    public readonly bool stillHadValidItems;

    public InventoryTransferResult(ItemTransferResult resultCode)
        : this(0, 0, resultCode)
    {
    }

    public InventoryTransferResult(int inLinks, int numTransfers, ItemTransferResult resultCode, bool stillHadValidItems = false)
    {
        this.numTransfers = numTransfers;
        this.resultCode = resultCode;
        this.stillHadValidItems = stillHadValidItems;
    }
}
