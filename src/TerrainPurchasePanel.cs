/// <summary>
/// The land purchase panel; the selection tool moves the menu cursor onto its button.
/// </summary>
public class TerrainPurchasePanel : MenuPanel
{
    public InteractiveMenuElement purchaseButton;

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalOverlay;
    }
}
