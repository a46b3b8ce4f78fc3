/*
 * Unity component that drives per-frame timing. It derives real and game deltas, handles manual
 * pause, menu pause and single-frame stepping, and times autosaves. Every frame it runs the
 * simulation when not paused and updates the cursor and interface in all cases. All timing and
 * pause state is static and shared with other code, and Awake sets the singleton and the inventory
 * change queue.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Random = UnityEngine.Random;

public class TimeManager : MonoBehaviour
{
    public static float deltaMenuTime;
    public static float deltaGameTime;
    public static bool isManuallyPaused;
    public static bool isMenuPaused;
    /// <summary>
    /// These two flags form a one-frame step: the first frame unpauses, and the next frame pauses
    /// again.
    /// </summary>
    public static bool unpauseNextFrame;
    public static bool pauseNextFrame;
    public static float timeSinceAutosave;
    public static float autosaveIntervalSeconds;

    public HashSet<BehaviorTarget> inventoryChangeQueue;

    public static TimeManager _instance;
    public static TimeManager Instance
    {
        get { return _instance; }
    }

    void Awake()
    {
        _instance = this;
        if (DebugCommands.isCapturingTrailer)
        {
            Time.timeScale = 0.5f;
        }
        inventoryChangeQueue = new HashSet<BehaviorTarget>();
    }
    
    public static int TickCount;
    void Update()
    {
        // TickCount cycles through 0 to 100, wrapping to 0 when it passes 100.
        TickCount++;
        if (TickCount > 100) { TickCount = 0; }

        // Example: after AdvanceFrame, frame N clears the manual pause and frame N+1 restores it,
        // so the simulation runs for exactly one frame unless the menu is paused.
        if (unpauseNextFrame)
        {
            isManuallyPaused = false;
            unpauseNextFrame = false;
            pauseNextFrame = true;
        }
        else if (pauseNextFrame)
        {
            isManuallyPaused = true;
            pauseNextFrame = false;
        }
        
        deltaMenuTime = Time.deltaTime;        
        // Game time stops while paused, but deltaMenuTime always carries the real frame time.
        if (isPaused) { deltaGameTime = 0f; }
        else { deltaGameTime = Time.deltaTime; }
        if (GameManager.Instance != null)
        {
            if (GameManager.Instance.isSaveFileStale)
            {
                // Autosave time accumulates only while the save is stale and the interval is
                // positive. It keeps accumulating during menu pause, but the save itself waits
                // until the menu closes.
                if (autosaveIntervalSeconds > 0 && !DebugCommands.isCapturingTrailer)
                {
                    timeSinceAutosave += deltaMenuTime;
                    if (timeSinceAutosave > autosaveIntervalSeconds && !isMenuPaused)
                    {
                        if (GameManager.Instance.ShouldPromptForSave())
                        {
                            FileManager.AutoSave();
                        }
                    }
                }
            }
        }

        if (!isPaused)
        {
            UpdateSimulation();
        }
        CustomCursor.Instance.UpdateCursor();
        Menu.Instance.UpdateInterface();

        // Particle states are recomputed only on the frame the pause state flips.
        if (isPaused != lastPauseState)
        {
            GameManager.Instance.CalcAllParticleStates();
        }
        lastPauseState = isPaused;
    }
    static bool lastPauseState;
    /// <summary>
    /// Buildings update first, then agents, rail carts and in-use auto movers. The item component
    /// pools are locked and the running flag is set only during the auto mover loop. Queued auto
    /// mover changes are processed after that loop, followed by the process queue and the logic
    /// stack.
    /// </summary>
    public void UpdateSimulation()
    {
        BuildingManager.Instance.UpdateBuildingSimulations();

        foreach (ItemAgent agent in AgentManager.Instance.agents)
        {
            agent.UpdateSimulation();
        }

        foreach (RailCart railCart in AgentManager.Instance.railCarts)
        {
            railCart.UpdateAutoMoverSimulation();
        }

        AgentManager.Instance.physicalItemComponentPool.SetObjectLock(true);
        AgentManager.Instance.pipeItemComponentPool.SetObjectLock(true);

        AgentManager.Instance.isRunningAutoMoverSimulation = true;
        foreach (AutoMover autoMover in AgentManager.Instance.inUseAutoMovers)
        {
            autoMover.UpdateAutoMoverSimulation();
        }
        AgentManager.Instance.physicalItemComponentPool.SetObjectLock(false);
        AgentManager.Instance.pipeItemComponentPool.SetObjectLock(false);
        AgentManager.Instance.isRunningAutoMoverSimulation = false;
        AgentManager.Instance.ProcessAutoMoverQueue();
        ProcessQueue.Process();
        LogicManager.ProcessStack();
        return;
    }

    public static bool isPaused
    {
        get { return (isManuallyPaused || isMenuPaused); }
    }

    public static void AdvanceFrame()
    {
        unpauseNextFrame = true;
    }

    public static void ResumeFromMenu()
    {
        isMenuPaused = false;
        // The pause display uses isPaused, so a manual pause stays shown after the menu closes.
        Menu.DisplayPause(isPaused);
    }

    public static void TogglePause()
    {
        TutorialManager.OnPaused();
        // While the menu is paused, toggling has no effect apart from the tutorial notification.
        if (!isMenuPaused)
        {
            isManuallyPaused = !isManuallyPaused;
            Menu.DisplayPause(isPaused);
            if (DebugCommands.isCapturingAutoTrailer)
            {
                if (isManuallyPaused)
                {
                    MusicPlayer.Instance.Pause();
                }
                else
                {
                    // While an auto trailer is captured, resuming seeks the music to the camera
                    // override's progress.
                    MusicPlayer.Instance.audioSource.time = CameraOverride.Instance.progress;
                    MusicPlayer.Instance.Resume();
                }
            }            
        }
    }

    /// <summary>
    /// Advances p by speed per real second, using menu time so it keeps moving while the game is
    /// paused. For example, p=0.9, speed=2 and a 0.1 s frame give 1.1, which is clamped to 1.
    /// </summary>
    public static void UpdateWithRealTimeRateClamp01(float speed, ref float p)
    {
        p = Mathf.Clamp01(p + speed * deltaMenuTime);
    }
}
