/// <summary>
/// Per natural resource settings: whether it is enabled and whether a depleted source grows back
/// instead of being removed.
/// </summary>
[System.Serializable]
public class NaturalResourceDef
{
    public NaturalResource type;
    public bool enabled = true;
    public bool autoReplant;

    public NaturalResourceDef()
    {
    }

    public NaturalResourceDef(NaturalResource type)
    {
        this.type = type;
        enabled = true;
    }

    public NaturalResourceDef GetCopy()
    {
        NaturalResourceDef copy = new NaturalResourceDef(type);
        copy.enabled = enabled;
        copy.autoReplant = autoReplant;
        return copy;
    }
}
