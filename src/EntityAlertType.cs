/// <summary>
/// Entity alert kinds: readiness notices, idle or waiting agents, missing targets, recipes,
/// resources, infrastructure, workers or fuel, discoveries and special messages; None is zero.
/// </summary>
public enum EntityAlertType
{
	None,
	UpgradeReady,
	AgentIsIdle,
	AgentHasNoCommand,
	AgentWaitingForPickup,
	AgentWaitingForDropoff,
	AgentHasNoRoute,
	NoTargetFound,
	NoValidOutputPath,
	NoRecipeAssigned,
	NoNearbyCrops,
	NoNearbyTrees,
	NoNearbyMinerals,
	NoResearchAssigned,
	ConstructionComplete,
	StarsReady,
	NoNearbyWater,
	NoNearbyFish,
	NoBuilding,
	NoPipe,
	NoPath,
	NoWorkers,
	NoRail,
	NoFuel,
	NoWater,
	NewlyDiscovered,
	SpecialMessageElixir,
	ClickAlert,
	ResourceGroup,
	SpecialMessageReactor,
	NoConnectedHouse,
	NoSpecialty,
	InvalidBuildingOutputChute
}
