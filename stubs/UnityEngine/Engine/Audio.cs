// Stand-in for Unity's UnityEngine.AudioClip and AudioSource (not the engine): play state held; no sound is output.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool mute;
        public bool playOnAwake = true;
        public float time;

        public bool isPlaying { get; private set; }
        private bool paused;

        // Playing sends sound to the speakers, which this host has none of: only the state changes.
        public void Play()
        {
            time = 0f;
            paused = false;
            isPlaying = clip != null;
        }

        public void Stop()
        {
            time = 0f;
            paused = false;
            isPlaying = false;
        }

        public void Pause()
        {
            paused = isPlaying;
            isPlaying = false;
        }

        public void UnPause()
        {
            if (!paused) return;
            paused = false;
            isPlaying = true;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
    }
}
