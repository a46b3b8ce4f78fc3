public enum StartupPhase {
	None,
	LoadManagers,
	LoadPlatform,
	LoadCamera,
	LoadPreferencesAndLanguage,
	LoadBiomes,
	Complete
}
