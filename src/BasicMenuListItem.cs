/*
 * A menu button holding its text and the MenuFunction that BasicMenu runs when it is selected.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BasicMenuListItem : InteractiveMenuElement
{
	public TextMeshProUGUI label;
    public MenuFunction linkedFunction;

}
