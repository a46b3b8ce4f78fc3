/// <summary>
/// An entity that TargetManager hands an id, so saves can refer to it by number.
/// </summary>
public interface ITargetable
{
    int targetID { get; set; }
}
