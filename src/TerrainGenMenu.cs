using UnityEngine.UI;

/// <summary>
/// Shown while a biome is edited over its preview. Leaving it goes back to the create game menu,
/// which rebuilds the map with the edited biome.
/// </summary>
public class TerrainGenMenu : MenuPanel
{
    public Text headerLabel;
    public InteractiveMenuElement backButton;

    [System.NonSerialized]
    public Biome displayedBiome;

    protected override void Awake()
    {
        blocksWorldCursor = true;
        base.Awake();
        backButton.onSelectedDelegate += OnBackPressed;
    }

    public void ShowRoot()
    {
        headerLabel.text = null == displayedBiome ? string.Empty : TextDisplay.LabelForBiome(displayedBiome);
        Show();
    }

    void OnBackPressed(InteractiveMenuElement sender)
    {
        NavigateBack();
    }

    public override void NavigateBack()
    {
        Hide();
        Menu.Instance.createGameMenu.ReturnFromBiomeEditing();
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalExclusivePermanent;
    }
}
