// Stand-in for Unity's UnityEngine.ParticleSystem (not the engine): play state and module settings held; no particles are simulated or drawn.
namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    public class ParticleSystem : Component
    {
        [SerializeField] private Color startColorValue = Color.white;
        [SerializeField] private float simulationSpeedValue = 1f;
        [SerializeField] private bool emissionEnabledValue = true;
        public bool playOnAwake = true;

        public bool isPlaying { get; private set; }
        public bool isEmitting { get; private set; }
        public bool isStopped => !isPlaying;
        public int particleCount { get; private set; }

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);

        // Children's systems follow their parent's Play/Stop/Clear when withChildren is set, as in Unity.
        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem p in Targets(withChildren))
            {
                p.isPlaying = true;
                p.isEmitting = p.emissionEnabledValue;
            }
        }

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (ParticleSystem p in Targets(withChildren))
            {
                p.isEmitting = false;
                // isPlaying drops at once here, while in Unity a system stopped with StopEmitting
                // still counts as playing until its remaining particles die.
                p.isPlaying = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) p.particleCount = 0;
            }
        }

        public void Clear(bool withChildren = true)
        {
            foreach (ParticleSystem p in Targets(withChildren)) p.particleCount = 0;
        }

        /// <summary>
        /// particleCount only grows here because no particles age, while in Unity emitted particles
        /// die at the end of their lifetime and the count falls.
        /// </summary>
        public void Emit(int count) => particleCount += count;

        private ParticleSystem[] Targets(bool withChildren) =>
            withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        /// <summary>A view of the system's main settings; setting through a copy changes the system, as in Unity.</summary>
        public struct MainModule
        {
            private readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }

            public MinMaxGradient startColor { get => system.startColorValue; set => system.startColorValue = value.color; }
            public float simulationSpeed { get => system.simulationSpeedValue; set => system.simulationSpeedValue = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem system) { this.system = system; }

            public bool enabled { get => system.emissionEnabledValue; set => system.emissionEnabledValue = value; }
        }

        public struct MinMaxGradient
        {
            public Color color;
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }
}
