/// <summary>
/// The panel of the game's status, opened from the action bar; the action bar asks whether it is
/// open to light its button.
/// </summary>
public class GameStatusPanel : MenuPanel
{
    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalOverlay;
    }
}
