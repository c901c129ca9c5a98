/*
 * Draws a table whose rows mirror a list field read by reflection from a named component on
 * targetGameObject. ReadAndUpdate refreshes the existing rows first. If the list grew, it shifts
 * them down and appends rows; if it shrank, it rebuilds every row and horizontal divider. Either
 * way it resizes the vertical dividers to the new row count. Each cell's text comes from
 * SimpleDataReader.GetValueString using that column's field path.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
public class SLTableIndefiniteUI : MonoBehaviour
{
    public GameObject rowTemplate;
    public GameObject cellTemplate;
    public GameObject rowDividerTemplate;

    public Transform rowContainer;
    public Transform rowDividerContainer;

    public List<SLRowIndefiniteUI> rows;

    public List<GameObject> horizontalDividers;
    public List<GameObject> verticalDividers;

    public GameObject targetGameObject;
    public string componentName;
    private Component component;
    public string listName;
    public List<string> fieldNames;
    public List<Text> columnHeaders;

    public float startX;
    public float startY;
    public float shiftY;
    public float rowLength;
    public float startingColumnHeight;

    void Start()
    {
        // Resolved once here, so ReadAndUpdate must not run before Start.
        component = targetGameObject.GetComponent(componentName);
    }

    void Update()
    {
    }

    public void ReadAndUpdate()
    {
        // listName must name a public field whose items are reference types. A list of value types
        // is not an IEnumerable<object>, so the cast would yield null.
        List<object> objectList = (component.GetType().GetField(listName).GetValue(component) as IEnumerable<object>).ToList();
        int rowChange = (objectList.Count - rows.Count);
        int dividerChange = rows.Count - objectList.Count;
        // Only rows that already exist are refreshed here; new items get their text in AddRow.
        for (int i = 0; i < objectList.Count; i++)
        {
            if (i < rows.Count)
            {
                UpdateRow(rows[i], objectList[i]);
            }
        }
        if (rowChange > 0)
        {
            // Rows are drawn with the last item on top: item i sits at startY - shiftY/2 - shiftY
            // × (count - 1 - i). Growing by rowChange therefore moves every old row down by that
            // many steps.
            for (int i = 0; i < rows.Count; i++)
            {
                Shift(rows[i].transform, 0, -shiftY * (rowChange));
            }
            int rl = rows.Count;
            for (int i = rl; i < objectList.Count; i++)
            {
                // With 2 old rows and 5 items, rowChange is 3, and items 2, 3 and 4 get
                // multipliers 2, 1 and 0, filling the space freed at the top.
                int multiplier = rowChange - (1 + i - rl);
                AddRow(startY - (shiftY / 2) - (shiftY * (multiplier)), objectList[i]);
                AddDivider(startY - (shiftY * (i + 1)));
            }
            for (int i = 0; i < verticalDividers.Count; i++)
            {
                var rect = verticalDividers[i].GetComponent<RectTransform>();
                // Grows each vertical divider by the added rows' height, relative to its current
                // size.
                ChangeDivider(rect, 0, (rowChange) * shiftY);
            }
        }
        else if (dividerChange > 0)
        {
            // A shorter list tears down all rows, plus one horizontal divider per row, then
            // rebuilds from scratch. The vertical dividers then get an absolute height:
            // startingColumnHeight plus shiftY per row.
            while(rows.Count > 0)
            {
                DeleteRow(rows[rows.Count - 1]);
                DeleteDivider(horizontalDividers[horizontalDividers.Count - 1]);
            }
            for (int i = 0; i < objectList.Count; i++)
            {
                int multiplier = objectList.Count - (1 + i);
                AddRow(startY - (shiftY / 2) - (shiftY * multiplier), objectList[i]);
                AddDivider(startY - (shiftY * (i + 1)));
            }
            for (int i = 0; i < verticalDividers.Count; i++)
            {
                var rect = verticalDividers[i].GetComponent<RectTransform>();
                rect.sizeDelta = new Vector2(rect.rect.width, startingColumnHeight + (shiftY * objectList.Count));
            }
        }
    }

    public void UpdateRow(SLRowIndefiniteUI row, object obj)
    {
        for (int i = 0; i < fieldNames.Count; i++)
        {
            if (i < row.cells.Count)
            {
                UpdateCell(row, i, obj);
            }
        }
    }

    public void UpdateCell(SLRowIndefiniteUI row, int i, object obj)
    {
        row.cells[i].text = SimpleDataReader.GetValueString(fieldNames[i], obj);
    }

    public void AddRow(float y, object obj)
    {
        var templateRow = Instantiate(rowTemplate, rowContainer);
        templateRow.transform.localPosition = new Vector3(startX, y, columnHeaders[0].transform.position.z);
        var row = templateRow.GetComponent<SLRowIndefiniteUI>();
        // Creates one cell per column header that has a matching field name. Each cell's x is its
        // header's x relative to the row, which sits at startX.
        for (int i = 0; i < columnHeaders.Count; i++)
        {
            if (i < fieldNames.Count)
            {
                var templateCell = Instantiate(cellTemplate, templateRow.transform);
                templateCell.transform.localPosition = new Vector3(columnHeaders[i].transform.localPosition.x - startX, 0, columnHeaders[i].transform.position.z);
                row.cells.Add(templateCell.GetComponent<Text>());
                UpdateCell(row, i, obj);
            }
        }
        rows.Add(row);
    }

    public void DeleteRow(SLRowIndefiniteUI row)
    {
        rows.Remove(row);
        Destroy(row.gameObject);
    }

    public void AddDivider(float y)
    {
        var divider = Instantiate(rowDividerTemplate, rowDividerContainer);
        var rect = divider.GetComponent<RectTransform>();
        rect.sizeDelta = new Vector2(rowLength, rect.rect.height);
        divider.transform.localPosition = new Vector3(startX - shiftY, y, 0);
        horizontalDividers.Add(divider);

    }

    public void DeleteDivider(GameObject divider)
    {
        horizontalDividers.Remove(divider);
        Destroy(divider);
    }

    void Shift(Transform transform, float shiftX, float shiftY)
    {
        // Dividing by localScale cancels the row's own scale, so after localToWorldMatrix the
        // offset is in the parent's units, matching the localPosition values used in AddRow.
        var shift = new Vector3(shiftX / transform.localScale.x, shiftY / transform.localScale.y, 0);
        var matrix = transform.localToWorldMatrix;
        var translation = matrix.MultiplyVector(shift);
        transform.Translate(translation, Space.World);
    }

    public void ChangeDivider(RectTransform rect, float shiftX, float shiftY)
    {
        if (rect != null)
        {
            rect.sizeDelta = new Vector2(rect.rect.width + shiftX, rect.rect.height + shiftY);
        }
    }
}
