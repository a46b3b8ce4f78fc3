/*
 * Holds a reference to a single header text label.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BasicHeader : MonoBehaviour
{
	public UnityEngine.UI.Text headerLabel;
}
