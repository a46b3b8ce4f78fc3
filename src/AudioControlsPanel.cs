/*
 * Options panel with five volume sliders, each linked to a named preference on Awake. It is an
 * exclusive permanent modal that blocks the world cursor, and going back runs the Options menu
 * function. Pressing left or right while a slider is selected changes its value instead of moving
 * focus.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AudioControlsPanel : MenuPanel
{
	public BasicSlider masterVolume;

	public BasicSlider musicVolume;

	public BasicSlider ambientSoundVolume;

	public BasicSlider soundEffectVolume;

	public BasicSlider interfaceVolume;

	public UnityEngine.UI.Button confirmButton;

	protected void Awake()
	{
		masterVolume.LinkPreference("PrefAudioMasterVolume");
		musicVolume.LinkPreference("PrefAudioMusicVolume");
		ambientSoundVolume.LinkPreference("PrefAudioAmbientSoundVolume");
		soundEffectVolume.LinkPreference("PrefAudioSoundEffectVolume");
		interfaceVolume.LinkPreference("PrefAudioInterfaceVolume");
		blocksWorldCursor = true;
	}

	public override void NavigateBack()
	{
		OnBackButtonPressed();
	}

	public void OnBackButtonPressed()
	{
		Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.Options);
	}

	public override MenuClassification IsModal()
	{
		return MenuClassification.ModalExclusivePermanent;
	}

	public override void Navigate(MoveDirection moveDirection)
	{
		if ((moveDirection == MoveDirection.Left || moveDirection == MoveDirection.Right) && null != c.selectedMenuElement && c.selectedMenuElement.TryGetComponent<UnityEngine.UI.Slider>(out var component))
		{
			// Each press moves one twentieth of the range. Example: a 0–100 slider moves by 5,
			// while a whole-number slider whose range is under 20 steps by 1.
			float num = (component.maxValue - component.minValue) / 20f;
			if (num < 1f && component.wholeNumbers)
			{
				num = 1f;
			}
			if (moveDirection == MoveDirection.Left)
			{
				component.value -= num;
			}
			else
			{
				component.value += num;
			}
		}
		else
		{
			NavigationUtility.NavigateToAnySelectableChild(base.transform, moveDirection);
		}
	}

	public override void TrySetLastSelectable(GameObject nextElement)
	{
		// The confirm button is never recorded as the panel's last selectable.
		if (nextElement != confirmButton.gameObject)
		{
			base.TrySetLastSelectable(nextElement);
		}
	}
}
