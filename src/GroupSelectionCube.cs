/*
 * Positions, scales and shows a marker around one cell, a square of cells or a bounds range; each
 * size adds 1.1, a little over one cell, to the span it covers.
 */
using UnityEngine;

/// <summary>
/// Shown on a tile whenever we are in select mode.
/// </summary>
public class GroupSelectionCube : MonoBehaviour
{
    public void DisplayAtPosition(GridPos p)
    {
        gameObject.SetActive(true);
        Transform t = transform;
        t.position = p.WorldVector;
        t.localScale = new Vector3(1.1f, 1.1f, 1.1f);
    }

    public void DisplayWithRadius(GridPos origin, int radius)
    {
        Transform t = transform;
        t.position = origin.WorldVector;
        // Radius r spans 2r+1 cells, so radius 2 gives a width of 5.1.
        float o = 1.1f + radius * 2f;
        t.localScale = new Vector3(o, 1.1f, o);
        gameObject.SetActive(true);
    }

    public void DisplayWithRange(GridBounds bounds, bool isColumn)
    {
        Transform t = transform;
        gameObject.SetActive(true);
        Bounds worldBounds = bounds.GetWorldBounds();
        // Places the marker at the bottom centre of the bounds; a column is 100 tall, otherwise
        // the height is twice the bounds height plus 1.1, so a height of 3 gives 7.1.
        t.position = worldBounds.center - new Vector3(0f, worldBounds.extents.y, 0f);
        if (isColumn)
        {
            t.localScale = new Vector3(worldBounds.size.x + 1.1f, 100f, worldBounds.size.z + 1.1f);
        }
        else
        {
            t.localScale = new Vector3(worldBounds.size.x + 1.1f, worldBounds.size.y * 2f + 1.1f, worldBounds.size.z + 1.1f);
        }
    }
}
