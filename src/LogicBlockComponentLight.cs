/*
 * A logic block component that also holds a Unity Light reference.
 */
using UnityEngine;
using TMPro;

public class LogicBlockComponentLight : LogicBlockComponent {
        public Light attachedLight;
}
