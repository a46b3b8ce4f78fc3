/*
 * List button whose RebalanceLabels passes its value label to the base overload.
 */
using UnityEngine;
using UnityEngine.UI;

using InControl;

public class CreateGameCategoryItem : ListButton {

	public Text valueLabel;

	public void RebalanceLabels() {
		RebalanceLabels(valueLabel);
	}
}
