/*
 * Drives a camera that orbits a ground focus point at a yaw, a pitch and a zoom distance. Each
 * frame, Update first follows an attached conveyor, then either plays a campaign tween schedule or
 * eases toward target values, and ApplyRig then turns the focus, yaw, pitch and zoom into the
 * camera's position and rotation. The view methods either snap through JumpTo or set targets
 * through StartAnimation, and each clears whatever would fight it, such as the followed conveyor.
 * When a campaign schedule ends, the cutscene closes and GameManager may finish entering the game.
 * The view can also be saved to a game file or a temporary slot and restored, and thumbnails are
 * written as PNG.
 */
using System.IO;
using UnityEngine;

/// <summary>
/// The player camera rig: a focus point on the ground that the camera orbits at a yaw
/// (playerRotation), a pitch (playerElevation, also set on verticalRotator) and a distance set by
/// playerZoom (0 is the default distance, negative is closer). The camera object is placed from
/// these each frame. Moves toward targets over time in Update, in menu time so pauses do not stop
/// it.
/// </summary>
public class CameraManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so Instance is null before this component wakes and refers to the latest one
    /// to wake if there are several.
    /// </summary>
    static private CameraManager instance;

    public static CameraManager Instance { get { return instance; } }

    public Camera gameCamera;
    public GameObject verticalRotator;

    public Vector3 focusPoint;
    public float playerRotation;
    public float playerElevation = DefaultElevation;
    /// <summary>
    /// Added to BaseDistance: 0 puts the camera 24 units from the focus, MinZoom -18 puts it 6
    /// units away and MaxZoom 40 puts it 64 units away.
    /// </summary>
    public float playerZoom;

    public bool forceBlurry;
    public bool isProjectionMatrixStale;

    /// <summary>
    /// Update sets its target from isCutscene every frame; starting and ending a cutscene jump it
    /// instead of letting it run.
    /// </summary>
    public ProgressAnimator welcomeAnimation = new ProgressAnimator(0.5f);

    public const float DefaultElevation = 45f;
    public const float DefaultRotation = 45f;
    public const float BaseDistance = 24f;
    public const float MinZoom = -18f;
    public const float MaxZoom = 40f;
    public const int ThumbnailSize = 512;

    /// <summary>
    /// The easing in Update moves toward these values. When no move is running they equal the
    /// current view, so a later move or a fast-forward starts from here.
    /// </summary>
    private Vector3 targetPosition;
    private float targetRotation;
    private float targetElevation;
    private float targetZoom;
    private float moveRate;
    private bool isAnimating;
    private bool isCutscene;

    /// <summary>
    /// While this is set, the conveyor's position overrides focusPoint every frame.
    /// </summary>
    private ItemConveyor attachedConveyor;
    private CameraTweenSchedule campaignSchedule;

    /// <summary>
    /// A single slot written by SaveTempCameraState. hasTempState stops a restore from jumping to
    /// zeros before anything was saved.
    /// </summary>
    private Vector3 tempPosition;
    private float tempRotation;
    private float tempElevation;
    private float tempZoom;
    private bool hasTempState;

    /// <summary>
    /// Yaw in degrees, 0 to 360.
    /// </summary>
    public float cameraRotationHorizontal
    {
        // Repeat also wraps negative values, so -30 reads as 330 and 405 reads as 45.
        get { return Mathf.Repeat(playerRotation, 360f); }
    }

    void Awake()
    {
        instance = this;
        if (gameCamera == null)
        {
            gameCamera = GetComponent<Camera>();
        }
        // ApplyRig always sets the rotator's rotation, so a child rotator is created when none is
        // assigned.
        if (verticalRotator == null)
        {
            verticalRotator = new GameObject("Vertical Rotator");
            verticalRotator.transform.SetParent(transform, false);
        }
        // Targets start equal to the serialized view, so they never hold stale zeros.
        targetPosition = focusPoint;
        targetRotation = playerRotation;
        targetElevation = playerElevation;
        targetZoom = playerZoom;
        ApplyRig();
    }

    void Update()
    {
        // Following writes focusPoint directly and bypasses the easing. AnimateTo and CenterOn
        // detach the conveyor first so the follow does not overwrite their move.
        if (attachedConveyor != null)
        {
            if (attachedConveyor.gameObject == null)
            {
                attachedConveyor = null;
            }
            else
            {
                targetPosition = attachedConveyor.transform.position;
                focusPoint = targetPosition;
            }
        }
        if (campaignSchedule != null)
        {
            // The schedule runs on menu time and replaces the whole view every frame while it is
            // set; the easing branch is skipped.
            campaignSchedule.Advance(TimeManager.deltaMenuTime);
            ApplySchedule();
            if (!campaignSchedule.isRunning)
            {
                EndCutscene();
            }
        }
        else if (isAnimating)
        {
            // Exponential ease: each frame covers a share t of the gap that remains. At moveRate 4
            // and a 0.016 s frame, t is 0.064. A frame longer than 1/moveRate clamps t to 1 and
            // lands on the target at once.
            float t = Mathf.Clamp01(TimeManager.deltaMenuTime * moveRate);
            focusPoint = Vector3.Lerp(focusPoint, targetPosition, t);
            // LerpAngle takes the short way round, so easing from 350 to 10 crosses 0 instead of
            // turning back through 340 degrees.
            playerRotation = Mathf.LerpAngle(playerRotation, targetRotation, t);
            playerElevation = Mathf.Lerp(playerElevation, targetElevation, t);
            playerZoom = Mathf.Lerp(playerZoom, targetZoom, t);
            // Stops within 0.02 units of the target position (0.0004 is that distance squared) and
            // within 0.05 of each angle and the zoom. FinishAnimation then snaps the rest so the
            // easing does not creep on without end.
            if ((focusPoint - targetPosition).sqrMagnitude < 0.0004f
                && Mathf.Abs(Mathf.DeltaAngle(playerRotation, targetRotation)) < 0.05f
                && Mathf.Abs(playerElevation - targetElevation) < 0.05f
                && Mathf.Abs(playerZoom - targetZoom) < 0.05f)
            {
                FinishAnimation();
            }
        }
        welcomeAnimation.targetState = isCutscene;
        // Runs every frame, even when idle, so the camera always matches the public fields after
        // anything changes them.
        ApplyRig();
    }

    /// <summary>
    /// Places the rotator and the camera from the focus point, yaw, pitch and zoom.
    /// </summary>
    private void ApplyRig()
    {
        // Clamping here catches every source, including saves and schedules: zoom stays between
        // -18 and 40, and pitch stays between 0 and 89 degrees, short of straight down.
        playerZoom = Mathf.Clamp(playerZoom, MinZoom, MaxZoom);
        playerElevation = Mathf.Clamp(playerElevation, 0f, 89f);
        Quaternion rotation = Quaternion.Euler(playerElevation, playerRotation, 0f);
        verticalRotator.transform.localRotation = Quaternion.Euler(playerElevation, 0f, 0f);
        Transform cameraTransform = gameCamera != null ? gameCamera.transform : transform;
        // The camera sits behind the focus along its own forward axis. At pitch 45 and zoom 0 it
        // is 24 units away and about 17 units above the focus (24 × sin 45°).
        cameraTransform.position = focusPoint - rotation * Vector3.forward * (BaseDistance + playerZoom);
        cameraTransform.rotation = rotation;
        isProjectionMatrixStale = true;
    }

    private void FinishAnimation()
    {
        focusPoint = targetPosition;
        playerRotation = targetRotation;
        playerElevation = targetElevation;
        playerZoom = targetZoom;
        isAnimating = false;
        // If a cutscene is still marked, reaching the target also closes it.
        if (isCutscene)
        {
            EndCutscene();
        }
    }

    private void ApplySchedule()
    {
        focusPoint = campaignSchedule.CurrentPosition();
        playerElevation = campaignSchedule.tweenScheduleElevation.currentValue;
        playerRotation = campaignSchedule.tweenScheduleRotation.currentValue;
        playerZoom = campaignSchedule.tweenScheduleZoom.currentValue;
    }

    /// <summary>
    /// The game proper starts once the opening flyover is over.
    /// </summary>
    private void EndCutscene()
    {
        // Dropping the schedule hands Update back to the easing. Setting the targets to the final
        // pose means no old target pulls the camera afterwards.
        campaignSchedule = null;
        isCutscene = false;
        targetPosition = focusPoint;
        targetRotation = playerRotation;
        targetElevation = playerElevation;
        targetZoom = playerZoom;
        welcomeAnimation.JumpToState(false);
        // Only called while the game is still in the Cutscene state, so a second EndCutscene does
        // not finalize entry again.
        if (GameManager.Instance.gameState == GameState.Cutscene)
        {
            GameManager.Instance.FinalizeEnterGame();
        }
    }

    private void StartAnimation(Vector3 position, float rotation, float elevation, float zoom, float rate)
    {
        targetPosition = position;
        targetRotation = rotation;
        targetElevation = elevation;
        targetZoom = zoom;
        moveRate = rate;
        isAnimating = true;
    }

    private void JumpTo(Vector3 position, float rotation, float elevation, float zoom)
    {
        // Cancels the easing and sets the targets as well, so nothing pulls the view away after
        // the snap; ApplyRig shows it in the same frame.
        isAnimating = false;
        targetPosition = position;
        targetRotation = rotation;
        targetElevation = elevation;
        targetZoom = zoom;
        focusPoint = position;
        playerRotation = rotation;
        playerElevation = elevation;
        playerZoom = zoom;
        ApplyRig();
    }

    /// <summary>
    /// Ground height under a point, so views rest on the terrain.
    /// </summary>
    private static Vector3 GroundPoint(float x, float z)
    {
        int gx = Mathf.RoundToInt(x);
        int gz = Mathf.RoundToInt(z);
        // Reads the nearest whole grid cell, counts block heights below 0 as 0 and halves the
        // result: a minimum of 6 at (3.6, 2.2) gives y 3 at cell (4, 2).
        float y = Mathf.Max(TerrainManager.MinBlockYForGlobalCoord(gx, gz), 0) * 0.5f;
        return new Vector3(x, y, z);
    }

    private Vector3 BaseViewPoint()
    {
        GridPos origin = BlockManager.Instance != null ? BlockManager.Instance.baseOrigin : GridPos.Zero;
        return GroundPoint(origin.x, origin.z);
    }

    //
    // Views
    //

    public void ResetView()
    {
        attachedConveyor = null;
        // The conveyor is dropped too, or the follow would pull the view away on the next frame.
        JumpTo(BaseViewPoint(), DefaultRotation, DefaultElevation, 0f);
    }

    /// <summary>
    /// A high view over the whole map for the create-game preview.
    /// </summary>
    public void ShowInitialCreate()
    {
        int radius = BlockManager.Instance != null ? BlockManager.Instance.maxChunkRadius : 2;
        // Zoom grows with the map as radius × terrainSize × 0.25 and reaches MaxZoom 40 once
        // radius × terrainSize reaches 160. Without a BlockManager the radius is taken as 2.
        JumpTo(GroundPoint(0f, 0f), DefaultRotation, 60f, Mathf.Min(MaxZoom, radius * TerrainManager.terrainSize * 0.25f));
    }

    public void SetLaunchMapView()
    {
        JumpTo(GroundPoint(0f, 0f), DefaultRotation + 90f, 30f, 8f);
    }

    public void SetDefaultTutorialView()
    {
        JumpTo(BaseViewPoint(), DefaultRotation, DefaultElevation, -6f);
    }

    /// <summary>
    /// From the high preview down to the new base.
    /// </summary>
    public void AnimateNewMap()
    {
        // Eases at rate 2, half the rate AnimateTo uses, from whatever view is current.
        StartAnimation(BaseViewPoint(), DefaultRotation, DefaultElevation, 0f, 2f);
    }

    public void AnimateInstantMap()
    {
        welcomeAnimation.JumpToState(false);
        ResetView();
    }

    /// <summary>
    /// The campaign opening flyover of that chapter (see CameraTweenSchedule); the game starts when
    /// it ends or is fast-forwarded.
    /// </summary>
    public void AnimateCampaignMap(int campaignNum)
    {
        attachedConveyor = null;
        isAnimating = false;
        isCutscene = true;
        // Shows the welcome state at once; Update keeps it there while isCutscene stays true.
        welcomeAnimation.JumpToState(true);
        campaignSchedule = new CameraTweenSchedule();
        campaignSchedule.SetupCampaignAnimation(campaignNum);
        campaignSchedule.Run();
        // A zero step followed by ApplySchedule puts the schedule's values on screen in this same
        // frame instead of the previous view.
        campaignSchedule.Advance(0f);
        ApplySchedule();
        ApplyRig();
    }

    public void FastForwardCutscene()
    {
        if (campaignSchedule != null)
        {
            // Steps the schedule by a huge time, applies its values and ends the cutscene here,
            // rather than waiting for Update to see isRunning fall.
            campaignSchedule.Advance(float.MaxValue / 4f);
            ApplySchedule();
            EndCutscene();
            ApplyRig();
        }
        else if (isAnimating)
        {
            FinishAnimation();
            ApplyRig();
        }
    }

    public void AnimateTo(Vector3 position)
    {
        attachedConveyor = null;
        StartAnimation(position, playerRotation, playerElevation, playerZoom, 4f);
    }

    /// <summary>
    /// Moves the focus to the point over duration seconds, keeping the angle and zoom.
    /// </summary>
    public void CenterOn(Vector3 position, float duration)
    {
        attachedConveyor = null;
        // A zero or negative duration snaps instead of dividing by zero.
        if (duration <= 0f)
        {
            JumpTo(position, playerRotation, playerElevation, playerZoom);
            return;
        }
        // The rate is 4 / duration: 2 s gives rate 2, so each 16 ms frame covers about 3% of the
        // remaining gap. The ease ends by its thresholds, not exactly at the duration.
        StartAnimation(position, playerRotation, playerElevation, playerZoom, 4f / duration);
    }

    public void CenterOn(GameObject target, float duration)
    {
        if (target != null)
        {
            CenterOn(target.transform.position, duration);
        }
    }

    /// <summary>
    /// Follows the conveyor until called again with it.
    /// </summary>
    public void ToggleAttatch(ItemConveyor conveyor)
    {
        // Passing the same conveyor detaches it, a different one switches to it, and null
        // detaches. Easing stops so it does not fight the follow.
        attachedConveyor = attachedConveyor == conveyor ? null : conveyor;
        isAnimating = false;
    }

    //
    // State
    //

    public void SaveCameraState(GameSaveFile saveFile)
    {
        saveFile.cameraTransform = new TransformData();
        // The focus point is stored, not the camera's position. RestoreCameraState reads the
        // separate float fields, not this rotation.
        saveFile.cameraTransform.position = focusPoint;
        saveFile.cameraTransform.rotation = Quaternion.Euler(playerElevation, playerRotation, 0f);
        saveFile.cameraElevation = playerElevation;
        saveFile.cameraZoom = playerZoom;
        saveFile.cameraRotation = playerRotation;
    }

    /// <summary>
    /// Files without a stored camera get the default view.
    /// </summary>
    public void RestoreCameraState(GameSaveFile saveFile)
    {
        if (saveFile.cameraTransform == null)
        {
            ResetView();
            return;
        }
        // A stored elevation of 0 or less counts as missing and becomes 45, so a saved pitch of
        // exactly 0 comes back as 45.
        float elevation = saveFile.cameraElevation > 0f ? saveFile.cameraElevation : DefaultElevation;
        JumpTo(saveFile.cameraTransform.position, saveFile.cameraRotation, elevation, saveFile.cameraZoom);
    }

    public void SaveTempCameraState()
    {
        tempPosition = focusPoint;
        tempRotation = playerRotation;
        tempElevation = playerElevation;
        tempZoom = playerZoom;
        hasTempState = true;
    }

    public void RestoreTempCameraState()
    {
        // The slot is kept after a restore, so the same view can be restored again.
        if (hasTempState)
        {
            JumpTo(tempPosition, tempRotation, tempElevation, tempZoom);
        }
    }

    //
    // Thumbnails
    //

    /// <summary>
    /// A square capture of the view; without rendering it holds the camera's clear colour.
    /// </summary>
    public Texture2D TakeThumbnail()
    {
        Texture2D texture = new Texture2D(ThumbnailSize, ThumbnailSize);
        Color clear = gameCamera != null ? gameCamera.backgroundColor : Color.black;
        // Forces full opacity so the PNG is not transparent when the clear colour's alpha is below
        // 1.
        clear.a = 1f;
        Color[] pixels = new Color[ThumbnailSize * ThumbnailSize];
        for (int i = 0; i < pixels.Length; i++)
        {
            pixels[i] = clear;
        }
        texture.SetPixels(pixels);
        texture.Apply();
        return texture;
    }

    public void SaveThumbnail(string path)
    {
        Texture2D texture = TakeThumbnail();
        string folder = Path.GetDirectoryName(path);
        // A bare file name has no folder part; no directory is created and the file is written
        // relative to the working directory.
        if (!string.IsNullOrEmpty(folder))
        {
            Directory.CreateDirectory(folder);
        }
        File.WriteAllBytes(path, texture.EncodeToPNG());
    }
}
