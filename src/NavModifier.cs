public enum NavModifier
{
	/// <summary>
	/// Each member is a bit of NavMetadata.navModifier, passed as int. Blocked (8), Water (16) and
	/// SpecialAccessRequired (32) make a node impassable; DetrimentalTerrain (4) slows workers and
	/// PrioritizedPath (128) speeds them up.
	/// </summary>
	None = 0,
	DetrimentalTerrain = 4,
	Blocked = 8,
	Water = 16,
	SpecialAccessRequired = 32,
	PrioritizedPath = 128
}
