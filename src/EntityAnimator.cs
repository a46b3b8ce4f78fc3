/*
 * Advances a looping progress value by delta times speed, wrapping at 1 while keeping the
 * overshoot, and hands drawing to subclasses through UpdateDisplay.
 */
using UnityEngine;

public class EntityAnimator : MonoBehaviour
{
    public float speed = 1f;
    protected float progress;

    public void UpdateAnimation(float delta)
    {
        progress += delta * speed;
        if (progress >= 1f)
            progress -= 1f;
        UpdateDisplay();
    }

    protected virtual void UpdateDisplay()
    {

    }
}
