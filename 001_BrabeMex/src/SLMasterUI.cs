/*
 * Coordinates a tabbed editor in which cells sit as children of an ordered list of tab containers,
 * plus a pool of hidden unused cells that can be reinserted through a dropdown. Cells move between
 * neighbouring tabs through RollForward and RollBack, which call each other once to swap a cell
 * across a tab boundary. A cell that falls off either end goes into the unused pool. The selected
 * cell is marked by turning off its button. UpdateButtons re-derives the move, remove and insert
 * buttons from the selection, the displayed tab and the pool size, so it runs after every change
 * to those.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;

public class SLMasterUI : MonoBehaviour
{
    public string tabletName;
    /// <summary>
    /// Holds the currently selected cell, or null when nothing is selected. Its button is kept
    /// non-interactable while it is selected.
    /// </summary>
    [HideInInspector]
    public SLCellUI selectedCell;
    [HideInInspector]
    public Canvas canvas;
    public SLContainerUI displayedTab;
    public List<SLContainerUI> tabs;
    public List<SLCellUI> unusedCells;
    public Button moveLeftButton;
    public Button moveRightButton;
    public Button insertCellButton;
    public GameObject insertCellWindow;
    public Button insertButton;
    public Dropdown cellDropdown;
    public Button removeCellButton;
    public BroadcastButton broadcastButton;

    // Start is called before the first frame update
    void Start()
    {
        canvas = GetComponent<Canvas>();
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void UpdateAll()
    {
        foreach (var tab in tabs)
        {
            tab.UpdateArrangement();
        }
    }

    public void RollForward(SLContainerUI tab, SLCellUI cell, bool pushBack)
    {
        // Moves the cell to the front of the next tab. With pushBack, the cell that was previously
        // first there (now at child index 1) is rolled back to the end of this tab, which swaps
        // the two across the boundary. Passing false in that nested call stops the two methods
        // from bouncing the cells back and forth.
        var index = tabs.FindIndex(x => x == tab) + 1;
        if (index < tabs.Count)
        {
            cell.transform.SetParent(tabs[index].transform);
            cell.tab = tabs[index];
            cell.transform.SetAsFirstSibling();
            if (pushBack && tabs[index].transform.childCount > 1)
            {
                var nextCell = tabs[index].transform.GetChild(1).GetComponent<SLCellUI>();
                RollBack(tabs[index], nextCell, false);
            }
            tabs[index].UpdateArrangement();
        }
        else
        {
            // The last tab has no successor, so the cell leaves the tabs: it is pooled, reparented
            // under this object and deactivated.
            unusedCells.Add(cell);
            cell.transform.SetParent(transform);
            cell.gameObject.SetActive(false);
        }
    }

    public void RollBack(SLContainerUI tab, SLCellUI cell, bool pushForward)
    {
        // This mirrors RollForward. The cell is appended to the previous tab. The cell that was
        // last there, now at childCount - 2, is pushed forward to the front of this tab.
        var index = tabs.FindIndex(x => x == tab) - 1;
        if (index >= 0)
        {
            cell.transform.SetParent(tabs[index].transform);
            cell.tab = tabs[index];
            cell.transform.SetAsLastSibling();
            if (pushForward && tabs[index].transform.childCount > 1)
            {
                var maxIndex = tabs[index].transform.childCount - 2;
                var nextCell = tabs[index].transform.GetChild(maxIndex).GetComponent<SLCellUI>();
                RollForward(tabs[index], nextCell, false);
            }
            tabs[index].UpdateArrangement();
        }
        else
        {
            unusedCells.Add(cell);
            cell.transform.SetParent(transform);
            cell.gameObject.SetActive(false);
        }
    }

    public void HideCell(SLCellUI cell)
    {
        // Hiding the selected cell clears the selection and re-enables its button, so the cell is
        // not left marked when it is reinserted later.
        if (cell == selectedCell)
        {
            selectedCell = null;
            cell.button.interactable = true;
        }
        unusedCells.Add(cell);
        cell.transform.SetParent(transform);
        cell.gameObject.SetActive(false);
    }

    public SLContainerUI GetPrevTab(SLContainerUI tab)
    {
        var index = tabs.FindIndex(x => x == tab);
        // The first tab has no predecessor, so null is returned for it.
        if (index - 1 >= 0)
        {
            return tabs[index - 1];
        }
        return null;
    }

    public SLCellUI GetNextCell(SLContainerUI tab)
    {
        var index = tabs.FindIndex(x => x == tab);
        // Returns the first cell of the following tab, or null when this is the last tab or the
        // next tab is empty.
        if (index + 1 < tabs.Count && tabs[index + 1].transform.childCount > 0)
        {
            return tabs[index + 1].transform.GetChild(0).GetComponent<SLCellUI>();
        }
        return null;
    }

    public void SelectCell(SLCellUI cell)
    {
        // The old selection's button is turned back on before the new one is turned off, so only
        // one cell at a time shows as selected.
        if (selectedCell != null)
        {
            selectedCell.button.interactable = true;
        }
        selectedCell = cell;
        selectedCell.button.interactable = false;
        UpdateButtons();
    }

    public void MoveCell(int move)
    {
        // Moves happen only for a selected cell that belongs to the tab on screen. The reordering
        // itself is left to the container.
        if (selectedCell != null && selectedCell.tab == displayedTab)
        {
            displayedTab.MoveCell(selectedCell, move);
            UpdateButtons();
        }
    }

    public void EnableInDropdown(SLCellUI cell)
    {
        // Options are looked up by the cell's name, while DisableInDrodpdown disables whatever
        // index is currently chosen.
        cellDropdown.GetComponent<DropdownController>().EnableOption(cell.cellName, true);
        SetDropdownWindowInteractibility();
    }

    public void DisableInDrodpdown()
    {
        cellDropdown.GetComponent<DropdownController>().EnableOption(cellDropdown.value, false);
        SetDropdownWindowInteractibility();
    }

    public void SetDropdownInteractibility()
    {
        var controller = cellDropdown.GetComponent<DropdownController>();
        var isValueSet = false;
        // Each option stays enabled only if an unused cell has that name. The first such option
        // becomes the dropdown's current value, so the value always points at something that can
        // be inserted.
        for (int i = 0; i < cellDropdown.options.Count; i++)
        {
            var cell = unusedCells.Find(x => x.cellName == cellDropdown.options[i].text);
            if (cell != null && !isValueSet)
            {
                cellDropdown.value = i;
                isValueSet = true;
            }
            controller.EnableOption(i, cell != null);
        }
        SetDropdownWindowInteractibility();
    }

    public void SetDropdownWindowInteractibility()
    {
        // The dropdown, the insert button and the window's confirm button are all enabled only
        // while at least one unused cell remains.
        cellDropdown.interactable = unusedCells.Count > 0;
        if (unusedCells.Count > 0)
        {
            cellDropdown.Hide();
        }
        insertCellButton.interactable = unusedCells.Count > 0;
        insertButton.interactable = unusedCells.Count > 0;
    }

    public void InsertCell(Dropdown dropdown)
    {
        // The cell is found by matching the chosen option's text against the names of the unused
        // cells. If no cell has that name, nothing happens.
        var cell = unusedCells.Find(x => x.cellName == dropdown.options[dropdown.value].text);
        if (cell != null)
        {
            cell.gameObject.SetActive(true);
            if (selectedCell != null && displayedTab == selectedCell.tab)
            {
                // The target index is read before reparenting, so the new cell lands directly
                // after the selected one. Without a selection in the displayed tab, the cell goes
                // to the front.
                var index = selectedCell.transform.GetSiblingIndex() + 1;
                cell.transform.SetParent(selectedCell.tab.transform);
                cell.tab = selectedCell.tab;
                cell.transform.SetSiblingIndex(index);
            }
            else
            {
                cell.transform.SetParent(displayedTab.transform);
                cell.tab = displayedTab;
                cell.transform.SetAsFirstSibling();
            }
            unusedCells.Remove(cell);
            // The option just inserted is disabled right away, so the same cell cannot be chosen
            // twice.
            DisableInDrodpdown();
            displayedTab.UpdateArrangement();
        }
    }

    public void RemoveCell()
    {
        if (selectedCell != null && selectedCell.tab == displayedTab)
        {
            // HideCell sets selectedCell to null, so the cell is kept here in order to re-enable
            // its dropdown option afterwards.
            var prevCell = selectedCell;
            HideCell(selectedCell);
            if (cellDropdown.gameObject.activeInHierarchy)
            {
                EnableInDropdown(prevCell);
            }
            displayedTab.UpdateArrangement();
            UpdateButtons();
        }
    }

    public void UpdateButtons()
    {
        if (selectedCell != null && selectedCell.tab == displayedTab)
        {
            // Left is possible unless the cell is first in the first tab, because the first cell
            // of a later tab can roll back. Right follows the same rule against the last tab.
            moveLeftButton.interactable = selectedCell.transform.GetSiblingIndex() > 0 || displayedTab != tabs[0];
            moveRightButton.interactable = selectedCell.transform.GetSiblingIndex() < selectedCell.transform.parent.childCount - 1 || !displayedTab || displayedTab != tabs[tabs.Count - 1];
            removeCellButton.interactable = true;
        }
        else
        {
            moveLeftButton.interactable = false;
            moveRightButton.interactable = false;
            removeCellButton.interactable = false;
        }
        // Insertion is also blocked while the insert window is already open.
        insertCellButton.interactable = unusedCells.Count > 0 && !insertCellWindow.activeInHierarchy;
    }

    public void ChangeTab(SLContainerUI newTab)
    { 
        // The previously shown tab becomes clickable again and is hidden. The new tab's button is
        // disabled to mark it as current.
        displayedTab.tabButton.interactable = true;
        displayedTab.gameObject.SetActive(false);
        displayedTab = newTab;
        displayedTab.tabButton.interactable = false;
        displayedTab.gameObject.SetActive(true);
        UpdateButtons();
    }
}
