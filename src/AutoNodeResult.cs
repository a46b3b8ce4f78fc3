/// <summary>
/// Ok is zero, the default; the other fourteen values name specific conditions such as blocked
/// gates, occupancy or an incompatible next node.
/// </summary>
public enum AutoNodeResult
{
	Ok,
	NoSpecifiedMoveDir,
	NoAgentPathOutlet,
	NoNodeFound,
	NotNavigableOut,
	NotNavigableIn,
	IsBuildingInput,
	BuildingNotAvailable,
	GateBlocked,
	OverheadBlocked,
	OccupiedByMovingAgent,
	OccupiedByStoppedAgent,
	OccupiedByOppositeMover,
	NodeQueuedForAssess,
	NotCompatibleWithNextNode
}
