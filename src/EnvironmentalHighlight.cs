/*
 * Wraps a particle system so it can play, optionally tinted, or stop emitting while live
 * particles, including those in child systems, finish.
 */
using UnityEngine;

public class EnvironmentalHighlight : MonoBehaviour
{
    public ParticleSystem particles;
    public void Play()
    {
        particles.Play();
    }

    public void Play(Color startColor)
    {
        // main is a struct view onto the system, so setting startColor through this copy still
        // applies.
        ParticleSystem.MainModule mainModule = particles.main;
        mainModule.startColor = startColor;
        particles.Play();
    }

    public void Stop()
    {
        particles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
    }
}
