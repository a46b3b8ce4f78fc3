/// <summary>
/// Defines the phases of startup that the StartupManager works it's way through
/// </summary>
public enum StartupPhase {
	None,
	LoadManagers,
	LoadPlatform,
	LoadCamera,
	LoadBiomes,
	LoadPreferencesAndLanguage,
	/// <summary>
	/// Declared last, Complete has the highest value, 6, after every load phase.
	/// </summary>
	Complete
}
