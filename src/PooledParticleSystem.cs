using System;
using UnityEngine;

/// <summary>
/// A particle effect taken from a DynamicPool. A timed play stops itself and goes back to its
/// pool; an untimed one plays until its owner returns it.
/// </summary>
public class PooledParticleSystem : MonoBehaviour
{
    public ParticleSystem particles;
    [NonSerialized] public DynamicPool<PooledParticleSystem> sourcePool;

    private float lifetime;
    private float timePlaying;

    /// <summary>
    /// A lifetime of zero or less plays until ReturnToSourcePool is called by the owner.
    /// </summary>
    public void PlayFromPool(float playLifetime)
    {
        lifetime = playLifetime;
        timePlaying = 0f;
        particles.Clear();
        particles.Play();
    }

    protected virtual void Update()
    {
        if (lifetime <= 0f)
        {
            return;
        }

        timePlaying += TimeManager.deltaGameTime;
        if (timePlaying >= lifetime)
        {
            particles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            lifetime = 0f;
            ReturnToSourcePool();
        }
    }

    /// <summary>
    /// An effect made outside any pool has nowhere to go back to, so it is destroyed.
    /// </summary>
    public void ReturnToSourcePool()
    {
        lifetime = 0f;
        if (sourcePool != null)
        {
            sourcePool.TryReturnToPool(this);
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
