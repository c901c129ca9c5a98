/*
 * Shows a raw-material supplier's contract: SetContract copies the supplier's fields into the
 * panel, and ToggleRushOrders writes the toggle state back to the supplier's rushOrders flag.
 */
using UnityEngine;
using UnityEngine.UI;


public class RMSupplierUI : MonoBehaviour
{
    public RawMaterialSupplier supplier;

    public GameObject closedText;
    public GameObject contractContainer;
    public Text fillRateValue;
    public Text qualityValue;
    public Text leadTimeValue;
    public Text rushOrderValue;
    public Toggle rushOrderToggle;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void SetContract()
    {
        closedText.SetActive(!supplier.selected);
        contractContainer.SetActive(supplier.selected);

        if(supplier.selected)
        {
            // Fill rate is a fraction rounded up to a whole percent, so 0.934 becomes 94%. It is
            // only refreshed when the supplier is selected.
            fillRateValue.text = Mathf.CeilToInt(supplier.fillRate * 100).ToString() + "%";
        }
        // Quality is not rounded, so 0.5 shows as 50% but other fractions can print decimals.
        qualityValue.text = (supplier.quality * 100).ToString() + "%";
        // Lead time is compared with the expedited and one-month values; any other value is shown
        // as two months.
        if(supplier.selectedLeadTime == supplier.expeditedLeadTime)
        {
            leadTimeValue.text = "15-Day Expedited";
        }
        else if(supplier.selectedLeadTime == supplier.oneMonthLeadTime)
        {
            leadTimeValue.text = "1 Month";
        }
        else
        {
            leadTimeValue.text = "2 Months";
        }
        if (supplier.rushOrdersEnabled)
            rushOrderValue.text = "Yes";
        else
            rushOrderValue.text = "No";
        rushOrderToggle.gameObject.SetActive(supplier.rushOrdersEnabled);
    }

    public void ToggleRushOrders()
    {
        supplier.rushOrders = rushOrderToggle.isOn;
    }
}
