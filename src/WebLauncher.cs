/*
 * Opens the serialized address with the platform URL handler when Launch runs.
 */
using UnityEngine;

public class WebLauncher : MonoBehaviour
{
    [SerializeField]
    public string address;

    public void Launch()
    {
        Application.OpenURL(address);
    }
}
