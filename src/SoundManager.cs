/*
 * Turns a SoundEffectType into an audio clip and plays it through the menu's audio source, scaled
 * by the volume preferences. Callers either play an effect at once or queue one with QueueSound
 * and its structure variants. The queue keeps only the latest non-None type until PlayQueuedSound
 * plays and clears it. Every static method goes through the single instance set in Awake, so that
 * object must exist first. A short menu-time countdown, shared by both play paths, drops a repeat
 * of the same effect while it runs.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Allows sound effects to be played from an enum identifier
/// </summary>
public class SoundManager : MonoBehaviour
{
    public AudioClip buttonPressDown;
    public AudioClip buttonPressUp;
    public AudioClip closeMenu;
    public AudioClip completeTutorialStep;
    public AudioClip objectHover;
    public AudioClip openMenu;
    /// <summary>
    /// List fields hold variants, and RandomClip picks one per play; a null or empty list plays
    /// nothing.
    /// </summary>
    public List<AudioClip> rotateCursor;

    public AudioClip activateSwitch;
    public AudioClip barrierGateDown;
    public AudioClip barrierGateUp;
    public List<AudioClip> buildBlock;
    public List<AudioClip> buildBuilding;
    public AudioClip destroyBlock;
    public List<AudioClip> destroyBuilding;
    public List<AudioClip> destroyWoodBlock;
    public AudioClip placeBuildingError;
    public List<AudioClip> placeFootPath;
    public List<AudioClip> placeRoad;
    public List<AudioClip> placeWoodStructure;
    public AudioClip removeWorker;
    public AudioClip spawnWorker;
    public AudioClip terrainDig;
    public AudioClip upgradeBuilding;
    public List<AudioClip> sellGoods;

    public AudioClip crusher;
    public AudioClip market;
    public AudioClip house;
    public AudioClip confirmCommand;
    public AudioClip declareVictory;

    /// <summary>
    /// Holds at most one pending effect; a later QueueSound overwrites an earlier one, and None
    /// marks the slot empty.
    /// </summary>
    SoundEffectType queuedType;

    /// <summary>
    /// The last SoundManager to run Awake becomes the instance every static method uses; calling
    /// them before any Awake dereferences null.
    /// </summary>
    private static SoundManager instance;
    public static SoundManager Instance {
        get
        {
            return instance;
        }
    }
    private void Awake()
    {
        instance = this;
    }

    private void Update()
    {
        // Counts the duplicate-suppression window down in menu time. Once it reaches zero or
        // below, the remembered effect is forgotten, so the same effect can play again.
        if (lastPlayedCountdown > 0) {
            lastPlayedCountdown -= TimeManager.deltaMenuTime;
            if (lastPlayedCountdown <= 0)
            {
                lastPlayedMenuEffect = SoundEffectType.None;
            }
        }
    }

    public static void QueueSound(SoundEffectType type)
    {
        // Queueing None is ignored, so it never cancels an effect already waiting.
        if (type != SoundEffectType.None)         {
            instance.queuedType = type;
        }    
    }

    public static void QueueBuildSound(StructureType type)
    {
        // A StructureType of None maps to SoundEffectType.None and so queues nothing.
        QueueSound(EffectForBuildStructure(type));
    }

    public static void QueueRemoveSound(StructureType type)
    {
        QueueSound(EffectForRemoveStructure(type));
    }

    public static void PlayQueuedSound()
    {
        // Plays the pending effect once and empties the slot, so a second call in a row does
        // nothing until something new is queued.
        if (instance.queuedType != SoundEffectType.None) {
            PlaySoundEffect(instance.queuedType);
            instance.queuedType = SoundEffectType.None;
        }        
    }

    /// <summary>
    /// When false, play calls stop recording the last effect, so repeats are no longer dropped; an
    /// effect recorded earlier still blocks until its countdown clears it.
    /// </summary>
    public static bool suppressDuplicateSounds = true;
    SoundEffectType lastPlayedMenuEffect = SoundEffectType.None;
    float lastPlayedCountdown = 0;
    public static void PlaySoundEffect(SoundEffectType type)
    {
        // Skips an effect equal to the one played within the last 0.05 seconds of menu time. Two
        // BuildBlock requests in one frame give one sound, while a different type plays and takes
        // over the window.
        if (type == instance.lastPlayedMenuEffect)
        {
            return;
        }

        AudioClip clip = instance.ClipForEffect(type);
        if (null != clip)
        {
            // Volume is the product of the two preferences: 0.5 effect volume and 0.8 master
            // volume play at 0.4. A type with no clip plays nothing but still starts the window.
            Menu.Instance.audioSource.PlayOneShot(clip, Preferences.soundEffectVolume * Preferences.masterVolume);
        }

        if (suppressDuplicateSounds)
        {
            instance.lastPlayedMenuEffect = type;
            instance.lastPlayedCountdown = 0.05f;
        }
    }

    /// <summary>
    /// Works like PlaySoundEffect but uses the interface volume and a per-type scale from
    /// VolAdjustment. It shares the same duplicate window, so an interface sound and a world sound
    /// of one type suppress each other.
    /// </summary>
    public static void PlayInterfaceSoundEffect(SoundEffectType type)
    {
        if (type == instance.lastPlayedMenuEffect)
        {
            return;
        }

        float vol = VolAdjustment(type);
        PlayInterfaceClip(instance.ClipForEffect(type), vol);

        if (suppressDuplicateSounds)
        {
            instance.lastPlayedMenuEffect = type;
            instance.lastPlayedCountdown = 0.05f;
        }
    }

    public static void PlayInterfaceClip(AudioClip clip, float adj)
    {
        if (null != clip)
        {
            // With interface volume 0.8, master volume 1 and ConfirmCommand's 0.3, the clip plays
            // at 0.24.
            Menu.Instance.audioSource.PlayOneShot(clip, Preferences.interfaceVolume * Preferences.masterVolume * adj);
        }
    }

    /// <summary>
    /// Lowers two effects relative to the rest; every other type stays at full scale.
    /// </summary>
    private static float VolAdjustment(SoundEffectType type)
    {
        switch (type)
        {
            case SoundEffectType.ConfirmCommand:
                return 0.3f;
            case SoundEffectType.CompleteTutorialStep:
                return 0.4f;
            default:
                return 1;
        }
    }

    private AudioClip ClipForEffect(SoundEffectType type)
    {
        // Types without a case return null, which the play methods treat as silence. Some types
        // share clips: BeginPlacePath and PlaceFootPath draw from one list, ConnectLogic uses the
        // build block variants and DisconnectLogic uses the destroy block clip.
        switch (type)
        {
            case SoundEffectType.ButtonPressDown:
                return buttonPressDown;
            case SoundEffectType.ButtonPressUp:
                return buttonPressUp;
            case SoundEffectType.CloseMenu:
                return closeMenu;
            case SoundEffectType.OpenMenu:
                return openMenu;
            case SoundEffectType.ObjectHover:
                return objectHover;
            case SoundEffectType.RotateCursor:
                return RandomClip(rotateCursor);
            case SoundEffectType.BeginPlacePath:
                return RandomClip(placeFootPath);
            case SoundEffectType.ConfirmCommand:
                return confirmCommand;
            case SoundEffectType.CompleteTutorialStep:
                return completeTutorialStep;
            case SoundEffectType.ActivateSwitch:
                return activateSwitch;
            case SoundEffectType.BarrierGateDown: 
                return barrierGateDown;
            case SoundEffectType.BarrierGateUp: 
                return barrierGateUp;
            case SoundEffectType.BuildBlock:
                return RandomClip(buildBlock);
            case SoundEffectType.BuildBuilding:
                return RandomClip(buildBuilding);
            case SoundEffectType.DestroyBlock:
                return destroyBlock;
            case SoundEffectType.DestroyBuilding:
                return RandomClip(destroyBuilding);
            case SoundEffectType.DestroyWoodBlock:
                return RandomClip(destroyWoodBlock);
            case SoundEffectType.PlaceFootPath:
                return RandomClip(placeFootPath);
            case SoundEffectType.PlaceRoad:
                return RandomClip(placeRoad);
            case SoundEffectType.PlaceWoodStructure:
                return RandomClip(placeWoodStructure);
            case SoundEffectType.PlaceBuildingError:
                return placeBuildingError;
            case SoundEffectType.RemoveWorker:
                return removeWorker;
            case SoundEffectType.SpawnWorker:
                return spawnWorker;
            case SoundEffectType.DeclareVictory:
                return declareVictory;
            case SoundEffectType.SellGoods:
                return RandomClip(sellGoods);
            case SoundEffectType.TerrainDig:
                return terrainDig;
            case SoundEffectType.UpgradeBuilding:
                return upgradeBuilding;
            case SoundEffectType.ConnectLogic: 
                return RandomClip(buildBlock);
            case SoundEffectType.DisconnectLogic: 
                return destroyBlock;
            default:
                return null;
        }
    }

    private AudioClip RandomClip(List<AudioClip> clipList)
    {
        // Returns null for a null or empty list and skips the random call when the list holds one
        // clip.
        if (null == clipList)
        {
            return null;
        }

        int num = clipList.Count;
        if (num == 0)
        {
            return null;
        }
        if (num == 1)
        {
            return clipList[0];
        }

        // The integer overload of Random.Range excludes its upper bound, so with three clips the
        // index is 0, 1 or 2.
        int i = Random.Range(0,num);
        return clipList[i];
    }

    public static AudioClip ClipForBuilding(BuildingType type)
    {
        // Only lodges, markets and crushers have a clip; any other building type returns null.
        switch (type)
        {
            case BuildingType.Lodge:
                return instance.house;
            case BuildingType.Market:
                return instance.market;
            case BuildingType.Crusher:
                return instance.crusher;
        }
        return null;

    }

    public static SoundEffectType EffectForBuildStructure(StructureType type) {
        // Foot paths and roads get their own placement sounds, and every other non-None structure
        // uses the generic block build sound.
        switch (type) {
            case StructureType.None:
                return SoundEffectType.None;
            case StructureType.FootPath:
                return SoundEffectType.PlaceFootPath;
            case StructureType.Road:
                return SoundEffectType.PlaceRoad;
            default:
                return SoundEffectType.BuildBlock;
        }
    }

    public static SoundEffectType EffectForRemoveStructure(StructureType type) {
        // Removing a foot path or road replays its placement sound. The listed wooden structures
        // use the wood destruction variants, and anything else uses the generic block destruction
        // clip.
        switch (type) {
            case StructureType.None:
                return SoundEffectType.None;
            case StructureType.FootPath:
                return SoundEffectType.PlaceFootPath;
            case StructureType.Road:
                return SoundEffectType.PlaceRoad;
            case StructureType.Support:
            case StructureType.Stairs:
            case StructureType.Chute:
            case StructureType.WoodWall:
            case StructureType.HalfStairs:
            case StructureType.SupportRamp:
            case StructureType.HalfSupportRamp:
            case StructureType.SupportHalf:
            case StructureType.WoodBridge:
            case StructureType.PillarScaffold:
            case StructureType.LogBridge:
                return SoundEffectType.DestroyWoodBlock;
            default:
                return SoundEffectType.DestroyBlock;
        }
    }

    public static SoundEffectType EffectForSpawn(ItemType spawnedItemType) {
        return SoundEffectType.SpawnWorker;
    }
}
