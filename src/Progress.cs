/// <summary>
/// Base progress source tagged with an item type; GetProgress returns zero unless a subclass
/// overrides it.
/// </summary>
public class Progress
{
    public ItemType progressType;

    public virtual float GetProgress()
    {
        return 0;
    }
}
