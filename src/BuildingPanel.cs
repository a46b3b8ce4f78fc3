/*
 * A component whose Start and Update methods are empty; it holds no state.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BuildingPanel : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
        
    }
}
