/*
 * Unity component holding an AutoPathType and two private direction ints.
 */
using UnityEngine;

public class RailPath : MonoBehaviour {
    public AutoPathType railPathType;

    private int facingDirection;
    private int outletDir;
}
