/*
 * Tells a click from a drag for one press of an input. A press records the mouse position, and
 * moving more than 12 pixels on either axis turns it into a drag. Releasing while still pressed
 * counts as a click. DidClick always returns the tracker to None, so each press yields at most one
 * click.
 */
using UnityEngine;

public class InputStateTracker
{
    InputState inputState;
    readonly string label;

    public Vector2 initialPosition;

    public InputStateTracker(string label)
    {
        this.label = label;
    }

    public void Reset()
    {
        inputState = InputState.None;
    }

    public void TestBeginListening(bool isPressed)
    {
        if (isPressed && inputState == InputState.None)
        {
            BeginListening();
        }
    }

    public void BeginListening()
    {
        initialPosition = Input.mousePosition;
        inputState = InputState.PressedDown;
    }

    public bool DidBeginDrag(Vector2 currentPosition)
    {
        if (inputState == InputState.PressedDown)
        {
            // For example, a press at (100,100) with the cursor now at (110,113) becomes a drag,
            // because 13 > 12 on y.
            DragBounds effectiveBounds = new DragBounds(initialPosition, currentPosition);
            if (Mathf.Abs(effectiveBounds.deltaX) > 12f ||
                Mathf.Abs(effectiveBounds.deltaY) > 12f)
            {
                inputState = InputState.Dragging;
                return true;
            }
        }
        return false;
    }

    public bool DidClick()
    {
        bool result = inputState == InputState.PressedDown;
        inputState = InputState.None;
        return result;
    }
}
