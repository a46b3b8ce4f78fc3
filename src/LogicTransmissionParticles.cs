using UnityEngine;

public class LogicTransmissionParticles : MonoBehaviour {
    public ParticleSystem particles;
    private Vector3 end;

    public void AnimateFrom (Vector3 start, Vector3 end) {
        // Only the end point is kept; the start argument is not stored anywhere.
        this.end = end;
    }

    private void Update () {
        transform.position = end;
        // Update moves the object straight to the stored end point and stops the particles on
        // every frame.
        particles.Stop();
    }
}
