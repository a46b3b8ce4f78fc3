/*
 * Moves a progress value toward 1 or 0, following targetState, at separate in and out rates per
 * unit of elapsed time, and clamps it at both ends. didChange reports whether the last step moved
 * the value.
 */
using UnityEngine;

public class ProgressAnimator 
{
    public bool targetState;
    public float progress;
    public float inRate;
    public float outRate;

    public bool didChange;

    public ProgressAnimator(float rate)
    {
        inRate = rate;
        outRate = rate;
    }

    public ProgressAnimator(float inRate, float outRate)
    {
        this.inRate = inRate;
        this.outRate = outRate;
    }

    public void JumpToState(bool nextState)
    {
        // Snaps straight to the end value and leaves didChange as it was.
        targetState = nextState;
        if (targetState)
        {
            progress = 1;
        }
        else
        {
            progress = 0;
        }
    }

    public void UpdateWithTime(float elapsedTime)
    {
        didChange = false;
        if (targetState)
        {
            if (progress < 1)
            {
                // Example: inRate 2, progress 0.8 and a step of 0.25 give 1.3, clamped to 1, with
                // didChange true. The next step leaves progress unchanged and sets didChange
                // false.
                progress += elapsedTime * inRate;
                didChange = true;

                if (progress > 1)
                {
                    progress = 1;
                }
            }
        }
        else
        {
            if (progress > 0)
            {
                progress -= elapsedTime * outRate;
                didChange = true;

                if (progress < 0)
                {
                    progress = 0;
                }
            }
        }
    }
}
