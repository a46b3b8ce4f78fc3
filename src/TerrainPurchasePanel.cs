using UnityEngine.UI;

/// <summary>
/// Offers the selected land for purchase; the selection tool moves the menu cursor onto its
/// button.
/// </summary>
public class TerrainPurchasePanel : MenuPanel
{
    public InteractiveMenuElement purchaseButton;
    public Text costLabel;

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalOverlay;
    }
}
