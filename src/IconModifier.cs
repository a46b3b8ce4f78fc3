/*
 * Shows up to two overlay images on top of a parent icon, one for its package filter setting and
 * one for its logic filter setting. Init must run first, because new overlays are created under
 * the stored parent RectTransform. Each setter records its setting and creates its overlay from
 * the menu's blank image prefab the first time a visible value arrives. After that, the setter
 * only toggles the overlay and swaps its sprite. GetModifierFlags combines both stored settings
 * through ItemFilter.
 */
using UnityEngine;
using UnityEngine.UI;

public class IconModifier : MonoBehaviour
{
	Image parentImage;
	RectTransform parentRect;
	FilterPackageSetting filterPackageSetting;
	FilterLogicSetting filterLogicSetting;
	Image filterPackageImage;
	Image filterLogicImage;

	public void Init( Image parentImage )
	{
		this.parentImage = parentImage;
		parentRect = parentImage.rectTransform;
	}

	public int GetModifierFlags()
	{
		return ItemFilter.GetFlags( filterPackageSetting, filterLogicSetting);
	}

	Image AddImage()
	{
        GameObject blankImage = Instantiate( Menu.Instance.blankImagePrefab, parentRect );
		// Forces unit local scale so the overlay takes its size from the parent icon.
		blankImage.transform.localScale = Vector3.one;
        return blankImage.GetComponent<Image>();
	}

	public void SetFilterPackage( FilterPackageSetting s )
	{
		filterPackageSetting = s;
		// Unset Package
		if( s == FilterPackageSetting.None )
		{
			if( null != filterPackageImage )
			{
				filterPackageImage.enabled = false;
				return;
			}
		}
		else
		{
			if( null == filterPackageImage )
			{
				filterPackageImage = AddImage();
			}

			filterPackageImage.enabled = true;
			filterPackageImage.sprite = IconManager.SpriteForFilterPackageSetting(s);
		}
	}

	public void SetFilterLogic( FilterLogicSetting s )
	{
		filterLogicSetting = s;
		// Include counts as no modifier, so it hides the overlay just like None.
		if( s == FilterLogicSetting.Include || s == FilterLogicSetting.None )
		{
			if( null != filterLogicImage )
			{
				filterLogicImage.enabled = false;
				return;
			}
		}
		else
		{
			if( null == filterLogicImage )
			{
				filterLogicImage = AddImage();
			}

			filterLogicImage.enabled = true;
			filterLogicImage.sprite = IconManager.SpriteForFilterLogicSetting(s);
		}
	}
}
