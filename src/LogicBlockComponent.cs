/*
 * Switches a logic block's look between overlay and terrain views. An overlay hands the state
 * material to MaterialManager and turns the selection collider off. The terrain view picks an on
 * or off material, with lamps using their own lit material, then puts the collider back on layer 0
 * and re-enables it.
 */
using UnityEngine;
using TMPro;

public class LogicBlockComponent : EntityComponent {
        public MeshRenderer stateMeshRenderer;
        public SpriteRenderer itemSprite;
        public SpriteRenderer typeSprite;
        public SpriteRenderer valueSprite;

        public void UpdateDisplay(StructureOverlayLayer layer, bool displayedState) {
                // Without the state renderer neither branch runs, so the collider keeps its
                // current state.
                if (null == stateMeshRenderer) {
                        Debug.LogWarning("Null state mesh renderer on " + this);
                        return;
                }
                if (layer != StructureOverlayLayer.Terrain) {
                        MaterialManager.AssignToOverlayLogisticState(stateMeshRenderer, layer, displayedState);
                        selectionCollider.enabled = false;
                } else {
                        if (worldEntity is LogicLamp) {
                                stateMeshRenderer.sharedMaterial = displayedState ? MaterialManager.Instance.logicLampOn : MaterialManager.Instance.logicTransparentOff;
                        } else {
                                stateMeshRenderer.sharedMaterial = displayedState ? MaterialManager.Instance.logicTransparentOn : MaterialManager.Instance.logicTransparentOff;
                        }
                        // This moves the collider to layer 0 and enables it again after an
                        // overlay turned it off.
                        selectionCollider.gameObject.layer = 0;
                        selectionCollider.enabled = true;
                }
        }

        public Collider selectionCollider;
}
