using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The guide: an overview with the tutorial maps to choose from, or the name and description of
/// one object.
/// </summary>
public class GuideMenu : MenuPanel
{
    public Image iconImage;
    public Text headerLabel;
    public Text descriptionLabel;
    public LayoutGroup tutorialMapGrid;
    public GameObject tutorialMapButtonPrefab;

    List<ListButton> tutorialMapButtons;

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
        ShowTutorialMaps();
        base.Show();
    }

    /// <summary>
    /// One button for each tutorial map, made on the first showing.
    /// </summary>
    void ShowTutorialMaps()
    {
        tutorialMapGrid.gameObject.SetActive(true);
        if (null != tutorialMapButtons)
        {
            return;
        }
        tutorialMapButtons = new List<ListButton>();
        foreach (TutorialDef def in TutorialData.tutorialDefs)
        {
            ListButton button = MenuUtility.GetMenuItem<ListButton>(tutorialMapButtonPrefab, tutorialMapGrid.transform);
            button.loadedObject = def;
            button.buttonText.text = TextDisplay.Text(def.localizationKey);
            button.iconImage.sprite = def.sprite;
            button.onSelectedDelegate += OnSelectedTutorialMap;
            tutorialMapButtons.Add(button);
        }
    }

    /// <summary>
    /// Loads the chosen map; with a game open, the game menu asks to save it first.
    /// </summary>
    void OnSelectedTutorialMap(InteractiveMenuElement sender)
    {
        TutorialDef def = (TutorialDef)((ListButton)sender).loadedObject;
        Hide();
        Menu.Instance.fileMenu.TryLoadSelectedTutorial(def.fileMetadata);
    }

    public void ShowTarget(WorldEntity target)
    {
        if (null == target)
        {
            Show();
            return;
        }
        base.Show();
        tutorialMapGrid.gameObject.SetActive(false);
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
