/// <summary>
/// Off is -1 rather than 0, so an unset value reads as None and stays distinct from an explicit
/// Off.
/// </summary>
public enum SpawnTempleSetting {
	None = 0,
	Off = -1,
	On = 1
}
