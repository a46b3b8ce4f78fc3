/*
 * Holds the key and value labels, key background and bound action for one controls list row, plus
 * two font sizes.
 */
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class ControlsListItem : InteractiveMenuElement
{
	public const float DefaultFontSize = 20f;
	public const float SpriteFontSize = 26f;
	public TextMeshProUGUI keyLabel;
	public TextMeshProUGUI valueLabel;
	public Image keyBackground;
	public PlayerAction playerAction;
}
