/*
 * Arranges a UI rect's children into a grid that fills the rect. A row and column count comes from
 * the child count and the fit mode, and each cell gets an equal share of the space left after
 * padding and spacing. Children are then placed in row-major order. All of the work happens in the
 * horizontal layout-input pass, which overwrites the public rows, columns and cellSize each time
 * it runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class FlexibleGridLayout : LayoutGroup
{
    public enum FitType
    {
        Uniform,
        Width,
        Height
    }

    public FitType fitType;

    public int rows;
    public int columns;
    public Vector2 cellSize;
    public Vector2 spacing;

    public override void CalculateLayoutInputHorizontal()
    {
        base.CalculateLayoutInputHorizontal();

        // Starts from a square: 5 children give sqrt 2.24, so 3 rows and 3 columns; Width then
        // trims rows to ceil(5/3) = 2, and Height trims columns to 2.
        float sqrRt = Mathf.Sqrt(transform.childCount);
        rows = Mathf.CeilToInt(sqrRt);
        columns = Mathf.CeilToInt(sqrRt);

        if (fitType == FitType.Width)
        {
            rows = Mathf.CeilToInt(transform.childCount / (float)columns);
        }
        if (fitType == FitType.Height)
        {
            columns = Mathf.CeilToInt(transform.childCount / (float)rows);
        }

        float parentWidth = rectTransform.rect.width;
        float parentHeight = rectTransform.rect.height;

        // Example: width 300, spacing 10, no padding and 3 columns give (300 - 20) / 3 = 93.3 per
        // cell.
        float cellWidth = (parentWidth - spacing.x * (columns - 1) - padding.left - padding.right) / columns;
        float cellHeight = (parentHeight - spacing.y * (rows - 1) - padding.top - padding.bottom) / rows;

        cellSize.x = cellWidth;
        cellSize.y = cellHeight;

        int columnCount = 0;
        int rowCount = 0;

        for (int i = 0; i < rectChildren.Count; i++)
        {
            // Row-major: with 3 columns, child 4 lands in row 1, column 1. The vertical offset
            // passed below is measured from the top edge.
            rowCount = i / columns;
            columnCount = i % columns;

            var item = rectChildren[i];

            var xPos = (cellSize.x * columnCount) + (spacing.x * columnCount) + padding.left;
            var yPos = (cellSize.y * rowCount) + (spacing.y * rowCount) + padding.top;

            SetChildAlongAxis(item, 0, xPos, cellSize.x);
            SetChildAlongAxis(item, 1, yPos, cellSize.y);
        }
    }

    public override void CalculateLayoutInputVertical()
    {
    }

    public override void SetLayoutHorizontal()
    {
    }

    public override void SetLayoutVertical()
    {
    }
}
