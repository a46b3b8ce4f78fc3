/// <summary>
/// A connector on a mana pipe. Only items that may travel in mana pipes pass through it.
/// </summary>
public class ManaTransmitterStructure : PipeTransmitterStructure
{
    /// <summary>
    /// Its own filter applies on top of the mana pipe's.
    /// </summary>
    public override bool CanTransmitItem(ItemType t)
    {
        return Item.MatchesPathFilter(t, NavPathType.ManaPipe) && base.CanTransmitItem(t);
    }
}
