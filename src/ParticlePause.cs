/*
 * Wraps a particle system in a ParticleStateManager built in Awake and recalculates its state
 * every frame or on demand; the on-demand call does nothing before Awake.
 */
using UnityEngine;

public class ParticlePause : MonoBehaviour {
        public ParticleSystem particles;
        bool isPaused;
        ParticleStateManager stateManager;
        void Awake() {
                stateManager = new ParticleStateManager(particles);
        }

        void Update() {
                stateManager.CalcParticleState(true);
        }

        public void CalcParticleState() {
                stateManager?.CalcParticleState(true);
        }
}
