using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A headed group of grid items in the selection panels. The header text comes from a
/// localization key, a slot type or an item, whichever was set before Init. Confirming the group
/// runs its selection delegate when one is set, otherwise focus moves into its grid.
/// </summary>
public class StatusGroup : InteractiveMenuElement
{
    public TextMeshProUGUI headerText;
    public GridLayoutGroup gridGroup;

    public string localizationKey;
    public SlotType localizationSourceSlotType;
    public ItemType localizedItem;

    /// <summary>
    /// The element focus moves to when the group is entered; the first grid item when unset.
    /// </summary>
    [System.NonSerialized]
    public Component defaultNavigationTransform;
    [System.NonSerialized]
    public ConfigurableItemFilterGroup configurableItemFilterGroup;

    bool isLayoutContainer;

    public override void Init()
    {
        base.Init();
        if (headerText == null)
        {
            return;
        }
        if (!string.IsNullOrEmpty(localizationKey))
        {
            headerText.text = TextDisplay.Text(localizationKey);
        }
        else if (localizationSourceSlotType != SlotType.None)
        {
            headerText.text = TextDisplay.LabelForSlotType(localizationSourceSlotType);
        }
        else if (localizedItem != ItemType.None)
        {
            headerText.text = TextDisplay.LabelForItem(localizedItem);
        }
    }

    public InteractiveMenuElement AddGridItem(GameObject prefab)
    {
        return Menu.InstantiatedGridItem(prefab, this) as InteractiveMenuElement;
    }

    /// <summary>
    /// Removes every grid item so the group can be filled again.
    /// </summary>
    public void ResetGroup()
    {
        if (gridGroup == null)
        {
            return;
        }
        Transform grid = gridGroup.transform;
        for (int i = grid.childCount - 1; i >= 0; i--)
        {
            GameObject child = grid.GetChild(i).gameObject;
            child.SetActive(false);
            Destroy(child);
        }
    }

    /// <summary>
    /// A layout container is entered as a whole on confirm rather than forwarding to a single item.
    /// </summary>
    public void SetLayoutContainer(bool state)
    {
        isLayoutContainer = state;
    }

    /// <summary>
    /// Cancel from an item inside the group hands focus back to the group itself.
    /// </summary>
    public void TriggerGainFocus(InteractiveMenuElement element)
    {
        CustomCursor.Instance.SetSelectedMenuElement(gameObject);
    }

    public override void OnClick()
    {
        if (onSelectedDelegate != null && !isLayoutContainer)
        {
            onSelectedDelegate(this);
            return;
        }
        if (defaultNavigationTransform != null)
        {
            CustomCursor.Instance.SetSelectedMenuElement(defaultNavigationTransform.gameObject);
        }
        else if (gridGroup != null)
        {
            NavigationUtility.NavigateToDefaultInList(gridGroup.transform);
        }
    }
}
