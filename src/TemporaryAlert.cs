using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// A short world message, such as coins gained, that rises from an entity, fades and goes back to
/// Menu's pool.
/// </summary>
public class TemporaryAlert : WorldspaceAlert
{
    public Image iconImage;
    public TextMeshProUGUI label;

    const float lifetime = 1.5f;
    const float riseDistance = 1f;

    float age;
    Vector3 baseOffset;

    /// <summary>
    /// Starts the alert afresh, rising above the entity it follows.
    /// </summary>
    public void FormatForCoinGain()
    {
        ResetState();
        LoadDefaults();
        age = 0f;
        baseOffset = new Vector3(0f, 1.5f, 0f);
        worldspaceOffset = baseOffset;
        gameObject.SetActive(true);
    }

    public override void UpdateDisplay()
    {
        age += TimeManager.deltaMenuTime;
        float t = Mathf.Clamp01(age / lifetime);
        worldspaceOffset = baseOffset + new Vector3(0f, riseDistance * t, 0f);
        alpha = 1f - t * t;
        base.UpdateDisplay();
        if (t >= 1f)
        {
            Menu.Instance.temporaryAlertPool.TryReturnToPool(this);
        }
    }
}
