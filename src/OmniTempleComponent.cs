/*
 * An EntityComponent holding separate objects for the incomplete and complete renders.
 */
using UnityEngine;

public class OmniTempleComponent : EntityComponent {
        public GameObject renderIncomplete;
        public GameObject renderComplete;
}
