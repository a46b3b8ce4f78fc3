/*
 * A logic block component that also holds a TextMeshPro text mesh.
 */
using UnityEngine;
using TMPro;

public class LogicBlockComponentText : LogicBlockComponent {
        public TextMeshPro textMesh;
}
