/*
 * A summary row with a label and a value text.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BoostSummaryItem : InteractiveMenuElement
{
	public TextMeshProUGUI rowLabel;
	public TextMeshProUGUI valueLabel;
}
