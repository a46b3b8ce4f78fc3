/*
 * Spins an image continuously and pulses its scale on a sine wave, both using menu time.
 * scaleProgress wraps within 0..1, giving one pulse every 1/scaleSpeed seconds. Scale runs between
 * 1-scaleAmount and 1+scaleAmount, for example 0.8 to 1.2 for 0.2.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageRotator : MonoBehaviour
{	
    public Image image;
    public float rotationSpeed;
    public float scaleSpeed;
    public float scaleAmount;
    float scaleProgress;

    void Update()
    {   
		RectTransform rect = image.rectTransform;
        scaleProgress += TimeManager.deltaMenuTime * scaleSpeed;
        scaleProgress %= 1.0f;
        rect.Rotate(0, 0, TimeManager.deltaMenuTime * rotationSpeed);

        float s = Mathf.Sin(scaleProgress * Mathf.PI * 2) * scaleAmount;
        float scale = 1 + s;
        rect.localScale = new Vector3(scale,scale,scale);
    }
}
