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
        // The route decides the starting lane; the mode and quality dropdowns then choose the lane
        // that replaces it.
        DomesticTransportData lane;
        if (domesticRoute == DomesticRoute.supplierToPort)
            lane = carrier.supplierToPort;
        else if (domesticRoute == DomesticRoute.portToPlant)
            lane = carrier.portToPlant;
        else
            lane = carrier.supplierToPlant;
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
