/*
 * Instantiates a prefab at this object's position every interval seconds of scaled frame time.
 */
using UnityEngine;

public class ResourceSpawner : MonoBehaviour
{
    public GameObject spawnedPrefab;
    public float interval = 1f;

    private float spawnCountdown;

    private void Update()
    {
        spawnCountdown -= Time.deltaTime;

        if (spawnCountdown <= 0f)
        {
            Spawn();
            // The countdown starts at 0, so the first frame spawns; adding the interval instead of
            // resetting keeps overshoot, with at most one spawn per frame.
            spawnCountdown += interval;
        }
    }

    private void Spawn()
    {
        Instantiate(spawnedPrefab, transform.position, Quaternion.identity);
    }
}
