using UnityEngine;

/// <summary>
/// Tries to spawn something every spawnInterval seconds of game time; subclasses decide what and
/// whether.
/// </summary>
public abstract class Spawner : MonoBehaviour
{
    public float spawnInterval = 10f;

    private float spawnCountdown;

    protected virtual void Update()
    {
        if (TimeManager.isPaused)
        {
            return;
        }
        spawnCountdown -= TimeManager.deltaGameTime;
        if (spawnCountdown <= 0f)
        {
            // Adding the interval keeps the timing from drifting.
            spawnCountdown += spawnInterval;
            TrySpawn();
        }
    }

    protected abstract void TrySpawn();
}
