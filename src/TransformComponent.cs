/*
 * An EntityComponent holding one Transform reference for its entity.
 */
using UnityEngine;

public class TransformComponent : EntityComponent {
        public Transform controllableTransform;
}
