/*
 * Holds a public box collider reference and has no behavior of its own.
 */
using UnityEngine;

public class WaterPlane : MonoBehaviour
{
    public BoxCollider attachedCollider;
}
