/*
 * Shows one research item's label, a "completed/max" counter and a slider that eases toward the
 * completion fraction. While enabled it listens to the game manager's research-changed delegate
 * and refreshes only when the changed item is the one shown. LoadResearch switches items and sets
 * the slider at once instead of easing.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResearchProgressDisplay : MonoBehaviour {
    public Text researchLabel;
    public Text counter;
    public Slider progressSlider;
    public ItemType researchItem;
    float displayedProgress;
    float targetProgress;

    void OnEnable(){
        GameManager.Instance.onResearchChangedDelegate += OnResearchChanged;
    }

    void Update(){
        // The lerp factor is menu delta time times 10, so each frame closes a share of the gap; at
        // 0.016 s that is about 16% of what remains.
        displayedProgress = Mathf.Lerp(displayedProgress, targetProgress, TimeManager.deltaMenuTime * 10.0f);
        // Lerp only approaches the target and never lands on it, so within 0.01 the value snaps to
        // the target.
        if(Mathf.Abs(displayedProgress - targetProgress) < 0.01f){
            displayedProgress = targetProgress;
        }
        progressSlider.value = displayedProgress;
    }

    public void OnResearchChanged(ItemType modifiedResearchitem){
        if(modifiedResearchitem == researchItem){
            UpdateDisplay();
        }
    }

    public void LoadResearch(ItemType researchItemToLoad){
        researchItem = researchItemToLoad;
        UpdateDisplay();
        // Setting the displayed value straight away stops the slider from animating out of the
        // previous item's progress.
        displayedProgress = targetProgress;
        progressSlider.value = displayedProgress;
    }

    public void UpdateDisplay(){
        researchLabel.text = TextDisplay.GetLabel(researchItem);
        if(Research.IsCompleted(researchItem)) {
            counter.text = TextDisplay.Text("ResearchComplete");
            targetProgress = 1.0f;
            progressSlider.value = 1.0f;
        } else {
            int numCompleted = GameManager.Instance.researchInventory.Count(researchItem);
            int maxCount = Research.MaxCountForResearchType(researchItem);
            // A zero maximum becomes 1 to avoid dividing by zero, so 0 completed shows "0/1" and
            // progress 0.
            if(maxCount == 0){
                maxCount = 1;
            }
            counter.text = string.Format("{0}/{1}", numCompleted, maxCount);
            targetProgress = (float)numCompleted / (float)maxCount;
        }
    }

    void OnDisable(){
        GameManager.Instance.onResearchChangedDelegate -= OnResearchChanged;
    }
}
