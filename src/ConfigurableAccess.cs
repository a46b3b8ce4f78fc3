/*
 * Drives a grid button that shows and edits an AccessType property. It keeps a bitmask of the
 * allowed access options, and the constructor always sets In and Out. A loader flag switches the
 * label to load-specific wording, and LoadParentItem subscribes UpdateDisplay to changes through
 * GetPropertyItem.
 */
using UnityEngine;

public class ConfigurableAccess : ConfigurableProperty {
	private readonly PropertyItem<AccessType> propertyItem;

	public readonly bool isLoader;

	/// <summary>
	/// This is a bitmask that stores each allowed option by its AccessType integer value through
	/// GameUtility's flag helpers.
	/// </summary>
	private int allowedAccessOptions;

	public ConfigurableAccess(PropertyItem<AccessType> propertyItem, bool isLoader = false) {
		this.propertyItem = propertyItem;
		this.isLoader = isLoader;
		AddAllowedOption(AccessType.In);
		AddAllowedOption(AccessType.Out);
	}

	public void AddAllowedOption(AccessType accessType) {
		GameUtility.SetFlag(ref allowedAccessOptions, (int)accessType);
	}

	public bool IsAllowedOption(AccessType accessType) {
		return GameUtility.IsFlagSet(allowedAccessOptions, (int)accessType);
	}

	public override void UpdateDisplay() {
		if (isLoader) {
			// Loaders get load-specific labels, while the icon uses the same access sprite in both
			// cases.
			parentGridItem.buttonText.text = TextDisplay.LabelForLoadAccessType(propertyItem.value);
		} else {
			parentGridItem.buttonText.text = TextDisplay.LabelForAccessType(propertyItem.value);
		}

		parentGridItem.SetSprite(IconManager.SpriteForAccess(propertyItem.value));
	}

	public override IPropertyItem GetPropertyItem() {
		return propertyItem;
	}
}
