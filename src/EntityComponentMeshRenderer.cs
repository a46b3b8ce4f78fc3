/*
 * An EntityComponent that holds its entity's mesh renderer and mesh filter.
 */
using UnityEngine;

public class EntityComponentMeshRenderer : EntityComponent {
        public MeshRenderer meshRenderer;
        public MeshFilter meshFilter;
}
