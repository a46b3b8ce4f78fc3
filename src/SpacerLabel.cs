/*
 * List item with a text label and a layout element for its sizing.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpacerLabel : ListItem {
    public Text textLabel;
    public LayoutElement layoutElement;
}
