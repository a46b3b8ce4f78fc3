/*
 * Keeps a toggle in step with the list button's selection and flips it on click before the base
 * click handling runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class CheckboxListItem : ListButton
{
	public Toggle toggle;

	public override void SetSelectionState( bool nextState )
	{
		base.SetSelectionState( nextState );
		toggle.isOn = nextState;
	}

	public override void OnClick()
	{
		toggle.isOn = !toggle.isOn;
		base.OnClick();
	}
}
