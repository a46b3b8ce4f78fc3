/*
 * Unity component with no fields or methods; attaching it adds only its type.
 */
using UnityEngine;


public class TerrainChunk : MonoBehaviour 
{

}
