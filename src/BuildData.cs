/*
 * Unity asset, made from the Create menu, holding one PlatformType value.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "BuildData", menuName = "BuildData", order = 1)]
public class BuildData : ScriptableObject
{
	public PlatformType platformType;
}
