/*
 * A list button with an extra label for the bound input key.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ContextMenuItem : ListButton
{
	public TextMeshProUGUI inputKeyLabel;
}
