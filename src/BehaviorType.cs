/// <summary>
/// Behavior kinds, from moving and delivering to harvesting, planting and farming.
/// </summary>
public enum BehaviorType
{
	None,
	MoveToPosition,
	MoveToWaterSource,
	DeliverAll,
	PickUpItem,
	DropOffItem,
	HarvestItem,
	SupplyItem,
	EnterBuilding,
	RestoreStamina,
	SeekItem,
	PlantItem,
	DiscardItem,
	FarmItem,
	HouseDeliver
}
