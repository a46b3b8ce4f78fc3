using UnityEngine.UI;

/// <summary>
/// The in-game guide: an overview, or the name and description of one object.
/// </summary>
public class GuideMenu : MenuPanel
{
    public Image iconImage;
    public Text headerLabel;
    public Text descriptionLabel;

    protected override void Awake()
    {
        blocksWorldCursor = true;
        base.Awake();
    }

    /// <summary>
    /// Opens at the overview.
    /// </summary>
    public override void Show()
    {
        headerLabel.text = TextDisplay.LabelForMenuFunction(MenuFunction.Help);
        descriptionLabel.text = string.Empty;
        iconImage.enabled = false;
        base.Show();
    }

    public void ShowTarget(WorldEntity target)
    {
        if (null == target)
        {
            Show();
            return;
        }
        base.Show();
        EntityId id = target.AsEntityId();
        headerLabel.text = target.Title();
        descriptionLabel.text = TextDisplay.DescriptionForEntity(id);
        iconImage.SetOrHideSprite(IconManager.SpriteForEntity(id));
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalExclusiveDismissable;
    }
}
