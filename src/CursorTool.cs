public enum CursorTool
{
	/// <summary>
	/// None is zero. Pause, the last member, is 25.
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
	Pause
}
