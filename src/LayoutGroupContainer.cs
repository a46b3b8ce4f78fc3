using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Button that opens a nested selectable set, by default the first LayoutGroup in its children.
/// </summary>
public class LayoutGroupContainer : InteractiveMenuElement {

	public MonoBehaviour selectOnConfirm;

	/// <summary>
	/// The child lookup happens before base.Awake, so the base setup already sees selectOnConfirm
	/// filled in.
	/// </summary>
	override protected void Awake() {
		//The layout group here is the set which can select items. This element is the button to display that set
		if (null == selectOnConfirm) {
			//Automatically generated layout groups are auto-selected
			LayoutGroup lg = GetComponentInChildren<LayoutGroup>();
			if (null != lg) {
				selectOnConfirm = lg;
			}
		}
		base.Awake();
	}

    /// <summary>
    /// A selection delegate takes over completely; the nested set is then not selected.
    /// </summary>
    public override void OnClick() {

        if (null != onSelectedDelegate) {
            onSelectedDelegate(this);
            return;
        }

        if (null != selectOnConfirm) {
			SetSelectionState(true);

            // Focus moves into the set only with directional navigation; with pointer input just
            // the selection state changes.
            if (CustomCursor.Instance.userInput.menuNavigationMode == MenuNavigationMode.DirectionalNavigation) {
                LayoutGroup lg = selectOnConfirm as LayoutGroup;
                if (null != lg) {
                    NavigationUtility.NavigateToDefaultInList(lg.transform);
                }
                else {
                    CustomCursor.Instance.SetSelectedMenuElement(selectOnConfirm.gameObject);
                }
            }
        }
	}

	/// <summary>
	/// Secondary clicks are never handled by this container.
	/// </summary>
	override public bool AcceptsSecondaryClick() {
		return false;
	}

}
