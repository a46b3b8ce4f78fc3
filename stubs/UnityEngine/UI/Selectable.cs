// Stand-in for Unity's UnityEngine.UI Selectable, Navigation, Button, Toggle and Slider (not the engine): selection, navigation between selectables, and value events.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI;

[Serializable]
public struct Navigation
{
    [Flags]
    public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

    public Mode mode;
    public Selectable selectOnUp, selectOnDown, selectOnLeft, selectOnRight;

    public static Navigation defaultNavigation => new() { mode = Mode.Automatic };
}

/// <summary>A UI element that can be selected and moved from with keys or a pad.</summary>
public class Selectable : UIBehaviour, IMoveHandler, ISelectHandler, IDeselectHandler
{
    static readonly List<Selectable> enabledSelectables = new();

    [SerializeField] Navigation m_Navigation = Navigation.defaultNavigation;
    [SerializeField] bool m_Interactable = true;

    public static Selectable[] allSelectablesArray => enabledSelectables.ToArray();

    public Navigation navigation { get => m_Navigation; set => m_Navigation = value; }

    /// <summary>Turning it off while selected clears the selection, as in Unity.</summary>
    public bool interactable
    {
        get => m_Interactable;
        set
        {
            // Unlike Unity, no colour or sprite transition follows this assignment, because this
            // stub keeps no visual states.
            m_Interactable = value;
            var es = EventSystem.Live;
            if (!value && es != null && es.currentSelectedGameObject == gameObject) es.SetSelectedGameObject(null);
        }
    }

    /// <summary>Set while the event system has this object selected.</summary>
    [field: NonSerialized] protected bool hasSelection { get; private set; }

    /// <summary>Off when it or an enabled CanvasGroup above it (up to one that ignores its parents) is not interactable.</summary>
    public virtual bool IsInteractable()
    {
        if (!m_Interactable) return false;
        for (var t = transform; t != null; t = t.parent)
        {
            foreach (var group in t.GetComponents<CanvasGroup>())
            {
                if (!group.enabled) continue;
                if (!group.interactable) return false;
                if (group.ignoreParentGroups) return true;
            }
        }
        return true;
    }

    /// <summary>
    /// Unity's OnEnable also sets hasSelection when the event system already has this object
    /// selected. This stub only registers the selectable.
    /// </summary>
    protected override void OnEnable() { if (!enabledSelectables.Contains(this)) enabledSelectables.Add(this); }

    protected override void OnDisable()
    {
        enabledSelectables.Remove(this);
        hasSelection = false;
    }

    public virtual void Select()
    {
        var es = EventSystem.current;
        // With no current event system, this stub throws a NullReferenceException here. Unity
        // instead returns when EventSystem.current is null.
        if (es.alreadySelecting) return;
        es.SetSelectedGameObject(gameObject);
    }

    public virtual void OnSelect(BaseEventData eventData) => hasSelection = true;
    public virtual void OnDeselect(BaseEventData eventData) => hasSelection = false;

    public virtual void OnMove(AxisEventData eventData)
    {
        var next = eventData.moveDir switch
        {
            MoveDirection.Left => FindSelectableOnLeft(),
            MoveDirection.Right => FindSelectableOnRight(),
            MoveDirection.Up => FindSelectableOnUp(),
            MoveDirection.Down => FindSelectableOnDown(),
            _ => null
        };
        if (next != null && next.IsActive()) eventData.selectedObject = next.gameObject;
    }

    public virtual Selectable FindSelectableOnLeft() => Find(m_Navigation.selectOnLeft, Navigation.Mode.Horizontal, Vector3.left);
    public virtual Selectable FindSelectableOnRight() => Find(m_Navigation.selectOnRight, Navigation.Mode.Horizontal, Vector3.right);
    public virtual Selectable FindSelectableOnUp() => Find(m_Navigation.selectOnUp, Navigation.Mode.Vertical, Vector3.up);
    public virtual Selectable FindSelectableOnDown() => Find(m_Navigation.selectOnDown, Navigation.Mode.Vertical, Vector3.down);

    Selectable Find(Selectable explicitTarget, Navigation.Mode axis, Vector3 localDir)
    {
        if (m_Navigation.mode == Navigation.Mode.Explicit) return explicitTarget;
        return (m_Navigation.mode & axis) != 0 ? FindSelectable(transform.rotation * localDir) : null;
    }

    /// <summary>
    /// From the edge of this rect in the given direction, the enabled interactable selectable whose
    /// centre lies most nearly ahead and closest (dot over squared distance).
    /// </summary>
    public Selectable FindSelectable(Vector3 dir)
    {
        dir = dir.normalized;
        var localDir = Quaternion.Inverse(transform.rotation) * dir;
        var from = transform.TransformPoint(EdgePoint(transform as RectTransform, localDir));
        float best = float.NegativeInfinity;
        Selectable bestPick = null;
        foreach (var sel in enabledSelectables)
        {
            if (sel == this || sel == null || !sel.IsInteractable() || sel.navigation.mode == Navigation.Mode.None) continue;
            var selRect = sel.transform as RectTransform;
            var centre = selRect != null ? (Vector3)selRect.rect.center : Vector3.zero;
            var toSel = sel.transform.TransformPoint(centre) - from;
            float dot = Vector3.Dot(dir, toSel);
            if (dot <= 0f) continue;
            float score = dot / toSel.sqrMagnitude;
            if (score > best)
            {
                best = score;
                bestPick = sel;
            }
        }
        return bestPick;
    }

    static Vector3 EdgePoint(RectTransform rect, Vector2 dir)
    {
        if (rect == null) return Vector3.zero;
        if (dir != Vector2.zero) dir /= Mathf.Max(Mathf.Abs(dir.x), Mathf.Abs(dir.y));
        var r = rect.rect;
        return r.center + Vector2.Scale(r.size, dir * 0.5f);
    }
}

public class Button : Selectable, IPointerClickHandler, ISubmitHandler
{
    [Serializable] public class ButtonClickedEvent : UnityEvent { }

    ButtonClickedEvent m_OnClick = new();

    public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

    /// <summary>A left click on an active, interactable button calls the onClick listeners.</summary>
    public virtual void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left) Press();
    }

    public virtual void OnSubmit(BaseEventData eventData) => Press();

    void Press()
    {
        if (IsActive() && IsInteractable()) m_OnClick.Invoke();
    }
}

public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
{
    [Serializable] public class ToggleEvent : UnityEvent<bool> { }

    [SerializeField] bool m_IsOn;
    ToggleEvent m_OnValueChanged = new();

    public ToggleEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
    public bool isOn { get => m_IsOn; set => Set(value, true); }

    public void SetIsOnWithoutNotify(bool value) => Set(value, false);

    public virtual void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left) Flip();
    }

    public virtual void OnSubmit(BaseEventData eventData) => Flip();

    void Flip()
    {
        if (IsActive() && IsInteractable()) isOn = !isOn;
    }

    void Set(bool value, bool notify)
    {
        // This stub has no ToggleGroup or checkmark graphic. Unity's Toggle here also updates its
        // group and its graphic, while this one only stores the value and notifies.
        if (m_IsOn == value) return;
        m_IsOn = value;
        if (notify) m_OnValueChanged.Invoke(value);
    }
}

/// <summary>A value kept between minValue and maxValue, rounded when wholeNumbers is set.</summary>
public class Slider : Selectable
{
    [Serializable] public class SliderEvent : UnityEvent<float> { }

    [SerializeField] float m_MinValue;
    [SerializeField] float m_MaxValue = 1f;
    [SerializeField] bool m_WholeNumbers;
    [SerializeField] float m_Value;
    SliderEvent m_OnValueChanged = new();

    public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

    public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value, true); } }
    public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value, true); } }
    public bool wholeNumbers { get => m_WholeNumbers; set { m_WholeNumbers = value; Set(m_Value, true); } }

    public virtual float value
    {
        get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value;
        set => Set(value, true);
    }

    public float normalizedValue
    {
        get => Mathf.Approximately(m_MinValue, m_MaxValue) ? 0f : Mathf.InverseLerp(m_MinValue, m_MaxValue, value);
        set => this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value);
    }

    public virtual void SetValueWithoutNotify(float input) => Set(input, false);

    void Set(float input, bool notify)
    {
        float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
        if (m_WholeNumbers) v = Mathf.Round(v);
        if (m_Value == v) return;
        // Unity's Slider also moves its fill and handle after storing the value. This stub has
        // neither, so only the stored value and the event change.
        m_Value = v;
        if (notify) m_OnValueChanged.Invoke(v);
    }
}
