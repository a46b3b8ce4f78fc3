/// <summary>
/// Entity categories from buildings and items to terrain and worker appearance; None is zero.
/// </summary>
public enum EntityType
{
	None,
	Building,
	Structure,
	Recipe,
	ItemConveyor,
	Item,
	CursorTool,
	FarmingAction,
	NaturalResource,
	Terrain,
	PlayerAction,
	TownSpecialty,
	AccessType,
	WorkerShirt,
	WorkerSkin,
	WorkerHairStyle,
	WorkerHairColor
}
