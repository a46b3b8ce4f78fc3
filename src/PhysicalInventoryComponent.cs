/// <summary>
/// Entity component of a vehicle prefab that also carries the region where its load is shown.
/// </summary>
public class PhysicalInventoryComponent : EntityComponent
{
    public PhysicalInventoryRegion physicalInventoryRegion;
}
