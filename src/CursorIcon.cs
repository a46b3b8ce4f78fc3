/*
 * Holds a reference to one UI Image, assigned in the inspector or by other code.
 */
using UnityEngine;
using UnityEngine.UI;

public class CursorIcon : MonoBehaviour
{
    public Image iconImage;
}
