/*
 * Picks an ambient loop from the game state, camera zoom and cursor surroundings, then crossfades
 * between two audio sources when the choice changes. Update counts a menu-time timer down and
 * calls RunStateCheck, which only records a target through SetTargetClip. Update itself makes the
 * switch: it starts the new clip on the idle source, sets fade targets and flips the active index.
 * TestState then moves each source's fade progress toward 0 or 1, and UpdateVolume scales that
 * progress by the master and ambient preferences. Awake stores the instance that the static
 * members use, so it must run before them.
 */
using UnityEngine;

public class EnvironmentalAudioPlayer : MonoBehaviour
{
    public AudioSource audioSource1;
    public AudioSource audioSource2;
    public AudioClip desert;
    public AudioClip forest;
    public AudioClip mountains;
    public AudioClip ocean;
    public AudioClip city;
    public EnvironmentalAudioType currentEnvironmentalAudioType;
    public EnvironmentalAudioType targetEnvironmentalAudioType;
    static EnvironmentalAudioPlayer instance;
    /// <summary>
    /// Seconds of menu time until the next RunStateCheck. QueueStateCheck sets it to 1 to bring a
    /// check forward.
    /// </summary>
    public float stateCheckCountdown;

    MusicPlayerState state;
    public float fadeProgress1;
    public float fadeProgress2;
    /// <summary>
    /// Fade change per second of menu time, so a full fade from 0 to 1 takes about 3.3 seconds.
    /// </summary>
    const float fadeSpeed = .3f;

    public static EnvironmentalAudioPlayer Instance
    {
        get { return instance; }
    }

    public bool targetState1;
    public bool targetState2;
    /// <summary>
    /// Starts at 0, so the first change plays on audioSource1.
    /// </summary>
    int activeAudioSourceIndex;

    public void Awake()
    {
        instance = this;
    }

    public void QueueStateCheck()
    {
        stateCheckCountdown = 1f;
    }

    public void RunStateCheck()
    {
        if(GameManager.Instance.gameState == GameState.LaunchMenus)
        {
            SetTargetClip(EnvironmentalAudioType.None);
            return;
        }

        // Checks run in priority order: launch menus give silence, then a zoom below -3 gives
        // mountains, ahead of town, water and the forest fallback.
        if (CameraManager.Instance.playerZoom < -3f)
        {
            SetTargetClip(EnvironmentalAudioType.Mountains);
            return;
        }

        if (CustomCursor.Instance.IsNearTown())
        {
            SetTargetClip(EnvironmentalAudioType.City);
            return;
        }

        if (CustomCursor.Instance.IsNearWater())
        {
            SetTargetClip(EnvironmentalAudioType.Oceans);
            return;
        }

        SetTargetClip(EnvironmentalAudioType.Forest);
    }

    void Update()
    {
        stateCheckCountdown -= TimeManager.deltaMenuTime;
        if (stateCheckCountdown <= 0)
        {
            RunStateCheck();
            // Adding 2 instead of assigning it keeps the check period from drifting by each
            // frame's overshoot.
            stateCheckCountdown += 2f;
        }

        if (currentEnvironmentalAudioType != targetEnvironmentalAudioType)
        {
            // After a switch, the next check is pushed 4 seconds out so the crossfade can run
            // before another change.
            stateCheckCountdown = 4f;
            currentEnvironmentalAudioType = targetEnvironmentalAudioType;
            if (activeAudioSourceIndex == 1)
            {
                targetState1 = false;
                targetState2 = true;
                fadeProgress2 = 0f;
                // The new clip starts on the idle source at fade 0 and rises while the old source
                // fades to 0. The old source is not stopped. For the None type, PlayClip stops the
                // incoming source instead.
                PlayClip(currentEnvironmentalAudioType, audioSource2);
                activeAudioSourceIndex = 2;
            }
            else if (activeAudioSourceIndex != 1)
            {
                targetState1 = true;
                targetState2 = false;
                fadeProgress1 = 0f;
                PlayClip(currentEnvironmentalAudioType, audioSource1);
                activeAudioSourceIndex = 1;
            }
            UpdateVolume();
        }

        TestState(targetState1, ref fadeProgress1);
        TestState(targetState2, ref fadeProgress2);

    }

    void TestState(bool targetState, ref float fadeProgress)
    {
        // Example: progress 0.9 with a 0.5 second frame gives 0.9 + 0.15 = 1.05, which is clamped
        // to 1.
        if(targetState == true && fadeProgress < 1f)
        {
            fadeProgress += (TimeManager.deltaMenuTime * fadeSpeed);
            if (fadeProgress > 1f)
            {
                fadeProgress = 1f;
            }
            UpdateVolume();
        }
        if(targetState == false && fadeProgress > 0f)
        {
            fadeProgress -= (TimeManager.deltaMenuTime * fadeSpeed);
            if (fadeProgress < 0f)
            {
                fadeProgress = 0f;
            }
            UpdateVolume();
        }
    }

    /// <summary>
    /// Uses the instance stored in Awake.
    /// </summary>
    public static void SetTargetClip(EnvironmentalAudioType type)
    {
        instance.targetEnvironmentalAudioType = type;
    }

    public void OnVolumePreferencesChanged()
    {
        UpdateVolume();
        // Either volume at or below 0 pauses playback. Pause and Resume act on audioSource1 only.
        if (Preferences.masterVolume <= 0 || Preferences.ambientVolume <= 0)
        {
            Pause();
        }
        else
        {
            Resume();
        }
    }

    void UpdateVolume()
    {
        audioSource1.volume = Preferences.masterVolume * Preferences.ambientVolume * fadeProgress1;
        audioSource2.volume = Preferences.masterVolume * Preferences.ambientVolume * fadeProgress2;
    }

    AudioClip ClipForEnvironmentalAudioType(EnvironmentalAudioType t)
    {
        switch (t)
        {
            case EnvironmentalAudioType.City:
                return city;
            case EnvironmentalAudioType.Desert:
                return desert;
            case EnvironmentalAudioType.Forest:
                return forest;
            case EnvironmentalAudioType.Mountains:
                return mountains;
            case EnvironmentalAudioType.Oceans:
                return ocean;
        }
        // None and any unlisted type give a null clip. PlayClip handles None before it reaches
        // this lookup.
        return null;
    }

    void PlayClip(EnvironmentalAudioType t, AudioSource audioSource)
    {
        if(t == EnvironmentalAudioType.None)
        {
            audioSource.Stop();
            return;
        }

        var clip = ClipForEnvironmentalAudioType(t);
        audioSource.clip = clip;
        audioSource.Play();
        audioSource.UnPause();
    }

    [ContextMenu("Pause")]
    public void Pause()
    {
        audioSource1.Pause();
    }

    [ContextMenu("Resume")]
    public void Resume()
    {
        audioSource1.UnPause();
    }
}
