/*
 * Lays out child SLCellUI cells in rows inside this container's rect, left to right and wrapping
 * downward. Cells that do not fit go to master.RollForward. When every cell fits, the container
 * pulls cells from the following container through master.GetNextCell for as long as they fit, and
 * each donor rearranges after losing one. Y grows negative from the top, so the height used so far
 * is -currentY.
 */
using UnityEngine;
using UnityEngine.UI;

public class SLContainerUI : MonoBehaviour
{
    public SLMasterUI master;
    public Vector2 spacing;
    public Button tabButton;
    public RectTransform rectTransform;
    // Start is called before the first frame update
    void Start()
    {
        UpdateArrangement();
    }

    public void UpdateArrangement()
    {
        SLCellUI[] cells = transform.GetComponentsInChildren<SLCellUI>();

        // Initialize variables
        float currentX = 0;
        float currentY = 0;
        float currentRowHeight = 0;
        // Stays true only if every cell fit; a container that overflowed pulls in no further
        // cells.
        bool success = true;
        for (var i = 0; i < cells.Length; i++)
        {
            // Set position
            if(!AddCell(cells[i], ref currentX, ref currentY, ref currentRowHeight))
            {
                // The overflowing cell is handed on, and the loop keeps placing the remaining
                // cells with the same cursor.
                master.RollForward(this, cells[i], false);
                success = false;
            }
        }
        if(success)
            CheckForSpace(ref currentX, ref currentY, ref currentRowHeight);
    }

    public void CheckForSpace(ref float currentX, ref float currentY, ref float currentRowHeight)
    {
        SLCellUI nextCell = master.GetNextCell(this);
        while(nextCell != null && CanFit(nextCell, currentX, currentY, currentRowHeight))
        {
            SLContainerUI tabToUp = nextCell.tab;
            // Reparenting first makes the moved cell this container's last child. The donor
            // rearranges afterward so its remaining cells close the gap.
            nextCell.transform.SetParent(this.transform);
            nextCell.transform.SetAsLastSibling();
            AddCell(nextCell, ref currentX, ref currentY, ref currentRowHeight);
            tabToUp.UpdateArrangement();
            nextCell = master.GetNextCell(this);
        }
    }

    private bool AddCell(SLCellUI cell, ref float currentX, ref float currentY, ref float currentRowHeight)
    {
        RectTransform rect = cell.rect;
        // There are three outcomes: place the cell on the current row, wrap it to a new row, or
        // fail. For example, with a 400-wide container, spacing.x 10 and currentX 300, a 120-wide
        // cell fails this test (420 > 400). It then wraps to x 0, currentY drops by
        // currentRowHeight plus spacing.y, and currentX becomes 130.
        if (currentX + rect.rect.width <= rectTransform.rect.width)
        {
            // When the row has room in width but not in height, a wrap to the next row is checked
            // instead.
            if (-currentY + rect.rect.height <= rectTransform.rect.height)
            {
                rect.localPosition = new Vector2(currentX, currentY);
                currentX += rect.rect.width + spacing.x;
                if (rect.rect.height > currentRowHeight)
                {
                    currentRowHeight = rect.rect.height;
                }
            }
            else if (rect.rect.width <= rectTransform.rect.width)
            {
                if (-currentY + rect.rect.height + spacing.y + currentRowHeight <= rectTransform.rect.height)
                {
                    currentX = 0;
                    currentY -= currentRowHeight + spacing.y;
                    currentRowHeight = rect.rect.height;
                    rect.localPosition = new Vector2(0, currentY);
                    currentX = rect.rect.width + spacing.x;
                }
                else
                    return false;
            }
            else
                return false;
        }
        else if (rect.rect.width <= rectTransform.rect.width)
        {
            if (-currentY + rect.rect.height + spacing.y + currentRowHeight <= rectTransform.rect.height)
            {
                currentX = 0;
                currentY -= currentRowHeight + spacing.y;
                currentRowHeight = rect.rect.height;
                rect.localPosition = new Vector2(0, currentY);
                currentX = rect.rect.width + spacing.x;
            }
            else
                return false;
        }
        else
            return false;

        // Only cells that were placed are claimed by this container.
        cell.tab = this;
        return true;
    }

    /// <summary>
    /// Runs the same tests as AddCell without moving anything, so CheckForSpace can decide before
    /// reparenting. It reads the cell's RectTransform directly instead of cell.rect.
    /// </summary>
    private bool CanFit(SLCellUI cell, float currentX, float currentY, float currentRowHeight)
    {
        RectTransform rect = cell.GetComponent<RectTransform>();
        if (currentX + rect.rect.width <= rectTransform.rect.width)
        {
            if (-currentY + rect.rect.height <= rectTransform.rect.height)
            {
                return true;
            }
            else if (rect.rect.width <= rectTransform.rect.width)
            {
                if (-currentY + rect.rect.height + spacing.y + currentRowHeight <= rectTransform.rect.height)
                {
                    return true;
                }
            }
        }
        else if (rect.rect.width <= rectTransform.rect.width)
        {
            if (-currentY + rect.rect.height + spacing.y + currentRowHeight <= rectTransform.rect.height)
            {
                return true;
            }
        }
        return false;
    }

    public void MoveCell(SLCellUI cell, int move)
    {
        // move is a signed offset in sibling order. Stepping past either end hands the cell to the
        // previous or next container through master.
        int newIndex = cell.transform.GetSiblingIndex() + move;
        if(newIndex < 0)
        {
            master.RollBack(this, cell, true);
        }
        else if (newIndex < cell.transform.parent.childCount)
        {
            cell.transform.SetSiblingIndex(newIndex);
            UpdateArrangement();
        }
        else
        {
            master.RollForward(this, cell, true);
        }
    }
}
