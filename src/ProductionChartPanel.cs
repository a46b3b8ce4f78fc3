using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// How the stock of each item the player holds has changed over the recent economy snapshots: a
/// row an item, with its count then and now. GameManager refreshes it after each snapshot.
/// </summary>
public class ProductionChartPanel : MenuPanel
{
    public LayoutGroup layoutGroup;
    public GameObject rowPrefab;

    const int maxSnapshots = 12;

    readonly List<int> history = new List<int>();

    public override void Show()
    {
        base.Show();
        UpdateProductionDisplay();
    }

    public void UpdateProductionDisplay()
    {
        Menu.ClearGrid(layoutGroup);
        if (null == EconomyTracker.Instance)
        {
            return;
        }
        foreach (KeyValuePair<ItemType, int> kvp in GameManager.Instance.sharedInventory.items)
        {
            history.Clear();
            // Snapshots keep only the coins; other goods have no past count to compare with.
            if (Item.IsCurrency(kvp.Key))
            {
                EconomyTracker.GetItemHistory(history, kvp.Key, 1, maxSnapshots);
            }
            int earliest = history.Count > 0 ? history[history.Count - 1] : kvp.Value;
            int change = kvp.Value - earliest;
            if (kvp.Value == 0 && change == 0)
            {
                continue;
            }
            KeyValueItem row = MenuUtility.GetMenuItem<KeyValueItem>(rowPrefab, layoutGroup.transform);
            row.LoadItem(kvp.Key);
            row.valueLabel.text = TextDisplay.LocalizedNumber(kvp.Value) + " (" + TextDisplay.SignedInt(change) + ")";
        }
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalOverlay;
    }
}
