/*
 * Builds a pick list for an enum-typed property: one button per enum value, with the button that
 * matches the property's current value selected and focused. Both public entry points reject
 * non-enum properties and pass on to ShowOptions. ShowOptions stores the property and an optional
 * entity in fields that OnSelectedOption reads later. Choosing a button writes its value back into
 * the property, asks the menu to refresh the entity's state display when there is an entity, and
 * hides the panel. Hiding clears those stored fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// Lists the choices of an enum setting, with the current one selected; choosing one sets it and
/// closes the panel.
/// </summary>
public class FilterConfigPanel : MenuPanel
{
    public LayoutGroup optionGrid;
    public Text headerLabel;

    /// <summary>
    /// Set by ShowOptions and cleared by Hide; OnSelectedOption does nothing while it is null.
    /// </summary>
    IPropertyItem displayedProperty;
    readonly List<ListButton> optionButtons = new List<ListButton>();

    /// <summary>
    /// The options of the grid item's property, when it is an enum setting.
    /// </summary>
    public void ShowFiltersForGridItem(ConfigurableProperty configurableProperty)
    {
        IPropertyItem property = configurableProperty.GetPropertyItem();
        if (null == property)
        {
            return;
        }
        Type propertyType = property.GetType();
        // The property type must be generic with an enum as its first argument, so
        // PropertyItem<LogicGateType> yields LogicGateType; any other type leaves the panel as it
        // was.
        if (!propertyType.IsGenericType || !propertyType.GetGenericArguments()[0].IsEnum)
        {
            return;
        }
        // No entity is passed, so the header stays blank and a choice triggers no state display
        // refresh.
        ShowOptions(property, propertyType.GetGenericArguments()[0], null);
    }

    public void ShowFiltersPropertyItem<T>(PropertyItem<T> property, WorldEntity entity)
    {
        if (!typeof(T).IsEnum)
        {
            return;
        }
        ShowOptions(property, typeof(T), entity);
    }

    void ShowOptions(IPropertyItem property, Type enumType, WorldEntity entity)
    {
        displayedProperty = property;
        displayedEntity = entity;
        Menu.ClearGrid(optionGrid);
        // The list is rebuilt in Enum.GetValues order on every call, and the selection loop below
        // relies on it holding only this call's buttons.
        optionButtons.Clear();
        if (null != headerLabel)
        {
            headerLabel.text = null != entity ? entity.Title() : string.Empty;
        }
        foreach (object value in Enum.GetValues(enumType))
        {
            ListButton button = MenuUtility.GetGenericItem<ListButton>(Menu.Instance.listButtonIconPrefab, optionGrid.transform);
            button.loadedObject = value;
            button.isClickable = true;
            button.buttonText.text = TextDisplay.GetLabel(value);
            if (null != button.iconImage)
            {
                button.iconImage.SetOrHideSprite(IconManager.GetSprite(value));
            }
            button.onSelectedDelegate += OnSelectedOption;
            optionButtons.Add(button);
        }
        Show();
        // Selection is applied after Show. If several values match, the last matching button keeps
        // the focus.
        foreach (ListButton button in optionButtons)
        {
            if (property.MatchesObject(button.loadedObject))
            {
                button.SetSelectionState(true);
                selectableWithFocus = button.gameObject;
                transformWithFocus = optionGrid.transform;
            }
        }
    }

    void OnSelectedOption(InteractiveMenuElement sender)
    {
        ListButton button = sender as ListButton;
        if (null == button || null == displayedProperty)
        {
            return;
        }
        displayedProperty.ChangeObject(button.loadedObject);
        if (null != displayedEntity)
        {
            Menu.Instance.TestForStateDisplayChange(displayedEntity, true);
        }
        // Hide also clears the stored property, so a second click before the panel closes finds
        // nothing to change.
        Hide();
    }

    public override void Hide()
    {
        displayedProperty = null;
        displayedEntity = null;
        base.Hide();
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalOverlay;
    }
}
