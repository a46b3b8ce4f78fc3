/*
 * Wires three menu elements to a rail cart: forward is held to push the cart, stop halts it, and
 * reverse rotates it. Each frame, stop and forward are highlighted to show whether the cart is
 * idle.
 */
using UnityEngine;

public class RailControlsButton : MonoBehaviour
{
    public RailCart cart;

    public InteractiveMenuElement forwardButton;
    public InteractiveMenuElement stopButton;
    public InteractiveMenuElement reverseButton;


    protected void Awake()
    {
        // Setup events manually until a base class with pre-defined events exists

        forwardButton.primaryClickStateDelegate+= OnForwardPressStateChanged;
        stopButton.onSelectedDelegate+= OnStopPressed;
        reverseButton.onSelectedDelegate+= OnReversePressed;        
    }

    protected void Update()
    {
        if (cart!=null)
        {
            // Exactly one of stop or forward shows as selected each frame: stop when the cart is
            // idle, forward in any other move state.
            stopButton.SetSelectionState(cart.moveState == MoveState.Idle);
            forwardButton.SetSelectionState(cart.moveState != MoveState.Idle);
            
        }        
    }


    private void OnForwardPressStateChanged(InteractiveMenuElement element, bool nextState)
    {
        // The push flag follows the press state, but the go action fires only when the press
        // starts.
        cart.isManuallyPushing = nextState;
        if (nextState)
            cart.OnGoButtonPressed();        
    }


    private void OnReversePressed(InteractiveMenuElement element)
    {
        if (cart!=null)
        {
            cart.Rotate(false);
            SoundManager.PlayInterfaceSoundEffect(SoundEffectType.RotateCursor);
        }        
    }


    private void OnStopPressed(InteractiveMenuElement element)
    {
        // Zeroing speed along with setting Idle halts the cart at once, and the next Update then
        // highlights stop.
        cart.currentMoveSpeed = 0f;
        cart.moveState = MoveState.Idle;
    }
}
