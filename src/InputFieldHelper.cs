using UnityEngine;

/// <summary>
/// Sits beside an input field; UserInput calls the delegate when text typed on the gamepad's
/// on-screen keyboard has been entered into the field.
/// </summary>
public class InputFieldHelper : MonoBehaviour
{
    public OnChanged onGamepadTextEnteredDelegate;
}
