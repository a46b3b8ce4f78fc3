/*
 * Interactive menu element whose only addition is a public icon Image.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageElement : InteractiveMenuElement
{
	public Image iconImage;
}
