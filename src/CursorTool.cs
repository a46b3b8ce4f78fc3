public enum CursorTool
{
	/// <summary>
	/// None is zero and Pause is 25; Hoe (26) and RailWorker (27) follow it.
	/// </summary>
	None,
	Select,
	BlockUp,
	BlockDown,
	FlattenUp,
	FlattenDown,
	Water,
	RemoveResource,
	RemoveBlock,
	RemoveBlockFilter,
	Move,
	Cancel,
	CameraLook,
	PaintTerrain,
	GrowGrass,
	CutGrass,
	SelectBlock,
	SelectColumn,
	PickUpItem,
	ModifyTerrainHeight,
	QuantizeTerrain,
	SmoothUp,
	SmoothDown,
	PaintAffinity,
	PlaceGroup,
	Pause,
	Hoe,
	RailWorker
}
