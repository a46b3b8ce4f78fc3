/*
 * A percentage slider that shows its value as a percent and tints its fill. LinkPreference loads a
 * saved PlayerPrefs float. User changes write the value back, apply the preference, and then call
 * the optional delegate.
 */
using UnityEngine;
using UnityEngine.UI;

public class BasicSlider : MonoBehaviour
{
	public Text keyLabel;
	public Text valueLabel;
	public Slider slider;
	public Image fillImage;
	private string linkedPreferenceString;
	private bool isInitializing;
	private Color lowValueColor = new Color(0.9f, 0.9f, 0.9f, 1f);
	private Color highValueColor = new Color(0.2f, 0.8f, 1f, 1f);

	public OnChanged onChangedDelegate;


    public delegate void OnChanged(float value);


	public void LinkPreference(string prefString)
	{
		linkedPreferenceString = prefString;
		InitializeValue(PlayerPrefs.GetFloat(prefString));
	}



	public void InitializeValue(float value)
	{
		// The flag makes OnSliderChanged ignore the change event raised by setting the value in
		// code, so loading a value never writes it back.
		isInitializing = true;
		slider.value = value;
		UpdateDisplay();
		isInitializing = false;
	}



	public virtual void UpdateDisplay()
	{
		// Treats the slider value as a percentage. For example, 50 becomes 0.5, which is shown as
		// a percent and blends the two fill colours halfway.
		valueLabel.text = TextDisplay.Percent(slider.value * 0.01f);
		fillImage.color = Color.Lerp(lowValueColor, highValueColor, slider.value * 0.01f);
	}



	public void OnSliderChanged()
	{
		if (isInitializing)
		{
			return;
		}

		UpdateDisplay();

		// Only linked sliders persist their value, and each one is saved before Preferences.Apply
		// reads it.
		if (linkedPreferenceString != null)
		{
			PlayerPrefs.SetFloat(linkedPreferenceString, slider.value);			
			Preferences.Apply(linkedPreferenceString);
		}

		if (null != onChangedDelegate)
		{
			onChangedDelegate(slider.value);
		}
	}
}
