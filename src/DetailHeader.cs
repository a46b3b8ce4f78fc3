using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The header of a detail panel: an icon and a title.
/// </summary>
public class DetailHeader : MonoBehaviour
{
    public Image headerIcon;
    public Text headerText;
}
