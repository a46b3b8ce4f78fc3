/// <summary>
/// Bit masks over slot types: each single filter sets the bit at the position given by its SlotType
/// value. The grouped filters below are unions of those bits, so a slot type can be tested against
/// any filter with a bitwise AND.
/// </summary>
public enum SlotFilter {
	None,
	InputOnly = 1 << (int)SlotType.Input,
	OutputOnly = 1 << (int)SlotType.Output,
	StorageOnly = 1 << (int)SlotType.Storage,
	FuelOnly = 1 << (int)SlotType.Fuel,
	BoosterOnly = 1 << (int)SlotType.Booster,
	/// <summary>
	/// This filter sets two bits, one for each of the two worker transport slot types.
	/// </summary>
	WorkerTransport = (1 << (int)SlotType.WorkerTransport) | (1 << (int)SlotType.WorkerTransportDedicated),
	Resource = 1 << (int)SlotType.Resource,
	Withdraw = WorkerTransport | Resource | OutputOnly | StorageOnly,
	Deposit = WorkerTransport | InputOnly | StorageOnly,
	ExcludeStorage = InputOnly | OutputOnly,
	/// <summary>
	/// It has the same bits as Deposit, so the two values compare equal.
	/// </summary>
	TrainCargoInput = WorkerTransport | InputOnly | StorageOnly,
	TrainCargoOutput = WorkerTransport | OutputOnly | StorageOnly,
	InputBoosterFuel = InputOnly | BoosterOnly | FuelOnly,
	Reconfigurable = StorageOnly | InputOnly | OutputOnly,
	WorkerDeposit = StorageOnly | InputOnly | FuelOnly | BoosterOnly,
	AcceptsInput = StorageOnly | InputOnly,
	ProducesOutput = StorageOnly | OutputOnly,
	// Request flags, kept above the bits of the slot types.
	Supply = 1 << 13,
	ConversionDestination = 1 << 14
}
