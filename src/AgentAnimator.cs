/*
 * Base animation hook; Animate does nothing unless overridden.
 */
using UnityEngine;

public class AgentAnimator : MonoBehaviour
{
    public virtual void Animate(float simulationTime) {
    }
}
