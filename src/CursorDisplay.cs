using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The icons beside the mouse cursor: the object being dragged, and a mark while commands are
/// being appended.
/// </summary>
public class CursorDisplay : MonoBehaviour
{
    public Image draggedItemIcon;
    public Image appendModeIcon;

    [System.NonSerialized]
    public bool isInAppendMode;

    public void UpdateCursorIcons()
    {
        CustomCursor c = CustomCursor.Instance;
        if (null == draggedItemIcon || null == c)
        {
            return;
        }
        bool isDragging = null != c.draggedMenuElement && !c.draggedItem.Equals(default(EntityId));
        if (isDragging)
        {
            draggedItemIcon.SetOrHideSprite(IconManager.SpriteForEntity(c.draggedItem));
        }
        else
        {
            draggedItemIcon.enabled = false;
        }
    }

    public void UpdateCursorState()
    {
        if (null != appendModeIcon)
        {
            appendModeIcon.enabled = isInAppendMode;
        }
    }
}
