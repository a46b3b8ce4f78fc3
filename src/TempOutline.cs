/*
 * Unity component with no logic; it only holds an Outline and a MeshFilter reference.
 */
using UnityEngine;
using cakeslice;

public class TempOutline : MonoBehaviour
{
	public Outline outline;
	public MeshFilter meshFilter;
}
