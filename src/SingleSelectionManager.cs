/*
 * Keeps a single selected child per parent: a parent with this component records its selected
 * child, and selecting another child deselects the previous one unless allowMultiSelection is set.
 * Elements with no parent, or whose parent lacks the component, are ignored.
 */
using UnityEngine;
using UnityEngine.UI;

public class SingleSelectionManager : MonoBehaviour {
    InteractiveMenuElement singleSelectedElement;
    public bool allowMultiSelection;

    public static void SetSelectionState(InteractiveMenuElement element, bool nextState){
        if(null == element){
            return;
        }

        Transform parent = element.transform.parent;
        if(null == parent){
            return;
        }
        if(parent.TryGetComponent(out SingleSelectionManager selectionManager)){
            if(nextState){
                // Selecting the recorded element again returns early, so it is not deselected.
                if(ReferenceEquals(selectionManager.singleSelectedElement, element)){
                    return;
                }
                // With multi-selection the old element stays selected, but the record still moves
                // to the new one.
                if(null != selectionManager.singleSelectedElement && !selectionManager.allowMultiSelection){
                    selectionManager.singleSelectedElement.SetSelectionState(false);
                }
                selectionManager.singleSelectedElement = element;
            }else{
                // Deselecting clears the record only when it is the recorded element.
                if(ReferenceEquals(selectionManager.singleSelectedElement, element)){
                    selectionManager.singleSelectedElement = null;
                }
            }
        }
    }
}
