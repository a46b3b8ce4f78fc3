/*
 * Shows the sellable entries of Crafting.houseSellData as a sortable table. Show rebuilds the
 * cached list only when isLayoutStale is set, which Clear and the first Show both do. Show sorts
 * and draws only when no sort method has been chosen yet, and then it defaults to sell value. Each
 * sort button sets currentSortMethod and calls SortAndDisplay, which lights the matching sort
 * indicator, orders a copy of the list and rebuilds every row.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class EconomyPanel : MenuListPanel
{
    public EconomySortMethod currentSortMethod;
    public List<HouseSellData> itemSaleData;

    public Image sortImageItem;
    public Image sortImageCategory;
    public Image sortImageCoinValue;
    public Image sortImageXp;
    public Image sortImageHappiness;

    /// <summary>
    /// Set by Clear so that the next Show reads Crafting.houseSellData again.
    /// </summary>
    public bool isLayoutStale;

    public void Clear()
    {
        isLayoutStale = true;
        currentSortMethod = EconomySortMethod.None;
    }

    public override void Show()
    {
        base.Show();


        // On the first Show the list is created and marked stale so it is filled below.
        if(itemSaleData == null)
        {
            itemSaleData = new List<HouseSellData>();
			isLayoutStale = true;
        }

		if(isLayoutStale)
		{
			itemSaleData.Clear();

			foreach(KeyValuePair<ItemType, HouseSellData> item in Crafting.houseSellData)
			{
				// Entries not marked sellable are left out of the table.
				if(item.Value.isSellable)
				{
					itemSaleData.Add(item.Value);
				}
			}

			isLayoutStale = false;
		}

        // Rows are drawn here only while no sort is chosen. After that, Show keeps the existing
        // rows until a sort button is pressed or Clear resets the method.
        if(currentSortMethod == EconomySortMethod.None)
        {
            currentSortMethod = EconomySortMethod.SellValue;
            SortAndDisplay();
        }
        
    }

    private void SortAndDisplay()
    {
        // This stays null if currentSortMethod matches no branch, for example None, and then the
        // rows are left untouched.
        List<HouseSellData> sorted = null;

        sortImageItem.enabled = currentSortMethod == EconomySortMethod.Name;
        sortImageCategory.enabled = currentSortMethod == EconomySortMethod.Fulfillment;
        sortImageCoinValue.enabled = currentSortMethod == EconomySortMethod.SellValue;
        sortImageXp.enabled = currentSortMethod == EconomySortMethod.Xp;
        sortImageHappiness.enabled = currentSortMethod == EconomySortMethod.Happiness;

        if (currentSortMethod == EconomySortMethod.Name)
        {
            // Sorts by the displayed label, not by the enum value.
            sorted = itemSaleData.OrderBy(x => TextDisplay.GetLabel(x.itemType)).ToList();
        }
        else if (currentSortMethod == EconomySortMethod.Fulfillment)
        {
            sorted = itemSaleData.OrderBy(x => x.satisfactionCategory).ToList();
        }
        else if (currentSortMethod == EconomySortMethod.SellValue)
        {
        	// Sorts by coin type first, then by amount within each coin, both ascending. For
        	// example, two entries of the same coin worth 12 and 5 appear as 5, then 12.
        	sorted = itemSaleData.OrderBy(x => x.coinType).ThenBy(x => x.goldValue).ToList();
        }
        else if (currentSortMethod == EconomySortMethod.Xp)
        {
        	// Ties on experience are broken by gold value, ascending. The happiness sort below
        	// uses the same tie-break.
        	sorted = itemSaleData.OrderBy(x => x.xpValue).ThenBy(x => x.goldValue).ToList();
        }
        else if (currentSortMethod == EconomySortMethod.Happiness)
        {
        	sorted = itemSaleData.OrderBy(x => x.happinessValue).ThenBy(x => x.goldValue).ToList();
        }

        if (sorted != null)
        {
            // The first draw creates the list. Later draws clear both the grid and the list before
            // adding rows, so rows are not duplicated.
            if (listItems == null)
            {
                listItems = new List<InteractiveMenuElement>();
            }
            else
            {
                Menu.ClearGrid(listItemGrid);
                listItems.Clear();
            }

            foreach (HouseSellData saleData in sorted)
            {
                // The cast requires the panel's list button to be an EconomyListItem.
                EconomyListItem row = (EconomyListItem)GetListButton();
                row.LoadData(saleData);              
            }
        }
    }

    public void OnSortNamePressed()
    {
        currentSortMethod = EconomySortMethod.Name;
        SortAndDisplay();
    }

    public void OnSortCategoryPressed()
    {
        currentSortMethod = EconomySortMethod.Fulfillment;
        SortAndDisplay();
    }

    public void OnSortValuePressed()
    {
        currentSortMethod = EconomySortMethod.SellValue;
        SortAndDisplay();
    }

    public void OnSortXpPressed()
    {
        currentSortMethod = EconomySortMethod.Xp;
        SortAndDisplay();
    }

    public void OnSortHappinessPressed()
    {
        currentSortMethod = EconomySortMethod.Happiness;
        SortAndDisplay();
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalOverlay;
    }
}
