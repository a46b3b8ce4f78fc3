/*
 * An EntityComponent that holds the Unity Light attached to its entity.
 */
using UnityEngine;

public class LightComponent : EntityComponent {
        public Light attachedLight;
}
