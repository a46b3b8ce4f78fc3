using UnityEngine;

public class LogicTransmissionParticles : MonoBehaviour {
    public ParticleSystem particles;
    // The particles take as long to travel as the line effect lasts.
    const float travelTime = 0.25f;
    private Vector3 start;
    private Vector3 end;
    private float progress;

    public void AnimateFrom (Vector3 start, Vector3 end) {
        this.start = start;
        this.end = end;
        progress = 0f;
        transform.position = start;
        particles.Play();
    }

    private void Update () {
        progress += TimeManager.deltaMenuTime / travelTime;
        transform.position = Vector3.Lerp(start, end, progress);
        // The particles stop emitting once the object reaches the end point.
        if (progress >= 1f) {
            particles.Stop();
        }
    }
}
