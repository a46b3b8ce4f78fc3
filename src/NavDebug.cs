/*
 * Builds a label for one navigation node and places it on the node's text mesh, if one is set. The
 * label reads "start + goal = priority" from the node's search costs, or the node's ToString when
 * the node has no metadata or no search data.
 */
using UnityEngine;

/// <summary>
/// Editor aid that shows a node's search values as floating text.
/// </summary>
public class NavDebug
{
    public readonly NavData node;
    public DebugTextMesh textMesh;
    public string text;

    public NavDebug(NavData node)
    {
        this.node = node;
    }

    public void Refresh()
    {
        var searchData = node.navMetadata?.searchData;
        if (searchData == null)
            text = node.ToString();
        else
            text = searchData.costFromStart + " + " + searchData.costToGoal + " = " + searchData.searchPriority;

        if (textMesh != null)
        {
            textMesh.transform.position = node.DebugVector(.25f);
            textMesh.textMesh.text = text;
        }
    }
}
