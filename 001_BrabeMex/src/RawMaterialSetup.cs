/*
 * Edits the selected raw-material supplier from a set of dropdowns, each mapping index 0–2 to a
 * fixed rate or lead-time preset. ChangeSupplier switches between the two suppliers, recolors
 * them, and re-runs every setter so the newly selected supplier takes the values the dropdowns
 * currently show.
 */
using UnityEngine;
using UnityEngine.UI;

public class RawMaterialSetup : MonoBehaviour
{
    [HideInInspector]public RawMaterialSupplier selectedSupplier;
    public RawMaterialSupplier supplier1;
    public RawMaterialSupplier supplier2;
    public Material openMaterial;
    public Material closedMaterial;
    public Dropdown supplierDropdown;
    public Dropdown fillRateDropdown;
    public Dropdown qualityDropdown;
    public Dropdown leadTimeDropdown;
    public Dropdown rushOrderDropdown;
    // Start is called before the first frame update
    void Start()
    {
        // ChangeSupplier dereferences selectedSupplier, so Start must run before any dropdown
        // event fires.
        selectedSupplier = supplier1;
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void ChangeSupplier()
    {

        // The outgoing supplier is deselected and given the closed material first. Choosing the
        // same supplier again simply reopens it.
        selectedSupplier.selected = false;
        selectedSupplier.GetComponent<MeshRenderer>().material = closedMaterial;
        if (supplierDropdown.value == 0)
            selectedSupplier = supplier1;
        else
            selectedSupplier = supplier2;
        selectedSupplier.selected = true;
        selectedSupplier.GetComponent<MeshRenderer>().material = openMaterial;
        ChangeFillRate();
        ChangeQuality();
        ChangeOrderLeadTime();
        ChangeRushOrders();
    }

    public void ChangeFillRate()
    {
        // Index 0 is the highest fill rate. A value outside 0–2 leaves the current rate unchanged;
        // the other setters below behave the same way.
        switch (fillRateDropdown.value)
        {
            case 0:
                selectedSupplier.fillRate = 0.99f;
                break;
            case 1:
                selectedSupplier.fillRate = 0.95f;
                break;
            case 2:
                selectedSupplier.fillRate = 0.90f;
                break;
        }
    }

    public void ChangeQuality()
    {
        switch (qualityDropdown.value)
        {
            case 0:
                selectedSupplier.quality = 0.9999966f;
                break;
            case 1:
                selectedSupplier.quality = 0.9938f;
                break;
            case 2:
                selectedSupplier.quality = 0.933f;
                break;
        }
    }

    public void ChangeOrderLeadTime()
    {
        switch (leadTimeDropdown.value)
        {
            case 0:
                selectedSupplier.selectedLeadTime = selectedSupplier.oneMonthLeadTime;
                break;
            case 1:
                selectedSupplier.selectedLeadTime = selectedSupplier.twoMonthLeadTime;
                break;
            case 2:
                selectedSupplier.selectedLeadTime = selectedSupplier.expeditedLeadTime;
                break;
        }
    }

    public void ChangeRushOrders()
    {
        // Option 0 enables rush orders, and any other option disables them.
        selectedSupplier.rushOrdersEnabled = (rushOrderDropdown.value == 0);
    }
}
