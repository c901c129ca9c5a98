using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Chooses rail or truck service at a chosen quality for one domestic route of a carrier.
/// </summary>
public class RMTransportationSetup : MonoBehaviour
{
    public CarrierData carrier;
    public DomesticRoute domesticRoute;
    public Dropdown typeDropdown;
    public Dropdown qualityDropdown;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void ChangeService()
    {
        // The route decides which of the carrier's lanes is set; the mode and quality dropdowns
        // choose the preset it is set to.
        ref DomesticTransportData lane = ref carrier.supplierToPlant;
        if (domesticRoute == DomesticRoute.supplierToPort)
            lane = ref carrier.supplierToPort;
        else if (domesticRoute == DomesticRoute.portToPlant)
            lane = ref carrier.portToPlant;
        // Option 0 is rail and any other value is truck.
        if (typeDropdown.value == 0)
        {
            switch(qualityDropdown.value)
            {
                case 0:
                    lane = carrier.goodRail;
                    break;
                case 1:
                    lane = carrier.mediumRail;
                    break;
                case 2:
                    lane = carrier.poorRail;
                    break;
            }
        }
        else
        {
            switch (qualityDropdown.value)
            {
                case 0:
                    lane = carrier.goodTruck;
                    break;
                case 1:
                    lane = carrier.mediumTruck;
                    break;
                case 2:
                    lane = carrier.poorTruck;
                    break;
            }
        }
    }
}
