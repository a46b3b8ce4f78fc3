/*
 * A Spawner whose spawn attempt is overridden with an empty body.
 */
using UnityEngine;

public class BoulderSpawner : Spawner
{
    protected override void TrySpawn()
    {
    }
}
