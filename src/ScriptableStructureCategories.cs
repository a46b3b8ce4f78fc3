using UnityEngine;

/// <summary>
/// The structure definitions as one asset, grouped for the editor's lists.
/// </summary>
[CreateAssetMenu(fileName = "Structure Categories", menuName = "New Structure Categories")]
public class ScriptableStructureCategories : ScriptableObject
{
    public ScriptableStructureDef[] structureDefs;
}
