/// <summary>
/// File kinds: saves, maps, biomes, scenarios, rule sets, blueprints and more.
/// </summary>
public enum FileType
{
	None,
	SaveFile,
	ResourceConfig,
	StartingMap,
	Biome,
	Scenario,
	RuleSet,
	Blueprint,
	PlayerData,
	StartState,
	VictoryConditions,
	MapGenSettings
}
