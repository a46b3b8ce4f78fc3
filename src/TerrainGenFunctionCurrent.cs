/*
 * Adds no behaviour, so processing keeps the input height unchanged.
 */
using UnityEngine;

public class TerrainGenFunctionCurrent : TerrainGenFunction
{
}
