/*
 * Base Selectable for menu controls. It routes cursor presses, hovers, drags and EventSystem
 * submit, select, move and cancel events into one flow. That flow mirrors the disabled, selected
 * and highlighted states onto two optional HighlightAnimators, and plays sounds, shows tooltips
 * and invokes delegates. A press arms isListeningForClick, and a release only fires OnClick while
 * it is still armed; hover-out disarms it. Passthrough flags forward hover and click calls to the
 * nearest ancestor element first. Selection is reported to SingleSelectionManager, and the element
 * being dragged is tracked on CustomCursor.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using static UnityEngine.UI.CanvasScaler;

public class InteractiveMenuElement : Selectable, IBeginDragHandler, IDragHandler, IEndDragHandler, ISubmitHandler, ICancelHandler
{
	public delegate void InteractiveMenuDelegate(InteractiveMenuElement element);
	public delegate void CursorPressStateDelegate(InteractiveMenuElement element, bool state);
	public delegate void OnMoveDelegate(MoveDirection moveDirection);

	/// <summary>
	/// These properties change only through SetDisabledState, SetSelectionState and
	/// SetHighlightState, which also push the value to both animators.
	/// </summary>
	public bool isDisabled { get; private set; }
	public bool isSelected { get; private set; }
	public bool isHighlighted { get; private set; }

	public bool isClickable;
	[NonSerialized]
	public bool isListeningForClick;
	public HighlightAnimator highlightAnimator;
	public HighlightAnimator backgroundAnimator;
	
	public InteractiveMenuDelegate onSelectedDelegate;
	public InteractiveMenuDelegate secondaryClickDelegate;
	public InteractiveMenuDelegate onHoverDelegate;
	public InteractiveMenuDelegate onHoverOutDelegate;
	public InteractiveMenuDelegate onCancelDelegate;
	public CursorPressStateDelegate primaryClickStateDelegate;
	public CursorPressStateDelegate secondaryClickStateDelegate;
	public OnMoveDelegate onMoveDelegate;

	/// <summary>
	/// When set, hover or click calls are also forwarded to the nearest InteractiveMenuElement
	/// above this one; SetPassthrough sets both at once.
	/// </summary>
	public bool isHoverPassthrough;
	public bool isClickPassthrough;

    [NonSerialized]
    public string defaultHoverText;

    public virtual void Init() { }

    protected override void Awake()
    {
        // Applies the animators' current progress at once so the initial look is correct before
        // any update runs.
        if (null != highlightAnimator)
        {
			highlightAnimator.isCursorHighlight = true;
			highlightAnimator.UpdateFromProgress();
		}
        if (null != backgroundAnimator)
        {
			backgroundAnimator.UpdateFromProgress();
		}
    }

    public void OnCursorHover()
    {
        OnHover();
    }

    public void OnCursorHoverOut()
    {
        OnHoverOut();
    }

	public void OnCursorPress()
	{
        if (isClickPassthrough)
        {
			// The search starts at the parent, so the element never finds itself. Forwarding
			// happens before the disabled check, so a disabled child still passes presses up.
			InteractiveMenuElement parentIME = transform.parent.GetComponentInParent<InteractiveMenuElement>();
			if (null != parentIME)
			{
				parentIME.OnCursorPress();
			}
		}

		// Disabled or unclickable elements give no delegate call, sound or armed click.
		if( isDisabled || !isClickable )
		{
			return;
		}

        primaryClickStateDelegate?.Invoke(this, true);
		SoundManager.PlayInterfaceSoundEffect( SoundEffectType.ButtonPressDown );
        isListeningForClick = true;
        if (null != backgroundAnimator)
        {
			// Shows the pressed look while the button is held; OnCursorRelease clears it.
			backgroundAnimator.isSelected = true;
		}
	}

    /// <summary>
    /// Works like OnCursorPress but leaves the background animator alone.
    /// </summary>
    public void OnSecondaryClickDown()
    {
        if (isClickPassthrough)
        {
			InteractiveMenuElement parentIME = transform.parent.GetComponentInParent<InteractiveMenuElement>();
			if (null != parentIME)
			{
				parentIME.OnSecondaryClickDown();
			}
		}

		if( isDisabled || !isClickable )
		{
			return;
		}

		secondaryClickStateDelegate?.Invoke(this, true);
		SoundManager.PlayInterfaceSoundEffect( SoundEffectType.ButtonPressDown );
		isListeningForClick = true;
	}

	public void OnCursorRelease()
	{
        if (isClickPassthrough)
        {
			InteractiveMenuElement parentIME = transform.parent.GetComponentInParent<InteractiveMenuElement>();
			if (null != parentIME)
			{
				parentIME.OnCursorRelease();
			}
		}

        // Unlike the press, the release notifies the delegate and clears the pressed look even
        // when the element is disabled or unclickable, so the pressed look cannot stick.
        primaryClickStateDelegate?.Invoke(this, false);

        if (null != backgroundAnimator)
        {
			backgroundAnimator.isSelected = false;
		}
        
        if (isListeningForClick)
        {
			SoundManager.PlayInterfaceSoundEffect( SoundEffectType.ButtonPressUp );
			isListeningForClick = false;
			OnClick();
		}
	}

    public void OnSecondaryClickUp()
    {
        if (isClickPassthrough)
        {
			InteractiveMenuElement parentIME = transform.parent.GetComponentInParent<InteractiveMenuElement>();
			if (null != parentIME)
			{
				parentIME.OnSecondaryClickUp();
			}
		}
        // Here, unlike in OnCursorRelease, a disabled or unclickable element skips the delegate
        // too.
        if (isDisabled || !isClickable)
        {
            return;
        }

        secondaryClickStateDelegate?.Invoke(this, false);

        if (isListeningForClick)
        {
			SoundManager.PlayInterfaceSoundEffect( SoundEffectType.ButtonPressUp );
			isListeningForClick = false;
			OnSecondaryClick();
		}
	}

	public virtual void OnHover()
	{
        if (isHoverPassthrough)
        {
			InteractiveMenuElement parentIME = transform.parent.GetComponentInParent<InteractiveMenuElement>();
			if (null != parentIME)
			{
				parentIME.OnHover();
			}
		}

		SetHighlightState(true);
        // The tooltip, sound and delegate follow the highlight change; OnSelect also routes here,
        // so controller focus behaves like a mouse hover.
        if ( null != defaultHoverText )
		{
			Menu.Instance.ShowTooltip( defaultHoverText );
		}
		SoundManager.PlayInterfaceSoundEffect( SoundEffectType.ObjectHover );
        onHoverDelegate?.Invoke(this);
	}

	public virtual void OnHoverOut()
	{
        if (isHoverPassthrough)
        {
			InteractiveMenuElement parentIME = transform.parent.GetComponentInParent<InteractiveMenuElement>();
			if (null != parentIME)
			{
				parentIME.OnHoverOut();
			}
		}

		SetHighlightState(false);
		// Leaving the element disarms any pending click here and, with click passthrough, on the
		// parent too, so neither fires on a later release.
		isListeningForClick = false;
        if (isClickPassthrough)
        {
			InteractiveMenuElement parentIME = transform.parent.GetComponentInParent<InteractiveMenuElement>();
			if (null != parentIME)
			{
				parentIME.isListeningForClick = false;
			}
		}

        // A selected element keeps its background selected look; only the pressed look of an
        // unselected element is cleared.
        if ( null != backgroundAnimator && !isSelected )
        {
			backgroundAnimator.isSelected = false;
		}

		// Both tooltips are hidden on every hover-out, whatever showed them.
		Menu.Instance.HideTooltip();
		Menu.Instance.itemTooltipPanel.Hide();
        onHoverOutDelegate?.Invoke(this);
	}

	public virtual void OnClick()
	{
        onSelectedDelegate?.Invoke(this);
    }

	public virtual void OnSecondaryClick()
	{
        secondaryClickDelegate?.Invoke(this);
        // Resetting the cursor's cancel tracker to None makes its DidClick return false for this
        // same press.
        if (null != secondaryClickDelegate) {
            CustomCursor.Instance.userInput.inputStateTrackerCancel.Reset();
        }
    }

	public virtual void SetDisabledState(bool nextState)
	{
		isDisabled = nextState;
		if (null != highlightAnimator)
        {
			highlightAnimator.isDisabled = nextState;
		}
		if (null != backgroundAnimator)
        {
			backgroundAnimator.isDisabled = nextState;
		}
	}

	public void CompleteAnimations()
	{
		if (null != highlightAnimator)
		{
			highlightAnimator.CompleteAnimations();
		}
		if (null != backgroundAnimator)
		{
			backgroundAnimator.CompleteAnimations();
		}
	}

	public void JumpToHighlightState(bool state)
	{
		if (null != highlightAnimator)
		{
			highlightAnimator.JumpToHighlightState(state);
		}
		if (null != backgroundAnimator)
		{
			backgroundAnimator.JumpToHighlightState(state);
		}
	}

	public void ResetStateAnimation()
	{
		if (null != highlightAnimator)
		{
			highlightAnimator.Reset();
		}
		if (null != backgroundAnimator)
		{
			backgroundAnimator.Reset();
		}
	}

	public void ApplyStateAnimation()
	{	if (null != highlightAnimator)
		{
			highlightAnimator.UpdateFromProgress();
		}
		if (null != backgroundAnimator)
		{
			backgroundAnimator.UpdateFromProgress();
		}
	}

    public void SetHideSelectionState(bool nextState)
    {
		if ( null != highlightAnimator )
		{
			highlightAnimator.hideSelectedState = nextState;
		}
		if ( null != backgroundAnimator )
		{
			backgroundAnimator.hideSelectedState = nextState;
		}
	}

	public virtual void SetSelectionState(bool nextState)
	{
		isSelected = nextState;
		
		if (null != highlightAnimator)
        {
			highlightAnimator.isSelected = nextState;
		}
		if (null != backgroundAnimator)
        {
			backgroundAnimator.isSelected = nextState;
		}

        // Selection state is also registered with SingleSelectionManager; OnDestroy removes it
        // again if the element is still selected.
        SingleSelectionManager.SetSelectionState( this, nextState );
	}

	public void SetHighlightState(bool nextState)
	{
		isHighlighted = nextState;
		
		if (null != highlightAnimator)
        {
			highlightAnimator.isHighlighted = nextState;
		}
		if (null != backgroundAnimator)
        {
			backgroundAnimator.isHighlighted = nextState;
		}
	}

	void OnApplicationFocus(bool hasFocus)
	{
		// Losing application focus counts as a hover-out, clearing the highlight, tooltips and any
		// armed click.
		if (!hasFocus )
		{
			OnHoverOut();
		}
	}

	public void ResetHighlights()
	{
		SetSelectionState(false);
		SetHighlightState(false);
	}

	/// <summary>
	/// Base elements hold no object, so this always returns false; subclasses override it.
	/// </summary>
	public virtual bool IsLoadedWithObject(object obj)
	{
		return false;
	}

	public virtual void OnBeginDrag(PointerEventData eventData)
	{
		// The dragged element is recorded on the cursor until FinishDrag clears it.
		CustomCursor.Instance.draggedMenuElement = this;
	}

	public virtual void OnDrag(PointerEventData eventData)
	{
		
	}

	public virtual void OnEndDrag(PointerEventData eventData)
	{
		FinishDrag();
	}

	void FinishDrag()
	{
		// Clears both drag fields, refreshes the cursor icons and lets the menu recheck hotbar
		// visibility.
		CustomCursor.Instance.draggedMenuElement = null;
		CustomCursor.Instance.draggedItem = default(EntityId);
		Menu.Instance.cursorDisplay.UpdateCursorIcons();
		Menu.Instance.hideHotbarOnDragEnd = false;
		Menu.Instance.TestHotbarVisibility();
	}

	protected override void OnDisable()	
	{
		// An element disabled mid-drag ends that drag, so the cursor does not keep a reference to
		// a hidden element.
		if (null != CustomCursor.Instance && CustomCursor.Instance.draggedMenuElement == this)
		{
			FinishDrag();
		}

        // A selected element that is being hidden snaps its highlight off, resets its animation,
        // releases cursor selection and runs hover-out before the base class disables it.
        if( CustomCursor.IsCurrentlySelected( this.gameObject ) )
        {
			JumpToHighlightState(false);
			ResetStateAnimation();
			CustomCursor.Instance.SetSelectedMenuElement(null);
			OnHoverOut();
        }

        base.OnDisable();	
	}

	// Usually during keyboard/controller interaction
	public void OnSubmit(BaseEventData eventData)
	{
		// Only isDisabled blocks a submit; isClickable is not checked on this path.
		if (isDisabled)
		{
			return;
		}

		OnClick();
	}

	public override void OnDeselect(BaseEventData eventData)
	{
		// Controller focus loss is mapped to hover-out so the highlight and tooltips clear.
		base.OnDeselect(eventData);
		OnHoverOut();
	}

	public override void OnSelect(BaseEventData eventData)
	{
		base.OnSelect(eventData);
		OnHover();
	}

	public override void OnMove(AxisEventData eventData)
	{
		// A move delegate, when set, replaces all other navigation.
		if (null != onMoveDelegate)
		{
			onMoveDelegate(eventData.moveDir);
			return;
		}

		// Direct children of the background panel root navigate by screen position. The exception
		// is moving down from the milestone panel, which jumps to the build action panel's focused
		// selectable when it has one.
		if ( transform.parent == Menu.Instance.backgroundPanelRoot.transform )
		{
			if ( eventData.moveDir == MoveDirection.Down 
				&& gameObject == Menu.Instance.milestonePanel.gameObject )
			{
				GameObject navMove = Menu.Instance.buildActionPanel.selectableWithFocus;
				if ( null != navMove )
				{
					CustomCursor.Instance.SetSelectedMenuElement( navMove );
				} else
				{
					base.OnMove(eventData);
				}
			} else
			{
				NavigationUtility.NavigateUsingScreenPosition(transform, eventData.moveDir);
			}
		} else
		{
			base.OnMove(eventData);
		}
	}

	protected override void OnDestroy()
	{
		// Unregisters a still-selected element so SingleSelectionManager is not left pointing at a
		// destroyed object.
		if (isSelected)
		{
			SingleSelectionManager.SetSelectionState( this, false );
		}
		base.OnDestroy();
	}

	// Usually indicated by hitting the B key or right click and hold.
	public void OnCancel(BaseEventData eventData)
	{
        // Cancel is resolved in order: the element's own delegate, then navigation back to a
        // parent element that accepts cursor navigation, then bubbling the cancel event up the
        // hierarchy from the parent.
        if (null != onCancelDelegate)
        {
            onCancelDelegate(this);
        }
		else 
        {
			InteractiveMenuElement parentMenuElement = transform.parent.GetComponentInParent<InteractiveMenuElement>();
			if (NavigationUtility.AcceptsCursorNavigation(parentMenuElement))
			{
				NavigationUtility.NavigateBackToParent(parentMenuElement);
			} 
            else 
            {
				ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, eventData, ExecuteEvents.cancelHandler);
			}
		}
	}

	/// <summary>
	/// The sender is ignored and no disabled check is made; this just runs this element's click.
	/// </summary>
	public void RemoteTrigger(InteractiveMenuElement sender)
	{
		OnClick();
	}

	public virtual bool AcceptsSecondaryClick()
	{
		return true;
	}

	public bool AcceptsCursorNavigation()
	{
		return NavigationUtility.AcceptsCursorNavigation(this);
	}

	public void SetPassthrough(bool next)
	{
        isHoverPassthrough = next;
		isClickPassthrough = next;
	}

	public void RemoveNavigation()
	{
		// Navigation mode None stops the Selectable from taking part in automatic keyboard and
		// controller navigation.
		Navigation noneNavigation = new Navigation();
        noneNavigation.mode = Navigation.Mode.None;
		navigation = noneNavigation;
	}
}
