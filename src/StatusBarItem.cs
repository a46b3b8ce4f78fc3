/*
 * Grid item with an icon and a fill image. SetFill writes a progress value to the image's fill
 * amount, and ColorForStatus maps status types to colors.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatusBarItem : GridItem {
    public Image icon;
    public Image fillSprite;

    void SetFill(float progress){
        fillSprite.fillAmount = progress;
    }

    Color ColorForStatus(StatusType type){
        switch(type){
            case StatusType.Health:
                return Color.red;
            case StatusType.Stamina:
                return Color.yellow;
            case StatusType.Hunger:
                // Hunger uses orange (red 1, green 0.3, blue 0); any unlisted type gets white.
                return new Color(1.0f, 0.3f, 0.0f);
            case StatusType.Thirst:
                return Color.blue;
            default:
                return Color.white;
        }
    }
}
