/// <summary>
/// A planter for trees; foresters link to it and saplings planted in it grow with its bonus (see
/// BlockManager.GetFarmAssessment). Everything else is plain structure behaviour.
/// </summary>
public class TreePlanter : Structure
{
}
