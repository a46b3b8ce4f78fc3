/*
 * A menu element for one build category. LoadBuildCategory sets the icon, a plain or
 * hotkey-formatted label, and loadedCategory, which the build menu compares to find and highlight
 * items.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BuildMenuCategoryItem : InteractiveMenuElement {
  public Image iconImage;
  public TextMeshProUGUI label;

  public BuildCategoryType loadedCategory;

  public void LoadBuildCategory(BuildCategoryType t, bool showHotkeyHighlight) {
    iconImage.sprite = IconManager.SpriteForBuildCategory(t);
    if (showHotkeyHighlight) {
      label.text = TextDisplay.HotkeyFormatted(t);
    } else {
      label.text = TextDisplay.LabelForBuildCategoryType(t);
    }
    loadedCategory = t;
  }

  public override string ToString() {
    return "BuildMenuCategoryItem " + loadedCategory.ToString();
  }
}
