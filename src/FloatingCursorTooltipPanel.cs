using UnityEngine.UI;

/// <summary>
/// A tooltip panel beside the cursor listing how a crop's yield is worked out.
/// </summary>
public class FloatingCursorTooltipPanel : MenuPanel
{
    public LayoutGroup layoutGroup;

    public void ShowYieldCalculations(FarmingAssessment assessment)
    {
        Menu.ClearGrid(layoutGroup);
        MenuUtility.ShowYieldCalculations(layoutGroup.transform, assessment, MenuUtility.GetTooltipListItem);
        Show();
    }
}
