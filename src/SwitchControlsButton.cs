using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A button that flips a logic switch by hand and shows whether it is on.
/// </summary>
public class SwitchControlsButton : MonoBehaviour
{
    public InteractiveMenuElement switchButton;
    public Text stateLabel;

    LogicStructure switchable;

    protected void Awake()
    {
        switchButton.onSelectedDelegate += OnSwitchPressed;
    }

    public void LoadSwitch(LogicStructure logicStructure)
    {
        switchable = logicStructure;
        UpdateDisplay();
    }

    protected void Update()
    {
        UpdateDisplay();
    }

    /// <summary>
    /// The state is read from the switch every frame, so it follows changes made elsewhere.
    /// </summary>
    void UpdateDisplay()
    {
        if (null == switchable)
        {
            return;
        }
        bool state = switchable.DisplayedState();
        if (switchButton.isSelected != state)
        {
            switchButton.SetSelectionState(state);
        }
        if (null != stateLabel)
        {
            stateLabel.text = TextDisplay.LabelForBoolActiveState(state);
        }
    }

    void OnSwitchPressed(InteractiveMenuElement element)
    {
        if (null != switchable && !switchable.isBeingRemoved)
        {
            switchable.ManuallyActivate();
        }
    }
}
