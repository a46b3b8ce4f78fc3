/// <summary>
/// An entity that TargetManager hands an id, so saves and queued tasks can refer to it by number.
/// </summary>
public interface ITargetable
{
    int targetID { get; set; }
}
