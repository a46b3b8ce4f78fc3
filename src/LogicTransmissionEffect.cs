using UnityEngine;

/// <summary>
/// The visualization seen when a spell or a sage casts a mana bolt or lightning.
/// </summary>
public class LogicTransmissionEffect : MonoBehaviour
{
    public DynamicPool<LogicTransmissionEffect> sourcePool;
    public LineRenderer lineRenderer;
    const float maxLifetime = 0.25f;
    float lifetime;

    void Update()
    {
        lifetime += TimeManager.deltaMenuTime;
        // Width falls linearly from 0.5 to 0 over 0.25 seconds; at 0.125 seconds it is 0.25.
        lineRenderer.widthMultiplier = (1f - lifetime / maxLifetime) * 0.5f;
        if (lifetime > maxLifetime)
        {
            sourcePool.TryReturnToPool(this);
        }
    }

    /// <summary>
    /// Resets lifetime, so it must be called on each reuse from the pool. Otherwise the effect
    /// returns to the pool on its first update.
    /// </summary>
    public void AnimateFrom(Vector3 start, Vector3 end, Color c)
    {
        lifetime = 0f;
        lineRenderer.startColor = c;
        lineRenderer.endColor = c;
        lineRenderer.SetPosition(0, start + new Vector3(0,0.5f,0));
        lineRenderer.SetPosition(1, end + new Vector3(0,0.4f,0));
    }
}
