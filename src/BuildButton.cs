/*
 * Shows one buildable entity as a menu button. LoadEntity fills in the label, icon, lock state and
 * cost grid from an EntityId. The hover, hover-out and drag handlers then read that same
 * loadedEntityId to show tooltips, clear tutorial alerts and put the entity on the cursor. A
 * button can be loaded again with another entity, so the icon's hover delegates are attached only
 * on the first load.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using TMPro;

public class BuildButton : InteractiveMenuElement {
  public TextMeshProUGUI label;
  public CostGrid costGrid;
  public EntityId loadedEntityId;
  public DynamicItemIcon buildObjectIcon;
  /// <summary>
  /// Set once the icon's hover delegates are attached, so loading another entity into this button
  /// does not subscribe the same handlers a second time.
  /// </summary>
  private bool hasConfiguredBuildIconDelegates = false;
  public bool isLocked = false;

  public void LoadEntity(EntityId id) {
    loadedEntityId = id;
    label.text = TextDisplay.LabelForEntity(id);

    if (id.type == EntityType.Building) {
      LoadBuildingExtras(id.AsBuilding);
    }

    ConfigureBuildIcon();

    if (null != costGrid) {
      costGrid.loadedEntity = id;
    }

    // A locked entity skips the cost grid update below; the grid keeps its current visibility and
    // only receives the locked state through SetLockedState.
    if (UnlockManager.GetAvailability(loadedEntityId) == BuildObjectAvailability.LockedByRequirements) {
      SetLockedState(true);
    }
    else {
      SetLockedState(false);

      // Creative mode hides the cost grid. Otherwise the grid is shown, the dynamic cost is
      // loaded, and then affordability is checked against that cost.
      if (GameManager.Instance.creativeMode) {
        if (null != costGrid) {
          costGrid.gameObject.SetActive(false);
        }
      }
      else {
        if (null != costGrid) {
          costGrid.gameObject.SetActive(true);
          costGrid.LoadPlayerCost(Crafting.GetDynamicCost(id));
          costGrid.UpdatePlayerAffordability();
        }
      }
    }
  }

  void SetLockedState(bool lockedState) {
    isLocked = lockedState;

    if (null != costGrid) {
      costGrid.SetLockedState(lockedState);
    }

    SetDisabledState(lockedState);
  }
  void LoadBuildingExtras(BuildingType t) {
    int maxBuildings = GameManager.Instance.MaxForBuildingType(t);
    // A negative maximum leaves the label unchanged. With 2 completed buildings and a maximum of
    // 5, the label becomes "Name (2/5)".
    if (maxBuildings >= 0) {
      int numExisting = BuildingManager.Instance.NumPlayerCompletedBuildingsOfType(t);
      label.text = string.Format("{0} ({1}/{2})", label.text, numExisting, maxBuildings);
    }
  }

  void ConfigureBuildIcon() {
    buildObjectIcon.loadedObject = loadedEntityId;
    buildObjectIcon.iconImage.sprite = IconManager.SpriteForEntity(loadedEntityId);
    buildObjectIcon.isClickPassthrough = true;
    buildObjectIcon.isHoverPassthrough = true;

    if (!hasConfiguredBuildIconDelegates) {
      buildObjectIcon.onHoverDelegate += OnHoveredBuildObjectIcon;
      buildObjectIcon.onHoverOutDelegate += OnHoveredOutBuildObjectIcon;
      hasConfiguredBuildIconDelegates = true;
    }
  }
  public void OnHoveredBuildObjectIcon(InteractiveMenuElement element) {
    // The icon's loadedObject is typed as object, so the EntityId is unboxed only after the type
    // check; any other payload shows no tooltip.
    object o = (element as DynamicItemIcon).loadedObject;
    if (o is EntityId) {
      EntityId id = (EntityId)o;
      Menu.Instance.itemTooltipPanel.ShowEntity(id);
    }
  }

  public void OnHoveredOutBuildObjectIcon(InteractiveMenuElement element) {
    Menu.Instance.itemTooltipPanel.Hide();
  }
  string HelpText() {
    return TextDisplay.DescriptionForEntity(loadedEntityId);
  }
  public override void OnHover() {
    // Directional navigation has no pointer over the icon, so the tooltip is shown for the button
    // itself, but only when the entity has a description.
    if (CustomCursor.Instance.userInput.menuNavigationMode == MenuNavigationMode.DirectionalNavigation) {
      string help = TextDisplay.DescriptionForEntity(loadedEntityId);
      if (!String.IsNullOrEmpty(help)) {
        Menu.Instance.itemTooltipPanel.ShowEntity(loadedEntityId);
      }
    }
    base.OnHover();
  }
  public override void OnHoverOut() {
    base.OnHoverOut();
    Menu.Instance.playerMessagePanel.ShowMessage(null);
    ClearAlert();
  }
  /// <summary>
  /// Tries building, then structure, then conveyor, and stops at the first kind the id converts to,
  /// so at most one tutorial alert is removed.
  /// </summary>
  public void ClearAlert() {
    BuildingType buildingType;
    if (loadedEntityId.TryAsBuilding(out buildingType)) {
      GameManager.Instance.tutorialManager.RemoveAlert(buildingType);
      return;
    }
    StructureType structureType;
    if (loadedEntityId.TryAsStructure(out structureType)) {
      GameManager.Instance.tutorialManager.RemoveAlert(structureType);
      return;
    }
    ItemType itemType;
    if (loadedEntityId.TryAsConveyor(out itemType)) {
      GameManager.Instance.tutorialManager.RemoveAlert(itemType);
      return;
    }
  }
  public override void OnBeginDrag(PointerEventData eventData) {
    base.OnBeginDrag(eventData);
    // We record the item type we are dragging so it can clear after dropping.
    if (loadedEntityId.type != EntityType.None) {
      // A new EntityId is built from the loaded id's number and type, and it is stored only when
      // the type is not None.
      CustomCursor.Instance.draggedItem = new EntityId(loadedEntityId.intId, loadedEntityId.type);
    }
    Menu.Instance.cursorDisplay.UpdateCursorIcons();

    // If the bar isn't visible, we open it momentarily while we are dragging and hide when done.
    if (!Menu.Instance.hotbarPanel.IsVisible()) {
      // Asks the menu to hide the hotbar again when the drag ends, then re-evaluates hotbar
      // visibility so it opens during the drag.
      Menu.Instance.hideHotbarOnDragEnd = true;
      Menu.Instance.TestHotbarVisibility();
    }
  }
}
