using UnityEngine.UI;

/// <summary>
/// A modal panel with a header and a block of text, such as the description of an alert.
/// </summary>
public class TextDetailPanel : MenuPanel
{
    public Text text;

    protected override void Awake()
    {
        blocksWorldCursor = true;
        base.Awake();
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalOverlay;
    }
}
