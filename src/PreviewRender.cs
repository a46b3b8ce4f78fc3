/*
 * Collects the renderers under a preview object so that one material can be applied to all of them
 * at once. Init caches the child sprite renderer and preview tiles. It then keeps every child
 * renderer except sprite renderers and those on a preview tile's own object. AssignMaterial sets
 * the material on that kept list.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class PreviewRender : MonoBehaviour {
        [NonSerialized] public List<Renderer> attachedRenderers;
        public SpriteRenderer spriteRenderer;
        public PreviewTile[] previewTiles;

        void Awake() {
                // Skips Init when it already ran before Awake, so an early Init is not repeated.
                if (attachedRenderers == null) Init();
        }

        public void Init() {
                spriteRenderer = GetComponentInChildren<SpriteRenderer>();
                previewTiles = GetComponentsInChildren<PreviewTile>();

                attachedRenderers = new List<Renderer>();
                Renderer[] childRenderer = GetComponentsInChildren<Renderer>();
                foreach (Renderer r in childRenderer) {
                        if (r is SpriteRenderer) continue;
                        bool found = false;
                        if (previewTiles != null) {
                                foreach (PreviewTile pT in previewTiles) {
                                        if (r.gameObject == pT.gameObject) {
                                                found = true;
                                                break;
                                        }
                                }
                        }
                        if (!found) attachedRenderers.Add(r);
                }
        }

        public void AssignMaterial(Material m) {
                foreach (Renderer r in attachedRenderers) {
                        r.sharedMaterial = m;
                }
        }
}
