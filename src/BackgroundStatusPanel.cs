/*
 * Background status bar with eight header items: base count, houses, population, happiness and
 * four coin types. Show creates them once from a prefab under the layout group, then refreshes
 * them. UpdateDisplay writes each count, using a current/max form only when the max is positive,
 * and clears isStale. Hovering a header picks a tooltip based on which item it is, falling back to
 * the item's own count tooltip. Tab input is always consumed, and tabbing forward jumps into the
 * inventory panel.
 */
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BackgroundStatusPanel : MenuPanel
{
	public GameObject playerInventoryHeaderPrefab;

	public UnityEngine.UI.LayoutGroup layoutGroup;

	public Transform statusGroup;

	public Transform currencyGroup;

	private PlayerInventoryHeaderItem baseLevel;

	private PlayerInventoryHeaderItem population;

	private PlayerInventoryHeaderItem houses;

	private PlayerInventoryHeaderItem happiness;

	private PlayerInventoryHeaderItem yellowCoins;

	private PlayerInventoryHeaderItem redCoins;

	private PlayerInventoryHeaderItem blueCoins;

	private PlayerInventoryHeaderItem purpleCoins;

	private bool hasCreatedHeader;

	/// <summary>
	/// Created on first use and reused for the happiness text on every refresh.
	/// </summary>
	private StringBuilder stringBuilder;

	[System.NonSerialized]
	public bool isStale;

	public override void Show()
	{
		// While a trailer capture runs, Show does nothing: the panel is not shown and no headers
		// are created.
		if (DebugCommands.isCapturingTrailer)
		{
			return;
		}
		// Headers exist only after the first Show, and UpdateDisplay dereferences them, so it must
		// not run before then.
		if (!hasCreatedHeader)
		{
			CreateHeaders();
		}
		base.Show();
		UpdateDisplay();
	}

	public void UpdateDisplay()
	{
		baseLevel.icon.sprite = IconManager.SpriteForBuilding(BuildingType.Base);
		// Example: baseCurrent 2 with baseMax 3 uses the fractional form; with baseMax 0 only the
		// 2 is shown.
		if (gm.baseMax > 0)
		{
			TextDisplay.SetFractionalInt(baseLevel.countText, gm.baseCurrent, gm.baseMax);
		}
		else
		{
			TextDisplay.SetStandardInt(baseLevel.countText, gm.baseCurrent);
		}
		if (gm.populationMax > 0)
		{
			TextDisplay.SetFractionalInt(population.countText, gm.populationCurrent, gm.populationMax);
		}
		else
		{
			TextDisplay.SetStandardInt(population.countText, gm.populationCurrent);
		}
		if (gm.houseMax > 0)
		{
			TextDisplay.SetFractionalInt(houses.countText, gm.houseCurrent, gm.houseMax);
		}
		else
		{
			TextDisplay.SetStandardInt(houses.countText, gm.houseCurrent);
		}
		if (stringBuilder == null)
		{
			stringBuilder = new StringBuilder();
		}
		stringBuilder.Clear();
		stringBuilder.Append(TextDisplay.SignedInt(gm.happinessProvided));
		happiness.icon.sprite = IconManager.Instance.happinessGeneral;
		happiness.countText.SetText(stringBuilder);
		yellowCoins.Refresh();
		redCoins.Refresh();
		blueCoins.Refresh();
		purpleCoins.Refresh();
		isStale = false;
	}

	private void CreateHeaders()
	{
		// Each instance is appended under the layout group, so this order sets their display
		// order: base, houses, population, happiness, then yellow, red, blue and purple coins.
		baseLevel = Object.Instantiate(playerInventoryHeaderPrefab, layoutGroup.transform).GetComponent<PlayerInventoryHeaderItem>();
		houses = Object.Instantiate(playerInventoryHeaderPrefab, layoutGroup.transform).GetComponent<PlayerInventoryHeaderItem>();
		population = Object.Instantiate(playerInventoryHeaderPrefab, layoutGroup.transform).GetComponent<PlayerInventoryHeaderItem>();
		happiness = Object.Instantiate(playerInventoryHeaderPrefab, layoutGroup.transform).GetComponent<PlayerInventoryHeaderItem>();
		yellowCoins = Object.Instantiate(playerInventoryHeaderPrefab, layoutGroup.transform).GetComponent<PlayerInventoryHeaderItem>();
		redCoins = Object.Instantiate(playerInventoryHeaderPrefab, layoutGroup.transform).GetComponent<PlayerInventoryHeaderItem>();
		blueCoins = Object.Instantiate(playerInventoryHeaderPrefab, layoutGroup.transform).GetComponent<PlayerInventoryHeaderItem>();
		purpleCoins = Object.Instantiate(playerInventoryHeaderPrefab, layoutGroup.transform).GetComponent<PlayerInventoryHeaderItem>();
		// Base and happiness icons are assigned in UpdateDisplay rather than here.
		population.icon.sprite = IconManager.Instance.worker;
		houses.icon.sprite = IconManager.Instance.house;
		yellowCoins.linkedItemType = ItemType.Gold;
		yellowCoins.icon.sprite = IconManager.SpriteForItem(ItemType.Gold);
		redCoins.linkedItemType = ItemType.RedCoin;
		redCoins.icon.sprite = IconManager.SpriteForItem(ItemType.RedCoin);
		blueCoins.linkedItemType = ItemType.BlueCoin;
		blueCoins.icon.sprite = IconManager.SpriteForItem(ItemType.BlueCoin);
		purpleCoins.linkedItemType = ItemType.PurpleCoin;
		purpleCoins.icon.sprite = IconManager.SpriteForItem(ItemType.PurpleCoin);
		hasCreatedHeader = true;
	}

	public void OnHoveredHeader(PlayerInventoryHeaderItem headerItem)
	{
		if (headerItem == baseLevel)
		{
			Menu.Instance.ShowTooltip($"{TextDisplay.Text("BaseCount")} / {TextDisplay.Text("CapacityCount")}\n{TextDisplay.Text("BaseCapacityDescription")}");
		}
		else if (headerItem == happiness)
		{
			Menu.Instance.itemTooltipPanel.ShowEntity(EntityId.FromItem(ItemType.UtilityHappiness));
		}
		else if (headerItem == houses)
		{
			// In creative mode the house tooltip leaves out the capacity part.
			if (GameManager.Instance.creativeMode)
			{
				Menu.Instance.ShowTooltip(TextDisplay.Text("HouseCount"));
			}
			else
			{
				Menu.Instance.ShowTooltip($"{TextDisplay.Text("HouseCount")} / {TextDisplay.Text("CapacityCount")}\n{TextDisplay.Text("HouseCapacityDescription")}");
			}
		}
		else if (headerItem == population)
		{
			Menu.Instance.ShowTooltip($"{TextDisplay.Text("WorkerCount")} / {TextDisplay.Text("CapacityCount")}\n{TextDisplay.Text("WorkerCapacityDescription")}");
		}
		else
		{
			// Reached for the four coin headers and any header not matched above.
			headerItem.ShowCountTooltip();
		}
	}

	public override void SelectDefaultButtonFallback()
	{
		c.SetSelectedMenuElement(base.gameObject);
	}

	public override bool SelectPanelOnNavigateInto()
	{
		return true;
	}

	public override void Navigate(MoveDirection moveDirection)
	{
		// Moves between header items when one is selected; otherwise MenuPanel's navigation
		// applies.
		if (CustomCursor.Instance.selectedMenuElement.transform.IsChildOf(layoutGroup.transform))
		{
			NavigationUtility.NavigateFromCurrent(moveDirection);
		}
		else
		{
			base.Navigate(moveDirection);
		}
	}

	public override bool TryNavigateTab(int dir)
	{
		Menu instance = Menu.Instance;
		// Only dir 1 acts, but true is returned for every direction, so the tab counts as handled
		// either way.
		if (dir == 1)
		{
			instance.JumpIntoBackgroundMenu(instance.inventoryPanel);
		}
		return true;
	}
}
