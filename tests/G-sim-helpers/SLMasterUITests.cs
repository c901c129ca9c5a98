/*
 * Builds the tablet with two tabs and three cells in code, then selects, moves, removes and
 * re-inserts a cell through SLMasterUI. One tick runs the layout that flows cells from tab to tab.
 * Each step then checks the cells' order, their positions, the unused pool and which buttons are
 * enabled.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.GSimHelpers
{
    // The sim's tablet: tabs of dashboard cells laid out in rows, with a selected cell that can be
    // moved, removed to the unused pool and inserted again from the dropdown.
    public class SLMasterUITests : EngineRun
    {
        [Fact]
        public void TheTabletMovesRemovesAndInsertsCellsAcrossItsTabs()
        {
            var master = new GameObject("Tablet").AddComponent<SLMasterUI>();
            master.moveLeftButton = MakeButton("Left");
            master.moveRightButton = MakeButton("Right");
            master.insertCellButton = MakeButton("Insert Cell");
            master.insertButton = MakeButton("Insert");
            master.removeCellButton = MakeButton("Remove");
            master.insertCellWindow = new GameObject("Insert Window");
            master.insertCellWindow.SetActive(false);
            var dropdownObject = new GameObject("Cells");
            master.cellDropdown = dropdownObject.AddComponent<Dropdown>();
            master.cellDropdown.options.Add(new Dropdown.OptionData("Sales"));
            // The DropdownController sits on the same object as the dropdown, and the master is
            // expected to tell it which options are already in use.
            var dropdownController = dropdownObject.AddComponent<DropdownController>();
            // Two tabs 300 by 100: a row of two cells of 140 each.
            SLContainerUI first = MakeTab("Tab 1", master), second = MakeTab("Tab 2", master);
            master.tabs = new List<SLContainerUI> { first, second };
            master.displayedTab = first;
            // All three cells start in the first tab. The layout on the next tick moves the
            // overflow.
            SLCellUI sales = MakeCell("Sales", first), costs = MakeCell("Costs", first), stock = MakeCell("Stock", first);

            EngineLoop.Tick();
            Assert.Equal(new[] { sales, costs }, Cells(first));
            Assert.Equal(new[] { stock }, Cells(second));
            // The second cell in a row starts at 140 + 10 = 150.
            Assert.Equal(new Vector3(150, 0, 0), costs.transform.localPosition);

            master.SelectCell(sales);
            // The selected cell's own button is disabled, and move-left is too because the cell is
            // already leftmost.
            Assert.False(sales.button.interactable);
            Assert.False(master.moveLeftButton.interactable);
            // Moving by +1 swaps the cell with its right-hand neighbour, and the cell takes that
            // neighbour's position at 150.
            master.MoveCell(1);
            Assert.Equal(new[] { costs, sales }, Cells(first));
            Assert.Equal(new Vector3(150, 0, 0), sales.transform.localPosition);

            // Removed, it leaves room that the next tab's cell comes back to fill.
            master.RemoveCell();
            Assert.False(sales.gameObject.activeSelf);
            Assert.Equal(new[] { sales }, master.unusedCells);
            Assert.Equal(new[] { costs, stock }, Cells(first));
            Assert.Empty(Cells(second));
            Assert.True(master.insertButton.interactable);

            // Inserting the dropdown's current option, "Sales", puts the cell back at the front,
            // which pushes stock back over to the second tab.
            master.InsertCell(master.cellDropdown);
            Assert.Equal(new[] { sales, costs }, Cells(first));
            Assert.Equal(new[] { stock }, Cells(second));
            Assert.Empty(master.unusedCells);
            // Option 0 is marked to be disabled because Sales is in use again. With the pool now
            // empty, Insert is also turned off.
            Assert.Equal(new[] { 0 }, dropdownController.indexesToDisable);
            Assert.False(master.insertButton.interactable);
        }

        private static SLCellUI[] Cells(SLContainerUI tab) => tab.GetComponentsInChildren<SLCellUI>();

        private static Button MakeButton(string name) => new GameObject(name).AddComponent<Button>();

        /// <summary>
        /// Each tab is 300 by 100 with 10 of spacing, which fits one row of two cells.
        /// </summary>
        private static SLContainerUI MakeTab(string name, SLMasterUI master)
        {
            var go = new GameObject(name);
            var rect = go.AddComponent<RectTransform>();
            rect.sizeDelta = new Vector2(300, 100);
            var tab = go.AddComponent<SLContainerUI>();
            tab.master = master;
            tab.spacing = new Vector2(10, 10);
            tab.rectTransform = rect;
            tab.tabButton = MakeButton(name + " Button");
            return tab;
        }

        /// <summary>
        /// The cell is parented under the tab with worldPositionStays false, so it is laid out in
        /// the tab's local space.
        /// </summary>
        private static SLCellUI MakeCell(string name, SLContainerUI tab)
        {
            var go = new GameObject(name);
            var rect = go.AddComponent<RectTransform>();
            rect.sizeDelta = new Vector2(140, 100);
            go.transform.SetParent(tab.transform, false);
            go.AddComponent<Button>();
            var cell = go.AddComponent<SLCellUI>();
            cell.cellName = name;
            cell.rect = rect;
            cell.tab = tab;
            return cell;
        }
    }
}
