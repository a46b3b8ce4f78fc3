/*
 * Row with a label and an inner button. A click runs the base OnClick, then buttonClickResponder,
 * then buttonFormatter, so the formatter sees the state the responder left.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SpacerButton : InteractiveMenuElement {
    public delegate void SpacerButtonDelegate(SpacerButton button);
    [System.NonSerialized]
    public SpacerButtonDelegate buttonClickResponder;
    [System.NonSerialized]
    public SpacerButtonDelegate buttonFormatter;
    public TextMeshProUGUI spacerLabel;
    public InteractiveMenuElement button;
    public Image buttonImage;

    protected override void Awake() {
        base.Awake();
        // The inner button must be assigned before Awake, since the click handler is attached
        // here.
        button.onSelectedDelegate += OnButtonClick;
    }

    void OnButtonClick(InteractiveMenuElement sender){
        OnClick();
        buttonClickResponder?.Invoke(this);
        UpdateDisplay();
    }
    
    public void UpdateDisplay(){
        buttonFormatter?.Invoke(this);
    }
}
