/*
 * Grid cell that forwards clicks, hovers and destruction to an attached ConfigurableProperty,
 * ignoring those events until Load has set one.
 */
using UnityEngine;

public class TriggerTypeGridItem : GridItem {

	public ConfigurableProperty configurableProperty;

	public void Load(ConfigurableProperty property){
		configurableProperty = property;

		// The property learns its parent item before refreshing its display.
		configurableProperty.LoadParentItem(this);
		configurableProperty.UpdateDisplay();
	}

	public override void OnClick(){
		if (configurableProperty != null) {
			configurableProperty.OnClick();
		}
	}

	public override void OnHover(){
		base.OnHover();
		if (configurableProperty != null) {
			configurableProperty.OnHover();
		}
	}

	protected override void OnDestroy(){
		if (configurableProperty != null) {
			configurableProperty.Cleanup();
		}
		base.OnDestroy();
	}
}
