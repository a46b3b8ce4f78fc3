public enum SlotType {
	None,
	Storage,
	Input,
	Output,
	Resource,
	Utility,
	WorkerTransport,
	Construction,
	WorkerTransportDedicated,
	Inactive,
	Fuel,
	Booster,
}
