/*
 * An EntityComponent that holds one sprite renderer for its entity.
 */
using UnityEngine;

public class EntityComponentSpriteRender : EntityComponent {
        public SpriteRenderer spriteRenderer;
}
