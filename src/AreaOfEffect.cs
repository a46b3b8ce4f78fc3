/*
 * Holds a mesh renderer reference that other code can assign and read.
 */
using UnityEngine;

public class AreaOfEffect : MonoBehaviour {

	public MeshRenderer attachedRenderer;

}
