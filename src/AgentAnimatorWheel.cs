/*
 * Rotates in world space by rotationAmount times simulationTime on each Animate call.
 */
using UnityEngine;

public class AgentAnimatorWheel : AgentAnimator
{
    public Vector3 rotationAmount;

    public override void Animate(float simulationTime) {
        transform.Rotate(rotationAmount * simulationTime, Space.World);
    }
}
