/*
 * A list panel that adds no behaviour of its own to MenuListPanel.
 */
using UnityEngine;

public class EditObjectPropertiesPanel : MenuListPanel
{
}
