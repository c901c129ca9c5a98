/*
 * Lays out a grid of value objects whose rows and columns are chosen from pools of category
 * headers that are either available or displayed, and keeps dividers and the enclosing cell sized
 * to match. Headers are added, swapped or removed through dropdowns. After each change, the
 * affected row or column is refilled with UpdateValue and every dropdown's disabled options are
 * recomputed. Positions move in steps of shiftX per column and shiftY per row. Value objects stay
 * attached to their row object, indexed by column position, so column removal edits every row,
 * hidden ones included.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class SLTableUI : MonoBehaviour
{
    public GameObject SLValueTemplate;
    public SLCellUI cell;
    public Button AddRowButton;
    public Button AddColumnButton;
    public List<SLRowUI> availableRows;
    public List<SLColumnUI> availableColumns;
    public List<SLRowUI> displayedRows;
    public List<SLColumnUI> displayedColumns;
    public List<GameObject> horizontalDividers;
    public List<GameObject> verticalDividers;
    public int maxRows;
    public int maxColumns;
    public float startX;
    public float shiftX;
    public float startY;
    public float shiftY;

    // Start is called before the first frame update
    void Start()
    {
        UpdateDisplay();
        SetInteractableColumns();
        SetInteractableRows();
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void UpdateDisplay()
    {
        for (int i = 0; i < displayedRows.Count; i++)
        {
            for (int j = 0; j < displayedColumns.Count; j++)
            {
                UpdateValue(i, j);
            }
        }
    }

    public void UpdateRow(int i)
    {
        for (int j = 0; j < displayedColumns.Count; j++)
        {
            UpdateValue(i, j);
        }
    }

    public void UpdateColumn(int j)
    {
        for (int i = 0; i < displayedRows.Count; i++)
        {
            UpdateValue(i, j);
        }
    }

    public void UpdateValue(int i, int j)
    {
        // A row that has no value object yet for column j gets a new one at x = startX + shiftX *
        // j. For example, startX 10 and shiftX 50 put column 2 at 110. The new value is linked to
        // both headers and then fetches its data field.
        if (displayedRows[i].values.Count <= j)
        {
            var valueObject = Instantiate(SLValueTemplate, displayedRows[i].transform);
            valueObject.transform.localPosition = new Vector3(startX + shiftX * j, 0, 0);
            var value = valueObject.GetComponent<SLValueUI>();
            if (value != null)
            {
                displayedRows[i].values.Add(value);
                value.row = displayedRows[i];
                displayedColumns[j].values.Add(value);
                value.column = displayedColumns[j];
                value.GetDataField();
            }
        }
        else
        {
            Debug.Log("Row: " + i.ToString() + ", Column: " + j.ToString());
            // An existing value is reused and put into the column's list at row index i, appended
            // when the column list is shorter. Its data field is then re-read, because the column
            // header may have changed.
            SLValueUI value = displayedRows[i].values[j];
            if (displayedColumns[j].values.Count <= i)
            {
                displayedColumns[j].values.Add(value);
            }
            else
            {
                displayedColumns[j].values[i] = value;
            }
            value.column = displayedColumns[j];
            value.GetDataField();
        }
    }
    
    public void SwitchRow(GameObject row)
    {   
        var oldRow = row.GetComponent<SLRowUI>();
        var rowDropdown = row.GetComponent<Dropdown>();
        // The dropdown doubles as a remove command when its chosen text is "Remove Row".
        if (rowDropdown.options[rowDropdown.value].text == "Remove Row")
        {
            RemoveRow(oldRow);
            return;
        }
        // The replacement is the first hidden available row whose name contains the chosen text.
        // Choosing the row already shown does nothing.
        var newRow = GetNewRow(rowDropdown.options[rowDropdown.value].text);
        if (newRow != null && oldRow != null)
        {
            if (newRow == oldRow)
            {
                return;
            }
            oldRow.gameObject.SetActive(false);
            newRow.gameObject.SetActive(true);
            // The new header takes the old one's position and list slot. Only that row's values
            // are refreshed, against the same column set.
            newRow.transform.localPosition = oldRow.transform.localPosition;
            var matchingIndex = displayedRows.FindIndex(x => x.categoryName == oldRow.categoryName);
            displayedRows[matchingIndex] = newRow;
            SetInteractableRows();
            UpdateRow(matchingIndex);
        }
    }

    public void SwitchColumn(GameObject column)
    {
        var oldColumn = column.GetComponent<SLColumnUI>();
        var columnDropdown = column.GetComponent<Dropdown>();
        if (columnDropdown.options[columnDropdown.value].text == "Remove Column")
        {
            RemoveColumn(oldColumn);
            return;
        }
        var newColumn = GetNewColumn(columnDropdown.options[columnDropdown.value].text);
        if (newColumn != null && oldColumn != null)
        {
            if (newColumn == oldColumn)
            {
                return;
            }
            oldColumn.gameObject.SetActive(false);
            newColumn.gameObject.SetActive(true);
            newColumn.transform.localPosition = oldColumn.transform.localPosition;
            var matchingIndex = displayedColumns.FindIndex(x => x.categoryName == oldColumn.categoryName);
            displayedColumns[matchingIndex] = newColumn;
            SetInteractableColumns();
            UpdateColumn(matchingIndex);
        }
    }

    private SLColumnUI GetNewColumn(string columnName)
    {
        foreach (var column in availableColumns)
        {
            // This is a substring match that skips headers already active, so a displayed column
            // is never returned twice.
            if (column.categoryName.Contains(columnName) && !column.gameObject.activeSelf)
            {
                return column;
            }
        }
        return null;
    }

    private SLRowUI GetNewRow(string rowName)
    {
        foreach (var row in availableRows)
        {
            if (row.categoryName.Contains(rowName) && !row.gameObject.activeSelf)
            {
                return row;
            }
        }
        return null;
    }

    private void SetInteractableRows()
    {
        for (int i = 0; i < displayedRows.Count; i++)
        {
            var rowDropdown = displayedRows[i].GetComponent<Dropdown>();
            var dropdownController = displayedRows[i].GetComponent<DropdownController>();
            if (rowDropdown != null && dropdownController != null)
            {
                // The disabled set is rebuilt from scratch each time. A row's own name selects its
                // option, and it is checked first so it is never disabled.
                dropdownController.indexesToDisable.Clear();
                for (int j = 0; j < rowDropdown.options.Count; j++)
                {
                    if (displayedRows[i].categoryName == rowDropdown.options[j].text)
                    {
                        rowDropdown.value = j;
                    }
                    else if (((displayedRows.Count <= 1) && (rowDropdown.options[j].text == "Remove Row")) ||
                        (displayedRows.Find(x => x.categoryName == rowDropdown.options[j].text) != null))
                    {
                        // Disabled options are names shown in other rows, and "Remove Row" when
                        // only one row remains, so the table can never lose its last row.
                        dropdownController.indexesToDisable.Add(j);
                    }
                }
            }
        }
    }
    
    private void SetInteractableColumns()
    {
        for (int i = 0; i < displayedColumns.Count; i++)
        {
            var columnDropdown = displayedColumns[i].GetComponent<Dropdown>();
            var dropdownController = displayedColumns[i].GetComponent<DropdownController>();
            if (columnDropdown != null && dropdownController != null)
            {
                dropdownController.indexesToDisable.Clear();
                for (int j = 0; j < columnDropdown.options.Count; j++)
                {
                    if (displayedColumns[i].categoryName == columnDropdown.options[j].text)
                    {
                        columnDropdown.value = j;
                    }
                    else if (((displayedColumns.Count <= 1) && (columnDropdown.options[j].text == "Remove Column")) ||
                        (displayedColumns.Find(x => x.categoryName == columnDropdown.options[j].text) != null))
                    {
                        dropdownController.indexesToDisable.Add(j);
                    }
                }
            }
        }
    }

    public void AddRow()
    {
        // Adds the first available row that is not displayed, then returns, so each call adds at
        // most one row. It reads the last displayed row's position, so at least one row must
        // already be shown.
        foreach (var row in availableRows)
        {
            if (displayedRows.Find(x => x.categoryName == row.categoryName) == null)
            {
                row.gameObject.SetActive(true);
                row.transform.localPosition = displayedRows[displayedRows.Count - 1].transform.localPosition;
                Shift(row.transform, 0, shiftY);
                // The cell and every vertical divider change height by -shiftY, the opposite of
                // the row's step, so the frame keeps pace with the new row.
                cell.ChangeSize(0, -shiftY, false);
                displayedRows.Add(row);
                // With n rows after adding, divider n + 1 is switched on, so horizontalDividers
                // needs more entries than the largest row count plus one.
                horizontalDividers[displayedRows.Count + 1].SetActive(true);
                for (int i = 0; i < verticalDividers.Count; i++)
                {
                    ChangeDivider(verticalDividers[i].GetComponent<RectTransform>(), 0, -shiftY);
                }
                if (displayedRows.Count >= maxRows)
                {
                    AddRowButton.interactable = false;
                }
                SetInteractableRows();
                UpdateRow(displayedRows.Count - 1);
                return;
            }
        }
    }

    public void AddColumn()
    {
        // The column version of AddRow. Here the cell and the horizontal dividers widen by shiftX,
        // and vertical divider count + 1 is shown.
        foreach (var column in availableColumns)
        {
            if (displayedColumns.Find(x => x.categoryName == column.categoryName) == null)
            {
                column.gameObject.SetActive(true);
                column.transform.localPosition = displayedColumns[displayedColumns.Count - 1].transform.localPosition;
                Shift(column.transform, shiftX, 0);
                displayedColumns.Add(column);
                cell.ChangeSize(shiftX, 0, false);
                for (int i = 0; i < horizontalDividers.Count; i++)
                {
                    ChangeDivider(horizontalDividers[i].GetComponent<RectTransform>(), shiftX, 0);
                }
                verticalDividers[displayedColumns.Count + 1].SetActive(true);
                if (displayedColumns.Count >= maxColumns)
                {
                    AddColumnButton.interactable = false;
                }
                SetInteractableColumns();
                UpdateColumn(displayedColumns.Count - 1);
                return;
            }
        }
    }

    private void RemoveRow(SLRowUI row)
    {
        var index = displayedRows.FindIndex(x => x.categoryName == row.categoryName);
        if (index < displayedRows.Count)
        {
            displayedRows.RemoveAt(index);
            row.gameObject.SetActive(false);
            // Everything AddRow did is undone: later rows step back by -shiftY, and the frame and
            // dividers shrink. Going from 4 rows to 3 hides divider 3 + 2 = 5, the one shown when
            // the fourth row was added.
            cell.ChangeSize(0, shiftY, true);
            for (int i = index; i < displayedRows.Count; i++)
            {
                Shift(displayedRows[i].transform, 0, -shiftY);
            }
            // The removed row keeps its value objects, so showing it again reuses them through
            // UpdateValue.
            horizontalDividers[displayedRows.Count + 2].SetActive(false);
            for (int i = 0; i < verticalDividers.Count; i++)
            {
                ChangeDivider(verticalDividers[i].GetComponent<RectTransform>(), 0, shiftY);
            }
            AddRowButton.interactable = true;
            SetInteractableRows();
        }
    }

    private void RemoveColumn(SLColumnUI column)
    {
        var index = displayedColumns.FindIndex(x => x.categoryName == column.categoryName);
        if (index < displayedColumns.Count)
        {
            displayedColumns.RemoveAt(index);
            column.gameObject.SetActive(false);
            cell.ChangeSize(-shiftX, 0, true);
            // Values are indexed by column position in every row, hidden rows included, so each
            // one drops its entry at index and shifts later values left by one step.
            var rows = new List<SLRowUI>(displayedRows);
            rows.AddRange(availableRows.FindAll(x => !displayedRows.Contains(x)));
            for (int i = 0; i < rows.Count; i++)
            {
                if (rows[i].values.Count <= index)
                {
                    continue;
                }
                // A removed value object is only deactivated, not destroyed.
                rows[i].values[index].gameObject.SetActive(false);
                rows[i].values.RemoveAt(index);
                for (int j = index; j < rows[i].values.Count; j++)
                {
                    Shift(rows[i].values[j].transform, -shiftX, 0);
                }
            }
            for (int i = index; i < displayedColumns.Count; i++)
            {
                Shift(displayedColumns[i].transform, -shiftX, 0);
            }
            for (int i = 0; i < horizontalDividers.Count; i++)
            {
                ChangeDivider(horizontalDividers[i].GetComponent<RectTransform>(), -shiftX, 0);
            }
            verticalDividers[displayedColumns.Count + 2].SetActive(false);
            AddColumnButton.interactable = true;
            SetInteractableColumns();
        }
    }

    private void Shift(Transform transform, float shiftX, float shiftY)
    {
        // The offset is divided by the transform's own scale before localToWorldMatrix reapplies
        // it. The net move is therefore shiftX and shiftY in parent-local units. For example,
        // localScale 2 and shiftX 50 give 25, which the matrix scales back to 50.
        var shift = new Vector3(shiftX / transform.localScale.x, shiftY / transform.localScale.y, 0);
        var localMatrix = transform.localToWorldMatrix;
        var worldShift = localMatrix.MultiplyVector(shift);
        transform.Translate(worldShift, Space.World);
    }

    public void ChangeDivider(RectTransform rect, float shiftX, float shiftY)
    {
        if (rect != null)
        {
            // The current rect width and height plus the shift are written into sizeDelta.
            rect.sizeDelta = new Vector2(rect.rect.width + shiftX, rect.rect.height + shiftY);
        }
    }
}
