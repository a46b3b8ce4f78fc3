/*
 * A Unity component whose Start and Update do nothing.
 */
using UnityEngine;

public class TerrainGenFunctionMask : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
	}
}
