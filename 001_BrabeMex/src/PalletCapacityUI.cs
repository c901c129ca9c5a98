/*
 * Shows and plans a pallet capacity expansion for either a distribution center or a plant's
 * storage. Add and subtract step a planned size and its cost. PurchaseExpansionSetup locks the
 * controls and marks the plan pending, CancelConstruction undoes that, and ExecuteSetup turns a
 * pending plan into an ExpandEvent on the caller's list. InitializeOnSetup and PurchaseExpansion
 * show an expansion that is already scheduled, and FinishConstruction unlocks the panel with the
 * new capacity.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PalletCapacityUI : MonoBehaviour
{
    public DistributionCenter dc;

    public ManufacturingPlant plant;

    public Button acquireButton;
    public Button cancelButton;

    public Button addButton;
    public Button subtractButton;

    public Text currentCapacityText;
    public TextMeshProUGUI palletText;
    public Text unitText;
    public Text leadTimeText;
    public Text costText;
    public Text constructionText;

    public int expandSize;
    public int totalCost;

    /// <summary>
    /// Planned sizes move in steps of increment between min and max.
    /// </summary>
    public int increment;
    public int min;
    public int max;

    public int expandCost;

    public bool shouldExpand;

    private void Start()
    {
        
    }

    private void Update()
    {
        
    }

    /// <summary>
    /// dc wins if it is set; otherwise fg true picks the plant's FG dates and totals, and false
    /// picks the RM ones. The capacity line is written only when an expansion is pending, showing
    /// area at 10 sq. ft. per pallet, so 1,200 pallets show as 12,000 sq. ft.
    /// </summary>
    public void InitializeOnSetup(bool fg)
    {
        if (dc != null && dc.expandDCDates.Count > 0)
        {
            currentCapacityText.text = "Current Capacity: " + dc.totalPallets.ToString("N0") + " pallets\n(" + (dc.totalPallets * 10).ToString("N0") + " sq. ft.)";
            PurchaseExpansion(dc.expandDCDates[0]);
        }
        else if (plant != null)
        {
            if (fg && plant.expandFGDates.Count > 0)
            {
                currentCapacityText.text = "Current Capacity: " + plant.totalFGPallets.ToString("N0") + " pallets\n(" + (plant.totalFGPallets * 10).ToString("N0") + " sq. ft.)";
                PurchaseExpansion(plant.expandFGDates[0]);
            }
            else if (!fg && plant.expandRMDates.Count > 0)
            {
                currentCapacityText.text = "Current Capacity: " + plant.totalRMPallets.ToString("N0") + " pallets\n(" + (plant.totalRMPallets * 10).ToString("N0") + " sq. ft.)";
                PurchaseExpansion(plant.expandRMDates[0]);
            }

        }
    }

    public void PurchaseExpansion(ExpandEvent expandEvent)
    {
        acquireButton.interactable = false;
        addButton.interactable = false;
        subtractButton.interactable = false;
        palletText.color = Color.gray;
        unitText.color = Color.gray;
        leadTimeText.color = Color.gray;
        costText.enabled = false;
        constructionText.enabled = true;
        constructionText.text = "Under Construction, will finish expansion of " + expandEvent.expandSize.ToString("N0") + " pallets on " + expandEvent.date.ToShortDateString();
    }

    public void PurchaseExpansionSetup(int months)
    {
        shouldExpand = true;
        acquireButton.gameObject.SetActive(false);
        cancelButton.gameObject.SetActive(true);
        addButton.interactable = false;
        subtractButton.interactable = false;
        palletText.color = Color.gray;
        unitText.color = Color.gray;
        leadTimeText.color = Color.gray;
        costText.enabled = false;
        constructionText.enabled = true;
        // Finishes on the first of month 1 + months in a fixed year, and ExecuteSetup uses the
        // same formula. months must be 0 to 11, since DateTime rejects a month above 12.
        var finishDate = new System.DateTime(2023, 1 + months, 1);
        constructionText.text = "Under Construction, will finish expansion of " + expandSize.ToString("N0") + " pallets on " + finishDate.ToShortDateString();
    }

    public void FinishConstruction(int palletCapacity)
    {
        // Re-enables the controls locked by PurchaseExpansion and shows the capacity passed in.
        acquireButton.interactable = true;
        addButton.interactable = true;
        subtractButton.interactable = true;
        palletText.color = Color.white;
        unitText.color = Color.white;
        leadTimeText.color = Color.white;
        costText.enabled = true;
        constructionText.enabled = false;
        currentCapacityText.text = "Current Capacity: " + palletCapacity.ToString("N0") + " pallets\n(" + (palletCapacity * 10).ToString("N0") + " sq. ft.)";
    }

    public void CancelConstruction()
    {
        shouldExpand = false;
        acquireButton.gameObject.SetActive(true);
        cancelButton.gameObject.SetActive(false);
        addButton.interactable = true;
        subtractButton.interactable = true;
        palletText.color = Color.white;
        unitText.color = Color.white;
        leadTimeText.color = Color.white;
        costText.enabled = true;
        constructionText.enabled = false;

    }

    public void AddPallets()
    {
        // Steps only if a whole increment fits under max, then recomputes the cost from the number
        // of increments.
        if (expandSize + increment <= max)
        {
            expandSize += increment;
            palletText.text = expandSize.ToString("N0");
            // Integer math: increment 100, expandSize 300 and expandCost 25,000 give 3 × 25,000 =
            // 75,000, shown as $75k. The thousands are truncated, so 7,500 shows as $7k.
            totalCost = ((expandSize / increment) * expandCost);
            costText.text = "Purchase for $" + (totalCost / 1000).ToString("N0") + "k";
        }
        addButton.interactable = expandSize < max;
        subtractButton.interactable = expandSize > min;
    }

    public void SubtractPallets()
    {
        if (expandSize - increment >= min)
        {
            expandSize -= increment;
            palletText.text = expandSize.ToString("N0");
            // totalCost is recomputed only here and in AddPallets, so it holds the inspector value
            // until the size is first changed.
            totalCost = ((expandSize / increment) * expandCost);
            costText.text = "Purchase for $" + (totalCost / 1000).ToString("N0") + "k";
        }
        addButton.interactable = expandSize < max;
        subtractButton.interactable = expandSize > min;
    }

    public void ExecuteSetup(List<ExpandEvent> events, int months)
    {
        // Records nothing unless PurchaseExpansionSetup ran and CancelConstruction did not follow
        // it; the event carries the current size and cost.
        if (shouldExpand)
        {
            var expandEvent = new ExpandEvent(expandSize, totalCost, (UDateTime)new System.DateTime(2023, 1 + months, 1));
            events.Add(expandEvent);
        }
    }
}
