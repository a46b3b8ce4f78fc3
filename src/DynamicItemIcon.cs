/*
 * An icon whose content is refreshed every frame by whatever updateDelegate is set, with the icon
 * itself passed as the argument.
 */
using UnityEngine;
using UnityEngine.UI;

public class DynamicItemIcon : InteractiveMenuElement
{
	public Image iconImage;
	public Text text;
	public object loadedObject;
	public UpdateDelegate updateDelegate;

	public delegate void UpdateDelegate(DynamicItemIcon icon);

	private void Update()
	{
		updateDelegate?.Invoke(this);
	}
}
