/*
 * Menu element holding a text label and an attached object.
 */
using UnityEngine;
using UnityEngine.UI;

public class LabelButton : InteractiveMenuElement {
    public Text label;

    public object loadedObject;
}
