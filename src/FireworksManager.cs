/*
 * Spawns a random firework effect at a random point inside the object's scaled box, once per
 * spawnInterval of game time, and destroys each effect after 10 seconds.
 */
using System.Collections.Generic;
using UnityEngine;

public class FireworksManager : MonoBehaviour
{
	private void Update()
	{
		this.countdown -= TimeManager.deltaGameTime;
		if (this.countdown <= 0f)
		{
			// Adding the interval instead of resetting carries any overshoot into the next
			// countdown. It spawns at most one firework per frame.
			this.countdown += this.spawnInterval;
			int index = Random.Range(0, this.fireworkEffects.Count);
			GameObject gameObject = this.fireworkEffects[index];
			Transform transform = base.transform;
			Vector3 localScale = transform.localScale;
			Vector3 position = new Vector3(Random.Range(-localScale.x, localScale.x) + transform.position.x, Random.Range(-localScale.y, localScale.y) + transform.position.y, Random.Range(-localScale.z, localScale.z) + transform.position.z);
			Object.Destroy(Object.Instantiate<GameObject>(gameObject, position, Quaternion.identity), 10f);
		}
	}

	public float spawnInterval = 1f;

	public List<GameObject> fireworkEffects;

	public float countdown;
}
