/*
 * Sets the text of a legacy UI Text, a TextMeshPro label, or both on the same object from a
 * localization key each time the object is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalizedLabel : MonoBehaviour {
    public string localizationKey;

    private Text linkedText;
    private TMPro.TextMeshProUGUI linkedLabel;

    /// <summary>
    /// Components are looked up once here, and Awake runs before the first OnEnable.
    /// </summary>
    void Awake() {
        if (null == linkedText) {
            linkedText = gameObject.GetComponent<Text>();
        }
        
        if (null == linkedLabel) {
            linkedLabel = gameObject.GetComponent<TMPro.TextMeshProUGUI>();
        }
    }

    void OnEnable() {
        if (null != linkedText) {
            linkedText.text = TextDisplay.Text(localizationKey);
        }

        if (null != linkedLabel) {
            linkedLabel.text = TextDisplay.Text(localizationKey);
        }
    }
}
