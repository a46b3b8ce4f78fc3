/*
 * Unity component holding only a public AutoMover reference, with no behaviour.
 */
using UnityEngine;

public class DebugAutoMover : MonoBehaviour
{
	public AutoMover debugMover;

}
