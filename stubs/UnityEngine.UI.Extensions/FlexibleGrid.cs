// Stand-in for the FlexibleGrid layout helper beside a GridLayoutGroup (global namespace, as MenuUtility finds it): fits cells to the width.
using UnityEngine;
using UnityEngine.UI;

public class FlexibleGrid : MonoBehaviour
{
    /// <summary>
    /// Resizes the cells, keeping their aspect ratio, so one row of the grid's columns (its fixed column count, or
    /// else all its children) fills the grid's width. Nothing changes while the width or the cells have no size.
    /// </summary>
    public void RecalcCellSize()
    {
        GridLayoutGroup grid = GetComponent<GridLayoutGroup>();
        RectTransform rectTransform = transform as RectTransform;
        if (grid == null || rectTransform == null)
        {
            return;
        }
        int columns = grid.constraint == GridLayoutGroup.Constraint.FixedColumnCount ? grid.constraintCount : transform.childCount;
        float width = rectTransform.rect.width;
        Vector2 cell = grid.cellSize;
        if (columns <= 0 || width <= 0f || cell.x <= 0f)
        {
            return;
        }
        float cellWidth = width / columns;
        grid.cellSize = new Vector2(cellWidth, cell.y * cellWidth / cell.x);
    }
}
