/*
 * Fills a layout group with goods consumption details for one market, or with one summary row per
 * cached market when no market is displayed. Redraw clears isStale and rebuilds the grid from
 * scratch, and Update repeats it whenever outside code sets isStale.
 */
using UnityEngine.UI;

/// <summary>
/// How well markets supply their houses with goods: for one building, or a summary of every
/// market. Marked stale when supply changes, it redraws while shown.
/// </summary>
public class GoodsSupplyPanel : MenuPanel
{
    public LayoutGroup layoutGroup;
    public Text headerLabel;

    [System.NonSerialized]
    public bool isStale;

    Building displayedBuilding;

    /// <summary>
    /// A building that is not a Market falls through Redraw to the all-markets summary. The content
    /// is built before Show is called.
    /// </summary>
    public void ShowForBuilding(Building b)
    {
        displayedBuilding = b;
        Redraw();
        Show();
    }

    public void ShowOverall()
    {
        displayedBuilding = null;
        Redraw();
        Show();
    }

    void Redraw()
    {
        // Cleared first, so a change that marks the panel stale during the rebuild still triggers
        // another redraw.
        isStale = false;
        Menu.ClearGrid(layoutGroup);
        Market market = displayedBuilding as Market;
        if (null != market)
        {
            if (null != headerLabel)
            {
                headerLabel.text = market.Title();
            }
            MenuUtility.ShowMarketConsumptionDetails(layoutGroup.transform, market);
            return;
        }
        if (null != headerLabel)
        {
            headerLabel.text = TextDisplay.LabelForPlayerActionMode(PlayerActionMode.GoodsSupply);
        }
        foreach (Market m in BuildingManager.Instance.cachedMarkets)
        {
            MenuUtility.ShowMarketConsumptionSummary(layoutGroup.transform, m);
        }
    }

    void Update()
    {
        if (isStale)
        {
            Redraw();
        }
    }

    public override void Hide()
    {
        // Cleared so the panel keeps no reference to the building after it closes.
        displayedBuilding = null;
        base.Hide();
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalOverlay;
    }
}
