using UnityEngine.UI;

/// <summary>
/// Explains an object the cursor is using, with the item it works on.
/// </summary>
public class ItemHelpPanel : MenuPanel
{
    public Image entityIcon;
    public Image itemIcon;
    public Text headerLabel;
    public Text descriptionLabel;

    public void ShowForType(EntityId entity, ItemType itemType)
    {
        headerLabel.text = TextDisplay.LabelForEntity(entity);
        descriptionLabel.text = TextDisplay.DescriptionForEntity(entity);
        entityIcon.SetOrHideSprite(IconManager.SpriteForEntity(entity));
        itemIcon.SetOrHideSprite(itemType == ItemType.None ? null : IconManager.SpriteForItem(itemType));
        Show();
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalOverlay;
    }
}
