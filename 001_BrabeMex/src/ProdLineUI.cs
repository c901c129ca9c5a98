/*
 * Drives one production-line expansion panel: the player steps the expansion size between min and
 * max by increment, sees the computed price, and commits or cancels. Committing through
 * PurchaseExpansionSetup sets shouldExpand, greys out the controls and swaps the acquire button
 * for cancel. ExecuteSetup later turns that choice into an ExpandEvent in the caller's list.
 * PurchaseExpansion shows an already scheduled expansion instead, and FinishConstruction
 * re-enables the controls with the new capacity.
 */
using NaughtyAttributes;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ProdLineUI : MonoBehaviour
{
    public ManufacturingPlant plant;

    public Button acquireButton;
    public Button cancelButton;
    public Button addButton;
    public Button subtractButton;
    public Text currentCapacityText;
    public TextMeshProUGUI gallonText;
    public Text unitText;
    public Text leadTimeText;
    public Text costText;
    public Text constructionText;
    public int expandSize;
    public int totalCost;

    public int increment;
    public int min;
    public int max;

    public int expandCost;
    public int bigExpandCost;

    public bool shouldExpand;

    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Shows the first scheduled expansion: the first retail date when retail is true and any
    /// exist, otherwise the first scoop date if there is one. A retail call with an empty retail
    /// list also ends up in the scoop branch, and with a null plant nothing changes.
    /// </summary>
    public void InitializeOnSetup(bool retail)
    {
        if (plant != null)
        {
            if (retail && plant.expandRetailProdDates.Count > 0)
            {
                PurchaseExpansion(plant.expandRetailProdDates[0]);
            }
            else if (plant.expandScoopProdDates.Count > 0)
            {
                PurchaseExpansion(plant.expandScoopProdDates[0]);
            }
        }
    }

    /// <summary>
    /// Unlike PurchaseExpansionSetup, this leaves the acquire button visible but not interactable,
    /// shows no cancel button and does not set shouldExpand.
    /// </summary>
    public void PurchaseExpansion(ExpandEvent expandEvent)
    {
        acquireButton.interactable = false;
        addButton.interactable = false;
        subtractButton.interactable = false;
        gallonText.color = Color.gray;
        unitText.color = Color.gray;
        leadTimeText.color = Color.gray;
        costText.enabled = false;
        constructionText.enabled = true;  

        constructionText.text = "Under Construction, will finish expansion of " + expandEvent.expandSize.ToString("N0") + " gallons/hour on " + expandEvent.date.ToShortDateString();
    }

    public void PurchaseExpansionSetup(int months)
    {
        shouldExpand = true;
        acquireButton.gameObject.SetActive(false);
        cancelButton.gameObject.SetActive(true);
        addButton.interactable = false;
        subtractButton.interactable = false;
        gallonText.color = Color.gray;
        unitText.color = Color.gray;
        leadTimeText.color = Color.gray;
        costText.enabled = false;
        constructionText.enabled = true; 
        // The value 1 + months must be a valid month (1 to 12), so months must stay within 0 to 11
        // or DateTime throws. For example, months = 3 gives the first day of the fourth month of
        // that fixed year. ExecuteSetup builds the same date, so the finish date shown matches the
        // recorded event.
        System.DateTime construction = new System.DateTime(2023, 1 + months, 1);

        constructionText.text = "Under Construction, will finish expansion of " + expandSize.ToString("N0") + " gallons/hour on " + construction.ToShortDateString();
    }

    public void FinishConstruction(int palletCapacity)
    {
        acquireButton.interactable = true;
        addButton.interactable = true;
        subtractButton.interactable = true;
        gallonText.color = Color.white;
        unitText.color = Color.white;
        leadTimeText.color = Color.white;
        costText.enabled = true;
        constructionText.enabled = false;
        currentCapacityText.text = "Current Production Capacity: " + palletCapacity.ToString("N0") + " gallons/hour";
    }

    public void CancelConstruction()
    {
        // Clearing shouldExpand means ExecuteSetup records nothing for this panel.
        shouldExpand = false;
        acquireButton.gameObject.SetActive(true);
        cancelButton.gameObject.SetActive(false);
        addButton.interactable = true;
        subtractButton.interactable = true;
        gallonText.color = Color.white;
        unitText.color = Color.white;
        leadTimeText.color = Color.white;
        costText.enabled = true;
        constructionText.enabled = false;
    }

    public void AddGallons()
    {
        if (expandSize + increment <= max)
        {
            expandSize += increment;
            gallonText.text = expandSize.ToString("N0");

            // Integer arithmetic: each full 1000 costs bigExpandCost and one leftover 500 costs
            // expandCost, while smaller remainders cost nothing. For example, 2500 with
            // bigExpandCost 300000 and expandCost 200000 gives 2*300000 + 1*200000 = 800000, shown
            // as "$800k" after integer division by 1000.
            totalCost = (expandSize / 1000) * bigExpandCost + ((expandSize % 1000) / 500) * expandCost;

            costText.text = "Purchase for $" + (totalCost / 1000).ToString("N0") + "k";
        }

        // Button states are recomputed even when the step was refused, so at max the add button
        // becomes non-interactable.
        addButton.interactable = expandSize < max;
        subtractButton.interactable = expandSize > min;
    }
    public void SubtractGallons()
    {
        if (expandSize - increment >= min)
        {
            expandSize -= increment;
            gallonText.text = expandSize.ToString("N0");
            totalCost = (expandSize / 1000) * bigExpandCost + ((expandSize % 1000) / 500) * expandCost;
            costText.text = "Purchase for $" + (totalCost / 1000).ToString("N0") + "k";
        }

        addButton.interactable = expandSize < max;
        subtractButton.interactable = expandSize > min;
    }

    public void ExecuteSetup(List<ExpandEvent> events, int months)
    {
        if (shouldExpand)
        {
            ExpandEvent e = new ExpandEvent(expandSize, totalCost, (UDateTime)new System.DateTime(2023, 1 + months, 1));
            events.Add(e);
        }
    }
}
