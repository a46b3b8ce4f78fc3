/*
 * Moves a pooled particle system along a straight or arched path over a set duration, using game
 * or menu time as chosen in Animate, and stops its particles once that duration has passed.
 */
using UnityEngine;

public class AnimatedParticleSystem : PooledParticleSystem {

	Vector3 start;
	Vector3 end;

	float arc;

	float timeElapsed;
	float targetTime;

	bool useGameTime;

	public void Animate(Vector3 start, Vector3 end, float t, float arc, bool useGameTime) {
		this.timeElapsed = 0;
		this.targetTime = t;
		this.start = start;
		this.end = end;
		this.arc = arc;
		this.useGameTime = useGameTime;
	}

	protected override void Update() {
		if (useGameTime) {
			timeElapsed += TimeManager.deltaGameTime;
		} else {
			timeElapsed += TimeManager.deltaMenuTime;
		}

		if (targetTime > 0) {
			float t = timeElapsed / targetTime;

			if (arc > 0) {
				// The sine of t·π is 0 at both ends and peaks at arc when t is 0.5.
				float y = Mathf.Sin(t * Mathf.PI) * arc;
				Vector3 p = Vector3.Lerp(start, end, t);
				this.transform.position = new Vector3(p.x, p.y + y, p.z);
			} else {
				this.transform.position = Vector3.Lerp(start, end, t);
			}
		}

		if (timeElapsed >= targetTime) {
			particles.Stop();
		}

		base.Update();
	}
}
