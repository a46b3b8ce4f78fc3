/// <summary>
/// The first member, DefaultItem, is 0, so it is also the default value of an unset category.
/// </summary>
public enum RecipeCategory {
	DefaultItem,
	Research,
	Upgrade,
	Agent,
	Utility,
	ResearchPurchase,
	Trigger,
	Trade,
	ProductionBooster,
	ProductionUpgrade,
	InventoryIncrease,
	User,
}
