/*
 * Controls one ParticleSystem from a play request made on each call, together with the particle
 * preference and the game's pause state. It remembers the last emit state, so Play and Stop are
 * only called when the request changes. Turning particles off deactivates the GameObject, and
 * pausing freezes the simulation instead of stopping it.
 */
using UnityEngine;

public class ParticleStateManager
{
    private readonly ParticleSystem p;

    [System.NonSerialized] public bool debug;
    
    /// <summary>
    /// emitFlag starts as unknown, so the first call always issues either Play or Stop.
    /// </summary>
    private const int EmitFlagUnknown = -1;
    private const int EmitFlagOn = 1;
    private const int EmitFlagOff = 0;

    private int emitFlag;
    private bool isPaused;

    public ParticleStateManager(ParticleSystem particles)
    {
        p = particles;
        emitFlag = EmitFlagUnknown;
    }

    public void CalcParticleState(bool shouldPlay)
    {
        if(!Preferences.useParticles)
        {
            if(p.gameObject.activeSelf)
            {
                // Marking the flag as Off means that after the preference is turned back on, the
                // next request to play calls Play again.
                emitFlag = EmitFlagOff;
                p.gameObject.SetActive(false);
            }
            return;
        }
        else if(!p.gameObject.activeSelf)
        {
            p.gameObject.SetActive(true);
        }

        if(TimeManager.isPaused)
        {
            if(!isPaused)
            {
                var main = p.main;
                // A simulation speed of zero freezes live particles in place. isPaused makes sure
                // the speed is written only once when pausing starts and once when it ends.
                main.simulationSpeed = 0f;
                isPaused = true;
            }
            return;
        }
        else if(isPaused)
        {
            var main = p.main;
            main.simulationSpeed = 1f;
            isPaused = false;
        }

        if(shouldPlay)
        {
            if (emitFlag != EmitFlagOn)
            {
                if (!p.gameObject.activeSelf)
                {
                    p.gameObject.SetActive(true);
                }
                p.Play();

                emitFlag = EmitFlagOn;
            }
        }
        else
        {
            if (emitFlag != EmitFlagOff)
            {
                emitFlag = EmitFlagOff;
                p.Stop(false, ParticleSystemStopBehavior.StopEmitting);
            }
        }
    }
}
