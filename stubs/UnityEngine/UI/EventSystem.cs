// Stand-in for Unity's UnityEngine.EventSystems (not the engine): the event system, its event data and the UI base behaviour.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems;

public enum MoveDirection { Left, Up, Right, Down, None }

/// <summary>Base of the UI components; Unity calls these as messages, subclasses override them.</summary>
public abstract class UIBehaviour : MonoBehaviour
{
    /// <summary>UI components sit on a RectTransform (Unity's RequireComponent); it takes the plain Transform's place when one is added.</summary>
    protected UIBehaviour()
    {
        if (gameObject != null && !(this is EventSystem) && !(transform is RectTransform)) gameObject.AddComponent<RectTransform>();
    }

    protected virtual void Awake() { }
    protected virtual void OnEnable() { }
    protected virtual void OnDisable() { }
    protected virtual void OnDestroy() { }
    public virtual bool IsActive() => isActiveAndEnabled;

    /// <summary>UI objects carry a RectTransform; one is put in place of a plain Transform when missing.</summary>
    internal static RectTransform RectOf(Component c) => c.transform as RectTransform ?? c.gameObject.AddComponent<RectTransform>();
}

/// <summary>Holds the selected object and hands pointer queries to the raycasters.</summary>
public class EventSystem : UIBehaviour
{
    static readonly List<EventSystem> systems = new();
    [NonSerialized] GameObject selected;

    /// <summary>The live event system; one is made when the scene has none.</summary>
    public static EventSystem current
    {
        get
        {
            var live = Live;
            if (live == null)
            {
                live = FindObjectOfType<EventSystem>() ?? new GameObject("EventSystem").AddComponent<EventSystem>();
                if (!systems.Contains(live)) systems.Insert(0, live);
            }
            return live;
        }
        set { systems.Remove(value); systems.Insert(0, value); }
    }

    /// <summary>The live event system, or null; never makes one.</summary>
    internal static EventSystem Live
    {
        get
        {
            systems.RemoveAll(s => s == null);
            return systems.Count > 0 ? systems[0] : null;
        }
    }

    public GameObject currentSelectedGameObject => selected;
    public bool alreadySelecting { get; private set; }

    protected override void OnEnable() { if (!systems.Contains(this)) systems.Add(this); }
    protected override void OnDisable() => systems.Remove(this);

    public void SetSelectedGameObject(GameObject selection) => SetSelectedGameObject(selection, new BaseEventData(this));

    /// <summary>The old selection gets OnDeselect, then the new one OnSelect.</summary>
    public void SetSelectedGameObject(GameObject selection, BaseEventData pointer)
    {
        if (alreadySelecting)
        {
            Debug.LogError("Attempting to select " + selection + " while already selecting an object.");
            return;
        }
        alreadySelecting = true;
        try
        {
            if (selection == selected) return;
            ExecuteEvents.Execute(selected, pointer, ExecuteEvents.deselectHandler);
            selected = selection;
            ExecuteEvents.Execute(selected, pointer, ExecuteEvents.selectHandler);
        }
        finally { alreadySelecting = false; }
    }

    /// <summary>Asks every enabled raycaster, nearest first.</summary>
    public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
    {
        raycastResults.Clear();
        foreach (var raycaster in BaseRaycaster.All())
            raycaster.Raycast(eventData, raycastResults);
        raycastResults.Sort((a, b) => a.distance.CompareTo(b.distance));
    }

    public bool IsPointerOverGameObject() => IsPointerOverGameObject(-1);

    /// <summary>True when some raycaster finds a UI object under the mouse.</summary>
    public bool IsPointerOverGameObject(int pointerId)
    {
        var hits = new List<RaycastResult>();
        RaycastAll(new PointerEventData(this) { pointerId = pointerId, position = Input.mousePosition }, hits);
        return hits.Count > 0;
    }
}

/// <summary>Finds the UI objects under a pointer; the UI raycaster is UnityEngine.UI.GraphicRaycaster.</summary>
public abstract class BaseRaycaster : UIBehaviour
{
    static readonly List<BaseRaycaster> raycasters = new();

    internal static BaseRaycaster[] All() { raycasters.RemoveAll(r => r == null); return raycasters.ToArray(); }

    public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);

    protected override void OnEnable() { if (!raycasters.Contains(this)) raycasters.Add(this); }
    protected override void OnDisable() => raycasters.Remove(this);
}

public struct RaycastResult
{
    public GameObject gameObject;
    public BaseRaycaster module;
    public float distance;
    public int index;
    public int depth;
    public Vector3 worldPosition;
    public Vector2 screenPosition;

    public bool isValid => module != null && gameObject != null;
}

public abstract class AbstractEventData
{
    public bool used { get; private set; }
    public virtual void Use() => used = true;
    public virtual void Reset() => used = false;
}

public class BaseEventData : AbstractEventData
{
    readonly EventSystem eventSystem;

    public BaseEventData(EventSystem eventSystem) { this.eventSystem = eventSystem; }

    /// <summary>The event system's selection; setting it selects through the event system.</summary>
    public GameObject selectedObject
    {
        get => eventSystem?.currentSelectedGameObject;
        set => eventSystem?.SetSelectedGameObject(value, this);
    }
}

public class AxisEventData : BaseEventData
{
    public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }

    public Vector2 moveVector { get; set; }
    public MoveDirection moveDir { get; set; }
}

public class PointerEventData : BaseEventData
{
    public enum InputButton { Left, Right, Middle }

    public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

    public int pointerId { get; set; } = -1;
    public Vector2 position { get; set; }
    public Vector2 delta { get; set; }
    public Vector2 pressPosition { get; set; }
    public Vector2 scrollDelta { get; set; }
    public InputButton button { get; set; }
    public int clickCount { get; set; }
    public bool dragging { get; set; }
    public bool eligibleForClick { get; set; }
    public GameObject pointerEnter { get; set; }
    public GameObject pointerPress { get; set; }
    public GameObject pointerDrag { get; set; }
    public RaycastResult pointerCurrentRaycast { get; set; }
}
