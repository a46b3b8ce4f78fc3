/*
 * Keeps a UI element placed over a point in the world, updating it every frame. The point is
 * followTransform's position when one is set, and followVector otherwise;
 * LoadFollowStateFromEntity chooses between them. Scale is interpolated between scaleMax and
 * scaleMin from the point's screen size. Alpha fades with the overhead camera transition and drops
 * to zero when the point is off screen or a cutscene is playing.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine.Rendering;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using PropertyData = System.Collections.Generic.Dictionary<ulong, int>;
using static UnityEngine.EventSystems.EventTrigger;

public class WorldspaceAlert : InteractiveMenuElement
{
	public RectTransform rectTransform;
    public Transform followTransform;
    public Vector3 followVector;
    public CanvasGroup canvasGroup;
    protected float scaleMin;
    protected float scaleMax;
    float worldSizeThresholdFar;
    float worldSizeThresholdNear;
    public Vector3 worldspaceOffset;
    public float alpha;
    protected bool isOnScreen;
    public Vector3 worldPosition;
    public Vector2 debugScreenPos;

    public float debugScreenSize;
    protected override void Awake()
    {
        RemoveNavigation();
        base.Awake();
        UpdateVisibility();
    }   
    
    public virtual void ResetState()
    {
        followTransform = null;
        followVector = Vector3.zero;
    }
    protected void LoadDefaults()
    {
        alpha = 1;
        scaleMin = 0.5f;
        scaleMax = 3;
        worldSizeThresholdNear = 80;
        worldSizeThresholdFar = 10;
    }
    /// <summary>
    /// Replaces the scale bounds from LoadDefaults: a value of 2 gives a range from 1 to 6. A later
    /// call to LoadDefaults resets them.
    /// </summary>
    public void SetScaleMultiplier(float m)
    {
        scaleMax = 3 * m;
        scaleMin = 0.5f * m;
    }
    protected void Update()
    {
        UpdateDisplay();
    }
    public void SetWorldPosition(Vector3 v)
    {
        followVector = v;
    }
    public virtual void UpdateDisplay()
    {
        if (null != canvasGroup)
        {
            canvasGroup.alpha = alpha * (1 - Menu.Instance.overheadCameraTransition);
        }

        if (null != followTransform)
        {
            worldPosition = followTransform.position;
        }
        else
        {
            worldPosition = followVector;
        }
        
        var size = Menu.GetScreenSize(worldPosition, 1);
        debugScreenSize = size;
        // With the defaults, a size of 80 gives t=0 and scale 3, a size of 10 gives t=1 and scale
        // 0.5, and a size of 45 gives 1.75. InverseLerp clamps t, so sizes outside that range keep
        // the end scale.
        var t = Mathf.InverseLerp(worldSizeThresholdNear, worldSizeThresholdFar, size);

        float scale = Mathf.Lerp(scaleMax, scaleMin, t);
        rectTransform.localScale = new Vector3(scale,scale,1);

        var screenPos = Menu.GetScreenPosition(worldPosition + worldspaceOffset);
        debugScreenPos = screenPos;
        rectTransform.anchoredPosition = new Vector2(screenPos.x, screenPos.y);
        // A non-positive z counts as off screen, which hides the alert below.
        isOnScreen = screenPos.z > 0;

        if((!isOnScreen || GameManager.Instance.gameState == GameState.Cutscene) && null != canvasGroup)
        {
            // Like the assignment above, this only runs when canvasGroup is set.
            canvasGroup.alpha = 0;
        }
    }
    public virtual void UpdateVisibility()
    {

    }

    /// <summary>
    /// An entity with an entityComponent is followed through its transform, so the alert tracks it
    /// when it moves. Any other entity is pinned to a snapshot of its InstancePosition.
    /// </summary>
    public void LoadFollowStateFromEntity(WorldEntity e)
    {
        if (null != e.entityComponent)
        {
            followTransform = e.transform;
        }
        else
        {
            followTransform = null;
            followVector = e.InstancePosition();
        }
    }
}
