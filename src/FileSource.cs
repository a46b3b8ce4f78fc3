/// <summary>
/// Places files come from, including local, platform, workshop, built-in and streaming sources.
/// </summary>
public enum FileSource
{
	None,
	ApplicationPersistentData,
	PlatformStorage,
	LegacyTowerFolder,
	LocalFiles,
	UserCreatedWorkshopFiles,
	WorkshopSubscribed,
	BuiltIn,
	StreamingCampaign,
	StreamingTutorial,
	Utility
}
