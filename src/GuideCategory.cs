/// <summary>
/// Guide sections: items, buildings, structures, units, recipes, pro tips, tutorial maps.
/// </summary>
public enum GuideCategory
{
	None,
	Items,
	Buildings,
	Structures,
	Units,
	Recipes,
	ProTips,
	TutorialMaps
}
