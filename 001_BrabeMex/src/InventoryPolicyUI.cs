/*
 * Edits reorder quantity and reorder point settings for either a manufacturing plant or a
 * distribution center, chosen by updatePlant. InitializeOnSetup copies the target's current values
 * into local arrays, and the dropdown picks which item is shown. The add and subtract handlers
 * step the shown value within its bounds. Edits stay in the arrays until UpdateStats writes back
 * the selected item or ExecuteSetup writes back all of them.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventoryPolicyUI : MonoBehaviour
{
    public ManufacturingPlant plant;
    public DistributionCenter dc;

    /// <summary>
    /// True targets plant with seven item slots (0 to 6); false targets dc with four slots (0 to
    /// 3).
    /// </summary>
    public bool updatePlant;

    public Dropdown typeDropdown;

    /// <summary>
    /// These are parallel arrays indexed by the dropdown value. quantity, rop, units and every
    /// increment, min and max array need an entry for each dropdown option, or indexing fails.
    /// </summary>
    public int[] quantity;
    public int[] rop;

    public string[] units;

    public int[] quantityIncrementAmount;
    public int[] ropIncrementAmount;

    public int[] quantityMin;
    public int[] quantityMax;

    public int[] ropMin;
    public int[] ropMax;

    public Button quantityAdd;
    public Button quantitySubtract;
    public Button ropAdd;
    public Button ropSubtract;

    public TextMeshProUGUI quantityText;
    public Text quantityUnitText;
    public TextMeshProUGUI ropText;
    public Text ropUnitText;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Must run before any handler, so the arrays hold the target's live values rather than
    /// inspector defaults; it ends with ChangeType to draw the selected item.
    /// </summary>
    public void InitializeOnSetup()
    {
        if (updatePlant)
        {
            // The slot order here defines what each dropdown index means in plant mode, and it
            // must match UpdateStats and ExecuteSetup.
            quantity[0] = plant.halfAndHalf.quantity;
            rop[0] = plant.halfAndHalf.rop;
            quantity[1] = plant.heavyCream.quantity;
            rop[1] = plant.heavyCream.rop;
            quantity[2] = plant.chocoSugar.quantity;
            rop[2] = plant.chocoSugar.rop;
            quantity[3] = plant.vanillaSugar.quantity;
            rop[3] = plant.vanillaSugar.rop;
            quantity[4] = plant.additives.quantity;
            rop[4] = plant.additives.rop;
            quantity[5] = plant.retailPackaging.quantity;
            rop[5] = plant.retailPackaging.rop;
            quantity[6] = plant.scoopPackaging.quantity;
            rop[6] = plant.scoopPackaging.rop;
        }
        else
        {
            quantity[0] = dc.chocoRetailReorderQuantity;
            rop[0] = dc.chocoRetailReorderPoint;
            quantity[1] = dc.vanillaRetailReorderQuantity;
            rop[1] = dc.vanillaRetailReorderPoint;
            quantity[2] = dc.chocoScoopReorderQuantity;
            rop[2] = dc.chocoScoopReorderPoint;
            quantity[3] = dc.vanillaScoopReorderQuantity;
            rop[3] = dc.vanillaScoopReorderPoint;
        }

        ChangeType();
    }

    /// <summary>
    /// Called when the dropdown changes, and at setup, to show the selected item's values and
    /// units. Each add or subtract button is enabled only while its value is strictly inside its
    /// bounds, so a value sitting at max disables add.
    /// </summary>
    public void ChangeType()
    {
        quantityText.text = quantity[typeDropdown.value].ToString("N0");
        quantityUnitText.text = units[typeDropdown.value];
        ropText.text = rop[typeDropdown.value].ToString("N0");
        ropUnitText.text = units[typeDropdown.value];

        quantityAdd.interactable = quantity[typeDropdown.value] < quantityMax[typeDropdown.value];
        quantitySubtract.interactable = quantity[typeDropdown.value] > quantityMin[typeDropdown.value];
        ropAdd.interactable = rop[typeDropdown.value] < ropMax[typeDropdown.value];
        ropSubtract.interactable = rop[typeDropdown.value] > ropMin[typeDropdown.value];
    }

    public void AddQuantity()
    {
        // Steps only if a full increment still fits. With max 1000 and increment 100, quantity 900
        // passes (900 <= 900) and becomes 1000, which then disables add; at 950 the step is
        // refused and the value stays put.
        if (quantity[typeDropdown.value] <= quantityMax[typeDropdown.value] - quantityIncrementAmount[typeDropdown.value])
        {
            quantity[typeDropdown.value] += quantityIncrementAmount[typeDropdown.value];
            quantityText.text = quantity[typeDropdown.value].ToString("N0");
        }
        // Button states are recomputed whether or not the step happened.
        quantityAdd.interactable = quantity[typeDropdown.value] < quantityMax[typeDropdown.value];
        quantitySubtract.interactable = quantity[typeDropdown.value] > quantityMin[typeDropdown.value];
    }

    public void SubtractQuantity()
    {
        // Mirror of AddQuantity: steps down only if the result stays at or above quantityMin, so
        // with min 0 and increment 100 the quantity must be at least 100.
        if (quantity[typeDropdown.value] >= quantityMin[typeDropdown.value] + quantityIncrementAmount[typeDropdown.value])
        {
            quantity[typeDropdown.value] -= quantityIncrementAmount[typeDropdown.value];
            quantityText.text = quantity[typeDropdown.value].ToString("N0");
        }
        quantityAdd.interactable = quantity[typeDropdown.value] < quantityMax[typeDropdown.value];
        quantitySubtract.interactable = quantity[typeDropdown.value] > quantityMin[typeDropdown.value];
    }

    public void AddRop()
    {
        // Same full-increment rule as AddQuantity, applied to the reorder point with its own
        // increment and bounds.
        if (rop[typeDropdown.value] <= ropMax[typeDropdown.value] - ropIncrementAmount[typeDropdown.value])
        {
            rop[typeDropdown.value] += ropIncrementAmount[typeDropdown.value];
            ropText.text = rop[typeDropdown.value].ToString("N0");
        }
        ropAdd.interactable = rop[typeDropdown.value] < ropMax[typeDropdown.value];
        ropSubtract.interactable = rop[typeDropdown.value] > ropMin[typeDropdown.value];
    }

    public void SubtractRop()
    {
        // Steps down only while a whole ropIncrementAmount remains above ropMin.
        if (rop[typeDropdown.value] >= ropMin[typeDropdown.value] + ropIncrementAmount[typeDropdown.value])
        {
            rop[typeDropdown.value] -= ropIncrementAmount[typeDropdown.value];
            ropText.text = rop[typeDropdown.value].ToString("N0");
        }
        ropAdd.interactable = rop[typeDropdown.value] < ropMax[typeDropdown.value];
        ropSubtract.interactable = rop[typeDropdown.value] > ropMin[typeDropdown.value];
    }

    /// <summary>
    /// Writes back only the item selected in the dropdown, so the other items keep any unsaved
    /// edits in the arrays. Each case returns at once, and an index with no case writes nothing.
    /// </summary>
    public void UpdateStats()
    {
        if (updatePlant)
        {
            switch (typeDropdown.value)
            {
                case 0:
                    plant.halfAndHalf.quantity = quantity[0];
                    plant.halfAndHalf.rop = rop[0];
                    return;
                case 1:
                    plant.heavyCream.quantity = quantity[1];
                    plant.heavyCream.rop = rop[1];
                    return;
                case 2:
                    plant.chocoSugar.quantity = quantity[2];
                    plant.chocoSugar.rop = rop[2];
                    return;
                case 3:
                    plant.vanillaSugar.quantity = quantity[3];
                    plant.vanillaSugar.rop = rop[3];
                    return;
                case 4:
                    plant.additives.quantity = quantity[4];
                    plant.additives.rop = rop[4];
                    return;
                case 5:
                    plant.retailPackaging.quantity = quantity[5];
                    plant.retailPackaging.rop = rop[5];
                    return;
                case 6:
                    plant.scoopPackaging.quantity = quantity[6];
                    plant.scoopPackaging.rop = rop[6];
                    return;
            }
        }
        else
        {
            // The DC side has only four items, so dropdown values 4 to 6 fall through with no
            // write.
            switch (typeDropdown.value)
            {
                case 0:
                    dc.chocoRetailReorderQuantity = quantity[0];
                    dc.chocoRetailReorderPoint = rop[0];
                    return;
                case 1:
                    dc.vanillaRetailReorderQuantity = quantity[1];
                    dc.vanillaRetailReorderPoint = rop[1];
                    return;
                case 2:
                    dc.chocoScoopReorderQuantity = quantity[2];
                    dc.chocoScoopReorderPoint = rop[2];
                    return;
                case 3:
                    dc.vanillaScoopReorderQuantity = quantity[3];
                    dc.vanillaScoopReorderPoint = rop[3];
                    return;
            }
        }
    }

    /// <summary>
    /// Writes every slot back to the target in one pass, unlike UpdateStats, so all pending edits
    /// are applied whatever the dropdown shows.
    /// </summary>
    public void ExecuteSetup()
    {
        if (updatePlant)
        {
            plant.halfAndHalf.quantity = quantity[0];
            plant.halfAndHalf.rop = rop[0];
            plant.heavyCream.quantity = quantity[1];
            plant.heavyCream.rop = rop[1];
            plant.chocoSugar.quantity = quantity[2];
            plant.chocoSugar.rop = rop[2];
            plant.vanillaSugar.quantity = quantity[3];
            plant.vanillaSugar.rop = rop[3];
            plant.additives.quantity = quantity[4];
            plant.additives.rop = rop[4];
            plant.retailPackaging.quantity = quantity[5];
            plant.retailPackaging.rop = rop[5];
            plant.scoopPackaging.quantity = quantity[6];
            plant.scoopPackaging.rop = rop[6];
        }
        else
        {
            dc.chocoRetailReorderQuantity = quantity[0];
            dc.chocoRetailReorderPoint = rop[0];
            dc.vanillaRetailReorderQuantity = quantity[1];
            dc.vanillaRetailReorderPoint = rop[1];
            dc.chocoScoopReorderQuantity = quantity[2];
            dc.chocoScoopReorderPoint = rop[2];
            dc.vanillaScoopReorderQuantity = quantity[3];
            dc.vanillaScoopReorderPoint = rop[3];
        }
    }
}
