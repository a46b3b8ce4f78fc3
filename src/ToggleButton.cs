/*
 * Menu element whose toggle image shows the IconManager sprite for an on or off state.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ToggleButton : InteractiveMenuElement {

	public TextMeshProUGUI label;
	public Image iconImage;
	public Image toggleImage;

	public void UpdateDisplayForState(bool nextState){
		toggleImage.sprite = IconManager.SpriteForToggleState(nextState);
	}
}
