using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TutorialPanel : MenuPanel {

	static TutorialManager tm{
		get{
			return TutorialManager.Instance;
		}
	}

	public RectTransform rootTransform;
	public TextMeshProUGUI instructionText;
	public TextMeshProUGUI controlIconPrompt;
	public Image checkmark;
	public RectTransform checkmarkTransform;
	public RectTransform victoryConditionsSection;
	public InteractiveMenuElement confirmButton;
	public Image confirmExtraGlow;
	public VictoryConditionListButton victoryConditionListItem;
	public static float checkmarkFadeInDuration = 0.3f;
	public static float checkmarkBounceDuration = 0.75f;
	public static float completionAnimationDuration = 1.5f;
	public static float completionConfirmTimer = 1.5f;
	public static float flashDuration = 0.75f;
	public static float flashRate = 10f;
	private static Color headerNormal = Utility.Color256(184, 231, 255, 90);
	private static Color headerFlash = new Color(0f, 1f, 0.75f, 0.75f);

	public bool isReadyToAdvance;

	private float advanceGlowAnimation;
	private float advanceGlowValue;

	public float completedAnimationTimer;
	const bool shouldAnimate = false;

	TutorialState currentState;
	bool currentDisplayState;

	void Awake(){
		confirmButton.onSelectedDelegate += OnAdvancePressed;
		confirmButton.SetDisabledState(true);
		confirmButton.ApplyStateAnimation();

		controlIconPrompt.enabled = false;
	}

	void Update(){
		//Panels can keep updating when they're hidden, to be smooth as they animate
		if(completedAnimationTimer > 0){
			completedAnimationTimer += TimeManager.deltaMenuTime;
			if(completedAnimationTimer >= completionAnimationDuration){
				completedAnimationTimer = 0;
			}
		}

		if(isReadyToAdvance){
			advanceGlowAnimation += TimeManager.deltaMenuTime;
			// Sine is mapped from -1..1 to 0..1, giving a glow that cycles once per second; e.g.
			// at 0.25s the value is 1, at 0.75s it is 0.
			advanceGlowValue = Mathf.InverseLerp(-1f, 1f, Mathf.Sin(advanceGlowAnimation * Mathf.PI * 2f));
		}

		UpdateDisplay();
	}

	public override void Show(){
		base.Show();
		Menu.Instance.milestonePanel.RebuildTutorialConditions();
		BuildActionPanel.SetStale(BuildActionPanel.staleFlagTutorial);
	}

	public override void Hide(){
		// Only a hide while visible counts as a dismissal, so repeated Hide calls on a hidden
		// panel are not recorded.
		if(IsVisible()){
			//Remember that the player has dismissed this panel once
			TutorialManager.Instance.hasDismissedTutorialPanel = true;
		}

		base.Hide();
		Menu.Instance.milestonePanel.RebuildTutorialConditions();
		BuildActionPanel.SetStale(BuildActionPanel.staleFlagTutorial);
	}

	public void RebuildVictoryConditions(){
		victoryConditionListItem.LoadSingleRequirement(TutorialManager.Instance.CurrentTutorialConditions());
		victoryConditionListItem.mainLabel.text = TextDisplay.HeaderLabelForTutorialState(TutorialManager.Instance.currentState);
		victoryConditionListItem.UpdateDisplay();
	}

	public void UpdateDisplayForConditions(){
		victoryConditionListItem.UpdateDisplay();
	}

	public void UpdateDisplay(){
		// With a 0.75s bounce, progress reaches 1 at 0.75s; the bounce peaks at 14 units twice per
		// cycle and the second half is damped to 40%.
		float progress = Mathf.InverseLerp(0, checkmarkBounceDuration, completedAnimationTimer);
		float bounceOffset = Mathf.Abs(Mathf.Sin(progress * Mathf.PI * 2f)) * 14;
		if(progress > 0.5f){
			bounceOffset *= 0.4f;
		}

		if(currentState == TutorialState.FinishTutorial || currentState == TutorialState.WelcomeMessage){
			checkmark.sprite = IconManager.Instance.satisfactionCheckmark;
		}else{
			checkmark.sprite = IconManager.Instance.advanceTutorial;
		}

		// The prompt lookup runs only when the ready state changes, not every frame.
		if(isReadyToAdvance != currentDisplayState){
			currentDisplayState = isReadyToAdvance;

			//Try to show the inline control prompt
			string iconLookup;
			if(isReadyToAdvance && InputDisplay.TryGetSpriteText(c.userInput.activeActionSet.AdvanceTutorial, out iconLookup)){
				controlIconPrompt.text = iconLookup;
				controlIconPrompt.enabled = true;
			}else{
				controlIconPrompt.enabled = false;
			}
		}

		if (isReadyToAdvance) {
			checkmark.color = Color.white;
			checkmarkTransform.anchoredPosition = new Vector2(0, bounceOffset);
			confirmButton.SetDisabledState(false);
			// With directional navigation the glow follows the highlight, otherwise it stays on
			// whenever the step can be advanced.
			if (c.userInput.menuNavigationMode == MenuNavigationMode.DirectionalNavigation) {
				confirmExtraGlow.enabled = confirmButton.isHighlighted;
			} else {
				confirmExtraGlow.enabled = true;
			}
			confirmExtraGlow.color = Color.Lerp(Color.clear, new Color(0f, 0.75f, 1f, 1f), advanceGlowValue);
			// The checkmark pulses between 30 and 38 units in step with the glow value.
			float pulseOffsetSize = Mathf.Lerp(30, 38, advanceGlowValue);
			checkmarkTransform.sizeDelta = new Vector2(pulseOffsetSize, pulseOffsetSize);
		} else {
			checkmark.color = new Color(0.8f, 0.8f, 0.8f, 0.5f);
			confirmButton.SetDisabledState(true);
			confirmExtraGlow.enabled = false;
		}
	}

	public void ReEnable(){
		// A countdown of zero or more means an assessment is already pending, so this returns
		// without restarting it.
		if(GameManager.Instance.tutorialAssessCountdown >= 0){
			return;
		}
		GameManager.Instance.tutorialAssessCountdown = 0.25f;
	}

	//Functions like preferences, but shortcuts to some of the functionality without a full state change
	public void DisableFromPreferences(){
		if(IsVisible()){
			Hide();
		}
	}

	public void OnAdvancePressed(InteractiveMenuElement element){
		// Cleared first so the glow and confirm button turn off before the tutorial manager moves
		// to the next state.
		isReadyToAdvance = false;
		tm.hasConfirmedCompletionOfCurrentStep = true;
		if (tm.currentState == TutorialState.FinishTutorial) {
			tm.currentState = TutorialState.Completed;
			tm.hasCompletedTutorial = true;
			Hide();
			Menu.Instance.milestonePanel.RebuildVictoryConditions();
		} else {
            if (tm.currentState == TutorialState.WelcomeMessage) {
                tm.hasShownWelcome = true;
			}
			// Focus and selection are cleared so the next step does not start with this panel's
			// confirm button still selected.
			MenuPanel.c.menuPanelWithFocus = null;
			MenuPanel.c.SetSelectedMenuElement(null);
			TutorialManager.Instance.AssessState();
		}
	}

	public void TryDisplay(TutorialState nextState){
		//Skip display and don't take any action for the purpose of assessment - this is usually about
		//scrubbing a previous tutorial which hasn't finished animating
		if(GameManager.Instance.tutorialAssessCountdown > 0){
			return;
		}

		if(!TutorialManager.ShouldDisplay()){
			DisableFromPreferences();
			return;
		}

		Show();

		//CASE 1: Not displayed, need the animate in fresh
		if(currentState == TutorialState.None){
			AnimateIn(nextState);
			return;
		}

		//CASE 2: Transition to a final state (no longer needed) - animate a fade / scale down
		if(nextState == TutorialState.None){
			Hide();
			return;
		}

		//CASE 3: Transitioning from one active stage to another
		AnimateIn(nextState);
		return;
	}

	public void MarkComplete(){
	}
		
	//Immediately changes the text and begins the process of animating checkmarks in
	void AnimateIn(TutorialState state){
		currentState = state;

		completedAnimationTimer = 0;

		//By default, show the proper text and the next button
		instructionText.text = TutorialManager.TutorialInstructions(state);

		UpdateDisplay();
		Show();
		tm.OnFullyAnimatedIn();

		// These two states have no task to finish, so they can be confirmed straight away.
		if (state == TutorialState.FinishTutorial || state == TutorialState.WelcomeMessage) { // just go to next
			SetReadyToAdvance();
		}
	}

	public void SetReadyToAdvance(){
		isReadyToAdvance = true;
	}

	public override void Navigate(MoveDirection moveDirection) {
		// While ready, navigation is held on the confirm button so directional input cannot move
		// selection away from it.
		if(MenuPanel.c.selectedMenuElement == confirmButton.gameObject && isReadyToAdvance) {
			// No need to navigate from here
		} else {
			base.Navigate(moveDirection);
		}
	}
}
