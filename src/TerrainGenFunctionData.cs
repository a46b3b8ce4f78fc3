/*
 * Serializable PropertyList subtype that adds no members of its own.
 */
using System;

[System.Serializable]
public class TerrainGenFunctionData : PropertyList {
}
