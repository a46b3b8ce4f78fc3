/*
 * Holds one camera path node's cumulative time, neighbouring node links and look target.
 */
using System;
using UnityEngine;

[Serializable]
public class CameraTransformNode : MonoBehaviour
{
    public float cumulativeTime;

    public CameraTransformNode prevNode;

    public CameraTransformNode nextNode;

    public GameObject lookTarget; 
}
